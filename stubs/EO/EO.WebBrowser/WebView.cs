// Stand-in for EO.WebBrowser.WebView of the EO.WebBrowser library: the browser view with its
// requests, shortcuts and events. Without a running engine it loads nothing and raises no event;
// it only keeps what it is given.
using System;

namespace EO.WebBrowser
{
    public delegate void JSExtInvokeHandler(object sender, JSExtInvokeArgs e);

    public class WebView
    {
        public EO.WebEngine.Engine Engine { get; set; }

        public bool AllowDropLoad { get; set; }

        public string Url { get; set; }

        public Shortcut[] Shortcuts { get; set; }

        public event EventHandler<NewWindowEventArgs> NewWindow;
        public event EventHandler<BeforeNavigateEventArgs> BeforeNavigate;
        public event EventHandler UrlChanged;
        public event EventHandler<CommandEventArgs> Command;
        public event EventHandler<BeforeContextMenuEventArgs> BeforeContextMenu;
        public event EventHandler<LoadCompletedEventArgs> LoadCompleted;
        public event EventHandler<LoadFailedEventArgs> LoadFailed;
        public event EventHandler<ConsoleMessageEventArgs> ConsoleMessage;
        public event EventHandler<CertificateErrorEventArgs> CertificateError;
        public event JSExtInvokeHandler JSExtInvoke;

        public void LoadRequest(Request request)
        {
            // Only the URL is kept and the request's headers go unused, while the library sends
            // them with the request.
            Url = request.Url;
        }

        public void LoadHtml(string html)
        {
            // The markup is dropped, while the library shows the given HTML.
            Url = "about:blank";
        }
    }

    public class Request
    {
        public Request(string url)
        {
            Url = url;
        }

        public string Url { get; }

        public System.Collections.Specialized.NameValueCollection Headers { get; } = new System.Collections.Specialized.NameValueCollection();
    }

    public enum KeyCode
    {
        F5 = 0x74,
    }

    public class Shortcut
    {
        /// <summary>
        /// All arguments are dropped, while the library's shortcut binds the key combination to the
        /// command id.
        /// </summary>
        public Shortcut(int commandId, KeyCode key, bool control, bool alt, bool shift)
        {
        }
    }

    /// <summary>
    /// User commands get ids above the browser's own.
    /// </summary>
    public static class CommandIds
    {
        private const int FirstUserCommand = 0x10000;
        private static int lastUserCommand = FirstUserCommand - 1;

        public static int RegisterUserCommand(string name)
        {
            return ++lastUserCommand;
        }

        public static bool IsUserCommand(int commandId)
        {
            return commandId >= FirstUserCommand && commandId <= lastUserCommand;
        }
    }

    public class MenuItem
    {
        public MenuItem(string text, int commandId)
        {
        }
    }

    public class Menu
    {
        public System.Collections.Generic.List<MenuItem> Items { get; } = new System.Collections.Generic.List<MenuItem>();
    }
}
