using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using DalneNex.Connect.Common;
using Microsoft.Win32;
using Xunit;

namespace DalneNex.Tests.Common
{
    public class MagiNewsStarterTests
    {
        private const string newsKey = "SOFTWARE\\Fabrikam Software\\MagiCAD News\\";

        // Waits up to five seconds for the processes named MagiNews to be as many as expected.
        private static Process[] WaitForMagiNews(int count)
        {
            Process[] processes = Process.GetProcessesByName("MagiNews");
            for (int i = 0; i < 50 && processes.Length != count; i++)
            {
                Thread.Sleep(100);
                processes = Process.GetProcessesByName("MagiNews");
            }
            return processes;
        }

        // A native MagiNews.exe that waits until it is killed; Mono names a process after its binary.
        private static void BuildMagiNews(string folder)
        {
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
        }

        [Fact]
        public void StartsMagiNewsFromItsRegistryKeyWithQuotedArgumentsAndShutsItDown()
        {
            MagiNewsStarter starter = new MagiNewsStarter("DalneNex", "Revit 2019", "2018 UR-2");
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            try
            {
                BuildMagiNews(folder);
                starter.StartMagiNews();
                Thread.Sleep(500);
                Assert.Empty(Process.GetProcessesByName("MagiNews"));

                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(newsKey))
                {
                    key.SetValue("Directory", folder);
                }
                starter.StartMagiNews();

                Process news = Assert.Single(WaitForMagiNews(1));
                string[] argv = File.ReadAllText($"/proc/{news.Id}/cmdline").TrimEnd('\0').Split('\0');
                Assert.Equal(new[] { "DalneNex", "Revit 2019", "2018 UR-2" }, argv.Skip(1));

                starter.ShutDownMagiNews();
                Assert.Empty(WaitForMagiNews(0));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(newsKey, false);
                Process.GetProcessesByName("MagiNews").ToList().ForEach(p => p.Kill());
                Directory.Delete(folder, true);
            }
        }
    }
}
