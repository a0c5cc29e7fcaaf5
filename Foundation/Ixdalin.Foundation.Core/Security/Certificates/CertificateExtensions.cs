/*
 * Formats a certificate as its subject followed by its thumbprint in parentheses for log lines, or
 * prints a fixed placeholder when the reference is null.
 */
using System.Security.Cryptography.X509Certificates;

namespace Ixdalin.Foundation.Core.Security.Certificates
{
    public static class CertificateExtensions
    {
        /// <summary>Subject and thumbprint, for log lines.</summary>
        public static string ToLogString(this X509Certificate2 certificate)
            => certificate == null ? "<none>" : $"{certificate.Subject} ({certificate.Thumbprint})";
    }
}
