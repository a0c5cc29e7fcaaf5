/*
 * Authenticates OWIN requests carrying an Authorization header with the Bearer scheme.
 * AuthenticateCoreAsync reads the header, and ParseClaimsPrincipalFromAuthorizationHeaderValue
 * lets BearerTokenAuthenticationClaimsIdentityParser build an identity. That identity holds the
 * raw token as an access_token claim. The handler defines no response challenge.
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
    public sealed class BearerTokenAuthenticationHandler : AuthenticationHandler<BearerTokenAuthenticationOptions>
    {
        /// <summary>
        /// Returns null for a missing header or another scheme, leaving the request to other
        /// handlers. A Bearer header with an empty or blank token becomes an
        /// AuthenticationException.
        /// </summary>
        internal static ClaimsPrincipal ParseClaimsPrincipalFromAuthorizationHeaderValue(string authValueStr)
        {
            if (authValueStr == null)
                return null;

            var authenticationHeaderValue = AuthenticationHeaderValue.Parse(authValueStr);

            if (!"Bearer".Equals(authenticationHeaderValue.Scheme, StringComparison.OrdinalIgnoreCase)) // MUST start with 'Bearer'
                return null;

            ClaimsIdentity claimsIdentity;
            try
            {
                // Parse bearer token claims from the Authorization header.
                claimsIdentity = BearerTokenAuthenticationClaimsIdentityParser.Parse(authenticationHeaderValue);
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

            // Request.User makes the principal visible to later middleware alongside the returned
            // ticket.
            Request.User = claimsPrincipal;

            // Accept.
            return new AuthenticationTicket((ClaimsIdentity)claimsPrincipal.Identity, new AuthenticationProperties());
        }
    }
}
