/*
 * Ties an Akka.NET actor system to the start and stop calls of the .NET generic host and exposes
 * it through IActorSystemAccessor. StartAsync builds the system synchronously from the derived
 * class's config and name, then runs the derived hook. StopAsync awaits the system's coordinated
 * shutdown. Consumers must read ActorSystem only after the host has started.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Akka.Actor;
using Akka.Actor.Setup;
using Akka.Configuration;
using Akka.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Foundation.Akka.Host
{
    /// <summary>
    /// Hosts one actor system: creates it on start with the service provider as its dependency resolver
    /// (so <c>DependencyResolver.For</c> works), then calls <see cref="OnActorSystemStarted" />; shuts it
    /// down on stop.
    /// </summary>
    public abstract class ActorSystemService : IHostedService, IActorSystemAccessor
    {
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Stays null until StartAsync runs. StopAsync tests it so it can return early when no
        /// system was started.
        /// </summary>
        private ActorSystem? _actorSystem;

        protected ActorSystemService(ILogger logger, IServiceProvider serviceProvider)
        {
            Logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        }

        protected ILogger Logger { get; }

        /// <summary>Read only when the service starts, so a derived constructor may set it.</summary>
        protected abstract Config ActorSystemConfig { get; }

        protected abstract string ActorSystemName { get; }

        /// <summary>
        /// Throws InvalidOperationException while no system has been created.
        /// </summary>
        public ActorSystem ActorSystem => _actorSystem ?? throw new InvalidOperationException("The actor system is not started.");

        public Task StartAsync(CancellationToken cancellationToken)
        {
            // The derived ActorSystemConfig is read here, at start. The resolver setup is what
            // lets actors resolve services from the container.
            var setup = BootstrapSetup.Create()
                                      .WithConfig(ActorSystemConfig)
                                      .And(DependencyResolverSetup.Create(_serviceProvider));
            _actorSystem = ActorSystem.Create(ActorSystemName, setup);
            Logger.LogInformation("Actor system '{ActorSystemName}' started", ActorSystemName);
            // Runs after the system exists, so the hook can already use ActorSystem.
            OnActorSystemStarted();
            return Task.CompletedTask;
        }

        public async Task StopAsync(CancellationToken cancellationToken)
        {
            if (_actorSystem is null)
            {
                return;
            }

            // Awaits the actor system's coordinated shutdown phases, with the CLR exit reason
            // given as the cause.
            await CoordinatedShutdown.Get(_actorSystem).Run(CoordinatedShutdown.ClrExitReason.Instance).ConfigureAwait(false);
            Logger.LogInformation("Actor system '{ActorSystemName}' stopped", ActorSystemName);
        }

        protected virtual void OnActorSystemStarted()
        {
        }
    }
}
