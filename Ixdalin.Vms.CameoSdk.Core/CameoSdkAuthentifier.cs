/*
 * Authenticates one credential either at the main server, through the central server manager, or
 * against locally stored main-server elements. When a non-LDAP user with a profile id logs on at
 * the server with success, or with an expired or must-change password, the password is saved to
 * the offline authentication data file under that profile id.
 */
using System.Net;
using Ixdalin.HostApplication.Api;
using Ixdalin.HostApplication.Api.OfflineAuthenticationData;
using Ixdalin.Vms.Client.OpClient.Application.ClientSupport;
using Ixdalin.HostApplication.ApiHost;
using Ixdalin.Vms.Core;

using Ixdalin.Vms.Frontend.OpClient.ServerManagement;
using Ixdalin.Vms.Shared.Cryptography;
using System;
using System.Security.Principal;

namespace Ixdalin.Vms.CameoSdk.Core
{
    /// <summary>
    /// Each instance holds exactly one credential, at index 0, added in the constructor; both
    /// methods read it from there.
    /// </summary>
    internal class CameoSdkAuthentifier
    {
        private readonly CentralServerManager centralServerManager;

        private readonly AuthenticationData authenticationData;
        private readonly IHashEngine hashEngine;

        public CameoSdkAuthentifier(NetworkCredential credential,

            CentralServerManager centralServerManager, IHashEngine hashEngine)
        {
            this.centralServerManager = centralServerManager;
            authenticationData = new AuthenticationData();
            authenticationData.Add(credential);
            this.hashEngine = hashEngine;
        }

        public AuthenticationResult AuthenticateAtServer(out Guid firstUserGroupGuid, out string firstUserName,
            out Guid fourEyesPairGroupGuid, out bool isLdapUser, out Guid userProfileGuid)
        {
            // A flag on the authentication data switches to the current Windows identity instead
            // of the name and password.
            UserCredentials credentials = authenticationData.UseWindowsSessionCredentials
                ? new WindowsUserCredentials(WindowsIdentity.GetCurrent())
                : new PasswordUserCredentials(authenticationData[0].UserName, authenticationData[0].SecurePassword);

            AuthenticationResult authenticationResult = centralServerManager.ConnectToMainServer(credentials,
                out firstUserGroupGuid,
                out firstUserName, out fourEyesPairGroupGuid, out isLdapUser, out userProfileGuid).AuthenticationResult;
            // Expired and must-change passwords still lead to storing the password offline; the
            // result itself is returned unchanged.
            if (authenticationResult == AuthenticationResult.Succeeded ||
                authenticationResult == AuthenticationResult.PasswordExpired ||
                authenticationResult == AuthenticationResult.PasswordMustBeChanged)
            {
                string name = authenticationData[0].UserName;
                var password = authenticationData[0].SecurePassword;
                // Stores nothing when the name or password is empty, nor for LDAP users or users
                // without a profile id.
                if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(authenticationData[0].Password))
                {
                    if (!isLdapUser && userProfileGuid != Guid.Empty)
                    {
                        var helper = new FileSavePwHelper(OfflineAuthenticationDataFilenameProvider.GetFilename(), hashEngine);
                        helper.SavePasswordInFile(userProfileGuid, password);
                    }
                }
            }

            return authenticationResult;
        }

        public AuthenticationResult AuthenticateAtLocalFile(out Guid firstUserGroupGuid,
            out Guid fourEyesPairGroupGuid, out bool isLdapUser)
        {
            // The out values start empty, so a NonexistingMainServer result still leaves them
            // defined.
            firstUserGroupGuid = Guid.Empty;
            fourEyesPairGroupGuid = Guid.Empty;
            isLdapUser = false;
            // Without synced main-server elements there is nothing to check against, so the result
            // is NonexistingMainServer.
            if (centralServerManager.ExistsMainServerElements())
            {
                var credential = new PasswordUserCredentials(authenticationData[0].UserName, authenticationData[0].Password);
                return OperatorClientCredentialValidator.CheckCredentialsLocally(AuthApplicationType.Operator, centralServerManager, hashEngine,
                                    credential, out firstUserGroupGuid, out fourEyesPairGroupGuid, out isLdapUser);
            }

            return AuthenticationResult.NonexistingMainServer;
        }
    }
}
