/*
 * Hosts the SDK as a GUI application that shows no windows of its own. Initialize stores the
 * parameters and prepares the video context and the dispatcher. Startup then authenticates through
 * an existing session, the main server, or locally stored main-server elements, and on success
 * brings up services, and Shutdown tears all of it down again. The serverStates list holds the
 * last raw connection state seen for each server. EvaluateState compares that list with the
 * central server manager and raises ConnectionStateChanged or ConfigurationStateChanged only when
 * a translated state changes. Initialize must run first, because Name, InstanceId, MainForm and
 * Forms read the stored parameters and throw NullReferenceException while they are null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Ixdalin.Configuration;
using Ixdalin.HostApplication.Api;
using Ixdalin.HostApplication.Api.Application;
using Ixdalin.HostApplication.ApiHost;
using Ixdalin.HostApplication.Gui;
using Ixdalin.HostApplication.GuiHost;
using Ixdalin.IoCServiceProvider;
using Ixdalin.Utilities;
using Ixdalin.Vms.Client.OpClient.Application.ClientSupport;
using Ixdalin.Vms.Client.Shared.ClientFoundation;
using Ixdalin.Vms.Client.Shared.ClientFoundation.ConfigSection;
using Ixdalin.Vms.CameoSdk;
using Ixdalin.Vms.Core;
using Ixdalin.Vms.Frontend.OpClient.ActorSystem.Access;
using Ixdalin.Vms.Frontend.OpClient.Communication;
using Ixdalin.Vms.Frontend.OpClient.ServerManagement;
using Ixdalin.Vms.Shared.Cryptography;
using ObjectRepository.Vms;
using Ixdalin.Frontend.Framework.Common;
namespace Ixdalin.Vms.CameoSdk.Core
{
    /// <summary>
    /// Implements the host interfaces so that a schedule check ends in a log-off and a
    /// configuration change ends in a shutdown, never a restart.
    /// </summary>
    internal class CameoSdkApplication :
        IGuiApplication,
        IApplicationInstanceIdProvider,
        IScheduleVerifierLogOffHandler,
        IConfigChangeRestartHandler
    {
        /// <summary>
        /// Carries the translated SDK connection state and the server name; it fires when a server
        /// is first tracked (as Reconnecting) and whenever its translated connection state changes.
        /// </summary>
        public event EventHandler<ConnectionStateEventArgs> ConnectionStateChanged;

        /// <summary>
        /// Raised from EvaluateState when the translated configuration state changes, and from
        /// Restart with ConfigChanged.
        /// </summary>
        public event EventHandler<ConfigurationStateChangedEventArgs> ConfigurationStateChanged;

        /// <summary>
        /// Raised by LogOffRequired just before the SDK shuts itself down.
        /// </summary>
        public event EventHandler<EventArgs> ScheduleLogoffRequired;

        /// <summary>
        /// Credentials of the logged-on user, added only after a successful authentication and
        /// cleared in Shutdown.
        /// </summary>
        private readonly AuthenticationData authenticationData = new AuthenticationData();
        /// <summary>
        /// Baseline that EvaluateState compares against; AddInitialServerStateInfo is the only
        /// place that adds entries, and it does its find-then-add under SyncRoot.
        /// </summary>
        private readonly SynchronizedCollection<ServerStateInfo> serverStates =
            new SynchronizedCollection<ServerStateInfo>();
        private readonly VideoSdkContextProvider videoSdkContextProvider;
        private readonly CentralServerManager centralServerManager;
        private readonly IGuiThreadDispatcher dispatcher;
        /// <summary>
        /// The concrete dispatcher is kept alongside the interface view because Initialize must
        /// call its Init.
        /// </summary>
        private readonly GuiThreadDispatcherWinForms dispatcherImpl;
        private readonly IHashEngine hashEngine;
        private readonly IActorSystemProviderLifecycle actorSystemProvider;
        /// <summary>
        /// Recreated on each Startup; Shutdown cancels, disposes and nulls it.
        /// </summary>
        private CancellationTokenSource syncElementsCancellationTokenSource;
        private CameoSdkParameters parameters;
        /// <summary>
        /// Records whether InitIocContext pushed a context, so that Shutdown pops it only once.
        /// </summary>
        private bool contextInitialized;
        public CameoSdkApplication(VideoSdkContextProvider videoSdkContextProvider,
            CentralServerManager centralServerManager, GuiThreadDispatcherWinForms dispatcher,
            IHashEngine hashEngine,
            IActorSystemProviderLifecycle actorSystemProvider)
        {
            this.videoSdkContextProvider = videoSdkContextProvider;
            this.centralServerManager = centralServerManager;
            dispatcherImpl = dispatcher;
            this.dispatcher = dispatcherImpl;
            this.hashEngine = hashEngine;
            this.actorSystemProvider = actorSystemProvider;
            Appearance = new StandardAppearance(WindowStyle.Undefined);
            Status = ApplicationStatus.Preparing;
            // Replaces the process-wide object repository access with a wrapper around the current
            // implementation that logs the given error message.
            ObjectRepositoryAccess.OverrideObjectRepositoryAccessImplementation(
                new ObjectRepositoryAccessWrapperWithErrorLogging(ObjectRepositoryAccess.ObjectRepositoryAccessImpl,
                    "Call to ObjectRepositoryAccess is not allowed in multisite environment."));
        }

        public CameoSdkParameters Parameters
        {
            get { return parameters; }
        }

        private void CentralServerManagerAnyServerConnectionStateChanged(object sender, ServerConnectionStateChangedEventArgs e)
        {
            // The server connection state of at least one server has changed.
            EvaluateState();
        }

        /// <summary>
        /// Stores the parameters that Name, InstanceId and MainForm read, points the video context
        /// at the binary path and main form, and initializes the dispatcher.
        /// </summary>
        public void Initialize(CameoSdkParameters sdkParameters)
        {
            parameters = sdkParameters;
            videoSdkContextProvider.InitPath(sdkParameters.BinPath, sdkParameters.MainForm);
            dispatcherImpl.Init();
        }

        /// <summary>
        /// Returns the authentication result. On any result other than Succeeded, or on any
        /// non-critical exception, it calls Shutdown before returning or rethrowing. Authenticate
        /// mode tries an existing session, then the server, then the local file; every other mode
        /// only tries the local file.
        /// </summary>
        public AuthenticationResult Startup(string serverAdress, NetworkCredential credential,
            StartupMode startupMode)
        {
            // An application stopped by an earlier Shutdown goes back to Preparing, so it can be
            // started again.
            if (Status.Equals(ApplicationStatus.Stopped))
            {
                Status = ApplicationStatus.Preparing;
            }

            actorSystemProvider.StartActorSystem(0);
            // A fresh token source for this session; SetAddress passes the manager a lambda that
            // reads this field.
            syncElementsCancellationTokenSource = new CancellationTokenSource();
            AuthenticationResult result;
            // The video SDK context is held for the whole startup, and the using block releases it
            // on every exit path.
            using (videoSdkContextProvider.GetContext())
            {
                try
                {
                    // Registers the settings that do not need the object repository; the
                    // registrator is looked up by name, and this step is skipped when none is
                    // registered.
                    var hostSettingsRegistrator =
                        ServiceProvider.GetObject<ISettingsRegistrator>("SettingsRegistryWithoutObjectRepository");
                    hostSettingsRegistrator?.RegisterSettings();
                    // Rejects an address whose host part is not a DNS name or an IPv4 or IPv6
                    // address, before anything connects.
                    if (!CheckValidHostname(serverAdress))
                    {
                        throw new ArgumentException("The specified server address is not valid.", "serverAdress");
                    }

                    ValidateSshSettings(serverAdress, startupMode);
                    // The authentifier keeps the credential in its own AuthenticationData; the
                    // application's authenticationData is filled only after success.
                    var authentifier = new CameoSdkAuthentifier(credential, centralServerManager, hashEngine);
                    SetAddress(serverAdress);

                    // Defaults for the values that the local-file path does not set;
                    // ContinueStartup receives them on both paths.
                    var firstUserGroupGuid = Guid.Empty;
                    var firstUserName = string.Empty;
                    var fourEyesPairGroupGuid = Guid.Empty;
                    var isLdapUser = false;
                    var userProfileGuid = Guid.Empty;
                    UserCredentials credentials = new PasswordUserCredentials(credential);

                    if (startupMode == StartupMode.Authenticate)
                    {
                        var fellBackToLocalFile = false;
                        result = CheckAlreadyAuthenticated(credential.UserName, out firstUserGroupGuid, out fourEyesPairGroupGuid);

                        if (result != AuthenticationResult.Succeeded)
                        {
                            result = authentifier.AuthenticateAtServer(out firstUserGroupGuid, out firstUserName, out fourEyesPairGroupGuid, out isLdapUser, out userProfileGuid);

                            // Only transport-type failures fall back to the local file; other
                            // server results, such as PasswordExpired, go on unchanged.
                            if (result == AuthenticationResult.ConnectionError || result == AuthenticationResult.ServerNotReachable ||
                                result == AuthenticationResult.Timeout || result == AuthenticationResult.Undefined ||
                                result == AuthenticationResult.SocketNotReachable || result == AuthenticationResult.SocketError)
                            {
                                // Local validation needs main-server elements synced earlier;
                                // without them the result is NonexistingMainServer.
                                if (centralServerManager.ExistsMainServerElements())
                                {
                                    centralServerManager.CreateMainServerObjectBrokerClient();
                                    result = authentifier.AuthenticateAtLocalFile(out firstUserGroupGuid, out fourEyesPairGroupGuid, out isLdapUser);
                                }
                                else
                                {
                                    result = AuthenticationResult.NonexistingMainServer;
                                }

                                // Marks that the server was not reached, so a later success does
                                // not sync elements from it.
                                fellBackToLocalFile = true;
                            }
                        }

                        if (result == AuthenticationResult.Succeeded)
                        {
                            authenticationData.Add(credential);

                            // After a server logon, the local elements are refreshed from the
                            // server before the object broker client is created; the fallback path
                            // has already created that client.
                            if (!fellBackToLocalFile)
                            {
                                centralServerManager.SyncMainServerElements(credentials);
                                centralServerManager.CreateMainServerObjectBrokerClient();
                            }

                            result = ContinueStartup(credentials, firstUserGroupGuid, firstUserName,
                                fourEyesPairGroupGuid, isLdapUser, userProfileGuid, result);
                        }
                    }
                    else if (centralServerManager.ExistsMainServerElements())
                    {
                        // Without contacting the server, this mode checks the credential only
                        // against the locally stored main-server elements.
                        centralServerManager.CreateMainServerObjectBrokerClient();
                        result = authentifier.AuthenticateAtLocalFile(out firstUserGroupGuid, out fourEyesPairGroupGuid, out isLdapUser);
                        if (result == AuthenticationResult.Succeeded)
                        {
                            authenticationData.Add(credential);
                            result = ContinueStartup(credentials, firstUserGroupGuid, firstUserName,
                                fourEyesPairGroupGuid, isLdapUser, userProfileGuid, result);
                        }
                    }
                    else
                    {
                        result = AuthenticationResult.NonexistingMainServer;
                    }
                    // Publishes the state of every server the manager now knows, raising events
                    // for servers that are new or have changed.
                    EvaluateState();
                }
                catch (OperationCanceledException)
                {
                    // A cancelled sync is reported as a missing main server instead of an
                    // exception; the Shutdown below tears down what was set up.
                    result = AuthenticationResult.NonexistingMainServer;
                }
                catch (Exception ex) when (!ex.IsCritical())
                {
                    // Tears down a partial setup before the exception reaches the caller; critical
                    // exceptions pass through uncaught.
                    Shutdown();
                    throw;
                }

                // Every failed result, including the cancelled case above, ends in Shutdown.
                if (result != AuthenticationResult.Succeeded)
                {
                    Shutdown();
                }
            }

            return result;
        }

        /// <summary>
        /// Only an absolute URI is checked. A bare host name makes the Uri constructor throw
        /// UriFormatException, and the check is skipped. An ssh address passes with any mode except
        /// LocalConfiguration; any other address passes with every mode.
        /// </summary>
        private static void ValidateSshSettings(string hostname, StartupMode startupMode)
        {
            try
            {
                var url = new Uri(hostname);
                var scheme = url.Scheme;
                if (!"ssh".Equals(scheme) || startupMode != StartupMode.LocalConfiguration)
                {
                    return;
                }

                throw new
                    InvalidEnumArgumentException("The 'LocalConfiguration' value of the 'startupMode' parameter is invalid for a '" + url.Scheme + "' connection. In this mode, no connection to the server is established, i.e. no ssh tunnel is set up. Without an ssh tunnel, it is not possible to connect to any devices.");
            }
            catch (UriFormatException)
            {
            }
        }

        private bool CheckValidHostname(string hostname)
        {
            var name = hostname;
            try
            {
                var uri = new Uri(hostname);
                name = uri.Host;
            }
            catch (UriFormatException)
            {
            }
            var hostNameType = Uri.CheckHostName(name);
            return hostNameType == UriHostNameType.Dns || hostNameType == UriHostNameType.IPv4 ||
                   hostNameType == UriHostNameType.IPv6;
        }

        /// <summary>
        /// Second stage after the credentials were accepted. If the manager's permission and
        /// schedule check answers false, the result becomes NoPermission. Only on success does it
        /// track the servers, start network-server initialization, start the services, raise
        /// Starting and Started, and register the remaining settings, in that order.
        /// </summary>
        private AuthenticationResult ContinueStartup(UserCredentials credentials, Guid firstUserGroupId,
            string firstUserName, Guid fourEyesPairGroupGuid, bool isLdapUser, Guid userProfileId,
            AuthenticationResult result)
        {
            // The context is pushed before the logon continues, and stays pushed even if the check
            // fails; Shutdown pops it through contextInitialized.
            InitIocContext();
            result = centralServerManager.ContinueLogonWithScheduleCheck(credentials, firstUserGroupId, firstUserName,
                fourEyesPairGroupGuid, isLdapUser, userProfileId)
                ? result
                : AuthenticationResult.NoPermission;
            if (result == AuthenticationResult.Succeeded)
            {
                centralServerManager.ContinueLogonAfterSuccessfulMainServerAuthentication();

                // Each configured server is tracked as Reconnecting before initialization starts,
                // so the state queries can answer for it through the serverStates fallback.
                foreach (var serverProxyInfo in centralServerManager.GetConfiguredServers())
                {
                    AddInitialServerStateInfo(serverProxyInfo);
                }

                // Not awaited; Startup returns while the network servers are still initializing.
                Task.Run(() => centralServerManager.BeginInitializeNetworkServers());

                FireStarting();

                // Starts the schedule verifier and the config-change poller, passing this object
                // to each as its handler.
                InitServices();
                FireStarted();
                // Settings that need the object repository are registered last, once the IoC
                // context is in place.
                var allSettingsRegistrator =
                    ServiceProvider.GetObject<ISettingsRegistrator>("SettingsRegistryWithObjectRepository");
                allSettingsRegistrator?.RegisterSettings();
            }

            return result;
        }

        private void InitServices()
        {
            centralServerManager.StartScheduleVerifier(this);
            centralServerManager.StartConfigChangePoller(this);
        }

        /// <summary>
        /// Pushes the component wiring from the WiringDef configuration section onto the stacked
        /// application context; Shutdown pops it again.
        /// </summary>
        private void InitIocContext()
        {
            var context = ServiceProviderSetting<StackedApplicationContextProvider>.AppContextProvider;
            var config = BvmsConfigurationManager.GetSection<WiringConfigSection>("WiringDef");
            context.PushContext(config.ObjectDefinitions("ComponentWiring", Condition.Allways));
            contextInitialized = true;
        }

        private void SetAddress(string serverAdress)
        {
            ConfigurationMode.Local = true;
            // Because the lambda reads the field only when it is called, the manager gets the
            // token source of the current session.
            centralServerManager.SetNewMainServer(serverAdress, () => syncElementsCancellationTokenSource.Token);
            // Removed again in Shutdown.
            centralServerManager.AnyServerConnectionStateChanged +=
                CentralServerManagerAnyServerConnectionStateChanged;

        }

        /// <summary>
        /// Reuses a session that already exists on the main server, and succeeds only if its login
        /// name equals userName. For another user it builds a CameoSdkException, which leaves the
        /// method only when ShouldBeRethrown says so. With no session, or with a swallowed error,
        /// it returns ConnectionError, and Startup then authenticates at the server.
        /// </summary>
        private AuthenticationResult CheckAlreadyAuthenticated(string userName, out Guid firstUserGroupGuid, out Guid fourEyesPairGroupGuid)
        {
            firstUserGroupGuid = Guid.Empty;
            fourEyesPairGroupGuid = Guid.Empty;
            try
            {
                var userAuthenticationService = centralServerManager.MainServer.GetClient<IUserAuthenticationService>();
                var sessionData = userAuthenticationService?.GetSessionContext();
                if (sessionData != null)
                {
                    var loginName = sessionData["LoginName"] as string;
                    if (userName == loginName)
                    {
                        if (sessionData["UserGroupId"] is ObjectRepository.Types.ObjectId usergroupId)
                        {
                            firstUserGroupGuid = new Guid(usergroupId.Guid);
                        }

                        if (sessionData["PermissionGroupId"] is ObjectRepository.Types.ObjectId fourEyesPairGroupId)
                        {
                            var permissionGroupGuid = new Guid(fourEyesPairGroupId.Guid);
                            // The permission group counts as a four-eyes pair group only when it
                            // differs from the user group; if both ids are equal,
                            // fourEyesPairGroupGuid stays Guid.Empty.
                            if (firstUserGroupGuid != permissionGroupGuid)
                            {
                                fourEyesPairGroupGuid = permissionGroupGuid;
                            }
                        }

                        return AuthenticationResult.Succeeded;
                    }
                    else
                    {
                        throw new CameoSdkException("The system is already authenticated under '" + loginName +
                                                    "'. You are not able to use another account.");
                    }
                }
            }
            catch (Exception ex) when (!ex.IsCritical())
            {
                if (ex.ShouldBeRethrown())
                {
                    throw;
                }
            }
            return AuthenticationResult.ConnectionError;
        }

        public string Name
        {
            get { return parameters.HostId; }
        }

        /// <summary>
        /// Goes from Preparing to Starting to Running during startup, and from Stopping to Stopped
        /// during Shutdown.
        /// </summary>
        public ApplicationStatus Status { get; private set; }

        public AuthenticationData AuthenticationData
        {
            get { return authenticationData; }
        }

        public event EventHandler Starting;

        public event EventHandler Started;

        public event EventHandler<ApplicationStopEventArgs> Stopping;

        public event EventHandler<ApplicationStopEventArgs> Stopped;

#pragma warning disable 67
        /// <summary>
        /// This event and the four after it accept and drop subscriptions, so handlers added to
        /// them are never called.
        /// </summary>
        public event EventHandler<ApplicationErrorEventArgs> ApplicationErrorOccuring
#pragma warning restore 67
        {
            add { }
            remove { }
        }

#pragma warning disable 67
        public event EventHandler SavingUserPreferences
#pragma warning restore 67
        {
            add { }
            remove { }
        }

#pragma warning disable 67
        public event EventHandler ReadyToAddForms
#pragma warning restore 67
        {
            add { }
            remove { }
        }

#pragma warning disable 67
        public event EventHandler FormsAdded
#pragma warning restore 67
        {
            add { }
            remove { }
        }

#pragma warning disable 67
        public event EventHandler UserPreferencesLoaded
#pragma warning restore 67
        {
            add {  }
            remove { }
        }

        public Ixdalin.HostApplication.Gui.Appearance Appearance { get; private set; }

        /// <summary>
        /// Reports the host's main form as the only form, so Initialize must have run.
        /// </summary>
        public ReadOnlyCollection<Form> Forms()
        {
            return new List<Form> { parameters.MainForm }.AsReadOnly();
        }

        public Form MainForm
        {
            get { return parameters.MainForm; }
        }
        /// <summary>
        /// Each get returns a new empty instance and each set discards its value, so preferences
        /// are not kept between calls.
        /// </summary>
        public UserPreferences UserPreferences
        {
            get { return new UserPreferences(); }
            set { }
        }



        /// <summary>
        /// True when called on the thread that created the main form.
        /// </summary>
        public bool IsInGuiThread()
        {
            return !MainForm.InvokeRequired;
        }

        /// <summary>
        /// Uses the live state from the manager when it knows the server. Otherwise it falls back
        /// to the last state recorded in serverStates, and throws CameoSdkException when neither
        /// one knows the address.
        /// </summary>
        public ConfigurationState GetConfigurationState(string serverAddress)
        {
            if (serverAddress == null)
            {
                throw new ArgumentNullException(nameof(serverAddress));
            }

            var server = centralServerManager.TryGetServer(serverAddress);
            if (server == null)
            {
                // ToList copies the collection before it is searched.
                var serverInfo = serverStates.ToList().Find(x => serverAddress == x.ServerAddress);
                if (serverInfo != null)
                {
                    return ServerStateInfo.TranslateConfigurationState(serverInfo.ConnectionState);
                }

                throw new CameoSdkException("Server '" + serverAddress + "' is unknown");
            }

            return ServerStateInfo.TranslateConfigurationState(server.ServerConnectionState);
        }

        /// <summary>
        /// Same lookup order as GetConfigurationState, translated to a connection state instead.
        /// </summary>
        public ServerConnectionState GetServerConnectionState(string serverAddress)
        {
            if (serverAddress == null) throw new ArgumentNullException(nameof(serverAddress));

            var server = centralServerManager.TryGetServer(serverAddress);
            if (server == null)
            {
                var serverInfo = serverStates.ToList().Find(x => serverAddress == x.ServerAddress);
                if (serverInfo != null)
                {
                    return ServerStateInfo.TranslateConnectionState(serverInfo.ConnectionState);
                }

                throw new CameoSdkException("Server '" + serverAddress + "' is unknown");
            }

            return ServerStateInfo.TranslateConnectionState(server.ServerConnectionState);
        }

        /// <summary>
        /// Compares each server's current raw state with the recorded one and raises each event
        /// only if its translated value differs. Example: ReadingConfiguration to Connected stays
        /// Connected as a connection state but moves from OldConfigAvailable to NewConfigAvailable,
        /// so only ConfigurationStateChanged fires.
        /// </summary>
        private void EvaluateState()
        {
            foreach (var server in centralServerManager.AllServersInfoWithAvailableConfig)
            {
                var serverInfo = serverStates.ToList().Find(s => s.ServerAddress == server.ServerName);
                if (serverInfo == null)
                {
                    serverInfo = AddInitialServerStateInfo(server);
                }

                // An id recorded as Guid.Empty is filled in from the manager's current one.
                if (serverInfo.Id.Equals(Guid.Empty))
                {
                    serverInfo.Id = server.ServerId;
                }

                if (server.ServerConnectionState != serverInfo.ConnectionState)
                {
                    var oldServerConnectionState =
                        ServerStateInfo.TranslateConnectionState(serverInfo.ConnectionState);
                    var oldConfigurationState = ServerStateInfo.TranslateConfigurationState(serverInfo.ConnectionState);

                    var newServerConnectionState = ServerStateInfo.TranslateConnectionState(server.ServerConnectionState);
                    var newConfigurationState = ServerStateInfo.TranslateConfigurationState(server.ServerConnectionState);

                    if (oldConfigurationState != newConfigurationState)
                    {
                        ConfigurationStateChanged?.Invoke(this, new ConfigurationStateChangedEventArgs(newConfigurationState,
                            server.ServerName));
                    }

                    if (oldServerConnectionState != newServerConnectionState)
                    {
                        ConnectionStateChanged?.Invoke(this, new ConnectionStateEventArgs(newServerConnectionState,
                            server.ServerName));
                    }

                    // Recorded even when neither translated value changed, so the next comparison
                    // starts from the current raw state.
                    serverInfo.ConnectionState = server.ServerConnectionState;
                }
            }
        }

        /// <summary>
        /// Returns the existing entry for the server name, or adds one in the Reconnecting state.
        /// Find and add run under the collection's lock, so two callers cannot add the same server
        /// twice. The event fires only for a new entry, and outside the lock, so handlers do not
        /// run while it is held.
        /// </summary>
        private ServerStateInfo AddInitialServerStateInfo(ICentralServerProxyInfo info)
        {
            var raiseConnectionStateEvent = false;
            ServerStateInfo serverStateInfo;
            lock (serverStates.SyncRoot)
            {
                serverStateInfo = serverStates.ToList().Find(s => s.ServerAddress == info.ServerName);
                if (serverStateInfo == null)
                {
                    serverStateInfo = new ServerStateInfo
                    {
                        Id = info.ServerId,
                        ServerAddress = info.ServerName,
                        ConnectionState = Frontend.OpClient.Communication.ServerConnectionState.Reconnecting
                    };
                    serverStates.Add(serverStateInfo);
                    raiseConnectionStateEvent = true;
                }
            }

            if (raiseConnectionStateEvent)
            {
                ConnectionStateChanged?.Invoke(this, new ConnectionStateEventArgs(
                    ServerConnectionState.Reconnecting, info.ServerName));
            }

            return serverStateInfo;
        }

        /// <summary>
        /// Called by a failed Startup, by LogOffRequired and by Restart. It cancels pending sync
        /// work, raises Stopping and Stopped, unhooks and cleans up the manager, marks the SDK
        /// stopped and pops the context if one was pushed, then clears credentials and server
        /// states.
        /// </summary>
        public void Shutdown()
        {
            syncElementsCancellationTokenSource?.Cancel();
            FireStopped();

            centralServerManager.AnyServerConnectionStateChanged -=
                CentralServerManagerAnyServerConnectionStateChanged;

            centralServerManager.Cleanup();
            if (contextInitialized)
            {
                contextInitialized = false;

                // Sets the flag that SdkStateProvider.IsStopped reports.
                var sdkStateProvider = ServiceProvider.GetObject<SdkStateProvider>();
                sdkStateProvider.Stop();
                ServiceProviderSetting<StackedApplicationContextProvider>.AppContextProvider.PopContext();
            }

            authenticationData.Clear();
            // Compares once more before serverStates is cleared, so state changes the manager
            // still reports raise their events.
            EvaluateState();
            ConfigurationMode.ResetConnection();
            // Cleared so that the next Startup tracks servers afresh and raises Reconnecting for
            // each one again.
            serverStates.Clear();
            syncElementsCancellationTokenSource?.Dispose();
            syncElementsCancellationTokenSource = null;
            actorSystemProvider.Dispose();
            // Collects, waits for pending finalizers, and collects again, so objects released by
            // those finalizers are reclaimed before Shutdown returns.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        private void FireStarting()
        {
            Status = ApplicationStatus.Starting;
            if (Starting != null)
            {
                Starting(this, EventArgs.Empty);
            }
        }

        private void FireStarted()
        {
            Status = ApplicationStatus.Running;
            if (Started != null)
            {
                Started(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises Stopping and Stopped back to back; Status is updated before each event, so
        /// handlers see the matching value.
        /// </summary>
        private void FireStopped()
        {
            Status = ApplicationStatus.Stopping;
            if (Stopping != null)
            {
                Stopping(this, new ApplicationStopEventArgs());
            }

            Status = ApplicationStatus.Stopped;
            if (Stopped != null)
            {
                Stopped(this, new ApplicationStopEventArgs());
            }
        }


        /// <summary>
        /// A fixed prefix joined with the host id, so different host ids give different instance
        /// ids.
        /// </summary>
        public string InstanceId => "CameoSdk\\" + parameters.HostId;

        /// <summary>
        /// ScheduleLogoffRequired handlers run before Shutdown, while the session is still up.
        /// </summary>
        public void LogOffRequired(string reason)
        {
            ScheduleLogoffRequired?.Invoke(this, EventArgs.Empty);
            Shutdown();
        }

        public void ShowInfo(string message)
        {
            // not needed for API scenario
        }

        /// <summary>
        /// Refuses every restart; configuration changes are handled in Restart by shutting down.
        /// </summary>
        public bool IsRestartAllowed(ICentralServerProxyInfo parent, string message)
        {
            return false;
        }

        /// <summary>
        /// Reports ConfigChanged for the parent server, then shuts the SDK down.
        /// </summary>
        public void Restart(ICentralServerProxyInfo parent, bool forceRestart, string configChangedMessage)
        {
            ConfigurationStateChanged?.Invoke(this, new ConfigurationStateChangedEventArgs(ConfigurationState.ConfigChanged, parent.ServerName));
            Shutdown();
        }

        public void OnAuthenticationDataChanged()
        {
        }
    }
}
