// Stand-in for System.Web.Http.Cors, written from what the REST configuration API service calls: one
// global policy (origins, headers, methods, each comma separated or "*") applied by a message handler.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace System.Web.Http.Cors
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public sealed class EnableCorsAttribute : Attribute
    {
        public EnableCorsAttribute(string origins, string headers, string methods)
        {
            if (string.IsNullOrEmpty(origins))
                throw new ArgumentException("Origins must not be empty", nameof(origins));
            Origins = Split(origins);
            Headers = Split(headers);
            Methods = Split(methods);
        }

        public string[] Origins { get; }

        public string[] Headers { get; }

        public string[] Methods { get; }

        private static string[] Split(string value)
            => (value ?? string.Empty).Split(',').Select(part => part.Trim()).Where(part => part.Length > 0).ToArray();

        internal static bool Allows(string[] allowed, string value)
            => allowed.Contains("*") || allowed.Contains(value, StringComparer.OrdinalIgnoreCase);
    }

    public static class HttpConfigurationCorsExtensions
    {
        /// <summary>
        /// Only this global policy is ever applied. EnableCors attributes on controllers or actions
        /// are never read here, unlike System.Web.Http.Cors.
        /// </summary>
        public static void EnableCors(this HttpConfiguration httpConfiguration, EnableCorsAttribute defaultPolicy)
            => httpConfiguration.MessageHandlers.Insert(0, new CorsMessageHandler(defaultPolicy));

        private sealed class CorsMessageHandler : DelegatingHandler
        {
            private readonly EnableCorsAttribute policy;

            public CorsMessageHandler(EnableCorsAttribute policy)
            {
                this.policy = policy;
            }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var origin = request.Headers.TryGetValues("Origin", out var origins) ? origins.FirstOrDefault() : null;
                if (origin == null || !EnableCorsAttribute.Allows(policy.Origins, origin))
                    return await base.SendAsync(request, cancellationToken);

                var allowOrigin = policy.Origins.Contains("*") ? "*" : origin;
                // Only the requested method is checked and Access-Control-Request-Headers is
                // ignored. System.Web.Http.Cors refuses a preflight that asks for a header outside
                // the policy.
                if (request.Method == HttpMethod.Options && request.Headers.TryGetValues("Access-Control-Request-Method", out var methods))
                {
                    // A preflight: answered here, allowed only for the policy's methods.
                    var preflight = request.CreateResponse(EnableCorsAttribute.Allows(policy.Methods, methods.First()) ? HttpStatusCode.OK : HttpStatusCode.BadRequest);
                    preflight.Headers.Add("Access-Control-Allow-Origin", allowOrigin);
                    preflight.Headers.Add("Access-Control-Allow-Methods", string.Join(",", policy.Methods));
                    preflight.Headers.Add("Access-Control-Allow-Headers", string.Join(",", policy.Headers));
                    return preflight;
                }

                var response = await base.SendAsync(request, cancellationToken);
                response.Headers.Add("Access-Control-Allow-Origin", allowOrigin);
                return response;
            }
        }
    }
}
