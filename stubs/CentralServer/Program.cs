// Stand-in for the Central Server, the host that owns the configuration and commands the devices; it is
// not rebuilt. This program only answers the REST configuration API service's config API actors from
// memory: actor system "CentralServer" with plain akka.tcp remoting on localhost (port: first argument,
// default 5398), actors CameraServiceActor, ConfigActivationServiceActor and VirtualInputServiceActor.
// Credentials: Basic operator:secret or admin:admin, Bearer token valid-token; anything else is
// Unauthenticated. Every reply goes to the sender as the Result<..., Fault> the service asks for.
using System;
using System.Collections.Generic;
using System.Linq;
using Akka.Actor;
using Akka.Configuration;
using Ixdalin.Foundation.Core;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model.Authentication;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model.Cameras;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Model.VirtualInputs;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.ActivationService.Commands;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.CameraService;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.CameraService.Commands;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.CameraService.Queries;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.VirtualInputService;

namespace CentralServer
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 5398;
            var config = ConfigurationFactory.ParseString($@"
akka {{
  loglevel = WARNING
  actor.provider = remote
  remote.dot-netty.tcp {{ hostname = localhost, port = {port} }}
}}");
            using (var system = ActorSystem.Create("CentralServer", config))
            {
                system.ActorOf(Props.Create(() => new CameraServiceActor()), "CameraServiceActor");
                system.ActorOf(Props.Create(() => new ConfigActivationServiceActor()), "ConfigActivationServiceActor");
                system.ActorOf(Props.Create(() => new VirtualInputServiceActor()), "VirtualInputServiceActor");
                Console.WriteLine($"Central Server stand-in listening on akka.tcp://CentralServer@localhost:{port}");
                Console.WriteLine("Press <ENTER> to quit");
                Console.ReadLine();
                system.Terminate().Wait(TimeSpan.FromSeconds(10));
            }
        }
    }

    /// <summary>Checks credentials and sends the reply (or the fault) back as Result&lt;T, Fault&gt;.</summary>
    internal abstract class ConfigApiActor : ReceiveActor
    {
        private static readonly Dictionary<string, string> Users = new Dictionary<string, string> { ["operator"] = "secret", ["admin"] = "admin" };
        private static readonly HashSet<string> Tokens = new HashSet<string> { "valid-token" };

        protected void Answer<TQuery, TReply>(Func<TQuery, Result<TReply, Fault>> handle)
        {
            Receive<TransportEnvelope<TQuery>>(envelope =>
            {
                var authenticated = envelope.Credentials is BasicCredentials basic
                    ? Users.TryGetValue(basic.Username, out var password) && password == basic.AdditionalBvmsInfo
                    : envelope.Credentials is BearerTokenCredentials bearer && Tokens.Contains(bearer.BearerToken);
                var reply = authenticated ? handle(envelope.Transport) : Fault.Create(WellKnownFaults.Unauthenticated, "Invalid credentials");
                Console.WriteLine($"{typeof(TQuery).Name} for {envelope.Credentials} -> {reply}");
                Sender.Tell(reply);
            });
        }

        protected static string NewChecksum() => Guid.NewGuid().ToString("N");

        protected static Fault NotFound(object id) => Fault.Create(WellKnownFaults.NotFound, $"An entity with ID '{id}' is not present in the repository, or the user has no device permission for it.");
    }

    internal sealed class CameraServiceActor : ConfigApiActor
    {
        private readonly List<CameraInfo> cameras = new List<CameraInfo>
        {
            new CameraInfo(new Guid("0f8fad5b-d9cb-469f-a165-70867728950e"), new CameraDescription("Entrance", "192.0.2.10", 1)),
            new CameraInfo(new Guid("7c9e6679-7425-40de-944b-e07fc1f90ae7"), new CameraDescription("Parking", "192.0.2.11", 2)),
            new CameraInfo(new Guid("16fd2706-8baf-433b-82eb-8c7fada847da"), new CameraDescription("Loading bay", "192.0.2.12", 3)),
        };

        private string checksum = NewChecksum();

        public CameraServiceActor()
        {
            Answer<ListAllCameras, ChecksumReply<ListAllCamerasReply>>(query =>
            {
                var selected = query.CameraIds != null ? cameras.Where(c => query.CameraIds.Contains(c.Id)).ToList() : cameras;
                var page = query.QueryParameters != null ? query.QueryParameters.Apply(selected) : selected;
                return ChecksumReply.Create(new ListAllCamerasReply(page, selected.Count), checksum);
            });
            Answer<GetCameraById, ChecksumReply<GetCameraByIdReply>>(query =>
            {
                var camera = cameras.FirstOrDefault(c => c.Id == query.Id);
                return camera != null ? ChecksumReply.Create(new GetCameraByIdReply(camera), checksum) : (Result<ChecksumReply<GetCameraByIdReply>, Fault>)NotFound(query.Id);
            });
            Answer<UpdateCameras, CommandReplyMetadata>(command =>
            {
                var unknown = command.CameraInfos.FirstOrDefault(info => cameras.All(c => c.Id != info.Id));
                if (unknown != null)
                    return NotFound(unknown.Id);
                if (command.CameraInfos.Any(info => string.IsNullOrWhiteSpace(info.CameraDescription?.DisplayName)))
                    return Fault.Create(WellKnownFaults.ValidationFailed, "Invalid camera name");
                foreach (var info in command.CameraInfos)
                {
                    var index = cameras.FindIndex(c => c.Id == info.Id);
                    var old = cameras[index].CameraDescription;
                    cameras[index] = new CameraInfo(info.Id, new CameraDescription(info.CameraDescription.DisplayName, old.NetworkAddress, old.VideoInputNumber));
                }

                checksum = NewChecksum();
                return new CommandReplyMetadata(checksum);
            });
        }
    }

    internal sealed class ConfigActivationServiceActor : ConfigApiActor
    {
        public ConfigActivationServiceActor()
        {
            Answer<ActivateConfiguration, CommandReplyMetadata>(command =>
            {
                Console.WriteLine($"Activating configuration '{command.ConfigLabel}' (forced: {command.ForceActivation})");
                return new CommandReplyMetadata(NewChecksum());
            });
        }
    }

    internal sealed class VirtualInputServiceActor : ConfigApiActor
    {
        private static readonly string[] States = { "STATE_ACTIVE", "STATE_INACTIVE" };

        private readonly List<VirtualInputInfo> inputs = new List<VirtualInputInfo>
        {
            new VirtualInputInfo(new Guid("b3c2f8a4-1d6e-4f0a-9c57-2e8d4a6b1f03"), new VirtualInputDescription("STATE_INACTIVE", "Door alarm", 1)),
            new VirtualInputInfo(new Guid("d47a9e21-6b3c-4e85-a0f2-5c1b7d9e3a64"), new VirtualInputDescription("STATE_INACTIVE", "Fire panel", 2)),
            new VirtualInputInfo(new Guid("e9f1c3b5-7a2d-4c68-b4e0-8d6f2a1c5b97"), new VirtualInputDescription("STATE_ACTIVE", "Shift change", 3)),
        };

        private string checksum = NewChecksum();

        public VirtualInputServiceActor()
        {
            Answer<ListAllVirtualInputs, ChecksumReply<ListAllVirtualInputsReply>>(query =>
            {
                var selected = inputs.Where(i => (query.EntityIds == null || query.EntityIds.Contains(i.Id))
                                                 && (query.InputNumbers == null || query.InputNumbers.Contains(i.Description.InputNumber))).ToList();
                var page = query.QueryParameters != null ? query.QueryParameters.Apply(selected) : selected;
                return ChecksumReply.Create(new ListAllVirtualInputsReply(page, selected.Count), checksum);
            });
            Answer<SwitchVirtualInput, CommandReplyMetadata>(command =>
            {
                if (!States.Contains(command.RequestedState))
                    return Fault.Create(WellKnownFaults.BadRequest, $"Unknown state '{command.RequestedState}' (expected: {string.Join(", ", States)})");
                var index = inputs.FindIndex(i => i.Id == command.Id);
                if (index < 0)
                    return NotFound(command.Id);
                var old = inputs[index].Description;
                inputs[index] = new VirtualInputInfo(command.Id, new VirtualInputDescription(command.RequestedState, old.DisplayName, old.InputNumber));
                checksum = NewChecksum();
                return new CommandReplyMetadata(checksum);
            });
            Answer<SendVirtualInputData, CommandReplyMetadata>(command =>
            {
                if (inputs.All(i => i.Id != command.Id))
                    return NotFound(command.Id);
                Console.WriteLine($"Virtual input {command.Id} received alarm {command.ExternalAlarmId}: {string.Join(" | ", command.Data)}");
                return new CommandReplyMetadata(checksum);
            });
        }
    }
}
