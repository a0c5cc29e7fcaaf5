/*
 * Options for Basic authentication, with the authentication type fixed to "Basic". Realm is null
 * for any blank input, and that null controls whether the handler sends a challenge.
 */
using Microsoft.Owin.Security;

namespace Ixdalin.Vms.Backend.RestServiceHost.Imp.Authentication
{
    public sealed class BasicAuthenticationOptions : AuthenticationOptions
    {
        public BasicAuthenticationOptions() : this(realm: null)
        {
        }

        public BasicAuthenticationOptions(string realm) : base("Basic")
        {
            Realm = !string.IsNullOrWhiteSpace(realm) ? realm : null;
        }

        public string Realm { get; }
    }
}
