/*
 * OWIN middleware that plugs the Basic handler into the Katana authentication pipeline. The base
 * class calls CreateHandler for each request, and every handler receives the same options
 * instance.
 */
using Microsoft.Owin;
using Microsoft.Owin.Security.Infrastructure;

namespace Ixdalin.Vms.Backend.RestServiceHost.Imp.Authentication
{
    public class BasicAuthenticationMiddleware : AuthenticationMiddleware<BasicAuthenticationOptions>
    {
        public BasicAuthenticationMiddleware(OwinMiddleware next, BasicAuthenticationOptions options)
            : base(next, options)
        {
        }

        protected override AuthenticationHandler<BasicAuthenticationOptions> CreateHandler()
        {
            return new BasicAuthenticationHandler(Options);
        }
    }
}
