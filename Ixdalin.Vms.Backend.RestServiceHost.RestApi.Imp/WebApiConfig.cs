using System;
using Akka.Actor;
using Ixdalin.Foundation.Akka.Utilities;
using Ixdalin.Foundation.Core;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.ActivationService;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.CameraService;
using Ixdalin.Vms.Backend.CentralServer.Shared.ConfigApi.ConfigApiDomain.Ports.VirtualInputService;
using Ixdalin.Vms.Backend.RestServiceHost.Imp.Authentication;
using Ixdalin.Vms.Backend.RestServiceHost.Imp.Paging;
using Ixdalin.Vms.Backend.RestServiceHost.Imp.Versioning;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Controllers;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.ExceptionHandling;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Properties;
using Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Utilities;
using Microsoft.Extensions.DependencyInjection;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Configuration;
using System.Web.Http.Dispatcher;
using System.Web.Http.ExceptionHandling;
using log4net;
using Settings = Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp.Properties.Settings;

namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp
{
    /// <summary>
    /// Wires the Web API pipeline and a DI container whose actor-backed services are built only
    /// when a controller first needs them.
    /// </summary>
    public static class WebApiConfig
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(WebApiConfig));
        private const string RestApiActorSystemName = "RestApiService"; // The name under which the HTTP REST API actor system is hosted.
        private const string CentralServerActorSystemName = "CentralServer"; // The name under which the central server actor system is hosted.
        private const string CentralServerCameraServiceActorName = "CameraServiceActor"; // The name of the central server actor which implements the camera service port.
        private const string CentralServerActivationServiceActorName = "ConfigActivationServiceActor"; // The name of the central server actor which implements the activation service port.
        private const string CentralServerVirtualInputServiceActorName = "VirtualInputServiceActor"; // The name of the central server actor which implements the virtual input service port.
        private const string EnableCorsOriginsKey = "EnableCorsOrigins"; // The EnableCorsOriginsKey.
        private const string EnableCorsHeadersKey = "EnableCorsHeaders"; // The EnableCorsHeadersKey.
        private const string EnableCorsMethodsKey = "EnableCorsMethods"; // The EnableCorsMethodsKey.

        /// <summary>
        /// These settings are read once, at type initialization; later changes to Settings.Default
        /// are not seen here.
        /// </summary>
        private static readonly int CentralServerActorSystemTcpPortNumber = Settings.Default.CentralServerActorSystemTcpPortNumber;

        private static readonly string CentralServerActorSystemProtocol = Settings.Default.CentralServerActorSystemProtocol;

        private static readonly int DefaultPageSize = Settings.Default.DefaultPageSize;

        private static readonly int MaximumPageSize = Settings.Default.MaximumPageSize;

        /// <summary>
        ///     Performs the Web Api service configuration.
        ///     Sets the Cors policy, performs the service container configuration, registers services, initializes controller activator and registers message handlers.
        /// </summary>
        /// <param name="config">
        ///     The config.
        /// </param>
        /// <exception cref="ArgumentNullException">config not set.</exception>
        public static void Register(HttpConfiguration config)
        {
            // Checked first so that no CORS, filter or service setup happens on a null
            // configuration.
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            // AppSettings yields null for a missing key, and the check below treats null and empty
            // alike.
            var enableCorsOrigins = ConfigurationManager.AppSettings[EnableCorsOriginsKey];
            var enableCorsHeaders = ConfigurationManager.AppSettings[EnableCorsHeadersKey];
            var enableCorsMethods = ConfigurationManager.AppSettings[EnableCorsMethodsKey];

            // EnableCors will add origin header to the response if request contains origin header.
            // Applying EnableCors with empty Origins throws an exception, so we add it only if config values are set
            if (!string.IsNullOrEmpty(enableCorsOrigins) && !string.IsNullOrEmpty(enableCorsHeaders) &&
                !string.IsNullOrEmpty(enableCorsMethods))
            {
                // The three values are passed through unchanged; CORS is enabled only when all
                // three are present, never partially.
                var cors = new EnableCorsAttribute(enableCorsOrigins, enableCorsHeaders, enableCorsMethods);
                config.EnableCors(cors);
            }

            // Web API routes
            config.MapHttpAttributeRoutes();

            // Global exception handling
            config.Services.Replace(typeof(IExceptionHandler), new ForwardingExceptionHandler());

            // Log responses
            config.MessageHandlers.Add(new RequestResponseLogHandler());

            // Service Authorization filter
            config.Filters.Add(new AuthorizeAttribute());

            // Automatically Return 400 Bad Request on Model State Invalid
            config.Filters.Add(new ModelStateValidationActionFilter(new HttpResponseFormatter(Settings.Default)));

            // Basic setup of a dependency injection container.
            var serviceCollection = new ServiceCollection();

            // Configure the service container.
            ConfigureServices(serviceCollection);

            // Replace the controller activator to enable Dependency Injection in controller classes.
            config.Services.Replace(typeof(IHttpControllerActivator),
                new ControllerActivator(serviceCollection.BuildServiceProvider()));
        }

        /// <summary>
        ///     Configures the DI container with the services used in the REST API service.
        /// </summary>
        /// <param name="services">
        ///     The services.
        /// </param>
        private static void ConfigureServices(IServiceCollection services)
        {
            // Registered as an existing instance, so every consumer shares the same
            // Settings.Default object.
            services.AddSingleton(Settings.Default);

            // --- The REST API service uses two actor systems: a host actor system in which the REST API service is hosted (=RestApiService)
            // --- as well as a client actor system by which the actors in the target central server actor system are referenced (=CentralServer).
            // --- The RestApiService actor system is guaranteed not to be initialized yet when ConfigureServices() is being called (= the actor system which hosts the REST API service). 
            // --- But the CentralServer actor system might already have been initialized when ConfigureServices() is being called (= the actor system which hosts the central server).
            // --- Thus, the order of the service registrations is important.
            services.AddSingleton(_ =>
            {
                // Create the config for the HTTP REST API actor system.
                AkkaConfigHelper.Logger = DelegateLoggerHelper.CreateDelegateLogger(Log); // Set the delegate logger once prior to any ActorSystem creations, otherwise the ActorSystem's will be initialized with the default console logger
                // The logger type is an assembly-qualified name that Akka must be able to load at
                // runtime.
                var config = AkkaConfigHelper.LoadConfig(loggerType: "Akka.Logger.log4net.Log4NetLogger, Akka.Logger.log4net").OrElseThrow();

                // Create the HTTP REST API actor system instance.
                var restApiActorSystem = ActorSystem.Create(RestApiActorSystemName, config);

                // As a singleton factory this runs on first resolution only, so one RestApiService
                // system exists per service provider.
                return restApiActorSystem;
            });

            // Add all credentials providers to the container.
            services.AddSingleton<ICredentialsProvider>(new CompositeCredentialsProvider(new BasicCredentialsProvider(),
                new BearerTokenCredentialsProvider()));

            // Paging headers and paging parameters are separate services; the page size limits
            // come from the settings read at type initialization.
            services.AddSingleton<IPagingHeadersProvider, DefaultPagingHeadersProvider>();

            // These Singleton services can be injected into a consuming class through passing the service provider of the DI container as parameter (which resolves the instance).
            services.AddSingleton<IPagingParametersProvider>(new DefaultPagingParametersProvider(DefaultPageSize, MaximumPageSize));
            // Each of these two registrations gets its own HttpResponseFormatter singleton; the
            // two interfaces do not share an instance.
            services.AddSingleton<IHttpResponseFormatter, HttpResponseFormatter>();
            // The filter added in Register builds a further HttpResponseFormatter outside the
            // container.
            services.AddSingleton<IOwinFaultResponseFormatter, HttpResponseFormatter>();

            // The IApiVersionReader service.
            services.AddSingleton<IApiVersionReader>(_ => new HttpRequestHeaderApiVersionReader
            {
                DefaultApiVersion = ControllerHelper.ApiVersion10, AssumeDefaultVersionWhenUnspecified = true,
            });

            // The IApiVersionWriter service.
            services.AddSingleton<IApiVersionWriter, HttpResponseHeaderApiVersionWriter>();

            // --- The below definitions all register objects to the DI container. Importantly, when these objects are injected to Controller instances, they all depend on the existence of the CentralServer actor system.
            // --- Because the CentralServer actor system is not guaranteed to be instantiated by the time the service provider is built and services are registered (i.e., the time when ConfigureServices() is called),
            // --- it is crucial to make the construction of these objects lazy until they are actually needed (i.e., when they are injected into the Controller).
            // --- This is ensured by registering factories instead of directly registering instances, so that the built-in IServiceProvider would construct those objects when resolving them.
            services.AddServiceBackedByActor<ICameraService>(CentralServerCameraServiceActorName,
                (system, selection) => new CameraServiceBackedByActor(system, selection));
            // This factory and the virtual input one use only the selection; only the camera
            // service also receives the actor system.
            services.AddServiceBackedByActor<IConfigActivationService>(CentralServerActivationServiceActorName,
                (system, selection) => new ConfigActivationServiceBackedByActor(selection));
            
            services.AddServiceBackedByActor<IVirtualInputService>(CentralServerVirtualInputServiceActorName,
                (system, selection) => new VirtualInputServiceBackedByActor(selection));
        }

        /// <summary>
        ///     Registers services which are backed by Akka actors in a remote central server using the given service DI container.
        /// </summary>
        /// <typeparam name="TService">
        ///     The type of the service to be provided by the service definition.
        /// </typeparam>
        /// <param name="services">
        ///     The DI services.
        /// </param>
        /// <param name="centralServerActorName">
        ///     The name of the actor in the central server.
        /// </param>
        /// <param name="factory">
        ///     The factory that produces the service instance of type <typeparamref name="TService" />.
        /// </param>
        /// <returns>
        ///     The service collection holding all service registrations.
        /// </returns>
        private static IServiceCollection AddServiceBackedByActor<TService>(this IServiceCollection services, string centralServerActorName, Func<ActorSystem, ActorSelection, TService> factory)
        where TService : class
        {
            // The factory runs once, on first resolution, and the resulting service, including its
            // actor selection, lives as long as the provider.
            return services.AddSingleton(provider =>
            {
                // --- The basic idea of the lambda function is that it allows us to be lazy about resolving the Controller dependencies; without the lambda function we will try to resolve the type registered with 'GetService', which would be tried during WebApiConfig's Register method --- before the central server actor system has been initialized (with the AkkaConfig set).
                var restApiActorSystem = provider.GetService<ActorSystem>();
                var remoteConfigApiServiceActorPath = $"{CentralServerActorSystemProtocol}://{CentralServerActorSystemName}@localhost:{CentralServerActorSystemTcpPortNumber}/user/{centralServerActorName}";
                // Creating a selection does not contact the remote system; the path is resolved
                // only when messages are sent to it.
                var serviceActorSelection = restApiActorSystem.ActorSelection(remoteConfigApiServiceActorPath);

                return factory(restApiActorSystem, serviceActorSelection);
            });
        }
    }
}
