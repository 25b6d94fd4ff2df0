// Stand-in for the event arguments of EO.WebBrowser.WebView (EO.WebBrowser library). The view of
// the stand-in raises no event, so nothing fills them.
using System;

namespace EO.WebBrowser
{
    public class JSExtInvokeArgs : EventArgs
    {
        public string FunctionName { get; set; }
        public object[] Arguments { get; set; }
    }

    public enum NavigationType
    {
        Other,
        BackForward,
    }

    public class BeforeNavigateEventArgs : EventArgs
    {
        public NavigationType NavigationType { get; set; }
        public string NewUrl { get; set; }
        public bool Cancel { get; set; }
    }

    public class NewWindowEventArgs : EventArgs
    {
        public string TargetUrl { get; set; }
        public bool Accepted { get; set; }
    }

    public class CommandEventArgs : EventArgs
    {
        public int CommandId { get; set; }
        public bool Handled { get; set; }
    }

    public class BeforeContextMenuEventArgs : EventArgs
    {
        public Menu Menu { get; } = new Menu();
    }

    public class LoadCompletedEventArgs : EventArgs
    {
    }

    public class LoadFailedEventArgs : EventArgs
    {
        public string ErrorMessage { get; set; }
        public bool ShouldShowError { get; set; } = true;

        public void UseDefaultMessage()
        {
        }
    }

    public enum ConsoleMessageType
    {
        Log,
    }

    public enum ConsoleMessageSeverity
    {
        Info,
        Warning,
        Error,
    }

    public enum ConsoleMessageSource
    {
        JavaScript,
        Other,
    }

    public class ConsoleMessageEventArgs : EventArgs
    {
        public ConsoleMessageType Type { get; set; }
        public ConsoleMessageSeverity Severity { get; set; }
        public ConsoleMessageSource Source { get; set; }
        public int LineNumber { get; set; }
        public string Message { get; set; }
    }

    public class CertificateErrorEventArgs : EventArgs
    {
        public string Url { get; set; }
    }
}
