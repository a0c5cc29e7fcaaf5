namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.ExceptionHandling
{
    using System;
    using System.Runtime.ExceptionServices;
    using System.Web.Http.ExceptionHandling;

    /// <summary>
    /// An exception handler to retain original exception stack trace (web api sets new exception stack trace).
    /// </summary>
    /// <remarks>
    /// Manual manipulation of exception stack trace is necessary due to automatic behaviors of .NET.
    /// https://stackoverflow.com/questions/4809421/exceptiondispatchinfo-capture-vs-exception-setstacktrace
    /// </remarks>
    internal sealed class ForwardingExceptionHandler : ExceptionHandler
    {
        /// <inheritdoc />
        public override void Handle(ExceptionHandlerContext context)
        {
            if (context is null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // Rethrowing through ExceptionDispatchInfo lets the exception leave Web API with its
            // original stack trace, rather than being turned into an error response here.
            ExceptionDispatchInfo.Capture(context.Exception).Throw();
        }
    }
}
