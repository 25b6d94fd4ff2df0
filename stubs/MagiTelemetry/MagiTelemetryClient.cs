// Stand-in for the MagiTelemetry.Lib telemetry client. The real client sends events to a telemetry
// server; this one writes each event sent while enabled as one JSON line (event name, server, app
// key and the event's data) to events.jsonl in the folder named by the environment variable
// MAGITELEMETRY_FOLDER. Without that variable the events go nowhere.
using System;
using System.IO;
using MagiTelemetry.Lib.Classes;
using Newtonsoft.Json;

namespace MagiTelemetry.Lib
{
    /// <summary>
    /// The telemetry back end the events go to. Production is the stored default.
    /// </summary>
    public enum Server
    {
        Production
    }

    /// <summary>
    /// One client for the whole process: Initialize sets it up, Close ends it, and nothing is
    /// written after Close until the next Initialize.
    /// </summary>
    public static class MagiTelemetryClient
    {
        public const string FolderVariable = "MAGITELEMETRY_FOLDER";

        private static readonly object sync_ = new object();
        private static string appKey_;
        private static Server server_;
        private static bool enabled_;

        public static void Initialize(string appKey, Server server, MagiTelemetryEnabler enabler)
        {
            lock (sync_)
            {
                appKey_ = appKey;
                server_ = server;
                enabled_ = enabler.Enabled;
            }
        }

        public static void SendEvent(string eventName, object data)
        {
            string folder = Environment.GetEnvironmentVariable(FolderVariable);
            lock (sync_)
            {
                if (!enabled_ || string.IsNullOrEmpty(folder))
                    return;

                string line = JsonConvert.SerializeObject(new { Event = eventName, Server = server_.ToString(), Key = appKey_, Data = data });
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, "events.jsonl"), line + "\n");
            }
        }

        public static void Close()
        {
            lock (sync_)
            {
                enabled_ = false;
            }
        }
    }
}

namespace MagiTelemetry.Lib.Classes
{
    /// <summary>
    /// Whether the client sends anything at all.
    /// </summary>
    public class MagiTelemetryEnabler
    {
        internal bool Enabled { get; }

        private MagiTelemetryEnabler(bool enabled)
        {
            Enabled = enabled;
        }

        public static MagiTelemetryEnabler FromBoolean(bool enabled)
        {
            return new MagiTelemetryEnabler(enabled);
        }
    }
}
