/*
 * Reads the requested API version from a request and turns the parse exceptions the reader may
 * throw into a MalformedApiVersion fault, so callers get a Result instead of an exception.
 */
using System;
using System.Net.Http;
using Ixdalin.Foundation.Core;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model;
using Ixdalin.Vms.Backend.RestServiceHost.Imp.Versioning;
using static Ixdalin.Foundation.Core.Fault;

namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Utilities
{
    internal static class IApiVersionReaderExtensions
    {
        public static Result<Version, Fault> ParseApiVersion(this IApiVersionReader apiVersionReader, HttpRequestMessage message)
        {
            if (apiVersionReader == null)
            {
                throw new ArgumentNullException(nameof(apiVersionReader));
            }

            // ArgumentException, FormatException and OverflowException all give the same fault and
            // message; any other exception propagates. A null reader throws up front rather than
            // becoming a fault.
            try
            {
                return apiVersionReader.ReadApiVersion(message);
            }
            catch (ArgumentException)
            {
                return Create(
                        WellKnownFaults.MalformedApiVersion,
                        StringConstants.MalformedApiVersion);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                return Create(
                    WellKnownFaults.MalformedApiVersion,
                    StringConstants.MalformedApiVersion);
            }
        }
    }
}
