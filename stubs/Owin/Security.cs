// Stand-in for Microsoft.Owin.Security, written from what the REST configuration API service calls:
// authentication middleware that runs a handler per request (authenticate, then challenge on the way out).
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Microsoft.Owin.Security
{
    public enum AuthenticationMode
    {
        /// <summary>The middleware authenticates every request and adds its challenge to 401 responses.</summary>
        Active,
        Passive
    }

    public abstract class AuthenticationOptions
    {
        protected AuthenticationOptions(string authenticationType)
        {
            AuthenticationType = authenticationType;
        }

        public string AuthenticationType { get; set; }

        public AuthenticationMode AuthenticationMode { get; set; } = AuthenticationMode.Active;
    }

    public class AuthenticationProperties
    {
        public IDictionary<string, string> Dictionary { get; } = new Dictionary<string, string>();
    }

    public class AuthenticationTicket
    {
        public AuthenticationTicket(ClaimsIdentity identity, AuthenticationProperties properties)
        {
            Identity = identity;
            Properties = properties;
        }

        public ClaimsIdentity Identity { get; }

        public AuthenticationProperties Properties { get; }
    }

    /// <summary>A challenge that applies to a middleware.</summary>
    public class AuthenticationResponseChallenge
    {
        public AuthenticationResponseChallenge(string[] authenticationTypes)
        {
            AuthenticationTypes = authenticationTypes;
        }

        public string[] AuthenticationTypes { get; }
    }
}

namespace Microsoft.Owin.Security.Infrastructure
{
    public abstract class AuthenticationMiddleware<TOptions> : OwinMiddleware
        where TOptions : AuthenticationOptions
    {
        protected AuthenticationMiddleware(OwinMiddleware next, TOptions options)
            : base(next)
        {
            Options = options ?? throw new ArgumentNullException(nameof(options));
        }

        public TOptions Options { get; set; }

        protected abstract AuthenticationHandler<TOptions> CreateHandler();

        public override async Task Invoke(IOwinContext context)
        {
            var handler = CreateHandler();
            handler.Initialize(Options, context);
            if (Options.AuthenticationMode == AuthenticationMode.Active)
            {
                var ticket = await handler.AuthenticateAsync();
                // The user is replaced by a principal that holds only this identity. Katana's
                // handler adds the identity instead and keeps any other authenticated identities
                // already on the user.
                if (ticket?.Identity != null)
                    context.Request.User = new ClaimsPrincipal(ticket.Identity);
            }

            // Every request goes on to Next. This stub has no handler InvokeAsync step, which
            // Katana uses to let a handler answer a request itself.
            await Next.Invoke(context);
            // The response is buffered by the host, so the challenge still reaches its headers.
            await handler.ApplyChallengeAsync();
        }
    }

    public abstract class AuthenticationHandler<TOptions>
        where TOptions : AuthenticationOptions
    {
        private IOwinContext context;

        protected TOptions Options { get; private set; }

        protected IOwinRequest Request => context.Request;

        protected IOwinResponse Response => context.Response;

        protected SecurityHelper Helper { get; private set; }

        internal void Initialize(TOptions options, IOwinContext owinContext)
        {
            Options = options;
            context = owinContext;
            Helper = new SecurityHelper(owinContext);
        }

        /// <summary>
        /// Unlike Katana, the result is not cached, so each call runs AuthenticateCoreAsync again.
        /// </summary>
        internal Task<AuthenticationTicket> AuthenticateAsync() => AuthenticateCoreAsync();

        internal Task ApplyChallengeAsync() => ApplyResponseChallengeAsync();

        protected abstract Task<AuthenticationTicket> AuthenticateCoreAsync();

        protected virtual Task ApplyResponseChallengeAsync() => Task.CompletedTask;
    }

    public struct SecurityHelper
    {
        private readonly IOwinContext context;

        public SecurityHelper(IOwinContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// The challenge for this middleware: nobody names challenges here, so an active middleware
        /// challenges every 401 and a passive one none.
        /// </summary>
        public AuthenticationResponseChallenge LookupChallenge(string authenticationType, AuthenticationMode authenticationMode)
            => authenticationMode == AuthenticationMode.Active ? new AuthenticationResponseChallenge(new[] { authenticationType }) : null;
    }
}
