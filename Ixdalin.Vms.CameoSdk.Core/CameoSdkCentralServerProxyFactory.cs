/*
 * Wraps another central server proxy factory and passes almost every request straight through to
 * it, so the SDK gets the proxies and clients that the wrapped factory makes. The two methods that
 * assemble lists of network server clients are built here instead. Each makes an Allegiant control
 * client, an event submission client, a logbook writer adapter and a dome manager client. The
 * logbook writer adapter is built locally around a durable event queue fed by the event submission
 * client created just before it, so that client must exist first. Three members return null or
 * false rather than delegating.
 */
using ObjectRepository.Packages.Trees;
using Ixdalin.HostApplication.ApiHost;
using Ixdalin.HostApplication.Api.Time;
using Ixdalin.Infrastructure.ArgumentGuard;
using Ixdalin.IoCServiceProvider;
using Ixdalin.Vms.Client.OpClient.DurableEventQueue;
using Ixdalin.Vms.Client.OpClient.DurableEventQueue.Adapter;
using Ixdalin.Vms.Client.OpClient.DurableEventQueue.Contracts;
using Ixdalin.Vms.Client.OpClient.Ptz.PtzController.Controller;
using Ixdalin.Vms.Core;
using Ixdalin.Vms.Frontend.OpClient.Communication;
using Ixdalin.Vms.Frontend.OpClient.Grpc.Metadata;
using Ixdalin.Vms.Frontend.OpClient.Remoting.SingleSiteClient;
using Ixdalin.Vms.Frontend.OpClient.Wcf.AllegiantControl;
using Ixdalin.Vms.Frontend.OpClient.ServerManagement;
using Ixdalin.Vms.Frontend.OpClient.StateService;
using System;
using System.Collections.Generic;
using Ixdalin.Vms.Frontend.OpClient.Wcf;
using Ixdalin.Vms.Shared.Communication.Client;
using Ixdalin.Vms.Shared.WebServices.ClientContracts;
using ObjectRepository;

namespace Ixdalin.Vms.CameoSdk.Core
{
    /// <summary>
    /// Decorator class for creation of central server proxy's or sub clients thereof.
    /// </summary>
    internal class CameoSdkCentralServerProxyFactory : ICentralServerProxyFactory
    {
        /// <summary>
        /// Inner factory that receives every delegated call and also supplies the application
        /// instance id provider that the durable event queue is created with.
        /// </summary>
        private readonly ICentralServerProxyFactory centralServerProxyFactory;
        /// <summary>
        /// The multisite status provider and the time zone service are used only to build the
        /// logbook writer adapter; nothing here passes them to the inner factory.
        /// </summary>
        private readonly IMultisiteStatusProvider multisiteStatusProvider;

        private readonly ITimeZoneService timeZoneService;
        /// <summary>
        /// Creates the durable event queue that sits between the logbook writer adapter and the
        /// event submission client.
        /// </summary>
        private readonly IDurableEventQueueFactory durableEventQueueFactory;

        /// <summary>
        /// Stores the four collaborators as given; none is checked here, so a null one surfaces
        /// only when a member that uses it runs.
        /// </summary>
        public CameoSdkCentralServerProxyFactory(ICentralServerProxyFactory centralServerProxyFactory, IMultisiteStatusProvider multisiteStatusProvider,
                                                 ITimeZoneService timeZoneService, IDurableEventQueueFactory durableEventQueueFactory)
        {
            this.centralServerProxyFactory = centralServerProxyFactory;
            this.timeZoneService = timeZoneService;
            this.durableEventQueueFactory = durableEventQueueFactory;
            this.multisiteStatusProvider = multisiteStatusProvider;
        }

        /// <summary>
        /// The current gui application.
        /// </summary>
        public IApplication Application
        {
            get
            {
                // Looked up from the service provider by the key "GuiApplication" on each read;
                // the result is not stored in this class.
                return ServiceProvider.GetObject<IApplication>("GuiApplication");
            }
        }

        /// <summary>
        /// The application instance id provider.
        /// </summary>
        public IApplicationInstanceIdProvider ApplicationInstanceIdProvider
        {
            get
            {
                // Taken from the inner factory, so both factories expose the same provider, and
                // its InstanceId is what the durable event queue is created with.
                return centralServerProxyFactory.ApplicationInstanceIdProvider;
            }
        }

        /// <summary>
        /// Network server proxies come from the inner factory unchanged; only the two client lists
        /// further down are assembled here.
        /// </summary>
        public ICentralServerProxy CreateNetworkServerProxy(ICentralServerManagerInfo centralServerManager,
                                                            CentralServerProxyDescriptor serverProxyDescriptor,
                                                            IServerIdProvider serverIdProvider,
                                                            NetworkServersInitializer networkServersInitializer)
        {
            return this.centralServerProxyFactory.CreateNetworkServerProxy(centralServerManager, serverProxyDescriptor, serverIdProvider, networkServersInitializer);
        }

        public IEnumerable<ISingleSiteClient> CreateClientsForRemoteAuthenticationViaWcf(ICentralServerProxy serverProxy)
        {
            return this.centralServerProxyFactory.CreateClientsForRemoteAuthenticationViaWcf(serverProxy);
        }

        public ISingleSiteClient CreateUserPreferencesClient(ICentralServerProxy serverProxy)
        {
            return this.centralServerProxyFactory.CreateUserPreferencesClient(serverProxy);
        }

        public ISingleSiteClient CreateAuthenticationTokenServiceClient(ICentralServerProxy serverProxy)
        {
            return this.centralServerProxyFactory.CreateAuthenticationTokenServiceClient(serverProxy);
        }

        public IObjectBrokerClient CreateObjectBrokerClient(ICentralServerProxy serverProxy, IServerIdProvider serverIdProvider)
        {
            return this.centralServerProxyFactory.CreateObjectBrokerClient(serverProxy, serverIdProvider);
        }

        public ISingleSiteClient CreateServerStateClient(ICentralServerProxy serverProxy, ILogicalTreeNodeRootClient logicalTreeNodeRootClient)
        {
            return this.centralServerProxyFactory.CreateServerStateClient(serverProxy, logicalTreeNodeRootClient);
        }

        /// <summary>
        /// Builds the same four clients, in the same order, as
        /// CreateAllNetworkServerClientsExceptCoreClients, and never calls the inner factory's
        /// version of this method.
        /// </summary>
        public IEnumerable<ISingleSiteClient> UpgradeMainServerToSingleSiteServer(ICentralServerProxy mainServer)
        {
            // The null check on mainServer runs before any client is created.
            ArgumentGuard.VerifyNullObject(mainServer, "mainServer");

            // The returned list holds four entries in this order: Allegiant control, event
            // submission, logbook writer adapter, dome manager.
            List<ISingleSiteClient> result = new List<ISingleSiteClient>
                                               {
                                                   this.CreateAllegiantControlClient(mainServer)
                                               };

            // Kept in a variable because the logbook writer adapter created next needs it as the
            // input for its durable event queue.
            var eventSubmissionClient = this.CreateEventSubmissionClient(mainServer);
            result.Add(eventSubmissionClient);
            // Goes through the private builder in this class, not the inner factory, so the
            // logbook writer uses the durable event queue set up here.
            result.Add(this.CreateLogbookWriterClientAdapter(mainServer, eventSubmissionClient));
            result.Add(this.CreateDomeManagerClient(mainServer));

            return result;
        }

        public List<ISingleSiteClient> CreateLogBookSearchAndSearchEventClient(ICentralServerProxy server)
        {
            return this.centralServerProxyFactory.CreateLogBookSearchAndSearchEventClient(server);
        }

        /// <summary>
        /// Produces the same four clients as UpgradeMainServerToSingleSiteServer; the two lists are
        /// built separately, so changing one does not change the other.
        /// </summary>
        public List<ISingleSiteClient> CreateAllNetworkServerClientsExceptCoreClients(ICentralServerProxy serverProxy)
        {
            // The null check on serverProxy runs before any client is created.
            ArgumentGuard.VerifyNullObject(serverProxy, "serverProxy");

            List<ISingleSiteClient> result = new List<ISingleSiteClient>
                                               {
                                                   this.CreateAllegiantControlClient(serverProxy)
                                               };

            // Must be created before the logbook writer adapter, which takes it as an argument.
            var eventSubmissionClient = this.CreateEventSubmissionClient(serverProxy);
            result.Add(eventSubmissionClient);
            result.Add(this.CreateLogbookWriterClientAdapter(serverProxy, eventSubmissionClient));
            result.Add(this.CreateDomeManagerClient(serverProxy));

            return result;
        }

        public ISingleSiteClient CreateDataAccessServiceClient(ICentralServerProxy server, ICredentialProvider credentialProvider)
        {
            return this.centralServerProxyFactory.CreateDataAccessServiceClient(server, credentialProvider);
        }

        public IAuthenticationServiceClient CreateAuthenticationServiceClient(ICentralServerProxyInfo server, UserCredentials creationCredentials)
        {
            return this.centralServerProxyFactory.CreateAuthenticationServiceClient(server, creationCredentials);
        }

        public ILogicalTreeNodeRootClient CreateLogicalTreeNodeRootClientForSingleSiteProxy(ICentralServerProxyInfo centralServerProxyInfo, IObjectBroker objectBroker)
        {
            return this.centralServerProxyFactory.CreateLogicalTreeNodeRootClientForSingleSiteProxy(centralServerProxyInfo, objectBroker);
        }

        public ILogicalTreeNodeRootClient CreateLogicalTreeNodeRootClientForEnabler(ICentralServerProxyInfo centralServerProxyInfo)
        {
            return this.centralServerProxyFactory.CreateLogicalTreeNodeRootClientForEnabler(centralServerProxyInfo);
        }

        public ILogicalTreeNodeRootClient CreateLogicalTreeNodeRootForNetworkServer(ICentralServerProxy centralServerProxy, LogicalTreeNode multisiteLogicalTreeNodeRoot, int serverTreeNodeCriteriaIndex)
        {
            return this.centralServerProxyFactory.CreateLogicalTreeNodeRootForNetworkServer(centralServerProxy, multisiteLogicalTreeNodeRoot, serverTreeNodeCriteriaIndex);
        }

        public IServerInformationClient CreateServerInformationClient(ICentralServerProxyInfo server, IServerIdProvider serverIdProvider)
        {
            return this.centralServerProxyFactory.CreateServerInformationClient(server, serverIdProvider);
        }

        public FileTransferClientService CreateFileTransferSingleSiteClient(ICentralServerProxyInfo server)
        {
            return this.centralServerProxyFactory.CreateFileTransferSingleSiteClient(server);
        }

        public ConfigChangePoller CreateConfigChangePoller(ICentralServerProxyInfo server, IConfigChangeRestartHandler configChangeRestartHandler, Guid configId)
        {
            return this.centralServerProxyFactory.CreateConfigChangePoller(server, configChangeRestartHandler, configId);
        }

        public DeviceStateControllerClient CreateDeviceStateControllerClient(ICentralServerProxyInfo server)
        {
            return this.centralServerProxyFactory.CreateDeviceStateControllerClient(server);
        }

        public DeviceControlServiceClient CreateDeviceControlClient(ICentralServerProxy server)
        {
            return this.centralServerProxyFactory.CreateDeviceControlClient(server);
        }

        /// <summary>
        /// Both list builders call this public method, so the Allegiant control client in each list
        /// comes from the inner factory.
        /// </summary>
        public AllegiantControlClient CreateAllegiantControlClient(ICentralServerProxyInfo server)
        {
            return this.centralServerProxyFactory.CreateAllegiantControlClient(server);
        }

        /// <summary>
        /// Returns the concrete EventSubmissionServerAdapter, which the list builders add to their
        /// lists and also pass to the logbook writer adapter as an IEventSubmissionClient.
        /// </summary>
        public EventSubmissionServerAdapter CreateEventSubmissionClient(ICentralServerProxyInfo server)
        {
            return this.centralServerProxyFactory.CreateEventSubmissionClient(server);
        }

        /// <summary>
        /// Private, so the inner factory has no part in building the logbook writer adapter.
        /// </summary>
        private LogbookWriterClientAdapter CreateLogbookWriterClientAdapter(ICentralServerProxy server, IEventSubmissionClient eventSubmissionClient)
        {
            // The queue is created from the given event submission client and the application
            // instance id, then passed with the server, the multisite status provider and the time
            // zone service to a new adapter on every call.
            return new LogbookWriterClientAdapter(durableEventQueueFactory.Create(eventSubmissionClient, ApplicationInstanceIdProvider.InstanceId), server, multisiteStatusProvider, timeZoneService);
        }

        /// <summary>
        /// The dome manager client is the last entry in both client lists.
        /// </summary>
        public DomeManagerClient CreateDomeManagerClient(ICentralServerProxyInfo server)
        {
            return this.centralServerProxyFactory.CreateDomeManagerClient(server);
        }

        public IMetadataClient CreateMetadataClient(ICentralServerProxyInfo server)
        {
            return this.centralServerProxyFactory.CreateMetadataClient(server);
        }

        public ISingleSiteClient CreateVersionInformationServiceClient(ICentralServerProxy server)
        {
            return this.centralServerProxyFactory.CreateVersionInformationServiceClient(server);
        }

        public ISingleSiteClient CreateOrGetDataAccessServiceClient(ICentralServerProxy server)
        {
            return this.centralServerProxyFactory.CreateOrGetDataAccessServiceClient(server);
        }

        /// <summary>
        /// Returns null instead of delegating, so callers of this factory receive no
        /// change-password client.
        /// </summary>
        public IChangePasswordClient CreateClientForChangeUserPasswordViaWcf(ICentralServerProxyInfo server)
        {
            return null;
        }

        /// <summary>
        /// Likewise returns null rather than asking the inner factory for a user preferences child
        /// client.
        /// </summary>
        public IClient<IUserPreferenceServiceAsync> CreateUserPreferencesChildClient(ICentralServerProxy server)
        {
            return null;
        }

        /// <summary>
        /// Always reports that the user preferences client needs no authentication, whatever server
        /// is passed.
        /// </summary>
        public bool DoesUserPreferencesClientNeedAuthentication(ICentralServerProxy server)
        {
            return false;
        }
    }
}
