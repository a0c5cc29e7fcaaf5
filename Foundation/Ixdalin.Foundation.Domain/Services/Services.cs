using Ixdalin.Foundation.Core;
using Ixdalin.Foundation.Domain.Messages;

namespace Ixdalin.Foundation.Domain.Services
{
    public interface IAuthorizationService<in TCredentials>
    {
        bool IsAuthorized(TCredentials credentials, IDomainMessage message);
    }

    /// <summary>Builds the failed response a request of this type expects.</summary>
    public interface IFaultResponseFactory
    {
        object CreateFaultResponse<TMessage>(TMessage requestMessage, Fault fault) where TMessage : IDomainMessage;
    }
}
