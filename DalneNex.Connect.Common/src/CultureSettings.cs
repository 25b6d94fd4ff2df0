/*
 * Switches the current thread's culture and UI culture for the life of a using block, and restores
 * the earlier pair on Dispose.
 */
using System;
using System.Globalization;
using System.Threading;

namespace DalneNex.Connect.Common
{
    public class CultureSettings : IDisposable
    {
        private CultureInfo prevCulture;
        private CultureInfo prevUICulture;

        public CultureSettings(string culture)
        {
            // A null or blank name leaves the thread unchanged and the saved fields null, so
            // Dispose then restores nothing.
            if (!string.IsNullOrWhiteSpace(culture))
            {
                prevCulture = Thread.CurrentThread.CurrentCulture;
                prevUICulture = Thread.CurrentThread.CurrentUICulture;
                Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
            }
        }

        public void Dispose()
        {
            if (prevCulture != null && prevUICulture != null)
            {
                Thread.CurrentThread.CurrentCulture = prevCulture;
                Thread.CurrentThread.CurrentUICulture = prevUICulture;
            }
        }
    }
}
