/*
 * Sends usage events to a telemetry service, each carrying a snapshot of operating system and
 * registry details plus fields of its own. The constructor reads the server name from the
 * registry, parses it into the Server enum and initializes the static MagiTelemetryClient with it,
 * and Dispose closes that client. Every Send method calls GetBasicData, which reads the
 * environment and registry anew. It copies the result into an anonymous object together with the
 * event-specific values and passes it to SendEvent under a fixed event name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MagiTelemetry.Lib;
using MagiTelemetry.Lib.Classes;

namespace RaltaNor
{
    /// <summary>
    /// Basic class containing information that needs to be sent to all events
    /// </summary>
    public class TelemetryBasicData
    {
        /// <summary>
        /// Holds only major.minor, e.g. a version of 10.0.19045 gives "10.0"; OSVersion keeps the
        /// full version string.
        /// </summary>
        public string OS { get; set; }
        public string OSVersion { get; set; }
        /// <summary>
        /// Stored as text, so it is "True" or "False" rather than a bool.
        /// </summary>
        public string OSIs64bit { get; set; }

        public bool IsMagiCADInstalled { get; set; }
        public bool DoesMagiCADSupportDalneNex { get; set; }

        /// <summary>
        /// The Server enum value rendered by name, or as a number if the parsed value has no named
        /// member.
        /// </summary>
        public string TelemetryServer { get; set; }
        public string ApplicationVersion { get; set; }
        public string UILanguage { get; set; }
        public string RSSFrom { get; set; }
    }

    /// <summary>
    /// Class to use for sending telemetry events
    /// </summary>
    public class Telemetry : IDisposable
    {
        /// <summary>
        /// Set once in the constructor and reused by every event through GetBasicData.
        /// </summary>
        private MagiTelemetry.Lib.Server TelemetryServer { get; set; }
        /// <summary>
        /// The initializer runs before the constructor body, so Registry is ready when the
        /// constructor reads TelemetryServer from it.
        /// </summary>
        private MagiRegistry Registry { get; set; } = new MagiRegistry();

        public Telemetry()
        {
            MagiTelemetry.Lib.Server server = default(MagiTelemetry.Lib.Server);

            // Enum.TryParse is case-sensitive here and also accepts numeric strings. On null or
            // unparsable input it leaves server at default(Server), the value 0, and the failure
            // is silently ignored.
            Enum.TryParse<Server>(Registry.TelemetryServer, out server);

            TelemetryServer = server;

            // Telemetry is enabled unconditionally: the enabler is built from a literal true, not
            // from any registry setting.
            MagiTelemetryClient.Initialize("FF8B3459-E708-4357-94A9-1A1C8F426AF7", TelemetryServer, MagiTelemetryEnabler.FromBoolean(true));
        }

        /// <summary>
        /// Builds a fresh object on every call, so a registry change between two events is
        /// reflected in the later one.
        /// </summary>
        private TelemetryBasicData GetBasicData()
        {
            return new TelemetryBasicData()
            {
                OS = string.Format("{0}.{1}", Environment.OSVersion.Version.Major, Environment.OSVersion.Version.Minor),
                OSVersion = string.Format("{0}", Environment.OSVersion.VersionString),
                OSIs64bit = string.Format("{0}", Environment.Is64BitOperatingSystem),
                IsMagiCADInstalled = Registry.IsMagiCADInstalled,
                DoesMagiCADSupportDalneNex = Registry.MagiCADSupportsDalneNex,
                TelemetryServer = TelemetryServer.ToString(),
                ApplicationVersion = Registry.InstalledVersion.ToString(),
                UILanguage = Registry.ActiveUILanguageDescription,
                RSSFrom = Registry.RSSFeedRegion
            };
        }

        /// <summary>
        /// Each Tags flag is true when any tag equals its label ignoring case. For example, ["bim",
        /// "Revit"] sets only TagsBIM, because "Revit" alone matches no label and "MagiCAD for
        /// Revit" must match as a whole string. tags must not be null, since Any throws
        /// ArgumentNullException.
        /// </summary>
        public void SendNewsClickedEvent(string url, List<string> tags)
        {
            var data = GetBasicData();
            // The basic fields are copied one by one so the event carries them as top-level
            // properties next to its own fields.
            var eventData = new
            {
                OS = data.OS,
                OSVersion = data.OSVersion,
                OSIs64bit = data.OSIs64bit,
                IsMagiCADInstalled = data.IsMagiCADInstalled,
                DoesMagiCADSupportDalneNex = data.DoesMagiCADSupportDalneNex,

                TelemetryServer = data.TelemetryServer,
                ApplicationVersion = data.ApplicationVersion,
                UILanguage = data.UILanguage,
                RSSFrom = data.RSSFrom,

                LinkOpened = url,
                Tags3DModel = tags.Any(t => string.Compare(t, "3D Model", true) == 0),
                TagsBIM = tags.Any(t => string.Compare(t, "BIM", true) == 0),
                TagsMEP = tags.Any(t => string.Compare(t, "MEP", true) == 0),
                TagsAutoCAD = tags.Any(t => string.Compare(t, "AutoCAD", true) == 0),
                TagsDalneNex = tags.Any(t => string.Compare(t, "DalneNex", true) == 0),
                TagsMagiCad = tags.Any(t => string.Compare(t, "MagiCad", true) == 0),
                TagsHVAC = tags.Any(t => string.Compare(t, "HVAC", true) == 0),
                TagsMagicadForAutocad = tags.Any(t => string.Compare(t, "MagiCAD for AutoCAD", true) == 0),
                TagsMagicadForRevit = tags.Any(t => string.Compare(t, "MagiCAD for Revit", true) == 0)
            };
            MagiTelemetryClient.SendEvent("NewsClickedEvent", eventData);
        }

        /// <summary>
        /// Same basic fields as the other events, plus the clicked URL and the page it was clicked
        /// from, sent as "AdClickedEvent".
        /// </summary>
        public void SendAdEvent(string url, string fromPage)
        {
            var data = GetBasicData();
            var eventData = new
            {
                OS = data.OS,
                OSVersion = data.OSVersion,
                OSIs64bit = data.OSIs64bit,
                IsMagiCADInstalled = data.IsMagiCADInstalled,
                DoesMagiCADSupportDalneNex = data.DoesMagiCADSupportDalneNex,

                ApplicationVersion = data.ApplicationVersion,
                TelemetryServer = data.TelemetryServer,
                UILanguage = data.UILanguage,
                RSSFrom = data.RSSFrom,

                FromPage = fromPage,
                Url = url
            };

            MagiTelemetryClient.SendEvent("AdClickedEvent", eventData);
        }

        /// <summary>
        /// Differs from SendDalneNexPageOpenedEvent only in the event name passed to SendEvent.
        /// </summary>
        public void SendMagiCADPageOpenedEvent(string fromPage)
        {
            var data = GetBasicData();
            var eventData = new
            {
                OS = data.OS,
                OSVersion = data.OSVersion,
                OSIs64bit = data.OSIs64bit,
                IsMagiCADInstalled = data.IsMagiCADInstalled,
                DoesMagiCADSupportDalneNex = data.DoesMagiCADSupportDalneNex,

                TelemetryServer = data.TelemetryServer,
                ApplicationVersion = data.ApplicationVersion,
                UILanguage = data.UILanguage,
                RSSFrom = data.RSSFrom,

                FromPage = fromPage
            };
            MagiTelemetryClient.SendEvent("MagiCADPageOpenedEvent", eventData);
        }

        public void SendDalneNexPageOpenedEvent(string fromPage)
        {
            var data = GetBasicData();
            var eventData = new
            {
                OS = data.OS,
                OSVersion = data.OSVersion,
                OSIs64bit = data.OSIs64bit,
                IsMagiCADInstalled = data.IsMagiCADInstalled,
                DoesMagiCADSupportDalneNex = data.DoesMagiCADSupportDalneNex,

                TelemetryServer = data.TelemetryServer,
                ApplicationVersion = data.ApplicationVersion,
                UILanguage = data.UILanguage,
                RSSFrom = data.RSSFrom,

                FromPage = fromPage
            };

            MagiTelemetryClient.SendEvent("DalneNexPageOpenedEvent", eventData);
        }

        /// <summary>
        /// The event name is "DalneNexUpdateEvent", and url is sent as DownloadUri.
        /// </summary>
        public void SendUpdateDalneNexEvent(bool updateStarted, string url)
        {
            var data = GetBasicData();
            var eventData = new
            {
                OS = data.OS,
                OSVersion = data.OSVersion,
                OSIs64bit = data.OSIs64bit,
                IsMagiCADInstalled = data.IsMagiCADInstalled,
                DoesMagiCADSupportDalneNex = data.DoesMagiCADSupportDalneNex,

                TelemetryServer = data.TelemetryServer,
                ApplicationVersion = data.ApplicationVersion,
                UILanguage = data.UILanguage,
                RSSFrom = data.RSSFrom,

                UpdateStarted = updateStarted,
                DownloadUri = url
            };

            MagiTelemetryClient.SendEvent("DalneNexUpdateEvent", eventData);
        }

        /// <summary>
        /// Every argument is copied into the event as given, with no null-to-empty substitution,
        /// and the event is named "DalneNexDownloadEvent".
        /// </summary>
        public void SendDownloadEvent(bool downloadSuccessful, string downloadErrorDescription, 
            bool installedWithCADPlugin, string manufacturer, string productCode, string familyProductCode,
            string platform, string platformType, string platformVersion, long downloadTimeMS,
            string fileName, bool fileAlreadyExists)
        {
            var data = GetBasicData();
            var eventData = new
            {
                OS = data.OS,
                OSVersion = data.OSVersion,
                OSIs64bit = data.OSIs64bit,
                IsMagiCADInstalled = data.IsMagiCADInstalled,
                DoesMagiCADSupportDalneNex = data.DoesMagiCADSupportDalneNex,

                TelemetryServer = data.TelemetryServer,
                ApplicationVersion = data.ApplicationVersion,
                UILanguage = data.UILanguage,
                RSSFrom = data.RSSFrom,

                DownloadSuccessful = downloadSuccessful,
                DownloadErrorDescription = downloadErrorDescription,
                InstalledWithCADPlugin = installedWithCADPlugin,
                Manufacturer = manufacturer,
                ProductCode = productCode,
                FamilyProductCode = familyProductCode,
                Platform = platform,
                PlatformType = platformType,
                PlatformVersion = platformVersion,
                DownloadTimeMS = downloadTimeMS,
                FileName = fileName,
                FileAlreadyExists = fileAlreadyExists
            };

            MagiTelemetryClient.SendEvent("DalneNexDownloadEvent", eventData);
        }

        /// <summary>
        /// TelemetryServer, UILanguage and RSSFrom come from the parameters rather than from
        /// GetBasicData. ApplicationVersion is not sent at all, and OldVersion carries the version
        /// instead.
        /// </summary>
        public void SendUninstallEvent(string clientID, string browser, long elapsedTimeMS,
           Version oldVersion, bool unInstallationSuccessful, string unInstallationErrorMessage, string telemetryServer, string uiLanguage, string rssFrom)
        {
            // Still reads the full basic data, including InstalledVersion, even though only the
            // operating system and MagiCAD fields are used below.
            var data = GetBasicData();
            var eventData = new
            {
                OS = data.OS,
                OSVersion = data.OSVersion,
                OSIs64bit = data.OSIs64bit,
                IsMagiCADInstalled = data.IsMagiCADInstalled,
                DoesMagiCADSupportDalneNex = data.DoesMagiCADSupportDalneNex,

                TelemetryServer = telemetryServer,
                UILanguage = uiLanguage,
                RSSFrom = rssFrom,

                ClientID = clientID ?? "",
                Browser = browser ?? "",
                ElapsedTimeMS = elapsedTimeMS,
                OldVersion = oldVersion,
                UnInstallationSuccessful = unInstallationSuccessful,
                UnInstallationErrorMessage = unInstallationErrorMessage ?? ""
            };

            MagiTelemetryClient.SendEvent("DalneNexUninstallEvent", eventData);
        }

        /// <summary>
        /// Unlike the other events, ApplicationVersion is omitted here and the versions travel as
        /// OldVersion and NewVersion. The null string arguments ClientID, Browser,
        /// InstallationErrorMessage and FromUri are sent as "".
        /// </summary>
        public void SendInstallEvent(bool reinstalling, string clientID, string browser, 
            bool installationSuccessful, string installationErrorMessage, long elapsedTimeMS, 
            Version oldVersion, Version newVersion, string fromUri)
        {            
            var data = GetBasicData();
            var eventData = new
            {
                OS = data.OS,
                OSVersion = data.OSVersion,
                OSIs64bit = data.OSIs64bit,
                IsMagiCADInstalled = data.IsMagiCADInstalled,
                DoesMagiCADSupportDalneNex = data.DoesMagiCADSupportDalneNex,

                TelemetryServer = data.TelemetryServer,                
                UILanguage = data.UILanguage,
                RSSFrom = data.RSSFrom,

                ClientID = clientID ?? "",
                Browser = browser ?? "",
                ElapsedTimeMS = elapsedTimeMS,
                OldVersion = oldVersion,
                Reinstalling = reinstalling,

                InstallationSuccessful = installationSuccessful,
                InstallationErrorMessage = installationErrorMessage ?? "",

                NewVersion = newVersion,
                FromUri = fromUri ?? ""
            };

            MagiTelemetryClient.SendEvent("DalneNexInstallEvent", eventData);
        }

        /// <summary>
        /// Closes the client through a static call, so the close is not tied to this instance's own
        /// state.
        /// </summary>
        public void Dispose()
        {
            MagiTelemetryClient.Close();
        }
    }
}
