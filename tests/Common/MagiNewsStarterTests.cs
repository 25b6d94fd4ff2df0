using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using DalneNex.Connect.Revit;
using Microsoft.Win32;
using Xunit;

namespace DalneNex.Tests.Common
{
    /// <summary>
    /// MagiNews as the Welvidor add-in starts and ends it, through the MagiNews stand-in that
    /// test.sh builds (stubs/MagiNews/bin/MagiNews.exe), whose folder the machine registry names.
    /// </summary>
    public class MagiNewsStarterTests
    {
        private const string NewsKey = "SOFTWARE\\Fabrikam Software\\MagiCAD News\\";
        private static readonly string folder = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(MagiNewsStarterTests).Assembly.Location),
            "..", "..", "..", "..", "stubs", "MagiNews", "bin"));

        [Fact]
        public void StartsMagiNewsOnlyForAMagiCADVersionWithQuotedArgumentsAndShutsItDown()
        {
            MagiNewsHandler news = new MagiNewsHandler("2021", "2018 UR-2");
            try
            {
                // Without its key nothing is started, and nothing thrown; nor without a MagiCAD version.
                news.LaunchMagiNews();
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(NewsKey))
                {
                    key.SetValue("Directory", folder);
                }
                new MagiNewsHandler("2021", " ").LaunchMagiNews();
                Thread.Sleep(500);
                Assert.Empty(WaitFor(0));

                news.LaunchMagiNews();
                Process started = Assert.Single(WaitFor(1));
                Assert.Equal(new[] { "DalneNex", "Revit2021", "2018 UR-2" }, CommandLine(started).Skip(1));

                news.CloseMagiNews();
                Assert.Empty(WaitFor(0));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(NewsKey, false);
                Started().ToList().ForEach(p => p.Kill());
            }
        }

        /// <summary>
        /// The MagiNews processes started from the folder, once they are as many as expected or
        /// five seconds have passed.
        /// </summary>
        private static Process[] WaitFor(int count)
        {
            Process[] processes = Started();
            for (int i = 0; i < 50 && processes.Length != count; i++)
            {
                Thread.Sleep(100);
                processes = Started();
            }
            return processes;
        }

        private static Process[] Started()
        {
            return Process.GetProcessesByName("MagiNews").Where(p => CommandLine(p).FirstOrDefault() == Path.Combine(folder, "MagiNews.exe")).ToArray();
        }

        /// <summary>
        /// A process's command line, its program's path first; empty once it has ended.
        /// </summary>
        private static string[] CommandLine(Process process)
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
    }
}
