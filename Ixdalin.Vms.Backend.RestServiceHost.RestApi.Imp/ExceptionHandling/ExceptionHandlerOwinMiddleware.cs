/*
 * OWIN middleware that wraps the rest of the pipeline. It converts any non-critical exception
 * thrown further down into a Fault, logs it, and has the formatter write the fault response.
 * ExceptionToMessageConverter flattens the exception and its inner exceptions into one log string.
 */
namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.ExceptionHandling
{
    using System;
    using System.Collections.Generic;
    using System.Security.Authentication;
    using System.Text;
    using System.Threading.Tasks;
    using Ixdalin.Foundation.Core;
    using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model;
    using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Utilities;
    using Microsoft.Owin;
    using log4net;

    internal sealed class ExceptionHandlerOwinMiddleware : OwinMiddleware
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ExceptionHandlerOwinMiddleware));
        private readonly IOwinFaultResponseFormatter owinFaultResponseFormatter;

        public ExceptionHandlerOwinMiddleware(OwinMiddleware next, IOwinFaultResponseFormatter owinFaultResponseFormatter)
            : base(next)
        {
            this.owinFaultResponseFormatter = owinFaultResponseFormatter ?? throw new ArgumentNullException(nameof(owinFaultResponseFormatter));
        }

        public override async Task Invoke(IOwinContext context)
        {
            try
            {
                // Exceptions thrown by any later middleware or by the Web API pipeline surface
                // here.
                await Next.Invoke(context);
            }
            catch (Exception exception) when (!exception.IsCritical())
            {
                // This is the caller's remote IP address, though the log line labels it URI.
                var ipAddress = context.Request.RemoteIpAddress;
                var method = context.Request.Method.ToString();
                var exceptionMessage = ExceptionToMessageConverter(exception);

                Fault fault;
                switch (exception)
                {
                    // An ApiFaultException keeps its own fault, FormatException becomes
                    // BadRequest, AuthenticationException becomes Unauthenticated, and any other
                    // exception goes through Fault.FromException.
                    case ApiFaultException apiFaultException:
                        fault = apiFaultException.Fault;
                        break;
                    case FormatException _:
                        fault = Fault.Create(WellKnownFaults.BadRequest, exception.Message);
                        break;
                    case AuthenticationException _:
                        fault = Fault.Create(WellKnownFaults.Unauthenticated, exception.Message);
                        break;
                    default:
                        fault = Fault.FromException(exception);
                        break;
                }

                // Handled exceptions are logged at Info level only.
                Log.Info($"Exception caught at invocation of config api and returning fault response. Details: URI:{ipAddress} Method:{method} Exception: {exceptionMessage}");
                this.owinFaultResponseFormatter.ConfigureFaultResponse(context.Response, fault);
            }
        }

        /// <summary>
        /// Follows only the InnerException chain, outermost first. For example, an
        /// InvalidOperationException "a" wrapping an IOException "b" gives (0)
        /// System.InvalidOperationException: "a" (1) System.IO.IOException: "b", with a trailing
        /// space.
        /// </summary>
        internal static string ExceptionToMessageConverter(Exception exception)
        {
            var exceptionList = new List<Exception> { exception };
            var innerException = exception.InnerException;
            while (innerException != null)
            {
                exceptionList.Add(innerException);
                innerException = innerException.InnerException;
            }

            var messageBuilder = new StringBuilder();
            for (var i = 0; i < exceptionList.Count; i++)
            {
                var currentException = exceptionList[i];
                messageBuilder.Append($"({i}) {currentException.GetType()}: \"{currentException.Message}\" ");
            }

            return messageBuilder.ToString();
        }
    }
}
