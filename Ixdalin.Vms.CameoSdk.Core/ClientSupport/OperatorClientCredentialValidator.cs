using System;
using Ixdalin.HostApplication.Api;
using Ixdalin.HostApplication.ApiHost;
using Ixdalin.HostApplication.Api.OfflineAuthenticationData;
using Ixdalin.Vms.Frontend.OpClient.ServerManagement;
using Ixdalin.Vms.Shared.Cryptography;

namespace Ixdalin.Vms.Client.OpClient.Application.ClientSupport
{
    public static class OperatorClientCredentialValidator
    {
        /// <summary>
        /// Offline logon: the user must be in the cached elements, not an LDAP user, and the password must match
        /// the one cached at the last server logon.
        /// </summary>
        public static AuthenticationResult CheckCredentialsLocally(AuthApplicationType applicationType, CentralServerManager centralServerManager,
            IHashEngine hashEngine, PasswordUserCredentials credential, out Guid firstUserGroupGuid, out Guid fourEyesPairGroupGuid, out bool isLdapUser)
        {
            firstUserGroupGuid = Guid.Empty;
            fourEyesPairGroupGuid = Guid.Empty;
            var user = centralServerManager.FindUser(credential.UserName);
            isLdapUser = user != null && user.IsLdap;
            if (user == null || user.IsLdap ||
                !new FileSavePwHelper(OfflineAuthenticationDataFilenameProvider.GetFilename(), hashEngine).CheckPassword(user.Id, credential.Password))
            {
                return AuthenticationResult.WrongCredentials;
            }

            firstUserGroupGuid = user.GroupId;
            return AuthenticationResult.Succeeded;
        }
    }
}
