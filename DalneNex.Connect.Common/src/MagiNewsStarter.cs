/*
 * Starts and stops a separate MagiNews.exe process. StartMagiNews reads the install directory from
 * the local machine registry and launches the executable only if it exists there. The process runs
 * hidden and gets application, platform and version as three quoted arguments. ShutDownMagiNews
 * kills every running process named MagiNews, not only the one this instance started. Both methods
 * swallow any exception, so a missing registry key, value or file means nothing happens.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace DalneNex.Connect.Common
{
    public class MagiNewsStarter
    {
        private string application;
        private string platform;
        private string version;
        Process process;
        string appName = "MagiNews.exe";

        public MagiNewsStarter(string application, string platform, string version)
        {
            this.application = application;
            this.platform = platform;
            this.version = version;
        }

        public void StartMagiNews()
        {
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Fabrikam Software\\MagiCAD News\\");
                if (key != null)
                {
                    // GetValue returns null when the Directory value is absent; the ToString call
                    // then throws, and the empty catch below ends the method.
                    string installPath = key.GetValue("Directory").ToString();
                    if (!string.IsNullOrWhiteSpace(installPath))
                    {
                        installPath = Path.Combine(installPath, appName);
                        if (File.Exists(installPath))
                        {
                            // For application A, platform P and version 1 this yields "A" "P" "1",
                            // so a value containing spaces stays a single argument.
                            string arguments = string.Format("{0}{1}{2} {3}{4}{5} {6}{7}{8}", "\"", application, "\"", "\"", platform, "\"",
                                "\"", version, "\"");
                            process = new Process
                            {
                                StartInfo = new ProcessStartInfo
                                {
                                    WindowStyle = ProcessWindowStyle.Hidden,
                                    FileName = installPath,
                                    Arguments = arguments,
                                    UseShellExecute = false,
                                    CreateNoWindow = true
                                }
                            };
                            process.Start();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public void ShutDownMagiNews()
        {
            try
            {
                //Close all old process.
                Process[] processes = Process.GetProcessesByName("MagiNews");
                // Null entries, Id 0 and processes that have already exited are filtered out
                // before Kill is called.
                processes.Where(p => p != null && p.Id != 0 && !p.HasExited).ToList().ForEach(p => p.Kill());
            }
            catch (Exception)
            {
            }
        }
    }
}
