/*
 * Shows a web application inside a modal Metro window built on the EO WebBrowser control, passing
 * the caller's connection data to the page as a Base64 path segment. ShowDialog builds and loads
 * the request, wires the client's JavaScript invoke handler for the life of the dialog, and clears
 * the page once the dialog closes. Navigation handlers keep the view on allowed hosts and hand
 * every other address and every new-window request to the system browser. A reload command
 * rebuilds the address through UpdateTokenIfRequired, which shares the IsBelviLixUser flag set in
 * ShowDialog and the lastTokenUsed field. Load failures, console output and certificate errors are
 * routed to ErrorHandler, and ShowMessage shows status text in a popup along the bottom of the
 * window.
 */
namespace RenriRix
{
    #region Usings

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Media;
    using EO.WebBrowser;
    using RenriRix.Data;
    using RenriRix.Enums;
    using RenriRix.Extensions;
    using RenriRix.Interfaces;
    using RenriRix.Utils;
    using MahApps.Metro.Controls;
    using Microsoft.Win32;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    #endregion

    public partial class DalneNexBrowser : MetroWindow
    {
        /// <summary>
        /// Supplies fresh tokens, both in ShowDialog and when a reload finds the token unchanged.
        /// </summary>
        protected ITokenProvider Authenticator;

        /// <summary>
        /// Token seen on the previous reload; starts as null and is only written by
        /// UpdateTokenIfRequired.
        /// </summary>
        private string lastTokenUsed;

        /// <summary>
        /// Backing field for CustomCommandCodesDictionary, created on first access.
        /// </summary>
        private Dictionary<CustomCommand, int> CustomCommandCodesDictionary_m;

        /// <summary>
        /// Serializes concurrent ShowMessage calls so one message is fully applied before the next
        /// begins.
        /// </summary>
        private readonly object lockShowMessage = new object();

        public DalneNexBrowser(ITokenProvider authenticator)
        {
            InitializeComponent();
            // The engine is shared through DalneNexBrowserCtrl, so settings made on it here affect
            // every view using that engine.
            EOControl.WebView.Engine = DalneNexBrowserCtrl.EOEngine;
            // Kept for token requests made while the dialog is open.
            Authenticator = authenticator;
            EOControl.WebView.Engine.AllowRestart = true;
            EOControl.AllowDrop = false;
            EOControl.WebView.AllowDropLoad = false;
            // Handlers are attached once for the window's lifetime; only the JSExtInvoke handler
            // is attached per ShowDialog call.
            EOControl.WebView.NewWindow += WebViewOnNewWindow;
            EOControl.WebView.BeforeNavigate += WebViewOnBeforeNavigate;
            EOControl.WebView.UrlChanged += WebViewOnUrlChanged;
            EOControl.WebView.Command += WebViewOnCommand;
            EOControl.WebView.BeforeContextMenu += WebViewOnBeforeContextMenu;
            EOControl.WebView.LoadCompleted += WebViewOnLoadCompleted;
            EOControl.WebView.LoadFailed += WebViewOnLoadFailed;
            EOControl.WebView.ConsoleMessage += WebViewOnConsoleMessage;
            EOControl.WebView.CertificateError += WebViewOnCertificateError;
            // OnInitialized turns on window transitions when WPF raises Initialized.
            Initialized += OnInitialized;
            AddCustomCommands();
            // Shortcut command 102 matches the id of the single context-menu item, so the menu
            // entry and the key share one command.
            CreateShortcuts();
            // Sizing runs before the window is shown, so the CenterScreen placement uses the final
            // size.
            SetWndSize();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        /// <summary>
        /// Current address of the web view, read live on each access.
        /// </summary>
        protected string Url
        {
            get { return EOControl.WebView.Url; }
        }

        /// <summary>
        /// Set on each ShowDialog call; when false, UpdateTokenIfRequired returns addresses
        /// unchanged.
        /// </summary>
        protected bool IsBelviLixUser { get; set; }

        /// <summary>
        /// Maps registered custom commands to the ids the engine assigned to them.
        /// </summary>
        private Dictionary<CustomCommand, int> CustomCommandCodesDictionary
        {
            get
            {
                if (CustomCommandCodesDictionary_m == null)
                {
                    CustomCommandCodesDictionary_m = new Dictionary<CustomCommand, int>();
                }
                return CustomCommandCodesDictionary_m;
            }
        }

        /// <summary>
        /// Loads the page, then blocks in base.ShowDialog until the window closes. The connection
        /// info gets a fresh token first when IsBelviLixUser holds. Optional JSON is merged into
        /// it: with MergeArrayHandling.Union, arrays are combined without duplicates, while other
        /// properties from the extra JSON replace those of the same name.
        /// </summary>
        public void ShowDialog(IDalneNexBrowserClient clientApp, DalneNexConnectionInfo connInfo, string url, string json = "")
        {
            IsBelviLixUser = connInfo.IsBelviLixUser();
            if (IsBelviLixUser)
            {
                connInfo.Token = Authenticator.GetToken();
            }

            AngularUriBuilder uriBuilder = new AngularUriBuilder(url);
            // Without extra JSON this plain serialization is what gets encoded.
            string connInfoJson = JsonConvert.SerializeObject(connInfo);
            if (!string.IsNullOrWhiteSpace(json))
            {
                JObject connInfoObject = JObject.FromObject(connInfo);
                JObject extraObject = JObject.Parse(json);
                connInfoObject.Merge(extraObject, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Union });
                connInfoJson = JsonConvert.SerializeObject(connInfoObject);
            }

            string encodedInfo = Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes(connInfoJson)));
            string baseUrl = uriBuilder.ToString();
            // The encoded connection data always becomes the last path segment, with exactly one
            // '/' before it; UpdateTokenIfRequired relies on this layout. The Base64 text is
            // escaped, so its '/' and '+' stay inside that segment.
            Request request = new Request(baseUrl + (baseUrl.EndsWith("/") ? encodedInfo : "/" + encodedInfo));
            // The User-Agent carries the controller version, for example "RenriRix 5.2" when
            // ControllerVersion is "5.2".
            request.Headers.Set("User-Agent", string.Format("RenriRix {0}", connInfo.ControllerVersion));
            EOControl.WebView.LoadRequest(request);

            // The handler is attached only while the dialog is shown, so page calls into
            // clientApp.FunctionInvoker are live only during this call.
            JSExtInvokeHandler invokeHandler = new JSExtInvokeHandler(clientApp.FunctionInvoker);
            EOControl.WebView.JSExtInvoke += invokeHandler;
            base.ShowDialog();
            // Runs after the dialog closes, so the page no longer holds the connection data while
            // the shared engine is idle.
            ClearPage();
            EOControl.WebView.JSExtInvoke -= invokeHandler;
        }

        private void OnInitialized(object sender, EventArgs eventArgs)
        {
            WindowTransitionsEnabled = true;
        }

        /// <summary>
        /// Replaces the whole context menu with one Reload entry whose command id is 102.
        /// </summary>
        private void WebViewOnBeforeContextMenu(object sender, BeforeContextMenuEventArgs beforeContextMenuEventArgs)
        {
            beforeContextMenuEventArgs.Menu.Items.Clear();
            beforeContextMenuEventArgs.Menu.Items.Add(new MenuItem(RenriRix.Resources.BrowserReload, 102));
        }

        private void WebViewOnCommand(object sender, CommandEventArgs commandEventArgs)
        {
            // Ids registered through CommandIds.RegisterUserCommand go to WebViewOnCustomCommand;
            // every other id falls through to the switch.
            if (CommandIds.IsUserCommand(commandEventArgs.CommandId))
            {
                WebViewOnCustomCommand(sender, commandEventArgs);
                return;
            }

            switch (commandEventArgs.CommandId)
            {
                case 100:
                case 101:
                case 132:
                    // Marking these ids Handled stops the engine's own action for them.
                    commandEventArgs.Handled = true;
                    break;
                // Command 103 is bound to the F5 shortcut with the extra modifier below; it reloads
                // the page at the address with the token refreshed when required.
                case 103:
                    string url = EOControl.WebView.Url;
                    // On failure the url is null and nothing is navigated; the error is already
                    // logged.
                    if (TryUpdateTokenIfRequired(ref url))
                        EOControl.WebView.Url = url;
                    break;
            }
        }

        /// <summary>
        /// Resolves the engine's id back to a CustomCommand by scanning the dictionary values. If
        /// no entry matches, FirstOrDefault yields the default pair whose key is Unknown, which
        /// throws.
        /// </summary>
        private void WebViewOnCustomCommand(object sender, CommandEventArgs commandEventArgs)
        {
            // Id 0 is ignored before the lookup, so it never reaches the Unknown case.
            if (commandEventArgs.CommandId == 0)
            {
                return;
            }

            KeyValuePair<CustomCommand, int> command = CustomCommandCodesDictionary.FirstOrDefault(kvp => kvp.Value == commandEventArgs.CommandId);
            switch (command.Key)
            {
                case CustomCommand.CopyURL:
                    Clipboard.SetText(Url);
                    commandEventArgs.Handled = true;
                    return;
                case CustomCommand.NavigateToUrlFromClipboard:
                    try
                    {
                        // Assigning Url goes through WebViewOnBeforeNavigate, so a clipboard
                        // address outside the allowed hosts opens in the system browser.
                        EOControl.WebView.Url = new Uri(Clipboard.GetText()).ToString();
                    }
                    catch (Exception)
                    {
                        ShowMessage("Clipboard value is not a valid Url!", ErrorLevel.WARNING);
                    }
                    break;
                case CustomCommand.Unknown:
                    throw new NotSupportedException(string.Format("Command {0} is not listed.", commandEventArgs.CommandId));
                default:
                    throw new NotSupportedException(string.Format("Unhandled command {0}.", command.ToString()));
            }
        }

        private void WebViewOnUrlChanged(object sender, EventArgs eventArgs)
        {
            // Runs on every address change, so connectivity warnings can appear even when loading
            // succeeds.
            CheckAndWarnIfInternetConnectionIsNotWorking();
        }

        private void WebViewOnLoadCompleted(object sender, LoadCompletedEventArgs loadCompletedEventArgs)
        {
        }

        private void WebViewOnLoadFailed(object sender, LoadFailedEventArgs loadFailedEventArgs)
        {
            // The engine's own error display is turned off. A generic load-failed warning is
            // raised only when the connectivity check has not already warned, so the user sees one
            // message.
            loadFailedEventArgs.UseDefaultMessage();
            loadFailedEventArgs.ShouldShowError = false;
            if (!CheckAndWarnIfInternetConnectionIsNotWorking())
            {
                ErrorHandler.HandleError(ErrorHandler.CreateGALSARENException(ResourceCode.WarningPageLoadFailed, loadFailedEventArgs.ErrorMessage));
            }
        }

        private void WebViewOnBeforeNavigate(object sender, BeforeNavigateEventArgs beforeNavigateEventArgs)
        {
            // Back and forward history navigation is always cancelled.
            if (beforeNavigateEventArgs.NavigationType == NavigationType.BackForward)
            {
                beforeNavigateEventArgs.Cancel = true;
                return;
            }

            // about:blank stays in the view; any other address is kept only if IsDalneNexUrl
            // accepts its host.
            if (beforeNavigateEventArgs.NewUrl != "about:blank" && !IsDalneNexUrl(beforeNavigateEventArgs.NewUrl))
            {
                beforeNavigateEventArgs.Cancel = true;
                TryLaunchInDefaultBrowser(beforeNavigateEventArgs.NewUrl);
            }
        }

        private void WebViewOnNewWindow(object sender, NewWindowEventArgs newWindowEventArgs)
        {
            // New windows are never opened inside the application; the target goes to the system
            // browser.
            newWindowEventArgs.Accepted = false;
            TryLaunchInDefaultBrowser(newWindowEventArgs.TargetUrl);
        }

        private void WebViewOnConsoleMessage(object sender, ConsoleMessageEventArgs consoleMessageEventArgs)
        {
            // Logs every console message, with its severity converted by ToErrorLevel to the log
            // level.
            ErrorHandler.LogError(
                string.Format(
                    "{0} Type='{1}' Severity='{2}' Source='{3}' Line='{4}' Message='{5}'",
                    "An error occurred on EO Web Browser context.",
                    consoleMessageEventArgs.Type.ToString(),
                    consoleMessageEventArgs.Severity.ToString(),
                    consoleMessageEventArgs.Source.ToString(),
                    consoleMessageEventArgs.LineNumber.ToString(),
                    consoleMessageEventArgs.Message),
                consoleMessageEventArgs.Severity.ToErrorLevel());
        }

        private void WebViewOnCertificateError(object sender, CertificateErrorEventArgs certificateErrorEventArgs)
        {
            // Only records the failing address; the event arguments are left unchanged.
            ErrorHandler.LogError(string.Format("A certificate error occurred! (Url='{0}')", certificateErrorEventArgs.Url), ErrorLevel.ERROR);
        }

        /// <summary>
        /// Registers each listed command with the engine and stores its id. With the current empty
        /// list nothing is registered and the dictionary stays empty.
        /// </summary>
        private void AddCustomCommands()
        {
            foreach (CustomCommand command in new CustomCommand[] { })
            {
                int commandId = CommandIds.RegisterUserCommand(command.ToString());
                CustomCommandCodesDictionary.Add(command, commandId);
            }
        }

        private void CreateShortcuts()
        {
            // Both shortcuts use F5; 103 differs from 102 only in its last modifier flag.
            EOControl.WebView.Shortcuts = new[]
            {
                new Shortcut(102, KeyCode.F5, true, false, false),
                new Shortcut(103, KeyCode.F5, true, false, true)
            };
        }

        /// <summary>
        /// Wraps UpdateTokenIfRequired so bad input, such as a last segment that is not Base64
        /// JSON, gives false and a null url instead of an exception.
        /// </summary>
        public bool TryUpdateTokenIfRequired(ref string url)
        {
            try
            {
                url = UpdateTokenIfRequired(url);
                return true;
            }
            catch (Exception ex)
            {
                ErrorHandler.LogError("Updating authentication token failed. " + ex.ToString(), ErrorLevel.WARNING);
                url = null;
                return false;
            }
        }

        /// <summary>
        /// Fetches a new token only when the address carries the same token as the previous reload.
        /// Trace: the first reload sees T1 with lastTokenUsed null and records T1, leaving the url
        /// unchanged; the next reload sees T1 again, fetches T2 and rebuilds the url; the one after
        /// that records T2.
        /// </summary>
        public string UpdateTokenIfRequired(string url)
        {
            if (!IsBelviLixUser)
            {
                return url;
            }

            // The token is taken as everything after the last '/', matching how ShowDialog appends
            // the escaped Base64 connection data as the final path segment.
            int tokenStart = url.LastIndexOf('/') + 1;
            // With no '/' in the url, LastIndexOf gives -1, so the start is 0 and the whole string
            // is decoded.
            string encodedInfo = url.Substring(url.LastIndexOf('/') + 1);
            string connInfoJson = Encoding.UTF8.GetString(Convert.FromBase64String(Uri.UnescapeDataString(encodedInfo)));
            DalneNexConnectionInfo connInfo = JsonConvert.DeserializeObject<DalneNexConnectionInfo>(connInfoJson);
            if (connInfo.Token == lastTokenUsed)
            {
                connInfo.Token = Authenticator.GetToken();
                connInfoJson = JsonConvert.SerializeObject(connInfo);
                encodedInfo = Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes(connInfoJson)));
                // Everything up to and including the last '/' is kept, and only the token segment
                // is replaced.
                url = url.Substring(0, tokenStart) + encodedInfo;
            }
            else
            {
                // lastTokenUsed changes only here, so after a refresh it still holds the old token
                // until the next reload records the new one.
                lastTokenUsed = connInfo.Token;
            }
            return url;
        }

        private void ClearPage()
        {
            // Replacing the content with a minimal document drops the loaded page, and the
            // connection data in its address with it.
            EOControl.WebView.LoadHtml("<!DOCTYPE html><HTML></HTML>");
        }

        /// <summary>
        /// Accepts a url whose host is in the configured set, or one that matches the pattern built
        /// below.
        /// </summary>
        private bool IsDalneNexUrl(string url)
        {
            HashSet<string> validHosts = ConfigManager.GetValidUrlHostSet();
            string host = InternetUtils.GetHost(url);
            if (validHosts.Contains(host))
            {
                return true;
            }

            // "com" is always allowed; the other allowed endings are the last labels of configured
            // hosts containing "dalnenex". For valid hosts "a.dalnenex.de" and "b.dalnenex.com",
            // the pattern matches "x.dalnenex.de" or "x.dalnenex.com".
            HashSet<string> topLevelDomains = new HashSet<string>(new[] { "com" });
            foreach (string validHost in validHosts.Where(h => h.Contains("dalnenex")))
            {
                string[] parts = validHost.Split('.');
                topLevelDomains.Add(parts[parts.Length - 1]);
            }

            // The endings are joined into a regex alternation, for example "com|de".
            string domainPattern = string.Join("|", topLevelDomains);
            // Only one letters-only label may come before "dalnenex", so "a.b.dalnenex.com" or
            // "a1.dalnenex.com" does not match.
            return Regex.IsMatch(host, string.Format("^[a-zA-Z]*\\.dalnenex\\.({0})$", domainPattern));
        }

        /// <summary>
        /// Returns true when a warning was raised: first when there is no network connection, else
        /// when DNS cannot resolve the landing page host. Callers use the result to avoid a second
        /// warning.
        /// </summary>
        private bool CheckAndWarnIfInternetConnectionIsNotWorking()
        {
            bool warned = false;
            if (!InternetUtils.HasNetworkConnection())
            {
                ErrorHandler.HandleError(ResourceCode.WarningNoInternet);
                warned = true;
            }
            else if (!InternetUtils.DnsHasHost(InternetUtils.GetHost(ConfigManager.GetUrl(DalneNexUrl.LandingPage))))
            {
                ErrorHandler.HandleError(ResourceCode.WarningDNS);
                warned = true;
            }
            return warned;
        }

        /// <summary>
        /// Opens only absolute http, https or mailto addresses; anything else is logged and
        /// dropped. Launch failures are reported as a warning rather than thrown.
        /// </summary>
        private void TryLaunchInDefaultBrowser(string url)
        {
            try
            {
                Uri uri;
                if (!Uri.TryCreate(url, UriKind.Absolute, out uri)
                    || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeMailto))
                {
                    ErrorHandler.LogError("Refused to open an unsupported url in the default browser.", ErrorLevel.WARNING);
                    return;
                }

                // The informational notice is raised before the launch, so it appears even if the
                // launch then fails.
                ErrorHandler.HandleError(ResourceCode.InfoOpenDefaultBrowser);
                System.Diagnostics.Process process = null;
                // When UseIEBrowser returns true, the address is passed quoted to Internet
                // Explorer; otherwise Process.Start goes through the shell's default handler.
                if (UseIEBrowser())
                {
                    process = System.Diagnostics.Process.Start("IExplore.exe", "\"" + uri.AbsoluteUri + "\"");
                }
                else
                {
                    process = System.Diagnostics.Process.Start(uri.AbsoluteUri);
                }

                // Process.Start can return null when no new process is started, so bringing a
                // window to front is skipped in that case.
                if (process != null)
                {
                    ProcessUtils.BringProcessToFront(process);
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ErrorHandler.CreateGALSARENException(ResourceCode.WarningFailedToOpenDefaultWebBrowser, ex));
            }
        }

        /// <summary>
        /// Reads the user's http handler choice. It returns true when the key or its Progid value
        /// is missing, or when the value equals the fixed id below (case-insensitive), and false
        /// for any other value.
        /// </summary>
        private bool UseIEBrowser()
        {
            bool useIE = true;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\Shell\\Associations\\UrlAssociations\\http\\UserChoice"))
            {
                if (key != null)
                {
                    object progId = key.GetValue("Progid");
                    if (progId != null)
                    {
                        string edgeProgId = "AppXq0fevzme2pys62n3e0fbqa7peapykr8v";
                        if (progId.ToString().ToLower().Equals(edgeProgId.ToLower()))
                        {
                            useIE = true;
                        }
                        else
                        {
                            useIE = false;
                        }
                    }
                }
            }
            return useIE;
        }

        /// <summary>
        /// Caps the window at 1400 by 950 and otherwise leaves a 70-pixel margin. For a 1366 by 768
        /// screen the window becomes 1296 by 698.
        /// </summary>
        private void SetWndSize()
        {
            System.Drawing.Rectangle screen = GetSmallestScreenResolution();
            if (screen.Width <= 1400)
            {
                Width = screen.Width - 70;
            }
            else
            {
                Width = 1400d;
            }

            if (screen.Height <= 950)
            {
                Height = screen.Height - 70;
            }
            else
            {
                Height = 950d;
            }
        }

        /// <summary>
        /// Picks the screen with the smallest width, starting from the first screen; height is not
        /// compared, so the height used comes from that narrowest screen.
        /// </summary>
        private System.Drawing.Rectangle GetSmallestScreenResolution()
        {
            System.Drawing.Rectangle smallest = System.Windows.Forms.Screen.AllScreens[0].Bounds;
            foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
            {
                try
                {
                    if (smallest.Width > screen.Bounds.Width)
                    {
                        smallest = screen.Bounds;
                    }
                }
                catch (Exception)
                {
                    // If reading a screen's bounds throws while comparing, that screen becomes the
                    // current choice.
                    smallest = screen.Bounds;
                }
            }
            return smallest;
        }

        /// <summary>
        /// Safe to call from any thread: Dispatcher.Invoke runs the update synchronously on the UI
        /// thread, under the lock.
        /// </summary>
        public void ShowMessage(string msg, ErrorLevel lvl = ErrorLevel.INFO)
        {
            lock (lockShowMessage)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    switch (lvl)
                    {
                        case ErrorLevel.FATAL:
                            InfoLabel.Background = Brushes.Red;
                            break;
                        case ErrorLevel.ERROR:
                            InfoLabel.Background = Brushes.LightCoral;
                            break;
                        case ErrorLevel.WARNING:
                            InfoLabel.Background = Brushes.Orange;
                            break;
                        case ErrorLevel.INFO:
                            InfoLabel.Background = Brushes.LightBlue;
                            break;
                        default:
                            // Any level outside the four handled ones throws from inside the
                            // dispatched action.
                            throw new ArgumentOutOfRangeException("lvl", lvl, null);
                    }

                    InfoLabel.Content = msg;
                    InfoLabel.Width = Window.ActualWidth;
                    // Places the popup above the bottom edge: a 950-high window with a 30-high
                    // label puts its top at 950 - 30 - 30 = 890.
                    InfoPopup.PlacementRectangle = new Rect(
                        new Point(0d, Window.ActualHeight - 30d - InfoLabel.Height),
                        new Size(Window.ActualWidth, InfoLabel.Height));
                    // The popup opens only while the browser control is visible; otherwise it is
                    // closed.
                    InfoPopup.IsOpen = EOControl.IsVisible;
                }));
            }
        }

        /// <summary>
        /// Identifiers for supported custom commands.
        /// </summary>
        private enum CustomCommand
        {
            /// <summary>
            /// Value 0 makes this the key FirstOrDefault returns for an id missing from the
            /// dictionary.
            /// </summary>
            Unknown,
            CopyURL,
            NavigateToUrlFromClipboard,
        }
    }
}
