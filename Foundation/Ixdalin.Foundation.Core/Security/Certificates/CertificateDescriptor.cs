/*
 * Resolves a PFX path and password into a usable X509Certificate2 through three checks in order:
 * load the file, check the validity period at a chosen time, then require a private key. Each
 * check returns a Result, and the first failure stops the chain and is handed back as it is.
 * Context bundles the logger with the two services so callers can pass their own. Its one-argument
 * constructor builds both services on that same logger.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Ixdalin.Foundation.Core.Logging;

namespace Ixdalin.Foundation.Core.Security.Certificates
{
    /// <summary>Where a certificate is found: a PKCS#12 (PFX) file with its password.</summary>
    public sealed partial record CertificateDescriptor(string FilePath, string? Password = null)
    {
        /// <summary>Finds the certificate, checks it is valid at the verification time and holds its private key.</summary>
        public Result<X509Certificate2, Fault> GetValidCertificate(Context context, CertificateVerificationOptions options)
        {
            context.ThrowIfNull(nameof(context));
            options.ThrowIfNull(nameof(options));
            context.Logger.LogDebug($"Loading certificate '{FilePath}'");
            var certificate = context.CertificateService.Load(this);
            if (certificate.IsFailure)
            {
                return certificate;
            }

            // Cannot throw here, because the failure case has already returned above.
            var loaded = certificate.OrElseThrow();
            var valid = context.CertificateService.CheckValidity(loaded, options.VerificationTime);
            // Both checks return the certificate they were given on success, so the caller
            // receives the loaded instance itself.
            return valid.IsFailure ? valid : context.CryptoKeyService.CheckPrivateKey(loaded);
        }

        public override string ToString() => FilePath;

        /// <summary>The logger and the services a certificate look-up uses.</summary>
        public sealed class Context
        {
            public Context(DelegateLogger logger)
                : this(logger, new CertificateService(logger), new CryptoKeyService(logger))
            {
            }

            public Context(DelegateLogger logger, CertificateService certificateService, CryptoKeyService cryptoKeyService)
            {
                Logger = logger.ThrowIfNull(nameof(logger));
                CertificateService = certificateService.ThrowIfNull(nameof(certificateService));
                CryptoKeyService = cryptoKeyService.ThrowIfNull(nameof(cryptoKeyService));
            }

            public DelegateLogger Logger { get; }

            public CertificateService CertificateService { get; }

            public CryptoKeyService CryptoKeyService { get; }
        }
    }

    public sealed class CertificateVerificationOptions
    {
        /// <summary>
        /// Set once when the options object is created, so a reused instance keeps checking against
        /// that earlier moment unless it is reassigned.
        /// </summary>
        public DateTime VerificationTime { get; set; } = DateTime.UtcNow;
    }
}
