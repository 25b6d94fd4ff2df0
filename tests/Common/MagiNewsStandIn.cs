using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace DalneNex.Tests.Common
{
    /// <summary>
    /// A MagiNews.exe for the tests of its starters: a native program that waits until it is killed
    /// (Mono names a process after its binary), built in a folder of its own that the machine
    /// registry's MagiCAD News key names.
    /// </summary>
    internal static class MagiNewsStandIn
    {
        public const string NewsKey = "SOFTWARE\\Fabrikam Software\\MagiCAD News\\";

        /// <summary>
        /// Builds MagiNews.exe in a new folder and returns the folder.
        /// </summary>
        public static string Build()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            ProcessStartInfo gcc = new ProcessStartInfo("gcc", $"-x c -o \"{Path.Combine(folder, "MagiNews.exe")}\" -")
            {
                UseShellExecute = false,
                RedirectStandardInput = true
            };
            using (Process process = Process.Start(gcc))
            {
                process.StandardInput.Write("#include <unistd.h>\nint main(void) { for (;;) pause(); }\n");
                process.StandardInput.Close();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
            return folder;
        }

        public static void Register(string folder)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(NewsKey))
            {
                key.SetValue("Directory", folder);
            }
        }

        /// <summary>
        /// The MagiNews processes started from the folder, once they are as many as expected or
        /// five seconds have passed.
        /// </summary>
        public static Process[] WaitFor(string folder, int count)
        {
            Process[] processes = Started(folder);
            for (int i = 0; i < 50 && processes.Length != count; i++)
            {
                Thread.Sleep(100);
                processes = Started(folder);
            }
            return processes;
        }

        /// <summary>
        /// A process's command line, its program's path first; empty once it has ended.
        /// </summary>
        public static string[] CommandLine(Process process)
        {
            try
            {
                return File.ReadAllText($"/proc/{process.Id}/cmdline").TrimEnd('\0').Split('\0');
            }
            catch (IOException)
            {
                return new string[0];
            }
        }

        /// <summary>
        /// Removes the key, kills what was started from the folder and deletes the folder.
        /// </summary>
        public static void Remove(string folder)
        {
            Registry.LocalMachine.DeleteSubKeyTree(NewsKey, false);
            Started(folder).ToList().ForEach(p => p.Kill());
            Directory.Delete(folder, true);
        }

        private static Process[] Started(string folder)
        {
            return Process.GetProcessesByName("MagiNews").Where(p => CommandLine(p).FirstOrDefault() == Path.Combine(folder, "MagiNews.exe")).ToArray();
        }
    }
}
