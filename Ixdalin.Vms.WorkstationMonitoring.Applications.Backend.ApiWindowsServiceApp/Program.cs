/*
 * Runs the workstation monitoring backend as a Windows service host. Main feeds appsettings.json
 * through one configure delegate, used both for a Serilog logger built before the host and for the
 * host's own configuration. The host registers the actor system service as accessor and hosted
 * service, the in-memory repository behind the facade, and a gRPC request handler. That handler
 * reaches the gateway actor by path and follows the application start and stop events. Kestrel
 * serves HTTPS on the configured port with a configured or default server certificate, and Startup
 * adds gRPC, JWT authentication and the endpoints.
 */
using System;
using System.Security.Authentication;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Akka.Actor;
using Akka.DependencyInjection;
using Ixdalin.Foundation.Akka;
using Ixdalin.Foundation.Akka.Utilities;
using Ixdalin.Foundation.Core;
using Ixdalin.Foundation.Core.Logging;
using Ixdalin.Foundation.Core.Security.Certificates;
using Ixdalin.Foundation.Domain.Services;
using Ixdalin.Vms.WorkstationMonitoring.Adapters.Akka.Actors;
using Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc;
using Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc.Akka;
using Ixdalin.Vms.WorkstationMonitoring.Applications.Backend.ApiWindowsServiceApp.Settings;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Repositories;
using Ixdalin.Vms.WorkstationMonitoring.Infrastructure.DomainModel.Repositories;
using Ixdalin.Vms.WorkstationMonitoring.Infrastructure.DomainModel.Services;
using Ixdalin.Vms.WorkstationMonitoring.Infrastructure.Ports;
using Ixdalin.Vms.WorkstationMonitoring.Infrastructure.Utilities;
using Grpc.AspNetCore.Server;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Serilog;

namespace Ixdalin.Vms.WorkstationMonitoring.Applications.Backend.ApiWindowsServiceApp
{
    internal static class Program
    {
        /// <summary>
        /// Command-line arguments are not forwarded: an empty array and no cancellation token are
        /// passed, so the host runs until its lifetime ends it.
        /// </summary>
        public static Task Main()
        {
            return RunAsync([],
                            configBuilder => configBuilder.AddJsonFile(Constants.AppSettingsFileName),
                            CancellationToken.None);
        }

        // Is not thread save!
        internal static async Task RunAsync(string[] args,
                                            Action<IConfigurationBuilder> configureDelegate,
                                            CancellationToken cancellationToken)
        {
            try
            {
                // The host is disposed when RunAsync returns or throws.
                using var mHost = CreateHostBuilder(args, configureDelegate).Build();

                await mHost.RunAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception mExc)
            {
                // Failures while building or running the host are logged as fatal through the
                // static Serilog logger, then rethrown so the process fails.
                Log.Fatal(mExc, "Could not start service");
                throw;
            }
        }

        private static IHostBuilder CreateHostBuilder(string[] args, Action<IConfigurationBuilder> configureDelegate)
        {
            // The logger is built from its own ConfigurationBuilder before the host exists, so
            // configureDelegate runs twice: here and again in ConfigureAppConfiguration.
            ConfigureLogger(configureDelegate);

            // ConfigureServices callbacks run in the order they are added, so option bindings and
            // the actor system registrations come before the API registrations that use them.
            return Host.CreateDefaultBuilder(args)
                       .ConfigureAppConfiguration((_, configBuilder) =>
                       {
                           configureDelegate(configBuilder);
                       })
                       .UseSerilog()
                       .ConfigureServices(ConfigureCommon)
                       .ConfigureServices(ConfigureActorSystem)
                       .ConfigureServices(ConfigureGrpc)
                       .ConfigureWebHostDefaults(webBuilder =>
                       {
                           ConfigureGrpc(webBuilder);
                       })
                       .ConfigureServices(ConfigureApiAkka)
                       .ConfigureServices(ConfigureApiGrpc)
                       .UseWindowsService();
        }

        private static void ConfigureLogger(Action<IConfigurationBuilder> configureDelegate)
        {
            // First create the configuration for the logger
            var mLoggerConfigBuilder = new ConfigurationBuilder();
            configureDelegate(mLoggerConfigBuilder);
            var mConfiguration = mLoggerConfigBuilder.Build();

            // Configure the logger
            Log.Logger = new LoggerConfiguration().MinimumLevel.Debug()
                                                  .MinimumLevel.Override("Microsoft",
                                                                         Serilog.Events.LogEventLevel.Information)
                                                  .Enrich.FromLogContext()
                                                  .WriteTo.Console()
                                                  .ReadFrom.Configuration(mConfiguration)
                                                  .CreateLogger();
        }

        private static void ConfigureCommon(HostBuilderContext builderCtx, IServiceCollection services)
        {
            services.AddOptions();
        }

        private static void ConfigureActorSystem(HostBuilderContext builderCtx, IServiceCollection services)
        {
            services.Configure<ActorSystemSettings>(builderCtx.Configuration.GetSection(nameof(ActorSystemSettings)));
            // The service is registered once, as the accessor singleton. The hosted-service
            // registration below casts that same instance back, so the accessor and the hosted
            // lifecycle share one actor system.
            services.AddSingleton<IActorSystemAccessor, ActorSystemService>();
            services.AddHostedService(x => (ActorSystemService)x.GetRequiredService<IActorSystemAccessor>());
        }

        private static void ConfigureApiAkka(HostBuilderContext builderCtx, IServiceCollection services)
        {
            // The repository is in memory, so session groups last only as long as the process.
            services.AddSingleton<ISessionGroupRepository, SessionGroupRepositoryInMemory>();

            // The facade is built from the repository singleton and a typed logger, then wrapped
            // in the facade actor's ApiServiceProvider type as a singleton.
            services.AddSingleton(svcProvider =>
            {
                var mSessionGroupRepository = svcProvider.GetRequiredService<ISessionGroupRepository>();
                var mLogger = svcProvider.GetRequiredService<ILogger<WorkstationMonitoringFacade>>();
                return new WorkstationMonitoringFacadeActor.ApiServiceProvider(new WorkstationMonitoringFacade(sessionGroupRepository:
                                                                                 mSessionGroupRepository,
                                                                                 logger: mLogger));
            });
        }

        private static void ConfigureApiGrpc(HostBuilderContext builderCtx, IServiceCollection services)
        {
            // The factory runs on first resolution of the singleton, so the lifetime callbacks are
            // registered once. If ApplicationStarted has already fired by then,
            // CancellationToken.Register runs Init at once.
            services.AddSingleton<IGrpcServiceRequestHandler>(svcProvider =>
            {
                var mService = CreateGrpcServiceRequestHandler(svcProvider);
                AddCallbacksForActorBasedService(svcProvider, mService);
                return mService;
            });

            services.AddSingleton<IAuthorizationService<ClaimsPrincipal>>(_ =>
                                                                              new ClaimsPrincipalAuthorizationService());

            services.AddSingleton<IFaultResponseFactory, FaultResponseFactory>();
        }

        /// <summary>
        /// This overload only binds GrpcSettings; the overload below, taking a web host builder,
        /// configures Kestrel.
        /// </summary>
        private static void ConfigureGrpc(HostBuilderContext builderCtx, IServiceCollection services)
        {
            services.Configure<GrpcSettings>(builderCtx.Configuration.GetSection(nameof(GrpcSettings)));
        }

        private static void ConfigureGrpc(IWebHostBuilder webBuilder)
        {
            webBuilder.ConfigureKestrel(kestrel =>
            {
                // Configure server cert
                var mService = kestrel.ApplicationServices;
                // The Kestrel callback runs against the built container, so the logger and
                // GrpcSettings are resolved from ApplicationServices.
                var mLogger = CreateLogger(mService);
                var mHttpsCertificate = GetServerCertificate(mLogger);

                // Configure port
                var mOptions = mService.GetRequiredService<IOptions<GrpcSettings>>().Value;
                kestrel.ConfigureHttpsDefaults(httpsOptions =>
                {
                    // HTTPS connections are limited to TLS 1.2 and 1.3.
                    httpsOptions.SslProtocols = SslProtocols.Tls12 | SslProtocols.Tls13;
                });
                // Listens on every IPv4 interface on the configured port. HTTP/1.1 and HTTP/2 are
                // both enabled because gRPC needs HTTP/2 while gRPC-Web can use HTTP/1.1.
                kestrel.Listen(System.Net.IPAddress.Any, mOptions.TcpPortNumber, listenOptions =>
                {
                    listenOptions.Protocols = HttpProtocols.Http1AndHttp2;
                    listenOptions.UseHttps(mHttpsCertificate);
                });
            })
            .UseStartup<Startup>();
        }

        private static X509Certificate2 GetServerCertificate(Microsoft.Extensions.Logging.ILogger logger)
        {
            var mCertificateContext = new CertificateDescriptor.Context(logger: DelegateLoggerHelper.CreateDelegateLogger(logger));

            mCertificateContext.Logger.LogInfo("Looking for configured server certificate");
            // A failed lookup of the configured descriptor is logged as an error, and OrElse then
            // falls back to the default server certificate descriptor.
            var mDescriptor = CertificateHelper.GetConfiguredServerCertificateDescriptor();
            mDescriptor.OnFailure(mCertificateContext.Logger.LogError);

            var mCertificate = mDescriptor.OrElse(KnownCertificateDescriptors.DefaultServerCertificate)
                                          .GetValidCertificate(mCertificateContext, new CertificateVerificationOptions
                                          {
                                              VerificationTime = DateTime.UtcNow,
                                          });
            // The certificate is validated against the current UTC time. If none is valid,
            // OrElseThrow throws, Kestrel configuration fails and the host does not start.
            mCertificate.OnFailure(mCertificateContext.Logger.LogError);

            return mCertificate.OrElseThrow();
        }

        internal static GrpcServiceRequestHandler CreateGrpcServiceRequestHandler(IServiceProvider svcProvider)
        {
            // The accessor is captured rather than its ActorSystem, so the lambda reads the actor
            // system each time it is called, not when the handler is built.
            var mActorSystemAccessor = svcProvider.GetRequiredService<IActorSystemAccessor>();
            var mOptions = svcProvider.GetRequiredService<IOptions<ActorSystemSettings>>().Value;
            // The gateway path is built from the same name ActorSystemService uses to create the
            // gateway actor. Timeouts are configured in whole seconds and converted to TimeSpan
            // here.
            return new GrpcServiceRequestHandler(actorSystemAccessor: () => mActorSystemAccessor.ActorSystem,
                                                 gatewayActorPath: ActorHelper.ToUserActorPath(Constants.WorkstationMonitoringGatewayActorName),
                                                 commandTimeout: TimeSpan.FromSeconds(mOptions.CommandTimeoutSeconds),
                                                 queryTimeout: TimeSpan.FromSeconds(mOptions.QueryTimeoutSeconds));
        }

        internal static void AddCallbacksForActorBasedService(IServiceProvider svcProvider,
                                                              GrpcServiceRequestHandler impl)
        {
            var mLifetime = svcProvider.GetRequiredService<IHostApplicationLifetime>();
            // Init runs once the application has started and Dispose runs after it has stopped,
            // tying the handler to the host's lifetime.
            mLifetime.ApplicationStarted.Register(impl.Init);
            mLifetime.ApplicationStopped.Register(impl.Dispose);
        }

        internal static Microsoft.Extensions.Logging.ILogger CreateLogger(IServiceProvider services)
        {
            // The log category is the Program type.
            return services.GetRequiredService<ILoggerFactory>().CreateLogger(typeof(Program));
        }
    }
}
