/*
 * Authenticates OWIN requests that carry an HTTP Basic Authorization header. When a realm is
 * configured, it also adds a WWW-Authenticate challenge to 401 responses. AuthenticateCoreAsync
 * reads the header and hands it to ParseClaimsPrincipalFromAuthorizationHeaderValue, which parses
 * it with AuthenticationHeaderValue and BasicAuthenticationClaimsIdentityParser. It then sets
 * Request.User and returns a ticket. The challenge string is built once in the constructor and
 * reused by ApplyResponseChallengeAsync.
 */
using System;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Security.Claims;
using System.Threading.Tasks;
using Ixdalin.Vms.Backend.RestServiceHost.Imp.Utilities;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Infrastructure;

namespace Ixdalin.Vms.Backend.RestServiceHost.Imp.Authentication
{
    internal sealed class BasicAuthenticationHandler : AuthenticationHandler<BasicAuthenticationOptions>
    {
        /// <summary>
        /// Null when no realm is configured, which turns ApplyResponseChallengeAsync into a no-op.
        /// </summary>
        private readonly string challenge;

        public BasicAuthenticationHandler(BasicAuthenticationOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            // The options already turn blank realms into null. For example, realm "api" yields:
            // Basic realm="api", charset="UTF-8".
            challenge = options.Realm != null
                ? "Basic realm=\"" + options.Realm + "\", charset=\"UTF-8\""
                : null;
        }

        /// <summary>
        /// Returns null when the header is absent or uses another scheme, so the request stays
        /// unauthenticated for this handler. A Basic header whose credentials cannot be decoded
        /// surfaces as an AuthenticationException carrying the parser's message.
        /// </summary>
        internal static ClaimsPrincipal ParseClaimsPrincipalFromAuthorizationHeaderValue(string authValueStr)
        {
            if (authValueStr == null)
                return null;

            var authenticationHeaderValue = AuthenticationHeaderValue.Parse(authValueStr);

            if (!"Basic".Equals(authenticationHeaderValue.Scheme, StringComparison.OrdinalIgnoreCase)) // MUST start with 'Basic'
                return null;

            ClaimsIdentity claimsIdentity;
            try
            {
                // Parse basic claims from the Authorization header.
                claimsIdentity = BasicAuthenticationClaimsIdentityParser.Parse(authenticationHeaderValue);
            }
            catch (FormatException ex)
            {
                throw new AuthenticationException(ex.Message);
            }

            // Create the claims principal.
            return new ClaimsPrincipal(claimsIdentity);
        }

        protected override async Task<AuthenticationTicket> AuthenticateCoreAsync()
        {
            // Nothing here is asynchronous; the await only satisfies the async signature.
            await Task.CompletedTask;

            var authHeader = Request.Headers.Get("Authorization");
            var claimsPrincipal = ParseClaimsPrincipalFromAuthorizationHeaderValue(authHeader);
            if (claimsPrincipal == null)
                return null;

            // Setting Request.User exposes the principal to later middleware, in addition to the
            // returned ticket.
            Request.User = claimsPrincipal;

            // Accept.
            return new AuthenticationTicket((ClaimsIdentity)claimsPrincipal.Identity, new AuthenticationProperties());
        }

        protected override async Task ApplyResponseChallengeAsync()
        {
            await Task.CompletedTask;

            if (challenge == null)
                return;

            var response = Response;

            // Challenges are added only to responses already marked 401 Unauthorized.
            if (response.StatusCode != 401)
                return;

            // LookupChallenge from the OWIN handler base returns null when no challenge applies
            // for this authentication type and mode, such as a passive handler that was not
            // explicitly challenged.
            if (Helper.LookupChallenge(Options.AuthenticationType, Options.AuthenticationMode) == null)
                return;

            // AppendValues keeps any WWW-Authenticate values that other handlers have already
            // added.
            response.Headers.AppendValues("WWW-Authenticate", challenge);
        }
    }
}
