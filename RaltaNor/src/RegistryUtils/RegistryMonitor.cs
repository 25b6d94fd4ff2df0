using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace RegistryUtils
{
    /// <summary>
    /// Watches one registry key and raises RegChanged, on its own background thread, when the key
    /// changes. The key is read again at a short interval and compared with what was read before:
    /// its values when the filter holds Value. Subkey, Attribute and Security changes are not seen.
    /// Creating or deleting the key counts as a change.
    /// </summary>
    public class RegistryMonitor
    {
        private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(200);

        private readonly RegistryHive hive;
        private readonly string subKey;
        private Thread thread;
        private ManualResetEvent stopEvent;

        public event EventHandler RegChanged;

        public RegChangeNotifyFilter RegChangeNotifyFilter { get; set; } =
            RegChangeNotifyFilter.Key | RegChangeNotifyFilter.Attribute | RegChangeNotifyFilter.Value | RegChangeNotifyFilter.Security;

        public RegistryMonitor(RegistryHive hive, string subKey)
        {
            this.hive = hive;
            this.subKey = subKey;
        }

        /// <summary>
        /// The key is read once here, so a change made right after Start is reported.
        /// </summary>
        public void Start()
        {
            if (thread != null)
                return;

            string lastState = ReadState();
            var stop = stopEvent = new ManualResetEvent(false);
            thread = new Thread(() =>
            {
                while (!stop.WaitOne(PollInterval))
                {
                    string state = ReadState();
                    if (state != lastState)
                    {
                        lastState = state;
                        RegChanged?.Invoke(this, EventArgs.Empty);
                    }
                }
            })
            { IsBackground = true, Name = "RegistryMonitor" };
            thread.Start();
        }

        /// <summary>
        /// Returns once the watching thread has ended, so no RegChanged follows. Called from a
        /// RegChanged handler, it does not wait for its own thread.
        /// </summary>
        public void Stop()
        {
            if (thread == null)
                return;

            stopEvent.Set();
            if (thread != Thread.CurrentThread)
                thread.Join();
            thread = null;
        }

        private string ReadState()
        {
            using (RegistryKey key = RegistryKey.OpenBaseKey(hive, RegistryView.Default).OpenSubKey(subKey))
            {
                if (key == null)
                    return null;

                var state = new StringBuilder();
                if ((RegChangeNotifyFilter & RegChangeNotifyFilter.Value) != 0)
                {
                    foreach (string name in key.GetValueNames())
                    {
                        object value = key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                        string text = value is Array array
                            ? string.Join(",", array.Cast<object>())
                            : Convert.ToString(value, CultureInfo.InvariantCulture);
                        state.Append(name).Append('=').Append(key.GetValueKind(name)).Append(':').Append(text).Append('\n');
                    }
                }
                return state.ToString();
            }
        }
    }
}
