using System;
using System.Globalization;
using System.Threading;

namespace RenriRix.Utils
{
    /// <summary>
    /// Use in a using block: it switches the thread culture and UI culture and restores both on
    /// Dispose. A null or blank culture changes nothing. An unknown culture changes nothing either
    /// and sets LocalizationFailedErrorMessage, so that the user can be told.
    /// </summary>
    public class CultureSettings : IDisposable
    {
        private CultureInfo prevCulture;
        private CultureInfo prevUICulture;

        public CultureSettings(string culture)
        {
            if (string.IsNullOrWhiteSpace(culture))
                return;

            CultureInfo cultureInfo;
            try
            {
                cultureInfo = new CultureInfo(culture);
            }
            catch (ArgumentException)
            {
                LocalizationFailedErrorMessage = true;
                return;
            }
            prevCulture = Thread.CurrentThread.CurrentCulture;
            prevUICulture = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
        }

        public bool LocalizationFailedErrorMessage { get; private set; }

        public void Dispose()
        {
            if (prevCulture != null)
            {
                Thread.CurrentThread.CurrentCulture = prevCulture;
                Thread.CurrentThread.CurrentUICulture = prevUICulture;
            }
        }
    }
}
