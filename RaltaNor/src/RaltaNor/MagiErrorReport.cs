/*
 * Gathers the fields of an error report, reading most values from MagiRegistry or Environment at
 * the moment each property is read. The caller sets only Browser and ErrorDescription.
 * GetTableView lists every readable property by its DisplayName.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;

namespace RaltaNor
{
    public class MagiErrorReport
    {
        [DisplayName("Client ID")]
        public string ClientID { get { return new MagiRegistry().ClientID; } }
        [DisplayName("Windows Version")]
        public string WindowsVersion { get { return Environment.OSVersion.ToString(); } }
        [DisplayName("Browser")]
        public string Browser { get; set; }
        [DisplayName("Installed with browser")]
        public string InstalledWithBrowser { get { return new MagiRegistry().InstalledWithBrowser; } }
        [DisplayName("DalneNex for Windows version")]
        public string DalneNexManager_Version { get { return new MagiRegistry().InstalledVersion.ToString(); } }
        [DisplayName("Error technical details")]
        public string ErrorDescription { get; set; }

        /// <summary>
        /// Builds one line per readable property in the form "Display name:\tvalue" followed by
        /// Environment.NewLine, with null values written as empty text; the order follows
        /// GetProperties.
        /// </summary>
        public string GetTableView()
        {
            var sb = new StringBuilder();
            foreach (var property in this.GetType().GetProperties())
            {
                if (property.CanRead)
                    sb.Append(String.Format("{0}:\t{1}{2}", GetPropertyDisplayName(property), property.GetValue(this, null)?.ToString() ?? "", Environment.NewLine));
            }
            return sb.ToString();
        }

        private static string GetPropertyDisplayName(PropertyInfo info)
        {
            // Single() throws unless the property carries exactly one DisplayName attribute, so
            // each readable property added here needs one.
            var attrib = info.GetCustomAttributes(typeof(DisplayNameAttribute), true).Cast<DisplayNameAttribute>().Single();
            return attrib.DisplayName;
        }
    }
}
