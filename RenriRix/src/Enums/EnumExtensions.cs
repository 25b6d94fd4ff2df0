using System;
using System.Linq;
using EO.WebBrowser;

namespace RenriRix.Enums
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Maps a function name of the page to its FunctionCall, ignoring case. Any other name,
        /// a number included, gives the fallback.
        /// </summary>
        public static FunctionCall TryGetFunction(this string functionName, FunctionCall fallback)
        {
            string name = Enum.GetNames(typeof(FunctionCall)).FirstOrDefault(n => string.Equals(n, functionName, StringComparison.OrdinalIgnoreCase));
            return name != null ? (FunctionCall)Enum.Parse(typeof(FunctionCall), name) : fallback;
        }

        /// <summary>
        /// The level a code's prefix names.
        /// </summary>
        public static ErrorLevel ToErrorLevel(this ResourceCode code)
        {
            string name = code.ToString();
            if (name.StartsWith("FatalError"))
                return ErrorLevel.FATAL;
            if (name.StartsWith("Error"))
                return ErrorLevel.ERROR;
            return name.StartsWith("Warning") ? ErrorLevel.WARNING : ErrorLevel.INFO;
        }

        public static ErrorLevel ToErrorLevel(this ConsoleMessageSeverity severity)
        {
            switch (severity)
            {
                case ConsoleMessageSeverity.Error:
                    return ErrorLevel.ERROR;
                case ConsoleMessageSeverity.Warning:
                    return ErrorLevel.WARNING;
                default:
                    return ErrorLevel.INFO;
            }
        }
    }
}
