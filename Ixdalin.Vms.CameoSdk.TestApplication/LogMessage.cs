/*
 * Holds one log entry, either a text or an exception, stamped with the local time of its creation,
 * and formats it as a line for the log list.
 */
using System;
using Ixdalin.Vms.CameoSdk;


namespace Ixdalin.Vms.CameoSdk.TestApplication
{
    class LogMessage
    {
        public readonly String Message;
        public readonly Exception Exception;
        public readonly DateTime Time = DateTime.Now;

        public LogMessage(String message, Exception exception)
        {
            this.Message = message;
            this.Exception = exception;
        }

        public override string ToString()
        {
            var time = this.Time.ToString("HH:mm:ss.fff");
            // The text is used when present; otherwise Exception must be non-null, because it is
            // dereferenced below.
            if (this.Message != null)
            {
                return time + "   " + this.Message;
            }
            else
            {
                string exMessage = string.Format("{0} {1}: {2}", time, this.Exception.GetType().Name, this.Exception.Message);
                // PtzLockedCameoSdkException entries also append their NameOfOwner value to the
                // line.
                if (this.Exception is PtzLockedCameoSdkException)
                {
                    exMessage += ", NameOfOwner = " + ((PtzLockedCameoSdkException)this.Exception).NameOfOwner;
                }

                return exMessage;
            }
        }
    }
}
