/*
 * Checks RestartManager.EnumerateProcessesUsingFiles against a shell that keeps a temp file open.
 * While the shell runs, its process is the only one reported for the file. Once it has been killed
 * and waited for, no process is reported.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using RestartManagerWrapper;
using Xunit;

namespace DalneNex.Tests.ElbeTix
{
    public class RestartManagerTests
    {
        [Fact]
        public void ProcessHoldingAFileOpenIsFoundAndNoneOnceItIsFree()
        {
            string file = Path.GetTempFileName();
            // The shell opens the file on a descriptor, says so, and sleeps on with it open.
            var holder = Process.Start(new ProcessStartInfo("sh", "-c 'exec 3<\"$0\"; echo open; exec sleep 60' \"" + file + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            try
            {
                // Waiting for "open" makes sure the descriptor is already open before the query
                // runs; otherwise the query could come too early and find nothing.
                Assert.Equal("open", holder.StandardOutput.ReadLine());
                Assert.Equal(new[] { holder.Id }, RestartManager.EnumerateProcessesUsingFiles(new[] { file }).Select(p => p.Id).ToArray());
            }
            finally
            {
                // WaitForExit after Kill makes the process fully gone before the second query, so
                // it cannot still be reported.
                holder.Kill();
                holder.WaitForExit();
            }
            Assert.Empty(RestartManager.EnumerateProcessesUsingFiles(new[] { file }));
            File.Delete(file);
        }
    }
}
