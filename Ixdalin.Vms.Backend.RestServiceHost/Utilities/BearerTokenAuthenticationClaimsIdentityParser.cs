/*
 * Builds a "Bearer" claims identity whose single access_token claim is the raw header parameter,
 * after checking the scheme. The token is neither decoded nor validated here. A missing or blank
 * parameter throws FormatException, which the bearer handler rewraps as an
 * AuthenticationException.
 */
using System;
using System.Net.Http.Headers;
using System.Security.Claims;

namespace Ixdalin.Vms.Backend.RestServiceHost.Imp.Utilities
{
    internal static class BearerTokenAuthenticationClaimsIdentityParser
    {
        public static ClaimsIdentity Parse(AuthenticationHeaderValue authenticationHeaderValue)
        {
            if (authenticationHeaderValue == null)
                throw new ArgumentNullException(nameof(authenticationHeaderValue));

            if (!"Bearer".Equals(authenticationHeaderValue.Scheme, StringComparison.OrdinalIgnoreCase)) // It is expected that the "Authorization" header starts with the "Bearer" prefix.
                throw new FormatException("Wrong authentication scheme");

            var bearerToken = authenticationHeaderValue.Parameter;
            if (string.IsNullOrWhiteSpace(bearerToken))
                throw new FormatException($"Value '{nameof(bearerToken)}' must not be empty or whitespace");

            return new ClaimsIdentity(new[] { new Claim("access_token", bearerToken) }, "Bearer");
        }
    }
}
