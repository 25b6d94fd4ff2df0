/*
 * Asks the user whether to send an error report and posts the report as JSON to the URI stored in
 * MagiRegistry. The prompt dialog keeps reopening until the user chooses OK or Cancel. Choosing
 * Ignore shows the report details and then returns to the prompt.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Windows.Forms;

namespace RaltaNor
{
    public static class MagiErrorHandler
    {
        public static void ShowErrorReportOptions(MagiErrorReport report)
        {
            string errorUri = new MagiRegistry().ErrorReportURI;
            // If the stored URI is not a well-formed absolute URI, the method returns before any
            // dialog is shown.
            if (!Uri.IsWellFormedUriString(errorUri, UriKind.Absolute))
                return;

            DialogResult currentResult = DialogResult.None;
            // Any result other than OK or Cancel, such as Ignore, leads back to the prompt.
            while (currentResult != DialogResult.Cancel && currentResult != DialogResult.OK)
            {
                currentResult = new ErrorReportDlg().ShowDialog();
                switch (currentResult)
                {
                    case DialogResult.Ignore:
                        new ErrorDetailDlg(report).ShowDialog();
                        break;
                    case DialogResult.OK:
                        SendErrorReport(report, errorUri);
                        break;
                }
            }
        }

        /// <summary>
        /// An empty errorUri means the URI is read from the registry; ShowErrorReportOptions passes
        /// its already checked URI instead.
        /// </summary>
        public static void SendErrorReport(MagiErrorReport report, string errorUri = "")
        {
            if (string.IsNullOrEmpty(errorUri))
                errorUri = new MagiRegistry().ErrorReportURI;
            if (!Uri.IsWellFormedUriString(errorUri, UriKind.Absolute))
                return;

            try
            {
                var theContent = new StringContent(JsonConvert.SerializeObject(report), Encoding.UTF8, "application/json");
                var client = new HttpClient();
                // The post is not awaited, so the method returns before the request finishes, and
                // the catch only sees exceptions raised synchronously.
                client.PostAsync(errorUri, theContent)
                    .ContinueWith(t =>
                    {
                        var status = t.Status;
                    });
            }
            catch (Exception)
            {
                // Ignore
            }
        }
    }
}
