// Stand-in for Revit's Autodesk.Revit.Exceptions: the exceptions the host throws that add-ins catch.
using System;

namespace Autodesk.Revit.Exceptions
{
    /// <summary>
    /// Thrown when an argument is refused, e.g. a ribbon tab or panel name that is already taken.
    /// </summary>
    public class ArgumentException : Exception
    {
        public ArgumentException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Thrown when the user cancels an interactive step (Esc while picking or placing).
    /// </summary>
    public class OperationCanceledException : Exception
    {
        public OperationCanceledException(string message) : base(message)
        {
        }
    }
}
