/*
 * Static helpers for the program: thin telemetry wrappers, shell launching of pages, files and
 * folders, file name cleaning, and control of two helper processes, a local download server and a
 * system tray app, reached over WCF named pipes. The Ensure methods start a process from a path in
 * MagiRegistry and poll the matching IsAlive probe until it answers or gives up. Tray messages go
 * through SysTrayProxy, whose constructor first ensures the tray is running. StopServices asks the
 * server to stop, falls back to stopping the tray, then waits and kills leftover processes by
 * name.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace RaltaNor
{
    public static class MagiUtils
    {
        #region Telemetry Handling

        public static void OpenDalneNexWWWPage()
        {
            OpenWWWPage(RaltaNor.Properties.Resources.str_www_dalnenex_com, false);
        }

        /// <summary>
        /// Each telemetry wrapper creates a fresh Telemetry, makes one send call and disposes it
        /// when the using block ends, even if the send throws; exceptions are not caught here and
        /// reach the caller.
        /// </summary>
        public static void SendNewsEvent(string url, List<string> tags)
        {
            using (Telemetry telemetry = new Telemetry())
            {
                telemetry.SendNewsClickedEvent(url, tags);
            }
        }

        public static void SendAdEvent(string url, string fromPage)
        {
            using (Telemetry telemetry = new Telemetry())
            {
                telemetry.SendAdEvent(url, fromPage);
            }
        }

        public static void SendBelviLixPageOpenedEvent(string fromPage)
        {
            using (Telemetry telemetry = new Telemetry())
            {
                // The BelviLix event is sent through SendMagiCADPageOpenedEvent.
                telemetry.SendMagiCADPageOpenedEvent(fromPage);
            }
        }

        public static void SendDalneNexPageOpenedEvent(string fromPage)
        {
            using (Telemetry telemetry = new Telemetry())
            {
                telemetry.SendDalneNexPageOpenedEvent(fromPage);
            }
        }

        public static void SendUpdateDalneNexEvent(bool updateStarted, string url)
        {
            using (Telemetry telemetry = new Telemetry())
            {
                telemetry.SendUpdateDalneNexEvent(updateStarted, url);
            }
        }

        /// <summary>
        /// All twelve arguments pass through unchanged and in the same order, so a change to
        /// Telemetry.SendDownloadEvent's signature must be mirrored here.
        /// </summary>
        public static void SendDownloadEvent(
            bool downloadSuccessful,
            string downloadErrorDescription,
            bool installedWithCADPlugin,
            string manufacturer,
            string productCode,
            string familyProductCode,
            string platform,
            string platformType,
            string platformVersion,
            long downloadTimeMS,
            string fileName,
            bool fileAlreadyExists)
        {
            using (Telemetry telemetry = new Telemetry())
            {
                telemetry.SendDownloadEvent(
                    downloadSuccessful,
                    downloadErrorDescription,
                    installedWithCADPlugin,
                    manufacturer,
                    productCode,
                    familyProductCode,
                    platform,
                    platformType,
                    platformVersion,
                    downloadTimeMS,
                    fileName,
                    fileAlreadyExists);
            }
        }

        public static void SendUninstallEvent(
            string clientID,
            string browser,
            long elapsedTimeMS,
            Version oldVersion,
            bool unInstallationSuccessful,
            string unInstallationErrorMessage,
            string telemetryServer,
            string uiLanguage,
            string RSSFrom
            )
        {
            using (Telemetry telemetry = new Telemetry())
            {
                telemetry.SendUninstallEvent(
                    clientID,
                    browser,
                    elapsedTimeMS,
                    oldVersion,
                    unInstallationSuccessful,
                    unInstallationErrorMessage,
                    telemetryServer,
                    uiLanguage,
                    RSSFrom);
            }
        }

        public static void SendInstallEvent(bool reinstalling, string clientID, string browser, bool installationSuccessful, string installationErrorMessage,
            long elapsedTimeMS, Version oldVersion, Version newVersion, string fromUri)
        {
            using (Telemetry telemetry = new Telemetry())
            {
                telemetry.SendInstallEvent(
                    reinstalling,
                     clientID,
                     browser,
                     installationSuccessful,
                     installationErrorMessage,
                    elapsedTimeMS,
                    oldVersion,
                    newVersion,
                    fromUri);
            }
        }

        #endregion

        #region Base tools
        public static void OpenBelviLixWWWPage()
        {
            OpenWWWPage(RaltaNor.Properties.Resources.str_www_magicad_com, false);
        }
        /// <summary>
        /// With forceIE the URI is an argument to IExplore.exe; otherwise the URI itself is the
        /// thing started, so the shell opens it with its registered handler. Any launch failure,
        /// such as no handler or a bad string, is swallowed and nothing opens.
        /// </summary>
        public static void OpenWWWPage(string uri, bool hidden = false, bool forceIE = false)
        {
            try
            {
                if (forceIE)
                {
                    Process.Start(new ProcessStartInfo("IExplore.exe", uri) { WindowStyle = hidden ? ProcessWindowStyle.Hidden : ProcessWindowStyle.Normal });
                }
                else
                {

                    Process.Start(new ProcessStartInfo(uri) { WindowStyle = hidden ? ProcessWindowStyle.Hidden : ProcessWindowStyle.Normal });
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Only absolute, well formed URIs reach the string overload; a relative Uri makes
        /// AbsoluteUri throw, a null one throws too, and the catch swallows both.
        /// </summary>
        public static void OpenWWWPage(Uri uri, bool hidden = false, bool forceIE = false)
        {
            try
            {
                if (Uri.IsWellFormedUriString(uri.AbsoluteUri, UriKind.Absolute))
                {
                    OpenWWWPage(uri.AbsoluteUri, hidden, forceIE);
                }
            }
            //the url didn't work
            catch (Exception) { /*fail silently*/ }
        }

        /// <summary>
        /// Opens Explorer only when the folder exists; a missing folder or a start failure does
        /// nothing.
        /// </summary>
        public static void OpenFolder(string path)
        {
            try
            {
                if (Directory.Exists(path))
                    Process.Start("explorer.exe", path);
            }
            catch (Exception) { /*fail silently*/ }
        }
        public static void OpenFolderWithFilePreselected(string path)
        {
            try
            {
	            // Explorer's /Select switch opens the parent folder with this file highlighted;
	            // the quotes keep a path with spaces as one argument.
	            if (!File.Exists(path)) return;
	            Process.Start("explorer.exe", String.Format("/Select,\"{0}\"", path));
            }
            catch (Exception) { /*fail silently*/ }
        }

		/// <summary>
		/// Every character listed by Path.GetInvalidFileNameChars is escaped into one character
		/// class and replaced with an underscore, so a:b.txt becomes a_b.txt; with noteAlsoRfa the
		/// result is then cleaned further by GetSafeRfaName.
		/// </summary>
		public static string GetSafeFileName(string fileName, bool noteAlsoRfa = false)
		{

			string name = fileName;

			// firstly - replace any invalid chars in the file name
			var regexInvalidChars = new Regex("[" + Regex.Escape(String.Join(",", Path.GetInvalidFileNameChars())) + "]");
			name = regexInvalidChars.Replace(name, "_");

			if (noteAlsoRfa)
			{
				name = GetSafeRfaName(name);
			}
			return name;
		}

	    public static string GetSafeRfaName(string rfaName)
	    {
		    // The extension is cut off first and added back at the end, because the set below also
		    // replaces dots; Pump{A}.rfa becomes Pump{A}, then Pump(A), and returns as
		    // Pump(A).rfa. A name with no extension skips the cut and gets nothing appended.
		    var ext = Path.GetExtension(rfaName);
			if (ext.Count() > 0 && rfaName.LastIndexOf(ext) > -1)
				rfaName = rfaName.Substring(0, rfaName.LastIndexOf(ext));

		    // Opening braces, angle brackets and square brackets become an opening parenthesis;
		    // the next step maps their closing partners to a closing parenthesis.
		    var regexOpenCurlyBraceChar = new Regex("[{,<,[]");
		    var replacedOpenCurlyBrace = regexOpenCurlyBraceChar.Replace(rfaName, "(");

		    var regexCloseCurlyBraceChar = new Regex("[},>,\\]]");
		    var replacedCloseCurlyBrace = regexCloseCurlyBraceChar.Replace(replacedOpenCurlyBrace, ")");

		    // Slashes, pipes, dots, colons, semicolons, question marks, backslashes, accents,
		    // asterisks, percent signs and quotes become underscores, so a.b.rfa returns as
		    // a_b.rfa because only the inner dot is left at this point.
		    var regexInvalidChars = new Regex("[~,/,|,.,:,;,?,\\\\,´,`,*,%,',\"]");
			var replacedInvalidChars = regexInvalidChars.Replace(replacedCloseCurlyBrace, "_");
		    return replacedInvalidChars+ext;
	    }

		/// <summary>
		/// UseShellExecute opens the file with the program associated with its type; a missing file
		/// is ignored and start errors are swallowed.
		/// </summary>
		public static void OpenFile(string path)
        {
            try
            {
                if (File.Exists(path))
                    Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            catch (Exception) { /*fail silently*/ }
        }

        /// <summary>
        /// The openas verb makes the shell show its Open With chooser for the file instead of
        /// opening it directly.
        /// </summary>
        public static void OpenFileWith(string path)
        {
            try
            {
                if (File.Exists(path))
                    Process.Start(new ProcessStartInfo(path) { Verb = "openas" });
            }
            catch (Exception) { /*fail silently*/ }
        }

        /// <summary>
        /// Success is judged by checking afterwards that the file is gone, not by the absence of an
        /// exception; File.Delete does not throw for a missing file, so a path that never existed
        /// also gives true, while a locked file gives false.
        /// </summary>
        public static bool TryDelete(string file)
        {

            var success = false;
            try
            {
                File.Delete(file);
                success = !new FileInfo(file).Exists;
            }
            catch
            {
            }
            return success;
        }

        /// <summary>
        /// Deletes recursively; a missing folder makes Directory.Delete throw, so unlike TryDelete
        /// this returns false when there was nothing to delete.
        /// </summary>
        public static bool TryDeleteFolder(string folder)
        {

            var success = false;
            try
            {
                Directory.Delete(folder, true);
                success = !new DirectoryInfo(folder).Exists;
            }
            catch (Exception)
            {
            }
            return success;
        }

        #endregion

        #region Local server
        /// <summary>
        /// True only when the DalneNex registry key exists and a file is present at MagiRegistry's
        /// LocalServerPath; any registry or IO error counts as false.
        /// </summary>
        public static bool LocalServerExists()
        {
            var result = false;
            try
            {
                result = MagiRegistry.DalneNexKeyExists()
                         && File.Exists(new MagiRegistry().LocalServerPath);
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Client-side WCF contract for the local download server; operation names and signatures
        /// have to match what the server exposes on its pipe, or calls fail and are reported as not
        /// alive or an empty result.
        /// </summary>
        [ServiceContract]
        private interface IDownloadService
        {
            [OperationContract]
            void DownloadProduct(Uri apiURI, Dictionary<string, string> parameters);

            [OperationContract]
            bool IsAlive();

            [OperationContract]
            void Stop(List<string> installedPluginsToStop);

            [OperationContract]
            List<string> ActivePlugins();
        }

        /// <summary>
        /// Does nothing if the server already answers. Otherwise it throws when the executable is
        /// missing, waits up to 10 seconds for an earlier instance to exit, starts a new one and
        /// polls LocalServerIsAlive every 100 ms up to 500 times, roughly 50 seconds plus probe
        /// time, throwing if it never answers.
        /// </summary>
        public static void EnsureLocalServerIsRunning()
        {
            if (!LocalServerIsAlive())
            {
                var serverPath = new MagiRegistry().LocalServerPath;
                if (!File.Exists(serverPath))
                {
                    // SafeFormat falls back to the plain English text if the localized resource
                    // has a broken placeholder.
                    throw new Exception(
                        Properties.Resources.str_Local_server_application_not_found_in.SafeFormat("Local server not found", serverPath));
                }

                // Matches by executable name without extension, as GetProcessesByName expects, so
                // any process with that name counts, not only one started from serverPath.
                var oldServerProcess =
                    Process.GetProcessesByName(Path.GetFileNameWithoutExtension(serverPath)).Where(
                        p => p != null
                             && p.Id != 0
                             && !p.HasExited).FirstOrDefault();

                if (oldServerProcess != null)
                {
                    oldServerProcess.WaitForExit(10000);
                }

                // Start local server
                var serverProcess = Process.Start(serverPath);
                // WaitForInputIdle throws for a process without a message loop or one that exits
                // meanwhile, so its failure is ignored and readiness is decided by the polling
                // below.
                if (!serverProcess.HasExited)
                {
                    try
                    {
                        serverProcess.WaitForInputIdle(10000);
                    }
                    catch (Exception)
                    {
                    }
                }
                var serverIsAlive = false;
                var counter = 0;
                do
                {
                    System.Threading.Thread.Sleep(100);
                    serverIsAlive = LocalServerIsAlive();
                    counter++;
                } while (!serverIsAlive && counter < 500);

                if (!serverIsAlive)
                {
                    throw new Exception(Properties.Resources.str_Could_not_start_local_server);
                }
            }
        }

        /// <summary>
        /// A new channel to the server's named pipe is built on each call; if nothing listens, the
        /// call throws and the catch turns that into false.
        /// </summary>
        public static bool LocalServerIsAlive()
        {
            var isAlive = false;
            try
            {
                var serviceAddress = "net.pipe://localhost/magidownload";


                var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                var address = new EndpointAddress(serviceAddress);

                var proxy = ChannelFactory<IDownloadService>.CreateChannel(binding, address);

                isAlive = proxy.IsAlive();

                CloseWCFChannel(proxy);
            }
            catch (Exception)
            {
            }
            return isAlive;
        }

        /// <summary>
        /// If the server answers, it is asked to stop itself and the listed plugins; otherwise only
        /// the tray is stopped directly. Either way the method then checks up to 5 times at 500 ms,
        /// about 2.5 seconds, for both helper processes to go away, and kills any still running.
        /// </summary>
        public static void StopServices(List<string> installedPluginsToStop)
        {
            if (LocalServerIsAlive())
            {
                try
                {
                    var serviceAddress = "net.pipe://localhost/magidownload";

                    var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                    var address = new EndpointAddress(serviceAddress);

                    var proxy = ChannelFactory<IDownloadService>.CreateChannel(binding, address);

                    proxy.Stop(installedPluginsToStop);
                    CloseWCFChannel(proxy);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                //fallback in case the webserver is not started, wich can happen in a browser repair scenario 
                StopSysTray();
            }

            // wait to do the counting until the webservices are actually shutting down
            var waitCounter = 0;
            while (ServiceModulesRunning() && waitCounter < 5)
            {
                System.Threading.Thread.Sleep(500);
                waitCounter++;
            }

            if (ServiceModulesRunning())
            {
                RunningServiceProcesses().ForEach(p =>
                {
                    try
                    {
                        p.Kill();
                    }
                    catch (InvalidOperationException)
                    {
                        // It exited on its own after the check.
                    }
                });
            }

        }

        /// <summary>
        /// Collects processes named after both the tray and the server executables from the
        /// registry paths; a name with no match adds nothing, so an empty list means neither is
        /// running.
        /// </summary>
        private static List<Process> RunningServiceProcesses()
        {
            var reg = new MagiRegistry();
            var systemTrayProcessName = Path.GetFileNameWithoutExtension(reg.SystemTrayPath);
            var localServerProcessName = Path.GetFileNameWithoutExtension(reg.LocalServerPath);
            var processesByNames = Process.GetProcessesByName(systemTrayProcessName).Union(Process.GetProcessesByName(localServerProcessName));

            return processesByNames.ToList();
        }

        private static bool ServiceModulesRunning()
        {
            return RunningServiceProcesses().Count() > 0;
        }


        /// <summary>
        /// Returns the initial empty list when the server does not answer or the call fails;
        /// otherwise the server's list is passed through as returned.
        /// </summary>
        public static List<string> GetActivePlugins()
        {
            var result = new List<string>();
            if (LocalServerIsAlive())
            {
                try
                {
                    var serviceAddress = "net.pipe://localhost/magidownload";

                    var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                    var address = new EndpointAddress(serviceAddress);

                    var proxy = ChannelFactory<IDownloadService>.CreateChannel(binding, address);
                    result = proxy.ActivePlugins();
                    CloseWCFChannel(proxy);
                }
                catch (Exception)
                {
                }
            }
            return result;
        }

        #endregion

        #region System tray

        /// <summary>
        /// With useSetting false the tray is always started when it is down; with useSetting true
        /// it starts only if the StartTrayInStartup registry setting is on, and otherwise returns
        /// with the tray still stopped. Waits are longer than for the server: 20 seconds for an old
        /// instance, 50 for input idle, then the same 500 polls of 100 ms.
        /// </summary>
        public static void EnsureSystrayIsRunning(bool useSetting = false)
        {


            if (!SysTrayIsAlive())
            {
                var trayPath = new MagiRegistry().SystemTrayPath;
                if (!File.Exists(trayPath))
                {
                    throw new Exception(
                        Properties.Resources.str_System_tray_application_not_found_in.SafeFormat("System tray application not found", trayPath));
                }

                var oldSysTrayProcess =
                    Process.GetProcessesByName(Path.GetFileNameWithoutExtension(trayPath)).Where(
                        p => p != null
                             && p.Id != 0
                             && !p.HasExited).FirstOrDefault();

                if (oldSysTrayProcess != null)
                {
                    oldSysTrayProcess.WaitForExit(20000);
                }

                if ((useSetting && new MagiRegistry().StartTrayInStartup) || !useSetting)
                {
                    var systrayProcess = Process.Start(trayPath);
                    if (!systrayProcess.HasExited)
                    {
                        try
                        {
                            systrayProcess.WaitForInputIdle(50000);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    var sysTrayIsAlive = false;
                    var counter = 0;
                    do
                    {
                        System.Threading.Thread.Sleep(100);
                        sysTrayIsAlive = SysTrayIsAlive();
                        counter++;
                    } while (!sysTrayIsAlive && counter < 500);

                    if (!sysTrayIsAlive)
                    {
                        throw new Exception(Properties.Resources.str_Could_not_start_system_tray);
                    }
                }
            }
        }

        /// <summary>
        /// Wraps one tray channel; constructing it ensures the tray is running, which may launch
        /// the tray process or throw, and each Show method is a direct WCF call that throws on
        /// failure.
        /// </summary>
        private class SysTrayProxy
        {
            private IMagiSystray Tray { get; set; }

            public SysTrayProxy()
            {
                EnsureSystrayIsRunning();

                var serviceAddress = "net.pipe://localhost/magisystray2";

                var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                binding.ReceiveTimeout = TimeSpan.FromSeconds(0.1);
                var address = new EndpointAddress(serviceAddress);

                Tray = ChannelFactory<IMagiSystray>.CreateChannel(binding, address);
            }

            public void Dispose()
            {
                CloseWCFChannel(Tray);
            }

            public void ShowBalloon(string caption, string text)
            {
                Tray.ShowBalloon(caption, text);
            }

            public void ShowInstallationCompleteBalloon()
            {
                Tray.ShowInstallationCompleteBalloon();
            }

            public void ShowDownloadCompleteBalloon(string downloadedFileFullPath, string description, int timeout = 0)
            {
                Tray.ShowDownloadCompleteBalloon(downloadedFileFullPath, description, timeout);
            }

            public void ShowUnInstallingBalloon()
            {
                Tray.ShowUnInstallingBalloon();
            }

            public void ShowErrorReportBalloon(MagiErrorReport errorReport)
            {
                Tray.ShowErrorReportBalloon(errorReport);
            }

            public void ShowUpdateAppBalloon()
            {
                Tray.ShowUpdateAppBalloon();
            }

            public bool IsAlive()
            {
                return Tray.IsAlive();
            }
            public void Stop()
            {
                Tray.Stop();
            }


        }

        /// <summary>
        /// Close on a faulted channel throws, so a faulted channel is aborted instead; the argument
        /// must be a proxy from ChannelFactory.CreateChannel, which implements IClientChannel, or
        /// the cast throws.
        /// </summary>
        public static void CloseWCFChannel(object wcfChannel)
        {
            IClientChannel channel = (IClientChannel)wcfChannel;
            if (channel.State == CommunicationState.Faulted)
            {
                channel.Abort();
            }
            else
            {
                channel.Close();
            }
        }

        /// <summary>
        /// Probes first so that stopping does not go through SysTrayProxy, whose constructor would
        /// launch the tray only to stop it.
        /// </summary>
        public static void StopSysTray()
        {
            if (SysTrayIsAlive())
            {
                new SysTrayProxy().Stop();
            }
        }

        public static void ShowSystrayUpdateInfo(string message)
        {
            new SysTrayProxy().ShowUpdateAppBalloon();
        }

        /// <summary>
        /// Downloads a JSON string holding a version from CheckRequiredVersionURI and returns true
        /// when it is higher than the installed version; if the download, JSON or version parse
        /// fails, the required version stays 1.0. For example, required 2.1 against installed 2.0
        /// gives CompareTo 1 and so true.
        /// </summary>
        public static bool DoesMC4WRequireUpdate()
        {
            Version currentRequiredVersion = new Version("1.0");
            MagiRegistry registry = new MagiRegistry();
            try
            {
                using (WebClient wc = new WebClient())
                {
                    currentRequiredVersion = new Version(JsonConvert.DeserializeObject<string>(wc.DownloadString(registry.CheckRequiredVersionURI)));
                }
            }
            catch (Exception)
            {
                //swallow exception, proceed with default value of 1.0
            }
            
            return currentRequiredVersion.CompareTo(registry.InstalledVersion) > 0;
        }

        public static void ShowSystrayInfo(string message)
        {
            new SysTrayProxy().ShowBalloon(Properties.Resources.str_DalneNex, message);
        }

        /// <summary>
        /// With throwOnError false any failure, including the tray failing to start, is swallowed.
        /// </summary>
        public static void ShowSystrayInstallationCompleteInfo(bool throwOnError = true)
        {
            try
            {
                new SysTrayProxy().ShowInstallationCompleteBalloon();
            }
            catch (Exception) { if (throwOnError) { throw; } }
        }
        public static void ShowSystrayUninstallingInfo()
        {
            new SysTrayProxy().ShowUnInstallingBalloon();
        }
        /// <summary>
        /// Shows the balloon only if the tray already answers, so it never launches the tray just
        /// for this message.
        /// </summary>
        public static void ShowSystrayUninstallingInfoWithPause()
        {
            if (SysTrayIsAlive())
            {
                ShowSystrayUninstallingInfo();
                // give user a chance to read it
                System.Threading.Thread.Sleep(1500);
            }
        }

        public static void ShowSystrayDownloadInfo(string cadModelFilePath, string description, int timeout = 0)
        {
            new SysTrayProxy().ShowDownloadCompleteBalloon(cadModelFilePath, description, timeout);
        }

        public static void ShowSystrayErrorInfo(MagiErrorReport errorInfo)
        {
            new SysTrayProxy().ShowErrorReportBalloon(errorInfo);
        }
        /// <summary>
        /// Same probe pattern as LocalServerIsAlive but on the tray's pipe, with a 0.1 second
        /// receive timeout; any failure reads as not alive.
        /// </summary>
        public static bool SysTrayIsAlive()
        {
            var isAlive = false;
            try
            {
                var serviceAddress = "net.pipe://localhost/magisystray2";


                var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                binding.ReceiveTimeout = TimeSpan.FromSeconds(0.1);
                var address = new EndpointAddress(serviceAddress);

                var proxy = ChannelFactory<IMagiSystray>.CreateChannel(binding, address);

                isAlive = proxy.IsAlive();

                CloseWCFChannel(proxy);
            }
            catch (Exception)
            {
            }
            return isAlive;
        }


        #endregion

        /// <summary>
        /// Maps registry release strings to product years; a new dictionary is built on each read,
        /// so a caller may change it without affecting others.
        /// </summary>
        public static Dictionary<string, string> AutoCADRegistryValueToVersion
        {
            get
            {
                return new Dictionary<string, string>{
                { "R20.1", "2016" },
                { "R20.0", "2015" },
                { "19.1", "2014" },
                { "19.0", "2013" },
                { "18.2", "2012" },
                { "18.1", "2011" },
                { "18.0", "2010" },
                { "17.2", "2009" },
                { "17.1", "2008" },
                { "17.0", "2007" },
                { "16.2", "2006" },
                { "16.1", "2005" },
                { "16.0", "2004" },
                { "15.0", "2002" }
            };
            }

        }

        /// <summary>
        /// Reverse lookup by year, so 2015 gives R20.0; an unknown year yields the default pair,
        /// whose Key is null.
        /// </summary>
        public static string AutoCADVersionToRegistryValue(string version)
        {
            return AutoCADRegistryValueToVersion.Where(a => a.Value == version).FirstOrDefault().Key;
        }
        /// <summary>
        /// Returns defaultString only when String.Format raises FormatException, as for a malformed
        /// placeholder or an index beyond args; otherwise the formatted text.
        /// </summary>
        public static string SafeFormat(this string format, string defaultString, params Object[] args)
        {
            var result = format;
            try
            {
                result = String.Format(format, args);
            }
            catch (FormatException)
            {
                result = defaultString;
                // just swallow this exception, we have a fallback
            }
            return result;
        }
        /// <summary>
        /// Shows a modal message box only when the registry debug flag is on, blocking the calling
        /// thread until it is dismissed.
        /// </summary>
        public static void ShowDebugMsg(string description)
        {
            if (new MagiRegistry().DebugModeIsOn)
            {
                MessageBox.Show(description);
            }
        }
    }

    /// <summary>
    /// Serialized as a data contract, so only the two DataMember fields are carried.
    /// </summary>
    [DataContract]
    public class MCInstallInfo
    {
        [DataMember]
        public bool succeeded;
        [DataMember]
        public string errorDescription;
    }
    public class CADPluginInstallationInfo
    {
        public SupportedPluginPlatform PlatformType { get; set; } = SupportedPluginPlatform.Autocad;
        public string PluginModuleFullPath { get; set; } = "";
        /// <summary>
        /// Folder properties are recomputed from the full paths on each read rather than stored.
        /// </summary>
        public string PluginModuleFolder { get { return Path.GetDirectoryName(this.PluginModuleFullPath); } }
        public string PluginConfFileFullPath { get; set; } = "";
        public string PluginConfFileFolder { get { return Path.GetDirectoryName(this.PluginConfFileFullPath); } }
        public string PlatformVersion { get; set; } = "";
        public Version PluginVersion { get; set; } = new Version(1, 0);
        public bool ToBeRemoved { get; set; }
    }
}
