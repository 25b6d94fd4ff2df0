using System.Globalization;
using RenriRix.Data;

namespace RenriRix
{
    public static class ConnectionInfoHandler
    {
        /// <summary>
        /// Fills in what the page's URL needs and the caller left empty: the version of this
        /// library, sent as ControllerVersion, and the language of the user's UI.
        /// </summary>
        public static void CompleteDalneNexConnectionInfo(DalneNexConnectionInfo connectionInfo)
        {
            connectionInfo.ControllerVersion = typeof(ConnectionInfoHandler).Assembly.GetName().Version.ToString();
            if (string.IsNullOrWhiteSpace(connectionInfo.Language))
                connectionInfo.Language = CultureInfo.CurrentUICulture.Name;
        }
    }
}
