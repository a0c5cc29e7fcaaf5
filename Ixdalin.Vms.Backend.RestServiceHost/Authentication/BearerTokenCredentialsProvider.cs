/*
 * Extracts BearerTokenCredentials from an authenticated "Bearer" claims identity by reading its
 * access_token claim. Any other principal yields null.
 */
using System;
using System.Linq;
using System.Security.Claims;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model.Authentication;

namespace Ixdalin.Vms.Backend.RestServiceHost.Imp.Authentication
{
    public sealed class BearerTokenCredentialsProvider : ICredentialsProvider
    {
        public Credentials GetCredentials(ClaimsPrincipal principal)
        {
            if (!(principal?.Identity is ClaimsIdentity claimsIdentity))
                return null;

            if (!claimsIdentity.IsAuthenticated)
                return null;

            if (!"Bearer".Equals(claimsIdentity.AuthenticationType, StringComparison.OrdinalIgnoreCase))
                return null;

            // SingleOrDefault throws InvalidOperationException if the identity has more than one
            // access_token claim; the bearer parser adds exactly one.
            var bearerToken = claimsIdentity.Claims.SingleOrDefault(claim => "access_token" == claim.Type)?.Value;
            return bearerToken != null
                ? new BearerTokenCredentials(bearerToken)
                : null;
        }
    }
}
