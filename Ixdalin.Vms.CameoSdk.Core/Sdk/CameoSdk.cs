/*
 * Builds the SDK around a CameoSdkApplication, pushes it and a proxy factory onto the shared IoC
 * stack, and re-raises the application's events with the SDK as sender. The device manager and
 * both factories read the state provider through delegates, so they always see the one held now.
 * Startup clears the provider and sets it from the container only when logon succeeds. The other
 * calls pass the current provider to ExceptionHandling.ThrowOnError.
 */
using System;
using System.Net;
using Ixdalin.HostApplication.Api;
using Ixdalin.HostApplication.ApiHost;
using Ixdalin.HostApplication.GuiHost;
using Ixdalin.IoCServiceProvider;
using Ixdalin.Vms.Client.Shared.ClientFoundation;
using Ixdalin.Vms.Frontend.OpClient.ActorSystem.Access;
using Ixdalin.Vms.Frontend.OpClient.ServerManagement;
using Ixdalin.Vms.Shared.Cryptography;

namespace Ixdalin.Vms.CameoSdk.Core
{
    /// <summary>
    /// The SDK instance: builds the application over the server-management layer and puts it into the IoC
    /// context as "GuiApplication" (with the plain proxy factory that the wired decorator wraps). Every call
    /// after the Shutdown of a successful Startup throws CameoSdkShutdownException; Startup may begin anew.
    /// </summary>
    internal class CameoSdk : ICameoSdk
    {
        private readonly CameoSdkApplication application;
        /// <summary>
        /// Null before the first successful Startup and during any Startup. It is set only after
        /// logon succeeds.
        /// </summary>
        private ISdkStateProvider stateProvider;

        public CameoSdk(CameoSdkParameters parameters)
        {
            var centralServerManager = new CentralServerManager();
            var dispatcher = new GuiThreadDispatcherWinForms();
            application = new CameoSdkApplication(new VideoSdkContextProvider(), centralServerManager,
                dispatcher, new Pbkdf2HashEngine(), new ActorSystemProvider());
            // The context is pushed before Initialize runs. This class never pops it, so it stays
            // on the process-wide stack.
            ServiceProviderSetting<StackedApplicationContextProvider>.AppContextProvider.PushContext(new[]
            {
                new ObjectDefinition("GuiApplication", application),
                new ObjectDefinition("CentralServerProxyFactoryImpl", new CentralServerProxyFactory())
            });
            application.Initialize(parameters);
            // Each forwarding handler swaps the application for this object as sender. With no
            // subscriber, the null-conditional call does nothing.
            application.ConnectionStateChanged += (s, e) => ConnectionStateChanged?.Invoke(this, e);
            application.ConfigurationStateChanged += (s, e) => ConfigurationStateChanged?.Invoke(this, e);
            application.ScheduleLogoffRequired += (s, e) => ScheduleLogoffRequired?.Invoke(this, e);
            // Lambdas rather than the field's value, because stateProvider is replaced on each
            // Startup.
            DeviceManager = new DeviceManager(centralServerManager, () => stateProvider);
            ControlFactory = new ControlFactory(() => stateProvider, dispatcher);
            ExporterFactory = new ExporterFactory(() => stateProvider);
        }

        public event EventHandler<ConnectionStateEventArgs> ConnectionStateChanged;
        public event EventHandler<ConfigurationStateChangedEventArgs> ConfigurationStateChanged;
        public event EventHandler<EventArgs> ScheduleLogoffRequired;

        public IDeviceManager DeviceManager { get; }
        public IControlFactory ControlFactory { get; }
        public IExporterFactory ExporterFactory { get; }

        public AuthenticationResult Startup(string serverAddress, NetworkCredential credential, StartupMode startupMode)
        {
            // While starting, the SDK is not stopped: handlers of the state events may call it.
            stateProvider = null;
            // Null is passed as the state for the startup call. The application's result is
            // returned unchanged.
            return ExceptionHandling.ThrowOnError(null, () =>
            {
                var result = application.Startup(serverAddress, credential, startupMode);
                if (result == AuthenticationResult.Succeeded)
                {
                    // Resolved by type from the IoC stack, and only after a successful logon.
                    stateProvider = ServiceProvider.GetObject<SdkStateProvider>();
                }

                return result;
            });
        }

        public void Shutdown()
        {
            // Shutdown is checked with the current provider, like the state queries.
            ExceptionHandling.ThrowOnError(stateProvider, application.Shutdown);
        }

        public ServerConnectionState GetServerConnectionState(string serverAddress)
        {
            return ExceptionHandling.ThrowOnError(stateProvider, () => application.GetServerConnectionState(serverAddress));
        }

        public ConfigurationState GetConfigurationState(string serverAddress)
        {
            return ExceptionHandling.ThrowOnError(stateProvider, () => application.GetConfigurationState(serverAddress));
        }
    }
}
