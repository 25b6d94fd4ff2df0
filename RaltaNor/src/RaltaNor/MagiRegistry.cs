/*
 * Wraps the Windows registry values the application keeps under a per-user key, plus read-only
 * lookups of related installs under the local machine hive. The constructor opens or creates the
 * per-user keys and opens the machine keys. Most properties then read or write one named value on
 * each access, with no caching, so each get reflects the registry at that moment. Plugin records
 * live as GUID-named subkeys of InstalledPlugins, RSS feeds as values of RSSFeeds, and the URL
 * protocol handler under the user's Software\Classes\magicad tree. Language settings map between
 * an enum, stored names, display descriptions and culture names. An optional monitor raises
 * LanguageChanged when values under the main key change.
 */
using System;
using System.Reflection;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Threading;
using System.Globalization;
using RegistryUtils;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace RaltaNor
{
	public class MagiRegistry
	{
        /// <summary>
        /// Writable per-user key that holds most settings. The properties built on it dereference
        /// it without a null check, so they throw once Remove has set it to null.
        /// </summary>
        RegistryKey MainKey { get; set; }
        /// <summary>
        /// Opened read-only from the local machine hive. It is null when the key is absent, which
        /// is why the readers of this key go through ?.
        /// </summary>
        RegistryKey MagiCADKey { get; set; }
        /// <summary>
        /// Also read-only and possibly null. MagiCADRevitVersionKeys guards it with ?. before it
        /// opens any subkeys.
        /// </summary>
        RegistryKey MagiCADRevitKey { get; set; }
        /// <summary>
        /// Parent of MainKey. DebugModeIsOn reads its DebugMode value directly.
        /// </summary>
        RegistryKey WelvidorKey { get; set; }

        public MagiRegistry()
		{
            // CreateSubKey opens the key if it exists or creates it if not, so the first run gets
            // usable writable keys at both levels.
            WelvidorKey = Registry.CurrentUser.CreateSubKey(@"Software\Welvidor Oy");
            MainKey = WelvidorKey.CreateSubKey(@"DalneNex for Windows");
            if (MainKey == null)
            {
                throw new Exception("Registry can not be accessed");
            }
            // OpenSubKey without the writable flag returns read-only handles and gives null for
            // absent keys rather than throwing, so construction succeeds where these keys don't
            // exist.
            MagiCADKey = Registry.LocalMachine.OpenSubKey(@"Software\Welvidor Oy\MagiCAD");
            MagiCADRevitKey = Registry.LocalMachine.OpenSubKey(@"Software\Welvidor Oy\MagiCAD-RS");
        }

        #region Monitoring
        /// <summary>
        /// Non-null only between SetMonitoring(true) and SetMonitoring(false).
        /// </summary>
        RegistryMonitor LanguageSettingMonitor { get; set; }

        public event EventHandler
            LanguageChanged;
 
        /// <summary>
        /// Copying the delegate to a local keeps the null check and the call on the same list, even
        /// if the last subscriber detaches in between. The EventArgs argument is always null, so
        /// handlers must not read it.
        /// </summary>
        protected virtual void OnLanguageChanged()
        {
            var handler = LanguageChanged;
            if (handler != null)
                handler(this, null);
        }

        public void SetMonitoring ( bool monitoringIsOn = true )
        {
            if ( monitoringIsOn )
            {
                // Watches the same path that MainKey points to.
                LanguageSettingMonitor = new RegistryMonitor ( RegistryHive.CurrentUser, @"Software\Welvidor Oy\DalneNex for Windows" );
                LanguageSettingMonitor.RegChangeNotifyFilter = RegChangeNotifyFilter.Value;
                // The handler does not look at which value changed. Writing any setting under the
                // main key, for example InstallationPath, therefore also raises LanguageChanged.
                LanguageSettingMonitor.RegChanged += new EventHandler ( delegate ( object s, EventArgs e )
                    {
                        OnLanguageChanged();
                    } );

                LanguageSettingMonitor.Start();
            }
            else
            {
                // Assumes a monitor was started, so call with false only after a call with true.
                LanguageSettingMonitor.Stop();
                LanguageSettingMonitor = null;
            }
        }
        #endregion

        #region Installation
        /// <summary>
        /// Static and read-only, so it can test for the key without creating it, as the constructor
        /// would.
        /// </summary>
        public static bool DalneNexKeyExists ()
        {
            return Registry.CurrentUser.OpenSubKey ( @"Software\Welvidor Oy\DalneNex for Windows" ) != null;
        }

        /// <summary>
        /// Resets installation values, then paths, then removes the protocol tree. The URIs are
        /// cleared only on request, so by default a reset keeps the server endpoints.
        /// </summary>
        public void Clear(bool clearURIs = false)
		{
            ClearInstallation();
            ClearPaths();
            ClearProtocolExtension();
            if (clearURIs)
            {
                ClearURIs();
            }
		}

		public void Remove()
        {
            // Remove key
            Registry.CurrentUser.DeleteSubKeyTree( @"Software\Welvidor Oy\DalneNex for Windows", false );
            if (UninstallerSpecified)
            {
                // Name is the full key path ending in the entry's subkey name; splitting on
                // backslashes and taking the last segment gives the name to delete. Passing false
                // means a missing entry doesn't throw.
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + UninstallerMainKey.Name.Split('\\').Last(), false);
            }
            
            ClearProtocolExtension();
            
            // Clear logged into iexplore web browser - would open application without a warning
            if (IEProtocolExecuteKey != null)
            {
                // The IEProtocolExecuteKey getter creates the subkey when it is absent, so this
                // check passes and DeleteSubKey finds "magicad". CreateSubKey opens the parent
                // writable, which DeleteSubKey needs.
                Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\ProtocolExecute").DeleteSubKey("magicad");
            }

            // Set to null to ensure the key is not being used
            MainKey = null;
		}

		public void ClearPaths()
		{
			// The chained assignment runs right to left, and each setter writes "".
			// UninstallBatFilePath and LocalServerShortcut are not in the chain and keep their
			// values.
			InstallationPath = ProductDataPath = LocalServerPath = SystemTrayPath = UninstallerFullPath = UninstallerPath = "";
		}

        // Server and SystemTray
		public string InstallationPath
		{
			// When the value is missing, the default "" is returned. When the stored value is not
			// a string, `as string` yields null, so callers of these string properties can see
			// null as well as "".
			get {return MainKey.GetValue("InstallationPath", "") as string;}
			set {MainKey.SetValue("InstallationPath", value);}
		}

        public string ProductDataPath
        {
            get { return MainKey.GetValue("ProductDataPath", "") as string; }
            set { MainKey.SetValue("ProductDataPath", value); }
        }

        // Server
		public string UninstallerFullPath
		{
			get {return MainKey.GetValue("UninstallerFullPath", "") as string;}
			set {MainKey.SetValue("UninstallerFullPath", value);}
		}

        public string UninstallerPath
        {
			get {return MainKey.GetValue("UninstallerPath", "") as string;}
			set {MainKey.SetValue("UninstallerPath", value);}
        }
             
        public string UninstallBatFilePath
        {
            get { return MainKey.GetValue ("UninstallBatFilePath","") as string;}
            set { MainKey.SetValue("UninstallBatFilePath", value); }
        }

        public string UninstallerParameters
        {
            get {return MainKey.GetValue("UninstallerParameters", "") as string;}
            set {MainKey.SetValue("UninstallerParameters", value);}
        }

		public string LocalServerPath
		{
			get {return MainKey.GetValue("LocalServerPath", "") as string;}
			set {MainKey.SetValue ("LocalServerPath", value);}
		}

        // System Tray

        public string SystemTrayPath
		{
			get {return MainKey.GetValue("SystemTrayPath", "") as string;}
			set {MainKey.SetValue ("SystemTrayPath", value);}
		}

        public string LocalServerShortcut
        {
            get { return MainKey.GetValue("LocalServerShortcut", "") as string; }
            set { MainKey.SetValue("LocalServerShortcut", value); }
        }

        public void ClearInstallation()
        {
            // SetValue stores the Version through ToString, here "0.0". The getter's "1.0" default
            // applies only when the value is absent: a cleared install reads 0.0, a never-written
            // one reads 1.0.
            InstalledVersion = new Version("0.0");
            InstallationStatus = new MCInstallInfo { succeeded = false, errorDescription = "" };
            InstalledWithBrowser = "";
			ClientID = "";
            InstallInfoRead = false;

        }
        
        public Version InstalledVersion
        {
            // new Version throws for text that isn't a version string, so CurrentVersion must hold
            // something like "5.4".
            get {return new Version(MainKey.GetValue("CurrentVersion", "1.0") as string); }
            set { MainKey.SetValue("CurrentVersion", value); }
        }

        public MCInstallInfo InstallationStatus
        {
            get {
				// Success is derived only from the stored text: missing or empty means succeeded.
				// A status set with succeeded false and an empty errorDescription writes "" and
				// reads back as succeeded true.
				string ErrorDescription = ( MainKey.GetValue ( "CurrentVersionInstallationError", "" ) as string );
                return new MCInstallInfo
                {
                    succeeded = string.IsNullOrEmpty(ErrorDescription),
                    errorDescription = ErrorDescription ?? ""
                };
                }
            // A successful status stores "" whatever errorDescription holds.
            set {MainKey.SetValue("CurrentVersionInstallationError", value.succeeded ? "" : value.errorDescription); }
        }

		public int LocalServerStartCount
		{
			// The unboxing cast needs a DWORD value. The setter's int argument is stored as DWORD,
			// and the default is 0 when the value is absent.
			get {return (int)MainKey.GetValue("LocalServerStartCount", 0); }
			set {MainKey.SetValue ("LocalServerStartCount", value); }
		}

        public string InstalledWithBrowser
        {
            get {return MainKey.GetValue("InstalledWithBrowser", "") as string; }
            set {MainKey.SetValue("InstalledWithBrowser", value); }
        }

		public string ClientID // used for telemetry
		{
			get {return MainKey.GetValue("clientID", "") as string; }
			set {MainKey.SetValue("clientID", value); }
		}

        public bool InstallInfoRead
        {
            // Stored as DWORD 1 or 0. Any DWORD other than 1 reads as false.
            get { return (int)MainKey.GetValue("InstallInfoRead", 0) == 1; }
            set { MainKey.SetValue("InstallInfoRead", value ? 1 : 0); }
        }

        public RegistryKey InstalledPlatformPluginsKey
        {
            get
            {
                // Opens or creates the subkey on every access and returns a new handle each time.
                return MainKey.CreateSubKey("InstalledPlugins");
            }
        }

        public Dictionary<SupportedPluginPlatform, Version> CurrentPluginVersions
        {
            get
            {
                Dictionary<SupportedPluginPlatform, Version> pluginVersions = new Dictionary<SupportedPluginPlatform,Version>();
                // Value names are platform enum names, parsed case-sensitively. Names that don't
                // parse are skipped, such as the InfoAvailable value that PluginInfoAvailable
                // keeps in this same key.
                foreach (string platformName in InstalledPlatformPluginsKey.GetValueNames())
                {
                    SupportedPluginPlatform platform = SupportedPluginPlatform.Autocad;
                    if (Enum.TryParse(platformName, out platform))
                    {
                        // Each value must be version text as the setter writes it, for example
                        // "2.1".
                        pluginVersions[platform] = new Version(InstalledPlatformPluginsKey.GetValue(platformName) as string);
                    }
                }
                return pluginVersions;
            }
            set
            {
                // Deletes every value in the key, including InfoAvailable. When both are written,
                // set PluginInfoAvailable after this.
                foreach (string platformName in InstalledPlatformPluginsKey.GetValueNames())
                {
                    InstalledPlatformPluginsKey.DeleteValue(platformName);
                }
                foreach (KeyValuePair<SupportedPluginPlatform, Version> platformPluginVersion in value)
                {
                    InstalledPlatformPluginsKey.SetValue(platformPluginVersion.Key.ToString(), platformPluginVersion.Value.ToString());
                }
            }
        }

        public bool PluginInfoAvailable
        {
            // Lives in the plugins key rather than MainKey, as a DWORD 1 or 0.
            get { return (int)InstalledPlatformPluginsKey.GetValue ("InfoAvailable", 0) == 1; }
            set { InstalledPlatformPluginsKey.SetValue ( "InfoAvailable", value ? 1 : 0 );  }
        }

        /// <summary>
        /// Returns true when no version is recorded for the platform, or when the given version is
        /// at least the recorded one. Recorded 2.1 and given 2.1 gives true; given 2.0 gives false.
        /// Each CurrentPluginVersions access rereads the registry.
        /// </summary>
        public bool IsPluginNew ( SupportedPluginPlatform platform, Version pluginVersion )
        {
            if ( !CurrentPluginVersions.ContainsKey ( platform ) )
            {
                return true;
            }
            return pluginVersion.CompareTo(CurrentPluginVersions[platform]) >= 0;
        }

        public Dictionary <string, CADPluginInstallationInfo> InstalledPlatformPlugins
        {
            get
            {
                // Only subkeys, meaning GUID-named plugin records, are listed; values in the key
                // are ignored. Each record is read twice, once for the filter and once to build
                // the entry.
                return InstalledPlatformPluginsKey.GetSubKeyNames()
                    .Where(p => GetInstalledPlatformPlugin(p) != null)
                    .ToDictionary(k => k, k => GetInstalledPlatformPlugin(k));
            }
        }

        public void ClearPlatformPlugins()
        {
            // DeleteSubKey without the tree variant works for these records because
            // SetInstalledPlatformPlugin gives them values only, no child keys.
            foreach (string guid in InstalledPlatformPluginsKey.GetSubKeyNames())
            {
                InstalledPlatformPluginsKey.DeleteSubKey(guid);
            }
        }

        /// <summary>
        /// Removes platform plugin from the list by the plugin GUID
        /// </summary>
        /// <param name="GUID"></param>
        public void RemovePlatformPlugin(string GUID)
        {
            // DeleteSubKey throws for a missing subkey by default, hence the existence check
            // first.
            if (InstalledPlatformPluginKey(GUID, false) != null)
            {
                InstalledPlatformPluginsKey.DeleteSubKey(GUID);
            }
        }

        public RegistryKey InstalledPlatformPluginKey(String GUID, bool create = false)
        {
            // With create false, an unknown GUID gives null. Otherwise CreateSubKey opens the
            // existing record writable or makes a new one. The name match uses LINQ Contains,
            // which compares exactly.
            if (!create && !InstalledPlatformPluginsKey.GetSubKeyNames().Contains(GUID))
            {
                return null;
            }
            return InstalledPlatformPluginsKey.CreateSubKey(GUID);
        }

        public CADPluginInstallationInfo GetInstalledPlatformPlugin(String GUID)
        {
            RegistryKey platformPluginKey = InstalledPlatformPluginKey(GUID);
            if (platformPluginKey != null)
            {
                SupportedPluginPlatform platform = SupportedPluginPlatform.Autocad;
                // ignoreCase is true, so "autocad" would match Autocad. The TryParse result is not
                // checked.
                Enum.TryParse((platformPluginKey.GetValue("PlatformType", "") as string),true, out platform);
                
                // The record must hold parsable PluginVersion text, since new Version is built
                // from it. ToBeRemoved is true only for the string "1".
                return new CADPluginInstallationInfo
                {
                    PluginModuleFullPath = platformPluginKey.GetValue("InstallPath1", "") as string,
                    PluginConfFileFullPath = platformPluginKey.GetValue("InstallPath2", "") as string,
                    PlatformType = platform,
                    PlatformVersion = platformPluginKey.GetValue("PlatformVersion", "") as string,
                    PluginVersion = new Version(platformPluginKey.GetValue("PluginVersion", "") as string),
                    ToBeRemoved = ((platformPluginKey.GetValue("ToBeRemoved", "0") as string) == "1")
                };
            }
            return null;
        }

        public void SetInstalledPlatformPlugin(CADPluginInstallationInfo info, String GUID = "")
        {
            // An empty GUID gets a fresh random one; the method returns nothing, so that caller
            // cannot learn it. A GUID that already exists has its values overwritten in place.
            if (GUID == string.Empty)
            {
                GUID = Guid.NewGuid ().ToString ();
            }

            RegistryKey pluginKey = InstalledPlatformPluginKey(GUID, true );
            pluginKey.SetValue("InstallPath1", info.PluginModuleFullPath);
            pluginKey.SetValue("InstallPath2", info.PluginConfFileFullPath);
            pluginKey.SetValue("PlatformType", info.PlatformType.ToString ());
            pluginKey.SetValue("PlatformVersion", info.PlatformVersion);
            pluginKey.SetValue("PluginVersion", info.PluginVersion.ToString ());
            // Booleans are stored as the strings "1" or "0", which is what
            // GetInstalledPlatformPlugin compares against.
            pluginKey.SetValue("ToBeRemoved", info.ToBeRemoved ? "1" : "0");
        }

        // Used with Revit so that commands from multiple Revit sessions could be separated
        // Inserts can come from local introsites
		public string RevitInsertCommandClientId
		{
			get { return MainKey.GetValue("RevitInsertCommandClientId","") as string; }
			set { MainKey.SetValue("RevitInsertCommandClientId", value); }
		}

        #region Uninstaller
        RegistryKey UninstallerMainKey
        {
            get
            {
                var Uninstallkey = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\");
                // Scans every subkey of the user's Uninstall key for a DisplayName starting with
                // "DalneNex for Windows" and takes the first in enumeration order. The ?.
                // operators let subkeys that vanish or lack DisplayName simply not match.
                var Uninstaller = Uninstallkey.GetSubKeyNames().Where(u => ((string)Uninstallkey.OpenSubKey(u)?.GetValue("DisplayName"))?.StartsWith("DalneNex for Windows") ?? false).FirstOrDefault();
                if (Uninstaller == null)
                {
                    return null;
                }
                // Opened writable so the setters below can write. The scan repeats on every access
                // to any property built on this.
                return Uninstallkey.OpenSubKey(Uninstaller, true);
            }
        }

        public Boolean UninstallerSpecified
        {
            get
            {
                return UninstallerMainKey != null;
            }
        }

        public string UninstallString
        {
            // Returns null when no entry exists, so these uninstaller properties throw then. Check
            // UninstallerSpecified first.
            get { return UninstallerMainKey.GetValue("UninstallString", "") as string; }
            set { UninstallerMainKey.SetValue("UninstallString", value); }
        }

        public string UninstallerDisplayIcon
        {
            get { return UninstallerMainKey.GetValue("DisplayIcon", "") as string; }
            set { UninstallerMainKey.SetValue("DisplayIcon", value); }
        }

		public Boolean UninstallerNoModify
		{
			// NoModify and NoRepair are DWORD flags of a Windows uninstall entry; 1 hides the
			// corresponding option in the installed programs list.
			get { return ( int )UninstallerMainKey.GetValue("NoModify",0) == 1; }
			set { UninstallerMainKey.SetValue("NoModify", value ? 1 : 0 );}
		}

		public Boolean UninstallerNoRepair
		{
			get { return ( int )UninstallerMainKey.GetValue("NoRepair",0) == 1; }
			set { UninstallerMainKey.SetValue("NoRepair", value ? 1 : 0 );}
		}
		#endregion

		public void ClearURIs()
		{
			// Assigns right to left, writing "" to both values.
			ErrorReportURI = UpdateAppURI = "";
		}

		public string ErrorReportURI
		{
			get {return MainKey.GetValue("ErrorReportURI","") as string;}
			set {MainKey.SetValue("ErrorReportURI", value);}
		}

		public string UpdateAppURI
		{
			get {return MainKey.GetValue("UpdateAppURI","") as string;}
			set {MainKey.SetValue("UpdateAppURI", value);}
		}

        public string UninstallAppURI
        {
            get 
            {
                UriBuilder uninstallB = new UriBuilder(UpdateAppURI);
                uninstallB.Query = uninstallB.Query != null && uninstallB.Query.Length > 1 ? uninstallB.Query.Substring(1) +"&Uninstall=1" : "Uninstall=1"; 
                return uninstallB.Uri.ToString(); 
            }
        }

        public string CheckRequiredVersionURI
        {
            get { return MainKey.GetValue ("CheckRequiredVersionURI", "") as string; }
            set { MainKey.SetValue("CheckRequiredVersionURI", value); }
        }

        public string TelemetryServer
        {
            // "Production" when nothing is stored.
            get { return MainKey.GetValue("TelemetryServer", "Production") as string; }
            set { MainKey.SetValue("TelemetryServer", value); }
        }

		#endregion

		#region Settings

		// SystemTray settings
        //  Shown in start up

        public bool IsTraySettingsDefined
        {
            // Stored as the string "1" or "0", unlike the DWORD flags. A DWORD written here would
            // make `as string` null and read as false.
            get { return MainKey.GetValue("IsTraySettingsDefined", "0") as string == "1" ; }
            set { MainKey.SetValue("IsTraySettingsDefined", value ? "1" : "0"); }
        }

		public bool StartTrayInStartup
		{
            // Stored under the name ShowSystemTray; when absent it defaults to "1", so the tray
            // starts unless turned off.
            get { return MainKey.GetValue("ShowSystemTray", "1") as string == "1"; }
            set { MainKey.SetValue("ShowSystemTray", value ? "1" : "0"); }
		}

        public int SystemTrayInfoIntervalSeconds
        {
            // Default 3600 seconds is one hour. DWORD required.
            get { return (int)MainKey.GetValue("SystemTrayInfoIntervalSeconds", 3600); }
            set { MainKey.SetValue("SystemTrayInfoIntervalSeconds", value); }
        }

        // User language
        // From Tray: ActiveUILanguage
        // From the Server: MagiCADUILanguage

        private static Dictionary<UILanguageEnum, string> Language2RSSDefaults = new Dictionary<UILanguageEnum, string>
        {
            { UILanguageEnum.English, "Europe (in English)" },
            { UILanguageEnum.Chinese, "China" },
            { UILanguageEnum.French, "France" },
            { UILanguageEnum.German, "Germany" },
            { UILanguageEnum.Russian, "Russia" }
        };

        /// <summary>
        /// The numbers are what MagiCADUILanguage compares the InterfaceLng DWORD against through
        /// UILanguageFromInt, so a member's number must match the value found there.
        /// </summary>
        public enum UILanguageEnum
        {
            English = 1512,
            German = 1513,
            French = 1515,
            Russian = 1528,
            Chinese = 1539,
        }

        public UILanguageEnum ActiveUILanguage
        {
            // Stored as the member name, for example "German". Unparsable text falls back to
            // English.
            get { return UILanguageFromString( MainKey.GetValue( "ActiveUILanguage", "English" ) as string ); }
            set 
            {
                MainKey.SetValue("ActiveUILanguage", value.ToString()); 
                // Changes only the calling thread's UI culture, for example German gives "de".
                // Formatting culture and other threads stay as they are until SetCulture runs.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo ( LanguageCulture ( value ) );
            }
        }

        public void SetCulture()
        {
            // All four are set from the same culture name. The Default* statics apply to threads
            // that have not had a culture set explicitly.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(ActiveLanguageCulture);
            Thread.CurrentThread.CurrentCulture = new CultureInfo(ActiveLanguageCulture);
            CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(ActiveLanguageCulture);
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo(ActiveLanguageCulture);
           
        }

        // MagiCAD data
        public static Dictionary<MagiRegistry.UILanguageEnum, string> UILanguageCultures = new Dictionary<MagiRegistry.UILanguageEnum, string>()
        { 
            { UILanguageEnum.English, "en-us" },
            { UILanguageEnum.German, "de" },
            { UILanguageEnum.French, "fr" }, 
            { UILanguageEnum.Russian, "ru" }, 
            { UILanguageEnum.Chinese, "zh-CN" }
        };

        public string ActiveUILanguageDescription
        {
            get { return LanguageDescription(ActiveUILanguage); }
        }

        public static string DefaultRSSFeedForLanguage(UILanguageEnum language)
        {
            // Returns a region name, the key used in RSSFeeds and RSSFeedRegion, not a URL. A
            // value outside the five members throws KeyNotFoundException.
            return Language2RSSDefaults[language];
        }

        public static string DefaultRSSFeedForLanguage(string languageDescription)
        {
            // An unknown description maps to English and so to "Europe (in English)".
            UILanguageEnum l = Language(languageDescription);
            return Language2RSSDefaults[l];
        }

        public string RSSFeedRegion
        {
            // The default equals the English region name from Language2RSSDefaults.
            get { return MainKey.GetValue("RSSFeedRegion", "Europe (in English)") as string; }
            set { MainKey.SetValue("RSSFeedRegion", value); }
        }

        public string RSSFeedURL
        {
            // The stored region is looked up among the stored feeds; a region without a feed falls
            // back to the fixed built-in address.
            get { return RSSFeeds.ContainsKey(RSSFeedRegion) ? RSSFeeds[RSSFeedRegion] : "https://www.newsfeed.example/en/news-eng.xml"; }
        }

        public RegistryKey RSSFeedsKey
        {
            get { return MainKey.CreateSubKey("RSSFeeds"); }
        }

        public Dictionary<string, string> RSSFeeds
        {
            get
            {
                // Values that are empty or not strings are filtered out, since `?.Length > 0` is
                // false for null. Each value is read twice.
                var feeds = RSSFeedsKey?.GetValueNames()?.Where(k => (RSSFeedsKey.GetValue(k) as string)?.Length > 0)?.ToDictionary(k => k, k => RSSFeedsKey.GetValue(k) as string);
                if (feeds == null)
                {
                    feeds = new Dictionary<string, string>();
                }
                return feeds;
            }
        }

        public void ClearRSSFeeds()
        {
            // Deletes only the values; the RSSFeeds key itself stays.
            foreach (string key in RSSFeedsKey?.GetValueNames() ?? new string[] { } )
            {
                RSSFeedsKey.DeleteValue(key);
            }
        }

        public void SetRSSFeeds(Dictionary<string, string> feeds)
        {
            // Clearing first makes the result exactly the given dictionary; regions missing from
            // it don't survive from earlier writes.
            ClearRSSFeeds();
            feeds.Select(f => new { Region = f.Key, Url = f.Value }).ToList().ForEach(f => RSSFeedsKey.SetValue(f.Region, f.Url));
        }

        public DateTime RSSFeedLastUpdateTime
        {
            // The long cast needs a QWord value, as the setter writes. ToBinary keeps the DateTime
            // Kind. The default is the binary form of DateTime.MinValue, which is what reads back
            // when nothing is stored.
            get { return DateTime.FromBinary((long)MainKey.GetValue("RSSFeedLastUpdateTime", new DateTime().ToBinary())); }
            set { MainKey.SetValue("RSSFeedLastUpdateTime", value.ToBinary(), RegistryValueKind.QWord); }
        }

        public bool NewsIsBeingShown
        {
            get
            { 
                // String "1"/"0" flag with "0", meaning false, when absent.
                return MainKey.GetValue("NewsIsBeingShown", "0") as string == "1" ; 
            }
            set 
            { 
                MainKey.SetValue("NewsIsBeingShown", value ? "1" : "0"); 
            }
        }

        public DateTime RSSFeedLatestShownNewsTime
        {
            // Same QWord storage and MinValue default as RSSFeedLastUpdateTime.
            get { return DateTime.FromBinary((long)MainKey.GetValue("RSSFeedLatestShownNewsTime", new DateTime().ToBinary())); }
            set { MainKey.SetValue("RSSFeedLatestShownNewsTime", value.ToBinary(), RegistryValueKind.QWord); }
        }

        // DalneNex web links handler        
        public RegistryKey ProtocolKey
        {
            // CreateSubKey, so merely reading any Protocol* property creates this tree.
            get { return Registry.CurrentUser.CreateSubKey(@"Software\Classes\magicad"); }
        }

        public void SetProtocolHandler(string description, string exeName, string fullPath)
        {
            // The default value names the scheme; the empty "URL Protocol" value marks the key as
            // a URL handler for Windows.
            ProtocolKeyDefaultValue = description;
            ProtocolDescription = "";
            // ",1" picks icon index 1 inside the executable.
            ProtocolDefaultIconDefaultValue = exeName + ",1";
            ProtocolShellKeyDefaultValue = ""; // Causes Internet Explorer 9 to remove the untrusted status from the protocol handler (ver 5.4)
            ProtocolShellOpenKeyDefaultValue = ""; // Causes Internet Explorer 9 to remove the untrusted status from the protocol handler (ver 5.4)
            // %1 is replaced by the whole link that was opened, scheme included. The quotes keep the
            // path and the link one argument each, spaces and all.
            ProtocolShellOpenCommandKeyDefaultValue = "\"" + fullPath + "\" \"%1\"";
            try
            {
                // Writes WarnOnOpen 0 so the browser opens links without prompting. Any exception
                // is swallowed, and the handler stays registered either way.
                IEWarnOnOpenForMagiCADProtocol = false;
            }
            catch (Exception)
            {
                // No admin rights
            }
        }
    
        public RegistryKey IEProtocolExecuteKey
        {
            // Creates both levels as needed, so this never returns null in normal use.
            get { return Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\ProtocolExecute").CreateSubKey("magicad"); }
        }

        public Boolean IEWarnOnOpenForMagiCADProtocol
        {
            // DWORD, with 1 used when absent, so the prompt stays on until the setter writes 0.
            get { return ( int )IEProtocolExecuteKey.GetValue("WarnOnOpen",1) == 1; }
            set { IEProtocolExecuteKey.SetValue ("WarnOnOpen", value ? 1 : 0 );}
        }

        public void ClearProtocolExtension()
        {
            // DeleteSubKeyTree with one argument throws when the subkey is missing, hence the
            // check. CreateSubKey on Software\Classes just opens the existing key.
            if (Registry.CurrentUser.CreateSubKey(@"Software\Classes").GetSubKeyNames().Contains("magicad"))
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\magicad");
            }
        }

        public string ProtocolKeyDefaultValue
        {
            // The empty value name addresses the key's default value. The fallback text is
            // returned only when it is unset.
            get {return ProtocolKey.GetValue("", "URL:MagiCAD Protocol") as string;}
            set {ProtocolKey.SetValue("", value);}
        }

        public string ProtocolDescription
        {
            // Windows treats a class key holding a "URL Protocol" value as a URL scheme.
            // SetProtocolHandler keeps the value empty.
            get {return ProtocolKey.GetValue("URL Protocol", "") as string;}
            set {ProtocolKey.SetValue("URL Protocol", value);}
        }

        public RegistryKey ProtocolDefaultIconKey
        {
            get {return ProtocolKey.CreateSubKey("DefaultIcon");}
        }
        
        public string ProtocolDefaultIconDefaultValue
        {
            get { return ProtocolDefaultIconKey.GetValue("","") as string;}
            set {ProtocolDefaultIconKey.SetValue("",value);}
        }

        public RegistryKey ProtocolShellKey
        {
            // shell\open\command is the standard verb layout; each getter in this chain creates
            // its parent levels first.
            get {return ProtocolKey.CreateSubKey("shell");}
        }

        public string ProtocolShellKeyDefaultValue
        {
            get { return ProtocolShellKey.GetValue("", "") as string; }
            set { ProtocolShellKey.SetValue("", value); }
        }

        public RegistryKey ProtocolShellOpenKey
        {
            get {return ProtocolShellKey.CreateSubKey("open");}
        }
        
        public string ProtocolShellOpenKeyDefaultValue
        {
            get { return ProtocolShellOpenKey.GetValue("", "") as string; }
            set { ProtocolShellOpenKey.SetValue("", value); }
        }
        
        public RegistryKey ProtocolShellOpenCommandKey
        {
            // Its default value is the command line Windows runs for a link of this scheme.
            get {return ProtocolShellOpenKey.CreateSubKey("command");}
        }

        public string ProtocolShellOpenCommandKeyDefaultValue
        {   
            get { return ProtocolShellOpenCommandKey.GetValue("", "") as string; }
            set { ProtocolShellOpenCommandKey.SetValue("", value); }
        }

        public bool ProtocolHandlerShowMessageWhenTrigged
        {
            // DWORD 1 or 0, false when absent.
            get { return (int)MainKey.GetValue("ProtocolHandlerShowMessageWhenTrigged", 0) == 1; }
            set { MainKey.SetValue("ProtocolHandlerShowMessageWhenTrigged", value ? 1 : 0); }
        }
        #endregion

        #region Debug mode
        public bool DebugModeIsOn
        {
            // Read from the parent key. `as int?` turns a missing or non-DWORD value into 0, so
            // only DWORD 1 turns debug mode on.
            get { return (WelvidorKey?.GetValue("DebugMode", 0) as int? ?? 0) == 1; }
        }
        #endregion

        #region MagiCAD details
        public string InstalledMagiCADVersion
        {
            // ToString accepts any value kind. Returns empty text when the key or the value is
            // missing.
            get { return MagiCADKey?.GetValue("CurrentVersion")?.ToString() ?? String.Empty; }
        }

        public Dictionary<string, string> InstalledMagiCADRevitVersions
        {
            get
            {
                // Maps each Revit subkey name to its CurrentVersion text, or empty text.
                return MagiCADRevitVersionKeys?.ToDictionary(item => item.Key, item => item.Value?.GetValue("CurrentVersion")?.ToString() ?? String.Empty);
            }
        }

        Dictionary<string, RegistryKey> MagiCADRevitVersionKeys
        {
            get
            {
                // Keeps subkeys that are not named Developer (compared ignoring case) and that
                // hold a CurrentVersion value. Each is opened twice, read-only. A missing parent
                // key yields an empty dictionary.
                var keys = MagiCADRevitKey?.GetSubKeyNames()?.Where(key => String.Compare(key, "Developer", true) != 0 && MagiCADRevitKey.OpenSubKey(key).GetValueNames().Contains("CurrentVersion")).
                    ToDictionary(key => key, key => MagiCADRevitKey.OpenSubKey(key));
                if (keys == null)
                {
                    keys = new Dictionary<string, RegistryKey>();
                }
                return keys;
            }
        }

        public bool IsMagiCADInstalled
        {
            // True when the AutoCAD-side version text is non-empty or at least one Revit version
            // key exists.
            get { return InstalledMagiCADVersion.Length > 0 || InstalledMagiCADRevitVersions.Count > 0; }
        }

        [Flags]
        public enum MagiCADCloudSupportEnum
        {

            /// <summary>
            /// NoSupport is 0, so the default a failed TryParse writes is NoSupport.
            /// </summary>
            NoSupport = 0x0,
            BasicSupport = 0x1

        }

        public MagiCADCloudSupportEnum MagiCADAcadCloudSupport
        {
            get { MagiCADCloudSupportEnum flags = MagiCADCloudSupportEnum.NoSupport;
                // "1" gives BasicSupport; a missing key or value goes through "0" to NoSupport;
                // unparsable text also ends as NoSupport.
                Enum.TryParse<MagiCADCloudSupportEnum>  ( MagiCADKey?.GetValue("DalneNexSupport")?.ToString () ?? "0", out flags );
                return flags;
            }
        }

        public Dictionary<string, MagiCADCloudSupportEnum> MagiCADRevitCloudSupport
        {
            get
            {
                // Same parsing per Revit version subkey, keyed by subkey name.
                return MagiCADRevitVersionKeys.ToDictionary(key => key.Key,
                    key => { MagiCADCloudSupportEnum flags = MagiCADCloudSupportEnum.NoSupport;
                        Enum.TryParse<MagiCADCloudSupportEnum> ( key.Value?.GetValue("DalneNexSupport")?.ToString () ?? "0" , out flags );
                        return flags; } );
            }
        }

        // Portions of DalneNex for Windows supported by MagiCAD
        public Boolean MagiCADAcadSupportsDalneNex
        {
            get
            {
                // True whenever bit 0x1 is set, so a stored 3 also counts.
                return MagiCADAcadCloudSupport.HasFlag(MagiCADCloudSupportEnum.BasicSupport);
            }
        }

        /// <summary>
        /// Do any installed MagiCAD for Revit versions support DalneNex?
        /// </summary>
        public Boolean MagiCADRevitSupportsDalneNex
        {
            get
            {
                 // False when no Revit version keys exist.
                 return MagiCADRevitCloudSupport.Any(mc => mc.Value.HasFlag(MagiCADCloudSupportEnum.BasicSupport));
            }
        }

        /// <summary>
        /// Are any installed MagiCAD versions supporting DalneNex?
        /// </summary>
        public Boolean MagiCADSupportsDalneNex
        {
            get
            {
               // True if either side reports basic support.
               return  MagiCADAcadSupportsDalneNex || MagiCADRevitSupportsDalneNex;
            }
        }

        // UILanguage
        private static UILanguageEnum UILanguageFromString ( string language )
        {
            // A failed TryParse writes 0, which is not a member, so English is set again. Numeric
            // text such as "1513" also parses, giving German.
            UILanguageEnum lang = UILanguageEnum.English;
            if (!Enum.TryParse<UILanguageEnum>(language, out lang))
                lang = UILanguageEnum.English;
            return lang;
        }

        private static UILanguageEnum UILanguageFromInt ( int language )
        {
            // For example, 1515 gives French and 1514, which is not defined, gives English.
            if (Enum.IsDefined(typeof(UILanguageEnum), language))
            {
                return ( UILanguageEnum )language;
            }
            return UILanguageEnum.English;
        }

        public UILanguageEnum MagiCADUILanguage
        {
            // The Int32? cast needs a DWORD value. A missing key or value gives English.
            get { return UILanguageFromInt( ( Int32? )MagiCADKey?.GetValue("InterfaceLng") ?? ( int )UILanguageEnum.English ) ; }
        }

        public static Dictionary<UILanguageEnum, string> UILanguageDescriptions = new Dictionary<UILanguageEnum, string>()
        { 
            { UILanguageEnum.English, "English" },
            { UILanguageEnum.German, "Deutsch" },
            { UILanguageEnum.French, "Français" }, 
            { UILanguageEnum.Russian, "русский" }, 
            { UILanguageEnum.Chinese, "中文"}
        };

        public string LanguageDescription(UILanguageEnum language)
        {
            // Throws KeyNotFoundException for a value outside the five members.
            return UILanguageDescriptions[language];
        }

        public static UILanguageEnum Language(string description)
        {
            // Matching is exact, so "Deutsch" gives German. The ContainsValue check keeps
            // FirstOrDefault from returning its default key when nothing matches.
            if (UILanguageDescriptions.ContainsValue(description))
            {
                return UILanguageDescriptions.FirstOrDefault(ud => ud.Value == description).Key;
            }
            return UILanguageEnum.English;
        }

        public string LanguageCulture(UILanguageEnum language)
        {
            // Throws for values outside the five members, as LanguageDescription does.
            return UILanguageCultures[language];
        }

        public string ActiveLanguageCulture
        {
            // For example, an ActiveUILanguage of Russian gives "ru".
            get { return LanguageCulture(ActiveUILanguage); }
        }
        #endregion

    }

}
