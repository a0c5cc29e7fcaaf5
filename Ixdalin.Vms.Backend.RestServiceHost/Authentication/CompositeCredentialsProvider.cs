/*
 * Chains several credential providers and returns the credentials of the first one that yields
 * non-null, in constructor order.
 */
using System;
using System.Linq;
using System.Security.Claims;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model.Authentication;

namespace Ixdalin.Vms.Backend.RestServiceHost.Imp.Authentication
{
    public sealed class CompositeCredentialsProvider : ICredentialsProvider
    {
        private readonly ICredentialsProvider[] providers;

        public CompositeCredentialsProvider(params ICredentialsProvider[] providers)
        {
            if (providers == null)
                throw new ArgumentNullException(nameof(providers));

            // Null entries are rejected up front, so GetCredentials can call every provider
            // without checks. An empty array is allowed and makes GetCredentials return null.
            if (providers.Any(provider => provider == null))
                throw new ArgumentException("Items must not be 'null'", nameof(providers));

            this.providers = providers;
        }

        public Credentials GetCredentials(ClaimsPrincipal principal)
        {
            // Select is lazy, so providers after the first match are never called.
            return providers.Select(provider => provider.GetCredentials(principal)).FirstOrDefault(credentials => credentials != null);
        }
    }
}
