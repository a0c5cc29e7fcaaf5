/*
 * Options that only fix the authentication type to "Bearer", matching the identity type the bearer
 * parser creates.
 */
using Microsoft.Owin.Security;

namespace Ixdalin.Vms.Backend.RestServiceHost.Imp.Authentication
{
    public sealed class BearerTokenAuthenticationOptions : AuthenticationOptions
    {
        public BearerTokenAuthenticationOptions()
            : base("Bearer")
        {
        }
    }
}
