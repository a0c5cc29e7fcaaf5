/*
 * Builds the context that certificate descriptor checks need: the certificate service and the
 * crypto key service share one delegate logger, and that logger writes to the given log4net
 * logger.
 */
using Ixdalin.Foundation.Core.Logging;
using Ixdalin.Foundation.Core.Security.Certificates;

namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Utilities
{
    public static class CertificateDescriptorHelper
    {
        public static CertificateDescriptor.Context CreateContext(log4net.ILog logger)
        {
            var logDelegate = DelegateLoggerHelper.CreateDelegateLogger(logger);
            var certificateService = new CertificateService(logDelegate);
            var cryptoKeyService = new CryptoKeyService(logDelegate);
            return new CertificateDescriptor.Context(
                logDelegate,
                certificateService,
                cryptoKeyService
            );
        }
    }
}
