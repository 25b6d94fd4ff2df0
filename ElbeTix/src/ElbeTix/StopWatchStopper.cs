/*
 * Pauses a given stopwatch for the life of a using block: it stops on construction and restarts on
 * Dispose, and a null watch is ignored.
 */
using System;
using System.Diagnostics;

namespace ElbeTix
{
    internal class StopWatchStopper : IDisposable
    {
        private Stopwatch Watch { get; set; }
        internal StopWatchStopper( Stopwatch watch )
        {
            this.Watch = watch;
            if( this.Watch != null ) this.Watch.Stop();
        }
        public void Dispose()
        {
            if( this.Watch != null ) this.Watch.Start();
        }
    }
}
