/*
 * Measures how long a block takes, from construction to Dispose, and logs the time, so a using
 * block times the code it wraps.
 */
using System;

namespace Ixdalin.Vms.CameoSdk.TestApplication
{
    internal class TimeMeasurer : IDisposable
    {
        private readonly string message;
        private readonly DateTime timeStart = DateTime.UtcNow;
        public TimeMeasurer(string message)
        {
            this.message = message;
        }

        public void Dispose()
        {
            // The elapsed time is truncated to whole milliseconds.
            Logger.Log("Time of {0}: {1} ms", message, (int)(DateTime.UtcNow - timeStart).TotalMilliseconds);
        }
    }
}
