/*
 * Delegating handler that tags each request with a new correlation id, logs the request and its
 * status code at Debug level, and passes the response through unchanged. For a non-success status
 * it also logs the request line at Info level when Debug is off. It then logs the status and the
 * buffered response body at Warn level.
 */
namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Utilities
{
    using System;
    using System.Net.Http;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using log4net;

    /// <summary>
    /// Logging Handler
    /// </summary>
    public class RequestResponseLogHandler : DelegatingHandler
    {
        /// <summary>
        /// Logger.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(RequestResponseLogHandler));

        /// <inheritdoc />
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            // A fresh id per request ties the request, status and body lines of one exchange
            // together in the log.
            var correlationId = Guid.NewGuid();
            var method = request?.Method;
            var userAgent = request?.Headers.UserAgent.ToString();
            var uri = request?.RequestUri.AbsoluteUri;

            var requestDataFormat = $@"[CorrelationId:{correlationId}] Uri:{uri} Method:{method} UserAgent:{userAgent}";
            Logger.Debug(requestDataFormat);

            var response = await base.SendAsync(request, cancellationToken);

            Logger.Debug($@"[CorrelationId:{correlationId}] ResponseStatusCode:{response.StatusCode}.");

            if (!response.IsSuccessStatusCode)
            {
                // When Debug is enabled the same request line was already written above, so it is
                // not logged twice.
                if (!Logger.IsDebugEnabled)
                {
                    Logger.Info(requestDataFormat);
                }

                // Reading the body into a byte array buffers the content, so the same response can
                // still be returned to the client. A response without content logs an empty body.
                var responseData = response.Content == null ? new byte[0] : await response.Content.ReadAsByteArrayAsync();
                // The body is decoded as UTF-8 whatever charset the content declares.
                string responseBody = Encoding.UTF8.GetString(responseData);
                Logger.Warn($@"[CorrelationId:{correlationId}] SuccessStatusCode:{response.IsSuccessStatusCode} ResponseStatusCode:{response.StatusCode} ResponseBody:{responseBody}.");
            }

            return response;
        }
    }
}
