/*
 * Turns environment variables into certificate descriptors. A variable holding a PFX path yields a
 * descriptor with an absolute path, plus the password read from the same variable name with
 * _PASSWORD appended. An unset or blank variable yields a CertificateNotConfigured fault instead.
 * Separately, fixed fallback descriptors point at password-less files in a certificates folder
 * under the application base directory.
 */
using System;
using System.IO;

namespace Ixdalin.Foundation.Core.Security.Certificates
{
    /// <summary>
    /// The certificates this machine is configured with: PFX files named by environment variables
    /// (<c>IXDALIN_SERVER_CERTIFICATE</c>, <c>IXDALIN_TOKEN_SIGNING_CERTIFICATE</c>, each with an optional
    /// <c>..._PASSWORD</c>).
    /// </summary>
    public static partial class CertificateHelper
    {
        public const string ServerCertificateVariable = "IXDALIN_SERVER_CERTIFICATE";
        public const string TokenSigningCertificateVariable = "IXDALIN_TOKEN_SIGNING_CERTIFICATE";

        public static Result<CertificateDescriptor, Fault> GetConfiguredServerCertificateDescriptor()
            => GetConfiguredDescriptor(ServerCertificateVariable);

        public static Result<CertificateDescriptor, Fault> GetConfiguredTokenSigningCertificateDescriptor()
            => GetConfiguredDescriptor(TokenSigningCertificateVariable);

        private static Result<CertificateDescriptor, Fault> GetConfiguredDescriptor(string variable)
        {
            var path = Environment.GetEnvironmentVariable(variable);
            // For example, IXDALIN_SERVER_CERTIFICATE=certs\server.pfx is resolved against the
            // current working directory. If IXDALIN_SERVER_CERTIFICATE_PASSWORD is unset, the
            // password stays null.
            return string.IsNullOrWhiteSpace(path)
                ? Result.FromFailure<CertificateDescriptor, Fault>(new Fault("CertificateNotConfigured", $"No certificate is configured in '{variable}'."))
                : Result.FromValue<CertificateDescriptor, Fault>(
                    new CertificateDescriptor(Path.GetFullPath(path!), Environment.GetEnvironmentVariable(variable + "_PASSWORD")));
        }
    }

    /// <summary>The certificates used when none is configured: PFX files without password in <c>certificates/</c> beside the program.</summary>
    public static partial class KnownCertificateDescriptors
    {
        /// <summary>
        /// Built once when the class is first used, from the application base directory rather than
        /// the working directory.
        /// </summary>
        public static readonly CertificateDescriptor DefaultServerCertificate =
            new CertificateDescriptor(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "certificates", "server.pfx"));

        public static readonly CertificateDescriptor DefaultTokenSigningCertificate =
            new CertificateDescriptor(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "certificates", "token-signing.pfx"));
    }
}
