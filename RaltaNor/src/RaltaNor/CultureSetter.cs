/*
 * Saves the calling thread's culture and UI culture, then calls registry.SetCulture; Dispose puts
 * both saved cultures back.
 */
using System;
using System.Globalization;
using System.Threading;

namespace RaltaNor
{
    public class CultureSetter : IDisposable
    {
        private readonly CultureInfo originalCultureInfo_;
        private readonly CultureInfo originalUICultureInfo_;

        public CultureSetter(MagiRegistry registry)
        {
            // Captured before SetCulture runs, so Dispose must run on this same thread to undo its
            // change.
            originalCultureInfo_ = Thread.CurrentThread.CurrentCulture;
            originalUICultureInfo_ = Thread.CurrentThread.CurrentUICulture;

            registry.SetCulture();
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = originalCultureInfo_;
            Thread.CurrentThread.CurrentUICulture = originalUICultureInfo_;
        }
    }
}
