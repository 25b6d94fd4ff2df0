using System;
using System.Collections.Generic;

namespace RenriRix.Data
{
    /// <summary>
    /// What the portal page is told about the caller: it goes as JSON, Base64 encoded, into the
    /// page's URL.
    /// </summary>
    public class DalneNexConnectionInfo
    {
        public string Application { get; set; }
        public string AppVersion { get; set; }
        public string PluginVersion { get; set; }
        public string ControllerVersion { get; set; }
        public string Platform { get; set; }
        public string Language { get; set; }
        public string MarketArea { get; set; }
        public string Token { get; set; }
        public bool CreateFamilyDatabase { get; set; }
        public bool CreateSizeDatabase { get; set; }
        public PresentationUnits VentilationUnits { get; set; }
        public PresentationUnits PipingUnits { get; set; }
        public RadiatorPresentationUnits RadiatorUnits { get; set; }
        public List<string> ManufacturerFilter { get; set; }

        /// <summary>
        /// The page to open; when null, LandingPageKey names a page of the settings file.
        /// </summary>
        public string LandingPageUrl { get; set; }
        public string LandingPageKey { get; set; }
        public string SubPage { get; set; }

        /// <summary>
        /// A BelviLix user is one who comes through the MagiCAD application; the page gets a fresh
        /// token for such users.
        /// </summary>
        public bool IsBelviLixUser()
        {
            return string.Equals(Application, "magicad", StringComparison.OrdinalIgnoreCase);
        }
    }
}
