/*
 * OWIN middleware that runs bearer-token authentication, with the Katana base calling
 * CreateHandler per request. The handler gets its options through its base class rather than a
 * constructor argument.
 */
using Microsoft.Owin;
using Microsoft.Owin.Security.Infrastructure;

namespace Ixdalin.Vms.Backend.RestServiceHost.Imp.Authentication
{
    public class BearerTokenAuthenticationMiddleware : AuthenticationMiddleware<BearerTokenAuthenticationOptions>
    {
        public BearerTokenAuthenticationMiddleware(OwinMiddleware next, BearerTokenAuthenticationOptions options)
            : base(next, options)
        {
        }

        protected override AuthenticationHandler<BearerTokenAuthenticationOptions> CreateHandler()
        {
            return new BearerTokenAuthenticationHandler();
        }
    }
}
