namespace Ixdalin.Vms.CameoSdk.Core
{

    /// <summary>
    /// Stores the internal SDK state
    /// </summary>
    internal class SdkStateProvider : ISdkStateProvider
    {
        /// <summary>
        /// Changes only from false to true. It is set by Shutdown, and only when the IoC context
        /// had been pushed.
        /// </summary>
        private bool stopped;

        /// <summary>
        /// Returns true if the SDK is not working any more.
        /// This is the case after the last call to Shutdown.
        /// </summary>
        public bool IsStopped
        {
            get
            {
                return stopped;
            }
        }

        /// <summary>
        /// Sets the SDK state to be stopped.
        /// This method is meant to be called only by the SDK itself.
        /// Hence it is not defined in the public interface.
        /// </summary>
        public void Stop()
        {
            stopped = true;
        }
    }
}
