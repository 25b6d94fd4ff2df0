// Stand-in for the runtime classes of the EO libraries (EO.Base.Runtime, EO.WebBrowser.Runtime)
// and the engine (EO.WebEngine.Engine). The licence check stays in force: no key is accepted, so
// no engine starts.
using System;

namespace EO.Base
{
    public static class Runtime
    {
        /// <summary>
        /// Raised for errors inside the browser runtime; with no engine running it never is.
        /// </summary>
        public static event EventHandler<ExceptionEventArgs> Exception;

        public static void Shutdown()
        {
        }
    }

    public class ExceptionEventArgs : EventArgs
    {
        public Exception ErrorException { get; }
    }
}

namespace EO.WebBrowser
{
    public static class Runtime
    {
        /// <summary>
        /// The stand-in knows no valid licence key, so every key is refused.
        /// </summary>
        public static void AddLicense(string key)
        {
            throw new ArgumentException("The licence key is not valid.", nameof(key));
        }
    }
}

namespace EO.WebEngine
{
    public class Engine
    {
        private Engine()
        {
        }

        public bool AllowRestart { get; set; }

        public EngineOptions Options { get; } = new EngineOptions();

        /// <summary>
        /// An engine starts only under a valid licence, and the stand-in accepts none.
        /// </summary>
        public static Engine Create(string name)
        {
            throw new InvalidOperationException(string.Format("Engine '{0}' cannot start without a licence.", name));
        }
    }

    public class EngineOptions
    {
        public string CachePath { get; set; }
    }
}
