/*
 * Carries one entry from Logger.LogAdded to its subscribers.
 */
using System;

namespace Ixdalin.Vms.CameoSdk.TestApplication
{
    class LogAddedEventArgs : EventArgs
    {
        public LogMessage LogMessage { get; set; }
    }
}
