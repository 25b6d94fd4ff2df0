using System;
using System.Net;
using System.Net.NetworkInformation;

namespace RenriRix.Utils
{
    public static class InternetUtils
    {
        /// <summary>
        /// The host of an absolute URL in lower case; an empty string for anything else.
        /// </summary>
        public static string GetHost(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri) ? uri.Host.ToLowerInvariant() : string.Empty;
        }

        public static bool HasNetworkConnection()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// Whether the host resolves to an address; false for an empty host or a failed look-up.
        /// </summary>
        public static bool DnsHasHost(string host)
        {
            if (string.IsNullOrEmpty(host))
                return false;
            try
            {
                return Dns.GetHostAddresses(host).Length > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
