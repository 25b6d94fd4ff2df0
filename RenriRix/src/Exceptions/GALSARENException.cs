using System;
using RenriRix.Enums;

namespace RenriRix.Exceptions
{
    /// <summary>
    /// An error with the resource code whose texts report it. Made by
    /// ErrorHandler.CreateGALSARENException.
    /// </summary>
    public class GALSARENException : Exception
    {
        public GALSARENException(ResourceCode code, string details, Exception innerException)
            : base(details ?? ResourceHandler.GetTextResourceLog(code), innerException)
        {
            Code = code;
        }

        public ResourceCode Code { get; }
    }
}
