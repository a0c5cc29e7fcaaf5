/*
 * Implements the configuration activation service by sending the whole transport envelope to the
 * actor chosen in the constructor. The base class does the Ask with its timeout and turns timeouts
 * and other non-critical exceptions into a faulted Result instead of throwing. Logging goes to
 * this type's own logger.
 */
using System.Threading.Tasks;
using Akka.Actor;
using Ixdalin.Foundation.Core;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.ActivationService;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.ActivationService.Commands;
using log4net;

namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers
{
    
    internal class ConfigActivationServiceBackedByActor : ServiceBackedByActorBase, IConfigActivationService
    {
        protected override ILog Logger { get; } = LogManager.GetLogger(typeof(ConfigActivationServiceBackedByActor));
        public ConfigActivationServiceBackedByActor(ActorSelection actorSelection)
            : base(actorSelection)
        {
        }

        public Task<Result<CommandReplyMetadata, Fault>> ExecuteCommandAsync(TransportEnvelope<ActivateConfiguration> activateConfiguration)
        {
            return ExecuteCommandImplAsync(activateConfiguration);
        }
    }
}
