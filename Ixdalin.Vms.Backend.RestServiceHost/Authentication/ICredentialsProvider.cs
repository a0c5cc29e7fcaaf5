using System.Security.Claims;
using System.Security.Principal;
using Ixdalin.Foundation.Core;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model.Authentication;

namespace Ixdalin.Vms.Backend.RestServiceHost.Imp.Authentication
{
    /// <summary>Reads the caller's credentials from the principal; null when it holds none this provider knows.</summary>
    public interface ICredentialsProvider
    {
        Credentials GetCredentials(ClaimsPrincipal principal);
    }

    public static class CredentialsProviderExtensions
    {
        /// <summary>The credentials, or an Unauthenticated fault when the principal holds none.</summary>
        public static Result<Credentials, Fault> GetCredentialsResult(this ICredentialsProvider credentialsProvider, IPrincipal principal)
        {
            var credentials = credentialsProvider.GetCredentials(principal as ClaimsPrincipal);
            return credentials != null
                ? Result.FromValue(credentials)
                : Result.FromFailure<Credentials>(Fault.Create(WellKnownFaults.Unauthenticated, "Missing authorization information"));
        }
    }
}
