/*
 * Shared test fixtures. RaltaNorCollection stops the RaltaNor tests from running in parallel, and
 * TestRegistry.Reset wipes their stored settings. LocalHttp is a loopback HTTP server that replies
 * with one fixed text and records each request's content type and body for a test to take.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.Win32;
using Xunit;

namespace DalneNex.Tests.RaltaNor
{
    // The RaltaNor tests share the registry, the cultures and the telemetry client: they run alone.
    [CollectionDefinition("RaltaNor", DisableParallelization = true)]
    public class RaltaNorCollection
    {
    }

    /// <summary>
    /// Constructors of the RaltaNor tests call Reset so that each test starts without stored
    /// settings.
    /// </summary>
    public static class TestRegistry
    {
        public static void Reset()
        {
            // Passing false makes deleting an absent key a no-op instead of an exception, so the
            // first run and repeated resets both work.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Welvidor Oy", false);
        }
    }

    // An HTTP listener on 127.0.0.1 that answers every request with one text and keeps what it got.
    public sealed class LocalHttp : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public string Url { get; }
        public BlockingCollection<Tuple<string, string>> Requests { get; } = new BlockingCollection<Tuple<string, string>>();

        public LocalHttp(string answer)
        {
            // Port 0 lets the system pick a free port; the probe only learns the number and is
            // stopped so that HttpListener can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            // An HttpListener prefix must end with "/", which Url does; tests append paths to it.
            listener.Prefixes.Add(Url);
            listener.Start();
            // Serves requests one at a time on a pool thread. Dispose closes the listener,
            // GetContext then throws, and the catch ends the loop.
            Task.Run(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = listener.GetContext();
                        using (var reader = new StreamReader(context.Request.InputStream))
                            Requests.Add(Tuple.Create(context.Request.ContentType, reader.ReadToEnd()));
                        // Disposing the writer closes the response stream, which completes the
                        // response.
                        using (var writer = new StreamWriter(context.Response.OutputStream))
                            writer.Write(answer);
                    }
                }
                catch (Exception)
                {
                    // The listener was closed.
                }
            });
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
