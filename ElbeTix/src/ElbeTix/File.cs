/*
 * Declares two internal exception types that each carry only an optional message, which defaults
 * to an empty string.
 */
using System;

namespace ElbeTix
{
    internal class MagiFileException : Exception
    {
        internal MagiFileException( string message = "" ) : base( message )
        {
        }
    }

    internal class MagiVersionUpToDateException : Exception
    {
        internal MagiVersionUpToDateException( string message = "" ) : base( message )
        {
        }
    }
}
