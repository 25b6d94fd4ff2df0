using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using RenriRix.Enums;
using RenriRix.Interfaces;

namespace RenriRix
{
    /// <summary>
    /// Signs the user in at the portal's token address of the settings file, and returns the token
    /// the portal hands out; each call gets a new one.
    /// </summary>
    public class DalneNexAuthenticator : ITokenProvider
    {
        public string GetToken()
        {
            using (WebClient client = new WebClient())
            {
                byte[] token = client.UploadValues(ConfigManager.GetUrl(DalneNexUrl.Token), new NameValueCollection { { "user", Environment.UserName } });
                return Encoding.UTF8.GetString(token);
            }
        }
    }
}
