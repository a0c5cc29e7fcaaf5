/*
 * Hosts the service's clustered actor system. The constructor reads the bound settings and builds
 * the Akka config from this node's TCP port and the seed node addresses. When OnActorSystemStarted
 * runs, it waits until this node is Up in the cluster. It then creates the facade actor and a
 * gateway actor that forwards to the facade's user path, and registers both with the distributed
 * pub-sub mediator. Finally it schedules a single SystemInitialized publication after a configured
 * delay.
 */
using System;
using System.Linq;
using System.Security.Claims;
using Akka.Actor;
using Akka.Cluster;
using Akka.Cluster.Tools.PublishSubscribe;
using Akka.Configuration;
using Akka.DependencyInjection;
using Ixdalin.Foundation.Akka;
using Ixdalin.Foundation.Akka.Utilities;
using Ixdalin.Foundation.Core;
using Ixdalin.Foundation.Domain.Akka.Actors;
using Ixdalin.Vms.WorkstationMonitoring.Adapters.Akka.Actors;
using Ixdalin.Vms.WorkstationMonitoring.Applications.Backend.ApiWindowsServiceApp.Settings;
using Ixdalin.Vms.WorkstationMonitoring.Infrastructure.Utilities;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Ixdalin.Vms.WorkstationMonitoring.Applications.Backend.ApiWindowsServiceApp;

internal class ActorSystemService : Foundation.Akka.Host.ActorSystemService
{
    public ActorSystemService(ILogger<ActorSystemService> logger,
                              IServiceProvider serviceProvider,
                              IOptions<ActorSystemSettings> actorSystemSettings)
        : base(logger, serviceProvider)
    {
        // Settings are assigned before CreateConfig runs because CreateConfig reads the port and
        // the seed addresses from them.
        ActorSystemSettings = actorSystemSettings.ThrowIfNull(nameof(actorSystemSettings)).Value;
        ActorSystemConfig = CreateConfig();
        ActorSystemName = Constants.ActorSystemName;
    }

    /// <inheritdoc/>
    protected override Config ActorSystemConfig { get; }

    /// <inheritdoc/>
    protected override string ActorSystemName { get; }

    private ActorSystemSettings ActorSystemSettings { get; }

    private Config CreateConfig()
    {
        // The helper's logger is static, so setting it here before LoadConfig routes
        // config-loading messages through this service's logger for the whole process.
        AkkaConfigHelper.Logger = DelegateLoggerHelper.CreateDelegateLogger(Logger);
        var mPortNo = ActorSystemSettings.ThisNodeAddress.TcpPortNumber;
        // Each configured seed address is converted with ToAddress and rendered as a string,
        // giving the string array the helper expects; no seed addresses gives an empty array.
        var mSeedNodesAddresses = ActorSystemSettings.SeedNodeAddresses
                                                     .Select(address => address.ToAddress().ToString())
                                                     .ToArray();
        // OrElseThrow turns a failed load into an exception, so an unusable configuration stops
        // construction of the service.
        return AkkaConfigHelper.LoadConfig(port: mPortNo,
                                           seedNodeAddresses: mSeedNodesAddresses).OrElseThrow();
    }

    /// <inheritdoc/>
    protected override void OnActorSystemStarted()
    {
        // Actors are created only after this node reaches the Up state, not as soon as the actor
        // system exists.
        Cluster.Get(ActorSystem)
               .RegisterOnMemberUp(() =>
                {
                    Logger.LogInformation("Actor system '{ActorSystemName}' cluster is available", ActorSystemName);

                    // Set up the publish-subscribe mechanism allowing publication of sub-system initialized event.
                    var mClusterPubSub = DistributedPubSub.Get(ActorSystem).Mediator;
                    // The props come from the dependency resolver, so the actor's constructor
                    // arguments are resolved from the service provider.
                    var mWorkstationMonitoringFacadeActorProps = DependencyResolver.For(ActorSystem)
                        .Props<WorkstationMonitoringFacadeActor>();
                    var mWorkstationMonitoringFacadeActor =
                        ActorSystem.ActorOf(mWorkstationMonitoringFacadeActorProps, Constants.WorkstationMonitoringActorName);
                    // Put registers the actor with the mediator under its path, so it can be
                    // reached through pub-sub by that path.
                    mClusterPubSub.Tell(new Put(mWorkstationMonitoringFacadeActor));
                    // The gateway is given the user path built from the same name used to create
                    // the facade just above, so the two names must stay identical.
                    var mDomainGatewayProps =
                        DependencyResolver.For(ActorSystem).Props<DomainGatewayActor<ClaimsPrincipal>>(ActorHelper.ToUserActorPath(Constants.WorkstationMonitoringActorName));
                    var mDomainGateway =
                        ActorSystem.ActorOf(mDomainGatewayProps, Constants.WorkstationMonitoringGatewayActorName);
                    // After both registrations, a publish to the SystemInitialized topic is
                    // scheduled once. The delay in seconds comes from the settings, and no sender
                    // is attached.
                    mClusterPubSub.Tell(new Put(mDomainGateway));

                    // Schedule publishing a sub-system initialized event.
                    ActorSystem.Scheduler.ScheduleTellOnce(delay: TimeSpan.FromSeconds(ActorSystemSettings
                                                                                       .SystemInitializedEventPublishTimeoutSeconds),
                                                           receiver: DistributedPubSub.Get(ActorSystem).Mediator,
                                                           message: new Publish(topic: Constants.SystemInitializedEventTopic,
                                                                                message: Foundation
                                                                                    .Messages.System.Event.SystemInitialized.New(
                                                                                    Constants.WorkstationMonitoringActorName)),
                                                           sender: ActorRefs.NoSender);
                });
    }
}
