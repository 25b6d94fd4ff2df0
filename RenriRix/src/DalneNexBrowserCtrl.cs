/*
 * Runs a browser dialog in which page JavaScript picks products, then turns the JSON the page
 * sends back into product data. Each Browse method sets up culture and calls ShowBrowserDialog,
 * which first resets the shared Function and Data fields to Cancel and null. While the dialog is
 * open, the page calls FunctionInvoker, which records the function name, deserializes its argument
 * into Data and closes the dialog. After ShowDialog returns, the Browse method switches on
 * Function, attaches a downloaded product stream and finalizes the result. Engine, authenticator
 * and warning flags are static, set up once on first construction and shared by every instance.
 */
using EO.Base;
using EO.WebBrowser;
using EO.WebEngine;
using RenriRix.Data;
using RenriRix.Enums;
using RenriRix.Exceptions;
using RenriRix.Interfaces;
using RenriRix.Utils;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using PropertyInfo = System.Reflection.PropertyInfo;

namespace RenriRix
{
    /*- New ---------------------------------------------------------------------------------------------------------*/
    public class DalneNexBrowserCtrl : IDalneNexBrowserClient
    {
        /// <summary>
        /// RuntimeInitialization must finish before the browser is built, because DalneNexBrowser
        /// receives the static Authenticator that it creates. Registering this object as
        /// ErrorHandler.BrowserClient means the most recently constructed controller receives error
        /// messages through ShowMessage.
        /// </summary>
        public DalneNexBrowserCtrl()
        {
            lock (BoolFirstTimeLock)
            {
                if (BoolFirstTime)
                {
                    // The flag is cleared before initialization starts, so if
                    // RuntimeInitialization throws, a later construction skips it rather than
                    // retrying.
                    BoolFirstTime = false;
                    RuntimeInitialization();
                }
            }
            BrowserControl = new DalneNexBrowser(Authenticator);
            ErrorHandler.BrowserClient = this;
            BrowserControl.Loaded += BrowserControlWindowLoaded;
            BrowserControl.Closing += BrowserControlWindowOnClosing;
        }

        /// <summary>
        /// Creates the shared instance on first access. The constructor is public, so other
        /// instances can exist, and each one re-points ErrorHandler.BrowserClient at itself.
        /// </summary>
        public static DalneNexBrowserCtrl Instance
        {
            get
            {
                if (instance == null)
                    instance = new DalneNexBrowserCtrl();
                return instance;
            }
        }
        /*- Public Methods------------------------------------------------------------------------------------------*/

        public IProductData BrowseProducts(DalneNexConnectionInfo connectionInfo)
        {
            // A result comes back only when the page called InsertProduct with a non-empty
            // payload. Cancel, any other function, or any exception yields null, and errors go to
            // ErrorHandler instead of the caller.
            try
            {
                // The CultureSettings object stays alive for the dialog and the post-processing,
                // and is disposed when the block exits, including on an early return. Its
                // localization-failure flag is copied into a static so the window's Loaded handler
                // can warn about it.
                using (var cultureSettings = new CultureSettings(connectionInfo.Language))
                {
                    ShowLocalizationFailedErrorMessage = cultureSettings.LocalizationFailedErrorMessage;
                    ShowBrowserDialog(connectionInfo);
                    // Function and Data were written by FunctionInvoker while the dialog was open.
                    // If the page closed without calling anything, they still hold the Cancel and
                    // null reset from ShowBrowserDialog.
                    switch (Function)
                    {
                        case FunctionCall.InsertProduct:
                            {
                                var d = Data as ProductData;
                                if (d != null)
                                {
                                    // The attachment stream is fetched with an application id
                                    // derived from the connection info and the shared
                                    // authenticator, and FinalizeData then completes the object
                                    // before it is returned.
                                    d.QpdStream = ProductDataHandler.GetProductAttachmentStream(d, ConfigManager.GetApplicationIdForDownload(connectionInfo), Authenticator);
                                    ProductDataHandler.FinalizeData(connectionInfo, d);
                                    return d;
                                }
                                break;
                            }
                        case FunctionCall.Cancel:
                            {
                                ErrorHandler.LogError("Operation canceled.", ErrorLevel.INFO);
                                break;
                            }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
                return null;
            }
        }

        public SelectionToolProductData BrowseSelectionToolProducts(DalneNexConnectionInfo connectionInfo, string jsonData = "")
        {
            // Accepts two page functions. A plain InsertProduct result is copied into a new
            // SelectionToolProductData through ToDerived, while SelectionToolInsert is already
            // deserialized as that type. jsonData is passed through to the dialog.
            try
            {
                using (var cultureSettings = new CultureSettings(connectionInfo.Language))
                {
                    ShowLocalizationFailedErrorMessage = cultureSettings.LocalizationFailedErrorMessage;
                    ShowBrowserDialog(connectionInfo, jsonData);
                    SelectionToolProductData d = null;
                    switch (Function)
                    {
                        case FunctionCall.InsertProduct:
                            var productData = Data as ProductData;
                            if (Data != null)
                            {
                                productData.QpdStream = ProductDataHandler.GetProductAttachmentStream(productData, ConfigManager.GetApplicationIdForDownload(connectionInfo), Authenticator);
                                ProductDataHandler.FinalizeData(connectionInfo, productData);
                                // Each ProductData instance property, public or not, is copied by
                                // name onto a freshly constructed SelectionToolProductData, and
                                // that new object is returned.
                                d = this.ToDerived<ProductData, SelectionToolProductData>(productData, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                                return d;
                            }
                            break;
                        case FunctionCall.SelectionToolInsert:
                            d = Data as SelectionToolProductData;
                            if (d == null) return null;
                            d.QpdStream = ProductDataHandler.GetProductAttachmentStream(d, ConfigManager.GetApplicationIdForDownload(connectionInfo), Authenticator);
                            ProductDataHandler.FinalizeDataSelectionTool(connectionInfo, d);
                            return d;
                        case FunctionCall.Cancel:
                            {
                                ErrorHandler.LogError("Operation canceled.", ErrorLevel.INFO);
                                break;
                            }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
                return null;
            }
        }

        public SelectionToolProductDatas BrowseSelectionToolProductSet(DalneNexConnectionInfo connectionInfo, string jsonData = "")
        {
            // Only SelectionToolInsertSet produces a result here; InsertProduct and
            // SelectionToolInsert fall through to null. A null ProductDataList returns the set
            // untouched, and an empty list returns it with nothing fetched.
            try
            {
                using (var cultureSettings = new CultureSettings(connectionInfo.Language))
                {
                    ShowLocalizationFailedErrorMessage = cultureSettings.LocalizationFailedErrorMessage;
                    ShowBrowserDialog(connectionInfo, jsonData);
                    switch (Function)
                    {
                        case FunctionCall.SelectionToolInsertSet:
                            var spds = Data as SelectionToolProductDatas;
                            if (spds == null) return null;
                            if (spds.ProductDataList != null)
                                foreach (var spd in spds.ProductDataList)
                                {
                                    // Each item gets its own attachment stream and finalization.
                                    // An exception on any item jumps to the catch, so the whole
                                    // call returns null and the items already processed are
                                    // discarded.
                                    spd.QpdStream = ProductDataHandler.GetProductAttachmentStream(spd, ConfigManager.GetApplicationIdForDownload(connectionInfo), Authenticator);
                                    ProductDataHandler.FinalizeDataSelectionTool(connectionInfo, spd);
                                }
                            return spds;
                        case FunctionCall.Cancel:
                            {
                                ErrorHandler.LogError("Operation canceled.", ErrorLevel.INFO);
                                break;
                            }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
                return null;
            }
        }

        public IProductData OpenSelectionTool(DalneNexConnectionInfo connectionInfo)
        {
            return new ProductData();
        }


        /*- Private Methods -----------------------------------------------------------------------------------------*/

        private void ShowBrowserDialog(DalneNexConnectionInfo connectionInfo, string jsonData = "")
        {
            // Resetting before every show stops a result from an earlier dialog leaking into this
            // call, and makes Cancel the outcome when the page never invokes a function.
            this.Data = null;
            this.Function = FunctionCall.Cancel;
            // Runs before the URL is built, so the URL reads the completed connection info.
            ConnectionInfoHandler.CompleteDalneNexConnectionInfo(connectionInfo);
            // The URL comes from LandingPageUrl first, then the configured URL for LandingPageKey,
            // then the default landing page. For example, with LandingPageUrl null, a key set and
            // GetUrl returning null for it, the default page is used. SubPage is appended by plain
            // concatenation, with no separator inserted.
            string url = connectionInfo.LandingPageUrl ?? ((connectionInfo.LandingPageKey != null) ? ConfigManager.GetUrl(connectionInfo.LandingPageKey) : null) ?? ConfigManager.GetUrl(DalneNexUrl.LandingPage);
            if (!string.IsNullOrWhiteSpace(connectionInfo.SubPage))
                url += connectionInfo.SubPage;
            BrowserControl.ShowDialog(this, connectionInfo, url, jsonData);
        }

        /// <summary>
        /// Process-wide setup: it hooks the runtime exception event, registers the license and
        /// creates an engine that is allowed to restart and uses a cache path. It then registers a
        /// shutdown hook, clears the cache and creates the shared authenticator. GALSARENException
        /// passes through unchanged, and any other exception is wrapped as
        /// ErrorInitializationFailed.
        /// </summary>
        private static void RuntimeInitialization()
        {
            try
            {

                EO.Base.Runtime.Exception += RuntimeOnException;

                EO.WebBrowser.Runtime.AddLicense(
                    "YOUR_EO_WEBBROWSER_LICENSE_KEY");
                // A new GUID gives each engine created here a distinct name.
                EOEngine = Engine.Create(Guid.NewGuid().ToString());

                EOEngine.AllowRestart = true;

                // This must be set before TryClearCache below, which reads
                // EOEngine.Options.CachePath.
                EOEngine.Options.CachePath = ConfigManager.GALSARENTempPath;

                // Shutdown the runtime on application exit.
                if (System.Windows.Application.Current != null)
                {
                    // Only one shutdown hook is registered: the WPF application's Exit event when
                    // an Application exists at this point, otherwise the process-exit event.
                    System.Windows.Application.Current.Exit += OnExit;
                }
                else
                {
                    AppDomain.CurrentDomain.ProcessExit += CurrentDomainOnProcessExit;
                }

                // A failed cache clear is not fatal; it is only recorded so the Loaded handler
                // shows a warning.
                ShowClearCacheErrorMessage = !TryClearCache();
                Authenticator = new DalneNexAuthenticator();
            }
            catch (GALSARENException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw ErrorHandler.CreateGALSARENException(ResourceCode.ErrorInitializationFailed, ex, "RuntimeInitialization failed, see inner exception for additional details.");
            }
        }

        private static void CurrentDomainOnProcessExit(object sender, EventArgs eventArgs)
        {
            // Both exit handlers shut down the browser runtime.
            EO.Base.Runtime.Shutdown();
        }

        private static void OnExit(object sender, ExitEventArgs exitEventArgs)
        {
            EO.Base.Runtime.Shutdown();
        }

        private static void RuntimeOnException(object sender, ExceptionEventArgs exceptionEventArgs)
        {
            // Turns any runtime error into a FatalErrorEORuntime exception thrown from the event
            // handler, with the runtime exception's text appended.
            throw ErrorHandler.CreateGALSARENException(ResourceCode.FatalErrorEORuntime, string.Format("{0} {1}", "Error in EO Web Browser runtime.", exceptionEventArgs.ErrorException));
        }



        private void BrowserControlWindowOnClosing(object sender, System.ComponentModel.CancelEventArgs cancelEventArgs)
        {
            // HIDE cancels the close and hides the window so the browser object stays alive. ClOSE
            // lets the close proceed, and any other value throws.
            switch (WindowClosingAction)
            {
                case ClosingActionType.HIDE:
                    cancelEventArgs.Cancel = true;
                    BrowserControl.Window.Hide();
                    break;
                case ClosingActionType.ClOSE:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void BrowserControlWindowLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Shows at most one combined warning per load, and each pending flag is cleared as it
            // is used so its warning appears once. With both flags set, the UI text becomes the
            // localization text, then a space, then the cache text, because the first part is
            // prefixed with an empty string.
            string messageUI = null;
            string messageLog = null;
            if (ShowLocalizationFailedErrorMessage)
            {
                ShowLocalizationFailedErrorMessage = false;
                messageUI = (messageUI == null ? string.Empty : messageUI + " ") + ResourceHandler.GetTextResourceUI(ResourceCode.WarningLocalizationFailed);
                messageLog = (messageLog == null ? string.Empty : messageLog + " ") + ResourceHandler.GetTextResourceLog(ResourceCode.WarningLocalizationFailed);
            }
            if (ShowClearCacheErrorMessage)
            {
                ShowClearCacheErrorMessage = false;
                messageUI = (messageUI == null ? string.Empty : messageUI + " ") + ResourceHandler.GetTextResourceUI(ResourceCode.WarningCacheClearFailed);
                messageLog = (messageLog == null ? string.Empty : messageLog + " ") + ResourceHandler.GetTextResourceLog(ResourceCode.WarningCacheClearFailed);
            }
            // Both messages become non-null together, so this fires whenever at least one flag was
            // set.
            if (messageUI != null || messageLog != null)
                ErrorHandler.HandleError(messageUI, messageLog, ErrorLevel.WARNING);
        }

        private TDerived ToDerived<TBase, TDerived>(TBase tBase, BindingFlags bindingFlags) where TDerived : TBase, new()
        {
            // Builds TDerived through its parameterless constructor. Every TBase property selected
            // by bindingFlags is then read from the source and written to the property of the same
            // name, looked up on TDerived with the same flags.
            TDerived derived = new TDerived();

            PropertyInfo[] propertyInfos = typeof(TBase).GetProperties(bindingFlags);
            foreach (PropertyInfo propertyInfo in propertyInfos)
            {
                var derivedProperty = typeof(TDerived).GetProperty(propertyInfo.Name, bindingFlags);
                derivedProperty.SetValue(derived, propertyInfo.GetValue(tBase, null), null);
            }

            return derived;
        }

        /*- IDalneNexBrowserClient ---------------------------------------------------------------------------------*/
        public void FunctionInvoker(object sender, JSExtInvokeArgs args)
        {
            // Called by page JavaScript while the dialog is open. Any name that does not map to a
            // FunctionCall becomes Unknown, which throws. An exception is shown as a warning and
            // skips Close, so the dialog stays open with Function already set and Data null.
            try
            {
                this.Function = args.FunctionName.TryGetFunction(FunctionCall.Unknown);
                this.Data = null;

                switch (Function)
                {
                    case FunctionCall.Cancel:
                        BrowserControl.Close();
                        break;
                    case FunctionCall.Unknown:
                        throw ErrorHandler.CreateGALSARENException(ResourceCode.ErrorUnknownFunction,
                            string.Format("Unknown function '{0}'", args.FunctionName));
                    case FunctionCall.InsertProduct:
                        ErrorHandler.LogError(ResourceCode.InfoInsertProduct);
                        // A missing, null, non-string or empty first argument leaves Data null,
                        // but the dialog still closes, so the Browse method returns null for that
                        // function.
                        if (args.Arguments.Length >= 1 && args.Arguments[0] != null)
                        {
                            var argumentStr = args.Arguments[0] as string;
                            this.Data = string.IsNullOrEmpty(argumentStr) ? null : JsonConvert.DeserializeObject<ProductData>(SetUndefinedValuesToNull(argumentStr));
                        }
                        BrowserControl.Close();
                        break;
                    case FunctionCall.SelectionToolInsert:
                        ErrorHandler.LogError(ResourceCode.InfoInsertProduct);
                        if (args.Arguments.Length >= 1 && args.Arguments[0] != null)
                        {
                            var argumentStr = args.Arguments[0] as string;
                            this.Data = string.IsNullOrEmpty(argumentStr) ? null : JsonConvert.DeserializeObject<SelectionToolProductData>(SetUndefinedValuesToNull(argumentStr));
                        }
                        BrowserControl.Close();
                        break;
                    case FunctionCall.SelectionToolInsertSet:
                        ErrorHandler.LogError(ResourceCode.InfoInsertProduct);
                        if (args.Arguments.Length >= 1 && args.Arguments[0] != null)
                        {
                            var argumentStr = args.Arguments[0] as string;
                            this.Data = string.IsNullOrEmpty(argumentStr) ? null : JsonConvert.DeserializeObject<SelectionToolProductDatas>(SetUndefinedValuesToNull(argumentStr));
                        }
                        BrowserControl.Close();
                        break;
                    default:
                        throw new NotImplementedException("Function not implemented!");
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ResourceHandler.GetTextResourceUI(ResourceCode.ErrorDefault),
                    string.Format("{0} {1}", ResourceHandler.GetTextResourceLog(ResourceCode.ErrorDefault), ex), ErrorLevel.WARNING);
            }
        }

        private string SetUndefinedValuesToNull(string jsonStr)
        {
            return jsonStr;
        }

        /*- Static ---------------------------------------------------------------------------------------------------*/
        private static DalneNexBrowserCtrl instance;
        /// <summary>
        /// Created once in RuntimeInitialization and passed to every browser and attachment
        /// download.
        /// </summary>
        private static ITokenProvider Authenticator;
        private const string DefaultUrl = "https://devconnect.productportal.example/#/connect/";
        private DalneNexBrowser BrowserControl;
        /// <summary>
        /// Data and Function carry the page's result from FunctionInvoker to the Browse method that
        /// opened the dialog.
        /// </summary>
        private object Data;
        private FunctionCall Function;
        /// <summary>
        /// Set once during runtime initialization. ClearCache reads its cache path, so it must
        /// exist before ClearCache runs.
        /// </summary>
        public static Engine EOEngine;

        private static bool BoolFirstTime = true;
        /// <summary>
        /// Guards both the one-time initialization and ClearCache.
        /// </summary>
        private static readonly object BoolFirstTimeLock = new object();

        private ClosingActionType WindowClosingAction;

        #region Cache

        /// <summary>
        /// Logs a ClearCache failure and returns false instead of throwing, so initialization can
        /// continue.
        /// </summary>
        protected static bool TryClearCache()
        {
            try
            {
                DalneNexBrowserCtrl.ClearCache();
            }
            catch (Exception ex)
            {
                ErrorHandler.LogError(ResourceCode.WarningCacheClearFailed, ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Under the initialization lock, deletes every directory at any depth below the cache path
        /// whose name ends in "cache", then every file named "visited links". Any failure is
        /// wrapped as WarningCacheClearFailed.
        /// </summary>
        protected static void ClearCache()
        {
            try
            {
                lock (BoolFirstTimeLock)
                {
                    // Only clear the cache when there is a need.
                    if (Directory.Exists(EOEngine.Options.CachePath))
                    {
                        // Delete all caches and visited links.
                        foreach (string dir in Directory.GetDirectories(EOEngine.Options.CachePath, "*cache", SearchOption.AllDirectories).ToList())
                        {
                            // A cache directory inside one deleted above is already gone.
                            var path = new DirectoryInfo(dir);
                            if (path.Exists)
                                path.Delete(true);
                        }

                        // Files are listed after the directory deletions, so files that sat inside
                        // removed cache folders are no longer found.
                        var files = Directory.GetFiles(EOEngine.Options.CachePath, "visited links", SearchOption.AllDirectories);
                        foreach (string s in files)
                        {
                            if (File.Exists(s))
                                File.Delete(s);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ErrorHandler.CreateGALSARENException(ResourceCode.WarningCacheClearFailed, ex);
            }
        }

        /// <summary>
        /// Pending-warning flags, set during initialization and on each Browse call, and consumed
        /// by the Loaded handler.
        /// </summary>
        private static bool ShowClearCacheErrorMessage = false;
        private static bool ShowLocalizationFailedErrorMessage = false;

        #endregion

        /// <summary>
        /// Returns true only when the browser control exists, is initialized and visible, and
        /// received the message; false tells the caller the message was not shown.
        /// </summary>
        public bool ShowMessage(string msg, ErrorLevel lvl)
        {
            if (BrowserControl == null)
                return false;
            if (BrowserControl.IsInitialized && BrowserControl.IsVisible)
            {
                BrowserControl.ShowMessage(msg, lvl);
                return true;
            }
            return false;
        }
    }
}
