namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.ExceptionHandling
{
    using System;
    using Ixdalin.Foundation.Core;

    /// <summary>
    /// An exception class to be thrown by exception handler.
    /// </summary>
    public class ApiFaultException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ApiFaultException"/> class.
        /// </summary>
        /// <param name="fault">Fault to bring up.</param>
        public ApiFaultException(Fault fault)
            : base(fault?.Message)
        {
            this.Fault = fault ?? throw new ArgumentNullException(nameof(fault));
        }

        /// <summary>
        /// Gets the Fault to bring up.
        /// </summary>
        public Fault Fault { get; }
    }
}
