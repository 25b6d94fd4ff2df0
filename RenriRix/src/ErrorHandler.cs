using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using RenriRix.Enums;
using RenriRix.Exceptions;
using RenriRix.Interfaces;

namespace RenriRix
{
    /// <summary>
    /// HandleError reports to the user and logs; LogError only logs. Neither throws, since both
    /// are called from catch blocks and browser events. The user sees a message in the browser's
    /// info strip while the window is shown, else in a message box.
    /// </summary>
    public static class ErrorHandler
    {
        /// <summary>
        /// The browser whose window shows the messages; set when it is made.
        /// </summary>
        public static IDalneNexBrowserClient BrowserClient { get; set; }

        /// <summary>
        /// A GALSARENException is reported with its own code; any other error as ErrorDefault.
        /// </summary>
        public static void HandleError(Exception ex)
        {
            ResourceCode code = (ex as GALSARENException)?.Code ?? ResourceCode.ErrorDefault;
            HandleError(ResourceHandler.GetTextResourceUI(code), string.Format("{0} {1}", ResourceHandler.GetTextResourceLog(code), ex), code.ToErrorLevel());
        }

        public static void HandleError(ResourceCode code)
        {
            HandleError(ResourceHandler.GetTextResourceUI(code), ResourceHandler.GetTextResourceLog(code), code.ToErrorLevel());
        }

        public static void HandleError(string messageUI, string messageLog, ErrorLevel level)
        {
            LogError(messageLog, level);
            try
            {
                if (BrowserClient == null || !BrowserClient.ShowMessage(messageUI, level))
                    ShowMessageBox(messageUI, level);
            }
            catch (Exception ex)
            {
                LogError("Showing a message failed. " + ex, ErrorLevel.WARNING);
            }
        }

        public static GALSARENException CreateGALSARENException(ResourceCode code, string details)
        {
            return new GALSARENException(code, details, null);
        }

        public static GALSARENException CreateGALSARENException(ResourceCode code, Exception innerException, string details = null)
        {
            return new GALSARENException(code, details, innerException);
        }

        public static void LogError(string message, ErrorLevel level)
        {
            Trace.WriteLine(message, level.ToString());
        }

        public static void LogError(ResourceCode code, Exception ex = null)
        {
            LogError(ex == null ? ResourceHandler.GetTextResourceLog(code) : string.Format("{0} {1}", ResourceHandler.GetTextResourceLog(code), ex), code.ToErrorLevel());
        }

        // Kept apart, so that only this method needs WPF.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowMessageBox(string message, ErrorLevel level)
        {
            MessageBoxImage image = level == ErrorLevel.INFO ? MessageBoxImage.Information : level == ErrorLevel.WARNING ? MessageBoxImage.Warning : MessageBoxImage.Error;
            MessageBox.Show(message, "DalneNex", MessageBoxButton.OK, image);
        }
    }
}
