using Ixdalin.Foundation.Core.Logging;
using Ixdalin.Foundation.Core.Security.Certificates;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Vms.WorkstationMonitoring.Infrastructure.Utilities;

/// <summary>
/// Helper class for creating certificate descriptor contexts with proper logger integration.
/// </summary>
public static class CertificateDescriptorHelper
{
    /// <summary>
    /// Creates a CertificateDescriptor.Context with the provided Microsoft ILogger.
    /// </summary>
    /// <param name="logger">The Microsoft.Extensions.Logging.ILogger to use.</param>
    /// <returns>A properly configured CertificateDescriptor.Context.</returns>
    public static CertificateDescriptor.Context CreateContext(ILogger logger)
    {
        // One delegate logger is shared by the context and both services, so all certificate and
        // key messages reach the same ILogger. Its level is fixed now, and a null logger yields
        // DelegateLogger.None.
        var delegateLogger = DelegateLoggerHelper.CreateDelegateLogger(logger);
        var certificateService = new CertificateService(delegateLogger);
        var cryptoKeyService = new CryptoKeyService(delegateLogger);

        return new CertificateDescriptor.Context(delegateLogger, certificateService, cryptoKeyService);
    }
}
