/*
 * Offers camera commands and queries by asking a remote actor through the base class, and passes
 * camera events from the local actor system's event stream on to subscribers of DomainEventRaised.
 * The constructor starts a private listener actor that subscribes to CameraEvent while it runs and
 * hands each event to PublishDomainEventAsync. Dispose stops that listener and blocks until the
 * stop task finishes.
 */
using System;
using System.Threading.Tasks;
using Akka.Actor;
using Akka.Event;
using Ixdalin.Foundation.Core;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model.Cameras.Events;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.CameraService;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.CameraService.Commands;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.CameraService.Queries;
using log4net;

namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers
{
    internal sealed class CameraServiceBackedByActor : ServiceBackedByActorBase, ICameraService, IDisposable
    {
        protected override ILog Logger { get; } = LogManager.GetLogger(typeof(CameraServiceBackedByActor));

        public CameraServiceBackedByActor(ActorSystem actorSystem, ActorSelection cameraServiceActorSelection)
            : base(cameraServiceActorSelection)
        {
            if (actorSystem == null)
            {
                throw new ArgumentNullException(nameof(actorSystem));
            }

            // The listener gets a delegate bound to this instance, so events that arrive while no
            // handler is attached complete at once and are lost.
            cameraEventListenerActor = actorSystem.ActorOf(CameraEventListenerActor.CreateProps(PublishDomainEventAsync));
        }
        
        public event AsyncDomainEventHandler DomainEventRaised;

        private readonly IActorRef cameraEventListenerActor;

        public void Dispose()
        {
            // GetResult blocks the disposing thread and rethrows any failure of the stop task
            // rather than wrapping it in an AggregateException.
            cameraEventListenerActor.GracefulStop(GracefulStopTimeout).GetAwaiter().GetResult();
        }

        private class CameraEventListenerActor : ReceiveActor
        {
            public static Props CreateProps(AsyncDomainEventHandler eventPublisher)
            {
                return Props.Create(() => new CameraEventListenerActor(eventPublisher));
            }

            public CameraEventListenerActor(AsyncDomainEventHandler eventPublisher)
            {
                if (eventPublisher == null)
                {
                    throw new ArgumentNullException(nameof(eventPublisher));
                }

                // ReceiveAsync makes the actor await each handler's task before it takes the next
                // message, so subscribers see camera events one at a time and in order.
                ReceiveAsync<CameraEvent>(evt => eventPublisher(evt));
            }

            protected override void PreStart()
            {
                // Tying the subscription to PreStart and PostStop means the event stream only
                // holds this actor while it is alive; unsubscribing with no type removes every
                // subscription of Self.
                Context.System.EventStream.Subscribe<CameraEvent>(Self);
            }

            protected override void PostStop()
            {
                Context.System.EventStream.Unsubscribe(Self);
            }
        }

        public Task<Result<CommandReplyMetadata, Fault>> ExecuteCommandAsync(TransportEnvelope<UpdateCameras> commandEnvelope)
        {
            return ExecuteCommandImplAsync(commandEnvelope);
        }

        public Task<Result<ChecksumReply<GetCameraByIdReply>, Fault>> ExecuteQueryAsync(TransportEnvelope<GetCameraById> queryEnvelope)
        {
            return ExecuteQueryImplAsync<ChecksumReply<GetCameraByIdReply>>(queryEnvelope);
        }

        public Task<Result<ChecksumReply<ListAllCamerasReply>, Fault>> ExecuteQueryAsync(TransportEnvelope<ListAllCameras> queryEnvelope)
        {
            return ExecuteQueryImplAsync<ChecksumReply<ListAllCamerasReply>>(queryEnvelope);
        }
        
        private Task PublishDomainEventAsync(CameraEvent evt)
        {
            // With no subscribers a completed task is returned; with several handlers on the
            // multicast event, only the task of the last one invoked is awaited by the listener.
            return DomainEventRaised?.Invoke(evt) ?? Task.CompletedTask;
        }
    }
}
