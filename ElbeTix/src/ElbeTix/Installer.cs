/*
 * Removes an earlier release of a desktop app and its Autocad and Revit 2016 plugins from the
 * user's roaming application data, and holds the helpers for setting up a new release. Install
 * reads the installed version from the registry wrapper and reads options from command-line
 * arguments or the ClickOnce activation query. It then calls UnInstallPreviousVersion, which
 * decides which plugin installations to delete, replace or add, stops their services and removes
 * their folders and config files. Folder removal goes through ClearFolder, which first calls
 * CheckAppsUsingFiles to get locking processes closed. Path properties built from app settings
 * feed the folder, manifest and registry helpers, and Install finally reports the outcome and
 * elapsed time as a telemetry event.
 */
using RaltaNor;
using RestartManagerWrapper;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Deployment.Application;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using System.Xml.Linq;

namespace ElbeTix
{
    /// <summary>
    /// Keeps all installer state as instance properties, so one instance serves one run: Install
    /// fills the version and option fields, UnInstallPreviousVersion fills the three plan lists,
    /// and SetUpRegistry reads those lists back.
    /// </summary>
    class Installer
    {
        /// <summary>
        /// Set from the ClientID option by ParseParams, written to the registry by SetUpRegistry
        /// and sent with the telemetry event.
        /// </summary>
        private string ClientID { get; set; } = "";
        /// <summary>
        /// Set from the Browser option; it also goes into the error report that Install offers
        /// after a general failure.
        /// </summary>
        private string Browser { get; set; } = "";
        private string ErrorReportURI { get; set; } = "";
        private string UpdateAppUri { get; set; } = "";
        private string CheckRequiredVersionURI { get; set; } = "";
        /// <summary>
        /// Created and started at the top of Install, and its elapsed milliseconds go into the
        /// telemetry event; CheckAppsUsingFiles shows its close-apps dialog inside a
        /// StopWatchStopper scope on it.
        /// </summary>
        private Stopwatch Watch { get; set; }
        private bool Uninstalling { get; set; } = false;   // tells if we are installing or uninstalling
        private bool Reinstalling { get; set; } = false;   // tells if we are forcing reinstallation
        private string[] Args { get; set; } = null;    //Used for command-line parameters
        private MagiRegistry Registry { get; set; } = new MagiRegistry();  // Object for accessing application configuration stored to HKEY_CURRENT_USER registry
        private bool InstallationSuccessful { get; set; } = false;         // In use for logger at least
        private string InstallationErrorMessage { get; set; } = string.Empty;   // Description of error if any, default is empty string
        private Version OldVersion { get; set; } = new Version("1.0");   //If already installed - will store product version here
        private Version NewVersion { get; set; } = new Version("1.0");      //  this will install product version
        /// <summary>
        /// Existing plugin installations keyed by registry key; when the registry lists none, the
        /// fallback entries get fresh GUID strings as keys, which keeps them distinct.
        /// </summary>
        private Dictionary<string, CADPluginInstallationInfo> OldInstallations { get; set; } = new Dictionary<string, CADPluginInstallationInfo>();
        /// <summary>
        /// Keys of old installations whose configured plugin version is higher than the installed
        /// one; each of these is both deleted and added back.
        /// </summary>
        private List<string> InstallationsToReplace { get; set; } = new List<string>();
        /// <summary>
        /// Keys whose module folder and config file UnInstallPreviousVersion removes, and which
        /// SetUpRegistry then drops from the registry.
        /// </summary>
        private List<string> InstallationsToDelete { get; set; } = new List<string>();
        /// <summary>
        /// Platform and version pairs that SetUpRegistry records as installed plugins, with the
        /// current plugin version and suffixed paths.
        /// </summary>
        private List<PluginPlatformVersion> InstallationsToAdd { get; set; } = new List<PluginPlatformVersion>();
        private Dictionary<string, CADPluginInstallationInfo> Installations { get; set; } = new Dictionary<string, CADPluginInstallationInfo>();
        /// <summary>
        /// Set to false when the registry lists no plugin installations; every old installation,
        /// including the assumed 2016 defaults, is then deleted instead of compared by version.
        /// </summary>
        private bool OldVersionSupportsPluginInstallationInfo { get; set; } = true;

        public void UnInstallPreviousVersion()
        {
            Registry.ClearProtocolExtension();

            OldInstallations = Registry.InstalledPlatformPlugins;
            // An empty registry listing is taken to mean a release that recorded no plugins, so
            // the unsuffixed 2016 paths are assumed instead.
            if (OldInstallations.Count == 0)
            {
                //  this will default the plugin version to 1.0.0.0
                OldInstallations = PluginInstallationsWithoutRegistrySupport;
                OldVersionSupportsPluginInstallationInfo = false;
            }

            // On a full uninstall, or with an old release that has no plugin records, every old
            // installation is removed, and services are stopped for all their module folders
            // before any folder is cleared.
            if (Uninstalling || !OldVersionSupportsPluginInstallationInfo)
            {
                InstallationsToDelete = OldInstallations.Select(o => o.Key).ToList();
                MagiUtils.StopServices(OldInstallations.Select(o => o.Value.PluginModuleFullPath).ToList());
                if (!Uninstalling)
                {
                    // When not uninstalling, every supported platform version gets a fresh
                    // installation.
                    InstallationsToAdd = SupportedPluginVersions;
                }
            }
            else if (OldVersionSupportsPluginInstallationInfo)
            {
                List<string> activePlugins = MagiUtils.GetActivePlugins();

                // NewVersions is indexed by the stored platform type. A CompareTo result above
                // zero means the configured plugin version is newer than the installed one; equal
                // versions are kept.
                InstallationsToReplace = OldInstallations.Where(i => (NewVersions[i.Value.PlatformType].CompareTo(i.Value.PluginVersion) > 0)).Select(p => p.Key).ToList();
                // Remove installations not found in SupportedPluginVersions list
                // which can also include InstallationsToReplace
                InstallationsToDelete = OldInstallations.Where(i => (!SupportedPluginVersions.Exists(s => ((s.Platform == i.Value.PlatformType) && (s.Version == i.Value.PlatformVersion)))))
                    .Select(p => p.Key).ToList();
                // A key that is both unsupported and outdated is listed twice here, and so it goes
                // through the deletion loop below twice.
                InstallationsToDelete.AddRange(InstallationsToReplace);
                // Supported pairs not yet installed at all, matched on platform and platform
                // version only, not on plugin version.
                InstallationsToAdd = SupportedPluginVersions.Where(s => (!OldInstallations.Any(o => ((s.Platform == o.Value.PlatformType) && (s.Version == o.Value.PlatformVersion)))))
                    .ToList();
                // Replacements are added back with the same platform and platform version, so
                // SetUpRegistry rebuilds their paths with the new plugin version suffix.
                InstallationsToAdd.AddRange(InstallationsToReplace.Select(r => new PluginPlatformVersion(OldInstallations[r].PlatformType, OldInstallations[r].PlatformVersion)).ToList());

                // Only services of replaced plugins that GetActivePlugins reports as active are
                // stopped; installations that are deleted without replacement are not stopped
                // here.
                MagiUtils.StopServices(InstallationsToReplace.Select(p => OldInstallations[p].PluginModuleFullPath).Intersect(activePlugins).ToList());
            }

            // The app folder and the uninstaller folder are cleared on every path; ClearFolder
            // throws MagiFileException if either one can't be removed.
            ClearFolder(Registry.InstallationPath);
            ClearFolder(Registry.UninstallerPath);

            // A Cancel in the close-apps dialog throws MagiFileException out of this loop part
            // way, and keys not yet processed stay on disk.
            foreach (string key in InstallationsToDelete)
            {
                CADPluginInstallationInfo installation = OldInstallations[key];
                // files must not be in use or unable to copy them over existing ones
                CheckAppsUsingFiles(installation.PluginModuleFullPath, true);
                ClearFolder(installation.PluginModuleFullPath);

                CheckAppsUsingFiles(installation.PluginConfFileFullPath, false);
                MagiUtils.TryDelete(installation.PluginConfFileFullPath);
            }

            // delete old shortcuts
            if (System.IO.File.Exists(Registry.LocalServerShortcut))
                MagiUtils.TryDelete(Registry.LocalServerShortcut);

            // Registry.Clear runs in every case; Remove follows only on uninstall, after the files
            // are gone.
            Registry.Clear(false);
            if (Uninstalling)
                Registry.Remove();
        }

        /// <summary>
        /// Rewrites a plugin manifest in place for one platform version: PackageContents attributes
        /// for Autocad, and .addin elements for Revit. Each call writes a new GUID as ProductCode
        /// or AddInId, so a rewritten file gets a different id every time.
        /// </summary>
        private void ModifyConfigFile(string confFile, SupportedPluginPlatform platform, string version)
        {
            XDocument doc = XDocument.Load(confFile);

            // The full DLL path with forward slashes turned into backslashes; Autocad keeps only
            // its file name, and Revit's command entry gets the full path.
            string newFileName = GetCADMainModuleFileName(platform, version).Replace("/", "\\");

            if (platform == SupportedPluginPlatform.Autocad)
            {
                // update app version
                XElement ap_appPackage = doc.Element("ApplicationPackage");
                ap_appPackage.Attribute("AppVersion").Value = NewVersions[platform].ToString();
                ap_appPackage.Attribute("ProductCode").Value = Guid.NewGuid().ToString();
                ap_appPackage.Attribute("Name").Value = string.Format(@"DalneNex for Windows v{0}", NewVersions[platform].ToString());
                // update modulename (dll-file to load)
                XElement ap_components = doc.Element("ApplicationPackage").Element("Components");
                XElement ap_ComponentEntry = ap_components.Element("ComponentEntry");
                ap_ComponentEntry.Attribute("ModuleName").Value = Path.GetFileName(newFileName);

                // update autocad versions
                XElement ap_RuntimeRequirements = doc.Element("ApplicationPackage").Element("Components").Element("RuntimeRequirements");
                // SeriesMin and SeriesMax get the same value, so the package is limited to the one
                // release the version string names.
                string AcadVersionIdNumber = MagiUtils.AutoCADVersionToRegistryValue(version);
                ap_RuntimeRequirements.Attribute("SeriesMin").Value = AcadVersionIdNumber;
                ap_RuntimeRequirements.Attribute("SeriesMax").Value = AcadVersionIdNumber;

            }
            else // Revit
            {
                // Single throws unless there is exactly one AddIn with Type Application, and the
                // same holds for Command below, so the manifest must hold one of each.
                XElement revAddIns = doc.Element("RevitAddIns");
                //main dll
                XElement plugin = revAddIns
                    .Elements("AddIn")
                    .Where(e => e.Attribute("Type").Value == "Application")
                    .Single();

                // For version "2016" this gives "DalneNexPluginRevit2016", matching the class
                // names set below.
                plugin.Element("Name").Value = string.Format("DalneNexPluginRevit{0}", version);
                // The application entry takes the path exactly as GetCADMainModuleFileName builds
                // it, without the slash replacement used for the command entry.
                plugin.Element("Assembly").Value = GetCADMainModuleFileName(platform, version);
                plugin.Element("AddInId").Value = System.Guid.NewGuid().ToString(); //gets new id even if dynamically created
                plugin.Element("FullClassName").Value = string.Format("DalneNexPluginRevit{0}.Plugin", version);
                XElement command = revAddIns
                    .Elements("AddIn")
                    .Where(e => e.Attribute("Type").Value == "Command")
                    .Single();
                command.Element("Assembly").Value = newFileName;
                command.Element("FullClassName").Value = string.Format("DalneNexPluginRevit{0}.TestCommand", version);
                //save the generated uniq id to registry for later use
                Registry.RevitInsertCommandClientId = command.Element("ClientId").Value;
            }
            // The edited document is written back over confFile.
            doc.Save(confFile);
        }

        /// <summary>
        /// Loops until no process reported by the RestartManager wrapper holds the file, or any
        /// file under the folder. Files are enumerated again in each round, so files that appear
        /// between rounds are included. Other apps are named to the user, who closes them and
        /// clicks OK to check again, or Cancel to throw MagiFileException. The local server and
        /// tray processes are killed without asking. A missing path returns at once.
        /// </summary>
        private void CheckAppsUsingFiles(string path, bool isDirectory)
        {
            if ((isDirectory && !Directory.Exists(path)) || (!isDirectory && !File.Exists(path)))
                return;

            bool tryAgain = true;
            do
            {
                List<string> files = isDirectory ? Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories).ToList() : new List<string>() { path };

                // Null entries, Id 0 and exited processes are dropped, so only live holders are
                // shown or killed.
                List<Process> processes = RestartManager.EnumerateProcessesUsingFiles(files.ToArray()).Where(p => p != null && p.Id != 0 && !p.HasExited).ToList();
                // Each process is shown by its main window title when it has a window with a
                // non-empty title, otherwise by its process name; the list keeps the order of
                // processes, which the kill step depends on.
                List<string> processInfo = processes.Select(p => p.MainWindowHandle != IntPtr.Zero && !String.IsNullOrEmpty(p.MainWindowTitle) ? p.MainWindowTitle : p.ProcessName).ToList();

                // The user is asked to close the apps only when neither the local server nor the
                // tray app is among them; those two are ended here, and the files checked again.
                Func<string, bool> isServerOrTray = p => p == Path.GetFileNameWithoutExtension(LocalServerExeName) || p == Path.GetFileNameWithoutExtension(SystemTrayAppExeName);
                // The match is against the shown names, so a server or tray process showing a
                // window title is not recognised and is listed to the user instead. Example: Revit
                // plus the local server gives two names; the server is killed in this round, and
                // the next round asks about Revit alone.
                if (processInfo.Count > 0 && !processInfo.Where(isServerOrTray).Any())
                {
                    using (new StopWatchStopper(Watch))
                        if (MessageBox.Show(MagiUtils.SafeFormat(Properties.Resources.str_Please_close_the_following_apps_and, "Please close applications using files and click ok",
                            (processInfo.Count > 1) ? Properties.Resources.str_applications : Properties.Resources.str_application, Environment.NewLine, String.Join(Environment.NewLine, processInfo.ToArray())),
                            Properties.Resources.str_DalneNex, MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                            throw new MagiFileException((processInfo.Count > 1) ? Properties.Resources.str_applications : Properties.Resources.str_application);
                }
                else if (processInfo.Count == 0)
                    tryAgain = false;
                else
                    processes.Where((p, i) => isServerOrTray(processInfo[i])).ToList().ForEach(p => { p.Kill(); p.WaitForExit(); });
            } while (tryAgain == true);
        }

        /// <summary>
        /// Deletes a folder with all its contents after getting locking processes closed. Up to 200
        /// rounds are tried, with a 500 ms wait after each failure, so it gives up after about 100
        /// seconds and throws MagiFileException naming the folder. A folder that does not exist
        /// returns at once.
        /// </summary>
        private void ClearFolder(string folder)
        {
            if (!Directory.Exists(folder))
                return;

            // Folder could be using so we need to figure what files are locking the folder
            CheckAppsUsingFiles(folder, true);

            // close and delete local/protocol/systemtray/ folder contents
            bool success = false;
            for (int i = 1; (i <= 200 && !success); ++i)
            {
                try
                {
                    DirectoryInfo folderInfo = new DirectoryInfo(folder);
                    // Success means the folder no longer exists, so a Delete that works is only
                    // confirmed in the next round; with the folder present the loop runs at least
                    // twice.
                    success = !folderInfo.Exists;
                    if (!success)
                        Directory.Delete(folder, true);
                }
                catch (Exception)
                {
                    Thread.Sleep(500);
                }
            }
            if (!success)
                throw new MagiFileException("folder " + folder);
        }

        /// <summary>
        /// Creates the app, tray, local server, protocol handler and uninstaller folders, then the
        /// module and config folders for each supported plugin, and the product data folder. For
        /// Autocad the module and config folder are the same .bundle folder; for Revit the config
        /// folder is the Addins\2016 folder itself. CreateDirectory leaves existing folders as they
        /// are.
        /// </summary>
        private void SetUpFolders()
        {
            // create folders
            Directory.CreateDirectory(AppInstallationFolder);
            Directory.CreateDirectory(SystemTrayFolder);
            Directory.CreateDirectory(LocalServerFolder);
            Directory.CreateDirectory(ProtocolHandlerFolder);
            Directory.CreateDirectory(UninstallerFolder);

            // create CAD plugin folders
            foreach (PluginPlatformVersion p in SupportedPluginVersions)
            {
                Directory.CreateDirectory(GetCADModuleFolderFullPath(p.Platform , p.Version));
                Directory.CreateDirectory(GetCADConfigFolderFullPath(p.Platform, p.Version));
            } 

            //create ProductData folder for latest product data files
            Directory.CreateDirectory(ProductDataFolder);
        }

        /// <summary>
        /// Unpacks zipName into folder; any failure is rethrown as a plain Exception whose
        /// localized message carries appDescription and the full inner exception text.
        /// </summary>
        private void InstallApp(string zipName, string folder, string appDescription)
        {
            try
            {
                ZipUtils.UnzipZIPFile(zipName, folder, true);
            }
            catch (Exception e)
            {          
                throw new Exception(MagiUtils.SafeFormat(Properties.Resources.str_Installing_appDescription, "Installing application failed", appDescription, e.ToString()));
            }
        }

        /// <summary>
        /// Copies welvidor.cer from the installer's own folder into the app folder, then imports
        /// that copy into the current user's TrustedPublisher store with certutil, run through a
        /// hidden cmd.exe, and waits for it to finish. The app folder must already exist, or
        /// CopyFileFromFolder throws.
        /// </summary>
        private void InstallCertificate()
        {
            // to user's app folder for security
            CopyFileFromFolder(AppInstallationFolder, "welvidor.cer", InstallerPath);

            // to user's trusted store
            Process certutilProcess = new Process()
            {
                StartInfo = new ProcessStartInfo()
                {
                    WindowStyle = ProcessWindowStyle.Hidden,
                    FileName = "cmd.exe",
                    Arguments = String.Format(@"/c certutil.exe -addstore -user TrustedPublisher ""{0}""", Path.Combine(AppInstallationFolder, "welvidor.cer")),
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };
            certutilProcess.Start();
            certutilProcess.WaitForExit();
        }

        /// <summary>
        /// Writes the new installation state to the registry: status, endpoint defaults from app
        /// settings, plugin records, paths, the uninstall batch file, client info, RSS feeds, tray
        /// defaults and the protocol handler. It reads InstallationsToAdd and
        /// InstallationsToDelete, so UnInstallPreviousVersion must run first on the same instance.
        /// </summary>
        private void SetUpRegistry()
        {
            Registry.InstallationStatus = new MCInstallInfo()
            {
                succeeded = true,
                errorDescription = ""
            };
            Registry.LocalServerStartCount = 0;		//not started yeat for first installation

            Registry.UpdateAppURI = ConfigurationManager.AppSettings.Get("updateAppUriDefault") ?? "";
            Registry.ErrorReportURI = ConfigurationManager.AppSettings.Get("errorReportUriDefault") ?? "";
            Registry.CheckRequiredVersionURI = ConfigurationManager.AppSettings.Get("checkRequiredVersionURIDefault") ?? "";
            Registry.TelemetryServer = ConfigurationManager.AppSettings.Get("DalneNexManager_NewRelicServer") ?? "Production";

            // Plugin records change only when something is added or deleted; each added record
            // gets the current plugin version and the suffixed module and config paths.
            if ((InstallationsToAdd.Count + InstallationsToDelete.Count) > 0)
            {
                Registry.CurrentPluginVersions = NewVersions;
                InstallationsToAdd.ForEach(p => Registry.SetInstalledPlatformPlugin(new CADPluginInstallationInfo()
                {
                    PlatformType = p.Platform,
                    PlatformVersion = p.Version,
                    PluginVersion = NewVersions[p.Platform],
                    ToBeRemoved = false,
                    PluginConfFileFullPath = GetCADConfigFileFullPath(p.Platform, p.Version),
                    PluginModuleFullPath = GetCADModuleFolderFullPath(p.Platform, p.Version)
                }));
                InstallationsToDelete.ForEach(p => Registry.RemovePlatformPlugin(p));
            }
            Registry.InstallationPath = AppInstallationFolder;
            Registry.LocalServerPath = LocalServerFullPath;
            Registry.SystemTrayPath = SystemTrayFullPath;
            Registry.ProductDataPath = ProductDataFolder;
            //visible in Control Panel
            Registry.UninstallerPath = UninstallerFolder;
            Registry.UninstallerFullPath = UninstallerFullPath;
            Registry.UninstallerParameters = "Uninstall=1";
            // The batch file polls tasklist once a second until the tray exe is gone. It changes
            // to C:\ so its working folder is not inside the folder it removes, then runs the
            // uninstaller with Uninstall=1, the key ParseParams reads, and waits for it. It
            // deletes the uninstaller folder and tries again after five seconds.
            using (StreamWriter sw = new StreamWriter(UninstallBatFilePath, false))
            {
                sw.WriteLine(@"echo off");
                sw.WriteLine(@":LOOP");
                sw.WriteLine(@"tasklist | find /i ""{0}"" >nul 2>&1", SystemTrayAppExeName);
                sw.WriteLine(@"IF ERRORLEVEL 1 (");
                sw.WriteLine(@"GOTO CONTINUE");
                sw.WriteLine(@") ELSE (");
                sw.WriteLine(@"Timeout /T 1 /Nobreak");
                sw.WriteLine(@"GOTO LOOP");
                sw.WriteLine(@")");
                sw.WriteLine(@":CONTINUE");
                sw.WriteLine(@"CD C:\");
                sw.WriteLine(@"START """" /wait ""{0}"" {1}", Registry.UninstallerFullPath, Registry.UninstallerParameters);
                sw.WriteLine(@"RD /S /Q ""{0}""", Registry.UninstallerPath);
                sw.WriteLine(@"TIMEOUT /T 5");
                sw.WriteLine(@"RD /S /Q ""{0}""", Registry.UninstallerPath);
            }
            Registry.UninstallBatFilePath = UninstallBatFilePath;

            Registry.ClientID = ClientID;
            Registry.InstalledWithBrowser = Browser;

            Dictionary<string, string> regionUrls = new Dictionary<string, string>
            {
                { "Europe (in English)", "eng" },   
                { "Finland", "fi" },   
                { "Germany", "de" }, 
                { "France", "fra" }, 
                { "Sweden", "sv" },
                { "Turkey", "tr" },
                { "Russia", "rus" },
                { "China", "chn" }
           };
            
            // Each region code is put into the feed URL, so "Finland" gives news-fi.xml; the
            // region names become the keys that the tray's region setting must match.
            Dictionary<string, string> feeds = regionUrls.ToDictionary(f => f.Key, f => String.Format("http://news.example/en/news-{0}.xml", f.Value));
            Registry.SetRSSFeeds(feeds);
            // Tray defaults are written only the first time; later runs keep the user's settings
            // and only reset a region that is no longer a feed key.
            if (!Registry.IsTraySettingsDefined)
            {
                Registry.StartTrayInStartup = true;
                // The setting is in minutes; the default 10080 minutes becomes 604800 seconds. A
                // non-numeric setting makes int.Parse throw.
                Registry.SystemTrayInfoIntervalSeconds = Convert.ToInt32(TimeSpan.FromMinutes(int.Parse(ConfigurationManager.AppSettings.Get("systemtray_interval_minutes_default") ?? "10080")).TotalSeconds); //update every 7 days
                Registry.RSSFeedRegion = "Europe (in English)";
                Registry.RSSFeedLastUpdateTime = Registry.RSSFeedLatestShownNewsTime = DateTime.UtcNow;
                Registry.IsTraySettingsDefined = true;
                Registry.ActiveUILanguage = Registry.MagiCADUILanguage;
            }
            else
            { 
                //if RSS Region Selection has become obsolete
                if (!feeds.ContainsKey(Registry.RSSFeedRegion))
                    Registry.RSSFeedRegion = "Europe (in English)";
            }
            // register the protocol handler
            Registry.SetProtocolHandler("URL:BelviLix Protocol", ProtocolHandlerAppExeName, ProtocolHandlerFullPath);
            Registry.ProtocolHandlerShowMessageWhenTrigged = false;
        }
        
        #region private properties
        /// <summary>
        /// Reads one assembly-level attribute of the running executable and passes it to the
        /// selector; if the attribute is absent, the selector receives null.
        /// </summary>
        private string GetAssemblyAttribute<T>(Func<T, string> value) where T : Attribute
        {
            T attribute = (T)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(T));
            return value.Invoke(attribute);
        }
        /// <summary>
        /// Company from the assembly attributes; it names the folder under roaming app data and
        /// under the Start menu programs folder.
        /// </summary>
        public string CompanyName
        {
            get { return GetAssemblyAttribute<AssemblyCompanyAttribute>(a => a.Company); }
        }

        private Version AssemblyVersion
        {
            get { return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version; }
        }

        /// <summary>
        /// Folder holding the running executable; InstallCertificate takes its source file from
        /// here.
        /// </summary>
        private string InstallerPath { get { return AssemblyPath(Assembly.GetExecutingAssembly()); } }

        private string AssemblyPath(Assembly assembly)
        {
            return Path.GetDirectoryName(assembly.Location);
        }

        /// <summary>
        /// Roaming app data, then company, then the solution_folder setting, with a trailing
        /// separator, as in ...\&lt;Company&gt;\DalneNex for Windows\; the sub-folder properties
        /// append directly to this string.
        /// </summary>
        private string AppInstallationFolder
        {
            get
            {
                return String.Format(
                    @"{0}\{1}\{2}\", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), CompanyName,
                    ConfigurationManager.AppSettings.Get("solution_folder") ?? "DalneNex for Windows");
            }
        }
        private string AppInstallationFolderParent
        {
            get { return Directory.GetParent(AppInstallationFolder).ToString(); }
        }
        /// <summary>
        /// Built like AppInstallationFolder but with the productdata_folder setting, default
        /// Downloads, so it sits beside the app folder, not inside it.
        /// </summary>
        private string ProductDataFolder
        {
            get
            {
                return String.Format(
                    @"{0}\{1}\{2}\", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), CompanyName,
                    ProductDataSubFolder);
            }
        }
        private string ProductDataSubFolder
        {
            get
            { return ConfigurationManager.AppSettings.Get("productdata_folder") ?? "Downloads"; }
        }

        // the most recently written application reference shortcut
        private string ClickOnceShortcut
        {
            get
            {
                string folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), CompanyName);
                string appRef = Directory.GetFiles(folderPath, "DalneNex for Windows*.appref-ms").OrderByDescending(f => new FileInfo(f).LastWriteTimeUtc).FirstOrDefault();
                return Path.Combine(folderPath, appRef);
            }
        }

        /// <summary>
        /// The batch file lives in the uninstaller folder, and SetUpRegistry stores its path in the
        /// registry.
        /// </summary>
        private string UninstallBatFilePath
        {
            get { return Path.Combine(UninstallerFolder, "RemoveDalneNex.bat"); }
        }
        #endregion

        #region private uninstaller properties
        private Version AutocadVersion { get { return new Version(ConfigurationManager.AppSettings.Get("acadplugin_version") ?? "1.0.0.0"); } }

        private Version RevitVersion { get { return new Version(ConfigurationManager.AppSettings.Get("revitplugin_version") ?? "1.0.0.0"); } }

        /// <summary>
        /// CheckAppsUsingFiles uses this name without its extension to recognise the local server
        /// process.
        /// </summary>
        private string LocalServerExeName { get { return ConfigurationManager.AppSettings.Get("localserver_exename") ?? "MagiLocalServer.exe"; } }
        private string LocalServerSubFolder { get { return (ConfigurationManager.AppSettings.Get("localserver_folder") ?? "LocalServer"); } }
        /// <summary>
        /// Sub-folder settings are appended to the app folder with a closing separator, as in
        /// ...\DalneNex for Windows\LocalServer\; Path.Combine then adds the exe name.
        /// </summary>
        private string LocalServerFolder { get { return AppInstallationFolder + LocalServerSubFolder + @"\"; } }
        private string LocalServerFullPath { get { return Path.Combine(LocalServerFolder, LocalServerExeName); } }

        /// <summary>
        /// Used without its extension to recognise the tray process, and as written in the batch
        /// file's tasklist check.
        /// </summary>
        private string SystemTrayAppExeName { get { return ConfigurationManager.AppSettings.Get("systemtray_exename") ?? "SystemTray.exe"; } }

        private string SystemTraySubFolder { get { return (ConfigurationManager.AppSettings.Get("systemtray_folder") ?? "SystemTray"); } }
        private string SystemTrayFolder { get { return AppInstallationFolder + SystemTraySubFolder + @"\"; } }
        private string SystemTrayFullPath { get { return Path.Combine(SystemTrayFolder, SystemTrayAppExeName); } }

        private string ProtocolHandlerAppExeName { get { return ConfigurationManager.AppSettings.Get("protocolhandler_exename") ?? "DalneNex.exe"; } }
        private string ProtocolHandlerSubFolder { get { return (ConfigurationManager.AppSettings.Get("protocolhandler_folder") ?? "ProtocolHandler"); } }
        private string ProtocolHandlerFolder { get { return AppInstallationFolder + ProtocolHandlerSubFolder + @"\"; } }
        private string ProtocolHandlerFullPath { get { return Path.Combine(ProtocolHandlerFolder, ProtocolHandlerAppExeName); } }

        /// <summary>
        /// The uninstaller path reuses this executable's own file name.
        /// </summary>
        private string UninstallerAppExeName { get { return System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location); } }

        private string UninstallerSubFolder { get { return (ConfigurationManager.AppSettings.Get("uninstaller_folder") ?? "Uninstaller"); } }
        /// <summary>
        /// AppInstallationFolder ends with a separator, so Directory.GetParent returns that folder
        /// itself without the separator. The uninstaller folder is therefore a sibling, e.g.
        /// "...\Company\DalneNex for Windows Uninstaller\", not a subfolder.
        /// </summary>
        private string UninstallerFolder { get { return String.Format("{0} {1}\\", AppInstallationFolderParent, UninstallerSubFolder); } }
        private string UninstallerFullPath { get { return Path.Combine(UninstallerFolder, UninstallerAppExeName); } }

        #region helper functions
        private string GetCADModuleFolderFullPath(SupportedPluginPlatform platformType, string version, bool usePluginVersion = true, bool useVersion = true)
        {
            string pluginVersion = usePluginVersion ? String.Format("_v{0}", GetPluginVersionMangled(platformType)) : "";
            string verStr = useVersion ? version : "";
            string relativePath = platformType == SupportedPluginPlatform.Autocad ? String.Format(@"Autodesk\ApplicationPlugins\DalneNex{0}{1}.bundle", verStr, pluginVersion) : String.Format(@"Autodesk\Revit\Addins\{0}\DalneNexForWindows{1}", version, pluginVersion);
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), relativePath);
        }

        /// <summary>
        /// Autocad keeps its manifest inside the .bundle folder, so it shares the module folder;
        /// for Revit the release's Addins folder is used, and both flags are ignored.
        /// </summary>
        private string GetCADConfigFolderFullPath(SupportedPluginPlatform platformType, string version, bool usePluginVersion = true, bool useVersion = true)
        {
            if (platformType == SupportedPluginPlatform.Autocad)
                return GetCADModuleFolderFullPath(platformType, version, usePluginVersion, useVersion);
            else
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), String.Format(@"Autodesk\Revit\Addins\{0}", version));
        }

        /// <summary>
        /// The flags reach both the folder and the file name, and the file name is always built as
        /// a destination name.
        /// </summary>
        private string GetCADConfigFileFullPath(SupportedPluginPlatform platformType, string version, bool usePluginVersion = true, bool useVersion = true)
        {
            return Path.Combine(GetCADConfigFolderFullPath(platformType, version, usePluginVersion, useVersion), GetCADConfigFileName(platformType, true, usePluginVersion));
        }

        private string GetCADConfigFileName(SupportedPluginPlatform platformType, bool isDestinyName = true, bool usePluginVersion = true)
        {
            // AutoCAD always uses PackageContents.xml. Revit gets the versioned name, e.g.
            // "DalneNexForWindows_v1_2_3_4.addin", only when both flags are true.
            return (platformType == SupportedPluginPlatform.Autocad) ? "PackageContents.xml" : ((isDestinyName && usePluginVersion) ? String.Format("DalneNexForWindows_v{0}.addin", GetPluginVersionMangled(platformType)) : "DalneNexForWindows.addin");
        }

        /// <summary>
        /// Full DLL path inside the suffixed module folder, as in
        /// ...\DalneNex2016_v1_2_3_4.bundle\DalneNexPluginAcad2016.dll.
        /// </summary>
        private string GetCADMainModuleFileName(SupportedPluginPlatform platformType, string version)
        {
            string platformPluginName = (platformType == SupportedPluginPlatform.Autocad) ? "Acad" : "Revit";
            return (Path.Combine(GetCADModuleFolderFullPath(platformType, version), String.Format("DalneNexPlugin{0}{1}.dll", platformPluginName, version)));
        }
        #endregion helper functions

        /// <summary>
        /// The fixed set of platform versions handled; a new list is built on each read, so callers
        /// can add to it without changing later reads.
        /// </summary>
        private List<PluginPlatformVersion> SupportedPluginVersions
        {
            get
            {
               return new List<PluginPlatformVersion>()
                {
                    new PluginPlatformVersion(SupportedPluginPlatform.Autocad , "2016"),
                    new PluginPlatformVersion(SupportedPluginPlatform.Revit, "2016")
                };
            }
        }

        private string GetPluginVersionMangled(SupportedPluginPlatform platformType) { return NewVersions[platformType].ToString().Replace(".", "_"); }

        /// <summary>
        /// Rebuilt from the app settings on each read, with entries for Autocad and Revit only;
        /// indexing it with any other platform type would throw KeyNotFoundException.
        /// </summary>
        private Dictionary<SupportedPluginPlatform, Version> NewVersions
        {
            get
            {
                return new Dictionary<SupportedPluginPlatform, Version>()
                {
                    { SupportedPluginPlatform.Autocad, AutocadVersion },
                    { SupportedPluginPlatform.Revit, RevitVersion }
                };
            }
        }

        /// <summary>
        /// Assumed installations for releases that recorded no plugins: Autocad 2016 at the
        /// unsuffixed DalneNex.bundle, and Revit 2016 at Addins\2016\DalneNexForWindows with
        /// DalneNexForWindows.addin, both at plugin version 1.0.0.0. Keys are new GUIDs, so each
        /// read gives different keys.
        /// </summary>
        private Dictionary<string , CADPluginInstallationInfo> PluginInstallationsWithoutRegistrySupport
        {
            get
            {
                Dictionary<string , CADPluginInstallationInfo> installations = new Dictionary<string , CADPluginInstallationInfo>();
                
                string uniqueKey = Guid.NewGuid().ToString();
                installations[uniqueKey] = new CADPluginInstallationInfo()
                {
                    PlatformType = SupportedPluginPlatform.Autocad,
                    PlatformVersion = "2016",
                    //special 1.0.0.0 for versions without plugin version info
                    PluginVersion = new Version("1.0.0.0"),
                    ToBeRemoved = false,
                    PluginModuleFullPath = GetCADModuleFolderFullPath(SupportedPluginPlatform.Autocad, "2016", false, false),
                    PluginConfFileFullPath = GetCADConfigFileFullPath(SupportedPluginPlatform.Autocad, "2016", false, false)
                };
                
                string uniqueKey2 = Guid.NewGuid().ToString();
                installations[uniqueKey2] = new CADPluginInstallationInfo()
                {
                    PlatformType = SupportedPluginPlatform.Revit,
                    PlatformVersion = "2016",
                    PluginVersion = new Version("1.0.0.0"),
                    ToBeRemoved = false,
                    PluginModuleFullPath = GetCADModuleFolderFullPath(SupportedPluginPlatform.Revit, "2016", false),
                    PluginConfFileFullPath = GetCADConfigFileFullPath(SupportedPluginPlatform.Revit, "2016", false)
                };
                
                return installations;
            }
        }
        /// <summary>
        /// Culture values from the registry wrapper's UI language table, except en-us.
        /// </summary>
        private List<string> SupportedCultures { get { return MagiRegistry.UILanguageCultures.Where(c => c.Value != "en-us").Select(c=>c.Value).ToList(); } }
        #endregion private properties
        
        /// <summary>
        /// Writes the embedded resource ElbeTix.&lt;resourceName&gt; to path\fileName, replacing
        /// any existing file. Throws if the resource is missing or the target folder does not
        /// exist; the folder is not created.
        /// </summary>
        public static void CopyEmbeddedFile(string resourceName, string path, string fileName)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(@"ElbeTix." + resourceName))
            {
                if (stream == null)
                    throw new Exception(Properties.Resources.str_File + resourceName + Properties.Resources.str_not_found);
                if (!Directory.Exists(path))
                    throw new Exception(Properties.Resources.str_File + resourceName + Properties.Resources.str_can_not_be_extracted_to_unexisting + path);

                using (System.IO.FileStream outputFile = new System.IO.FileStream(System.IO.Path.Combine(path, fileName), System.IO.FileMode.Create, System.IO.FileAccess.Write))
                {
                    stream.CopyTo(outputFile);
                }
            }
        }

        /// <summary>
        /// Copies sourcePath\fileName into the folder given as path, overwriting any existing file;
        /// the destination comes first in the argument order. Throws if that folder or the source
        /// file is missing.
        /// </summary>
        public static void CopyFileFromFolder(string path, string fileName, string sourcePath)
        {
            string source = Path.Combine(sourcePath, fileName);
            MagiUtils.ShowDebugMsg(String.Format("Copy file from folder sourcepath {0}, filename {1}, path = {2}", sourcePath, fileName, path));
            if (!Directory.Exists(path) || !File.Exists(source))
                throw new Exception(Properties.Resources.str_File + fileName + Properties.Resources.str_can_not_be_extracted_to_unexisting + path);

            File.Copy(source, Path.Combine(path, fileName), true);
        }

        /// <summary>
        /// WinForms message boxes need a single-threaded apartment; the arguments go to the
        /// instance for ParseParams.
        /// </summary>
        [STAThread]
        static void Main(string[] args = null)
        {
            Installer installer = new Installer(args);
            installer.Install();
        }

        public Installer(string[] args = null)
        {
            Args = args;
        }

        /// <summary>
        /// Runs one session and then tries to send a telemetry event whatever the outcome. Failures
        /// are handled by type: an up-to-date version counts as success; a MagiFileException
        /// removes the registry data and shows a retry message; any other exception records failure
        /// in the registry and offers an error report or shows a message box.
        /// </summary>
        public void Install()
        {
            Watch = new Stopwatch();
            Watch.Start();
            string telemetryServer = "";
            string uiLanguageDescription = "";
            string rssFeedRegion = "";
            try
            {
                MagiUtils.ShowDebugMsg("start install/uninstall");
                if (!Registry.IsTraySettingsDefined)
                    Registry.ActiveUILanguage = Registry.MagiCADUILanguage;
                Registry.SetCulture();
                OldVersion = Registry.InstalledVersion;
                NewVersion = AssemblyVersion;
                ParseParams();
                Uninstalling = true;
                Reinstalling = false;
                // Equal registry and assembly versions end the run early through
                // MagiVersionUpToDateException, unless reinstalling or uninstalling.
                if (OldVersion.CompareTo(NewVersion) == 0 && !Reinstalling && !Uninstalling)
                    throw new MagiVersionUpToDateException("");
                MagiUtils.ShowDebugMsg(String.Format("Before uninstalling previous version, IsInstalling = {0}", !Uninstalling));
                // These are read before UnInstallPreviousVersion, which calls Registry.Clear, so
                // the uninstall event is given the values from before that call.
                telemetryServer = Registry.TelemetryServer;
                uiLanguageDescription = Registry.ActiveUILanguageDescription;
                rssFeedRegion = Registry.RSSFeedRegion;
                UnInstallPreviousVersion();
                MagiUtils.ShowDebugMsg("Uninstalling previous version done");
                InstallationSuccessful = true;
            }
            catch (MagiVersionUpToDateException)
            {
                MagiUtils.ShowSystrayInstallationCompleteInfo(false);
                InstallationSuccessful = true;
            }
            catch (MagiFileException e)
            {
                Registry.Remove();
                InstallationErrorMessage = MagiUtils.SafeFormat(Properties.Resources.str_Installing_failed_because, "Installing failed", e.Message);
                MessageBox.Show(MagiUtils.SafeFormat(Properties.Resources.str_InstallationErrorMessage_Please, "Please try again", InstallationErrorMessage),
                    Properties.Resources.str_DalneNex, MessageBoxButtons.OK);
            }
            catch (Exception e)
            {
                Registry.InstallationStatus.errorDescription = e.ToString();
                Registry.InstallationStatus.succeeded = false;
                // The installed version is set to 0.0, so the version check at the start of a
                // later run does not stop it.
                Registry.InstalledVersion = new Version();
                InstallationErrorMessage = e.ToString();
                // An error report is offered only when the configured report URI is an absolute
                // URI and the run is not an uninstall.
                if (Uri.IsWellFormedUriString(Registry.ErrorReportURI, UriKind.Absolute) && !Uninstalling)
                    MagiErrorHandler.ShowErrorReportOptions(new MagiErrorReport() { ErrorDescription = e.ToString(), Browser = Browser });
                else
                    MessageBox.Show(MagiUtils.SafeFormat(Properties.Resources.str_Installing_failed_Please_try_again, "Installing failed, please try again.", Environment.NewLine, e.Message),
                        Properties.Resources.str_DalneNex, MessageBoxButtons.OK);
            }
            MagiUtils.ShowDebugMsg("installation tasks done");

            bool eventsSent = false;
            try
            {
                if (Uninstalling)
                    MagiUtils.SendUninstallEvent(ClientID, Browser, Watch.ElapsedMilliseconds, OldVersion, InstallationSuccessful, InstallationErrorMessage, telemetryServer, uiLanguageDescription, rssFeedRegion);
                else
                {
                    long elapsed = Watch.ElapsedMilliseconds;
                    // For a ClickOnce deployment the activation URI is sent with the event;
                    // otherwise an empty string is sent.
                    string activationUri = ApplicationDeployment.IsNetworkDeployed ? (ApplicationDeployment.CurrentDeployment?.ActivationUri?.ToString() ?? "") : "";
                    MagiUtils.SendInstallEvent(Reinstalling, ClientID, Browser, InstallationSuccessful, InstallationErrorMessage, elapsed, OldVersion, NewVersion, activationUri);
                }
                eventsSent = true;
            }
            catch (Exception e)
            {
                MagiUtils.ShowDebugMsg("installation events sending failed, reason " + e.ToString());
            }
            if (eventsSent)
                MagiUtils.ShowDebugMsg("installation events sent");
        }

        /// <summary>
        /// Reads Uninstall, Reinstall, ClientID and Browser; only the exact value 1 turns a flag
        /// on. Any exception, such as from an argument without '=', is swallowed before any
        /// assignment, so all four keep their earlier values.
        /// </summary>
        private void ParseParams()
        {
            try
            {
                var queryParams = GetQueryStringParameters();
                Uninstalling = ((queryParams.Get("Uninstall") ?? "0") == "1"); //yes/no
                Reinstalling = ((queryParams.Get("Reinstall") ?? "0") == "1"); // yes/no
                ClientID = (queryParams.Get("ClientID") ?? "");
                Browser = (queryParams.Get("Browser") ?? "");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Command-line arguments come first: each is split on '=' and its first two parts are
        /// used, so ClientID=a=b gives ClientID a. Without arguments, a ClickOnce launch uses the
        /// activation URI query; otherwise the collection stays empty. Repeated keys pile up, and
        /// Get returns the values joined by commas, so Uninstall=1 given twice yields 1,1, which
        /// ParseParams treats as off.
        /// </summary>
        private NameValueCollection GetQueryStringParameters()
        {
            NameValueCollection nameValueTable = new NameValueCollection();
            if (Args != null && Args.Length > 0)
            {
                nameValueTable = Args.Aggregate(nameValueTable, (seed, current) =>
                {
                    string[] vals = Regex.Split(current, "=");
                    seed.Add(vals[0], vals[1]);
                    return seed;
                });
            }
            else if (ApplicationDeployment.IsNetworkDeployed)
            {
                string queryString = ApplicationDeployment.CurrentDeployment.ActivationUri.Query;
                nameValueTable = queryString != null ? HttpUtility.ParseQueryString(queryString) : new NameValueCollection();
            }
            return nameValueTable;
        }
    }
}
