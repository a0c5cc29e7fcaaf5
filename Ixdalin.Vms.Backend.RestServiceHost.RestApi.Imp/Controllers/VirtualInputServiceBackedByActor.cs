/*
 * Implements the virtual input service port by forwarding envelopes to an actor selection through
 * base-class helpers. Both the switch and the send-data commands go through
 * ExecuteCommandImplAsync. The list query goes through ExecuteQueryImplAsync, typed to expect a
 * checksum-wrapped reply.
 */
namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers
{
    using Akka.Actor;
    using Ixdalin.Foundation.Core;
    using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports;
    using System;
    using System.Threading.Tasks;
    using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.VirtualInputService;
    using log4net;

    internal sealed class VirtualInputServiceBackedByActor : ServiceBackedByActorBase, IVirtualInputService, IDisposable
    {
        /// <summary>
        /// Supplies the logger the base class uses, so its log lines appear under this type.
        /// </summary>
        protected override ILog Logger { get; } = LogManager.GetLogger(typeof(VirtualInputServiceBackedByActor));

        public VirtualInputServiceBackedByActor(ActorSelection virtualInputServiceActorSelection)
            : base(virtualInputServiceActorSelection)
        {
        }

        /// <summary>
        /// Disposing does nothing; the actor selection is not released here.
        /// </summary>
        public void Dispose()
        {
        }

        public Task<Result<CommandReplyMetadata, Fault>> ExecuteCommandAsync(TransportEnvelope<SwitchVirtualInput> commandEnvelope)
        {
            return ExecuteCommandImplAsync(commandEnvelope);
        }

        public Task<Result<ChecksumReply<ListAllVirtualInputsReply>, Fault>> ExecuteQueryAsync(TransportEnvelope<ListAllVirtualInputs> queryEnvelope)
        {
            // The type argument sets the reply type the query result is expected to have.
            return this.ExecuteQueryImplAsync<ChecksumReply<ListAllVirtualInputsReply>>(queryEnvelope);
        }

        public Task<Result<CommandReplyMetadata, Fault>> ExecuteCommandAsync(TransportEnvelope<SendVirtualInputData> commandEnvelope)
        {
            return ExecuteCommandImplAsync(commandEnvelope);
        }
    }
}
