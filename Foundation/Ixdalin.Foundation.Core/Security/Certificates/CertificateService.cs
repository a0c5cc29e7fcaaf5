/*
 * Loads a PFX file into an X509Certificate2 and checks its validity window and its private key,
 * turning the expected errors into Fault results. CertificateService handles loading and the date
 * check, and CryptoKeyService checks the key. CertificateDescriptor calls them in that order and
 * stops at the first failure. Load failures and a missing key are logged as warnings, while the
 * date check logs only success.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Ixdalin.Foundation.Core.Logging;

namespace Ixdalin.Foundation.Core.Security.Certificates
{
    /// <summary>Loads certificates and checks their validity period.</summary>
    public class CertificateService
    {
        private readonly DelegateLogger _logger;

        public CertificateService(DelegateLogger logger)
        {
            _logger = logger.ThrowIfNull(nameof(logger));
        }

        public Result<X509Certificate2, Fault> Load(CertificateDescriptor descriptor)
        {
            try
            {
                // Exportable allows the private key to be exported later. Only cryptographic, I/O
                // and access errors are caught below, so any other exception propagates to the
                // caller.
                return Result.FromValue<X509Certificate2, Fault>(
                    new X509Certificate2(descriptor.FilePath, descriptor.Password, X509KeyStorageFlags.Exportable));
            }
            catch (Exception exception) when (exception is CryptographicException or IOException or UnauthorizedAccessException)
            {
                _logger.LogWarn($"Certificate '{descriptor.FilePath}' cannot be loaded: {exception.Message}");
                return Result.FromFailure<X509Certificate2, Fault>(Fault.FromException(exception));
            }
        }

        public Result<X509Certificate2, Fault> CheckValidity(X509Certificate2 certificate, DateTime verificationTime)
        {
            // Both sides are compared in UTC, so a local verification time and the certificate's
            // local NotBefore and NotAfter line up. Both bounds are inclusive: a time exactly
            // equal to NotAfter still passes.
            var time = verificationTime.ToUniversalTime();
            if (time < certificate.NotBefore.ToUniversalTime() || time > certificate.NotAfter.ToUniversalTime())
            {
                // The message embeds the checked UTC time and the validity window in round-trip
                // format; this failure is returned without a log entry.
                return Result.FromFailure<X509Certificate2, Fault>(Fault.FromException(new CryptographicException(
                    $"Certificate '{certificate.Subject}' is not valid at {time:o} (valid {certificate.NotBefore:o} to {certificate.NotAfter:o}).")));
            }

            _logger.LogDebug($"Certificate '{certificate.Subject}' is valid until {certificate.NotAfter:o}");
            return Result.FromValue<X509Certificate2, Fault>(certificate);
        }
    }

    /// <summary>Checks that a certificate carries the private key its use needs.</summary>
    public class CryptoKeyService
    {
        private readonly DelegateLogger _logger;

        public CryptoKeyService(DelegateLogger logger)
        {
            _logger = logger.ThrowIfNull(nameof(logger));
        }

        public Result<X509Certificate2, Fault> CheckPrivateKey(X509Certificate2 certificate)
        {
            if (certificate.HasPrivateKey)
            {
                return Result.FromValue<X509Certificate2, Fault>(certificate);
            }

            _logger.LogWarn($"Certificate '{certificate.Subject}' has no private key");
            return Result.FromFailure<X509Certificate2, Fault>(Fault.FromException(
                new CryptographicException($"Certificate '{certificate.Subject}' has no private key.")));
        }
    }
}
