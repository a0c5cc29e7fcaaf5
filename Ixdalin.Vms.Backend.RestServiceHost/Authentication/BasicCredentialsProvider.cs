/*
 * Turns an authenticated principal of type "Basic" into BasicCredentials. The identity name
 * becomes the username, and the additional_bvms_info claim comes from the Basic parser. Any other
 * principal yields null, so a composite provider can try the next one.
 */
using System;
using System.Security.Claims;
using System.Security.Principal;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model.Authentication;

namespace Ixdalin.Vms.Backend.RestServiceHost.Imp.Authentication
{
    public sealed class BasicCredentialsProvider : ICredentialsProvider
    {
        public Credentials GetCredentials(ClaimsPrincipal principal)
        {
            var identity = principal?.Identity;
            if (identity == null)
                return null;

            if (!identity.IsAuthenticated)
                return null;

            if (!"Basic".Equals(identity.AuthenticationType, StringComparison.OrdinalIgnoreCase))
                return null;

            // An empty name yields null rather than credentials. A missing claim gives a null
            // additional info value.
            return !string.IsNullOrEmpty(identity.Name)
                ? new BasicCredentials(username: principal.Identity.Name,
                    additionalBvmsInfo: principal.FindFirst("additional_bvms_info")?.Value)
                : null;
        }
    }
}
