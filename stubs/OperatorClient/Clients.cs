// Stand-in for the operator client's proxy factory and the server clients it creates (WCF, remoting, gRPC and
// durable-queue clients of the central server). The clients carry the server they belong to and nothing else:
// nothing in the SDK calls into them.
using System;
using System.Collections.Generic;
using Ixdalin.HostApplication.Api;
using Ixdalin.HostApplication.ApiHost;
using Ixdalin.HostApplication.Api.Time;
using Ixdalin.IoCServiceProvider;
using Ixdalin.Vms.Client.OpClient.DurableEventQueue.Contracts;
using Ixdalin.Vms.Core;
using Ixdalin.Vms.Frontend.OpClient.Communication;
using ObjectRepository;
using ObjectRepository.Packages.Trees;

namespace Ixdalin.Vms.Frontend.OpClient.Communication
{
    public interface IObjectBrokerClient : ISingleSiteClient { }
    public interface IAuthenticationServiceClient : ISingleSiteClient { }
    public interface IServerInformationClient : ISingleSiteClient { }
    public interface ILogicalTreeNodeRootClient : ISingleSiteClient { }
    public interface ICredentialProvider { }

    /// <summary>A client of one server.</summary>
    public class ServerClient : ISingleSiteClient, IObjectBrokerClient, IAuthenticationServiceClient, IServerInformationClient, ILogicalTreeNodeRootClient
    {
        public ServerClient(ICentralServerProxyInfo server)
        {
            Server = server;
        }

        public ICentralServerProxyInfo Server { get; }
    }
}

namespace Ixdalin.Vms.Frontend.OpClient.Remoting.SingleSiteClient
{
    public class FileTransferClientService : ServerClient { public FileTransferClientService(ICentralServerProxyInfo s) : base(s) { } }
}

namespace Ixdalin.Vms.Frontend.OpClient.StateService
{
    public class DeviceStateControllerClient : ServerClient { public DeviceStateControllerClient(ICentralServerProxyInfo s) : base(s) { } }
}

namespace Ixdalin.Vms.Shared.Communication.Client
{
    public interface IClient<T> { }
    public class DeviceControlServiceClient : ServerClient { public DeviceControlServiceClient(ICentralServerProxyInfo s) : base(s) { } }
}

namespace Ixdalin.Vms.Shared.WebServices.ClientContracts
{
    public interface IUserPreferenceServiceAsync { }
}

namespace Ixdalin.Vms.Frontend.OpClient.Wcf
{
    public interface IChangePasswordClient { }

    public static class WcfClientsUserPreferencesExtensions
    {
        public static UserPreferencesAccessor<UserPreferences> OfTypeWcfClientsPreferences(this UserPreferences p) => new UserPreferencesAccessor<UserPreferences>(p);
    }
}

namespace Ixdalin.Vms.Frontend.OpClient.Wcf.AllegiantControl
{
    public class AllegiantControlClient : ServerClient { public AllegiantControlClient(ICentralServerProxyInfo s) : base(s) { } }
}

namespace Ixdalin.Vms.Frontend.OpClient.Grpc.Metadata
{
    public interface IMetadataClient : ISingleSiteClient { }
}

namespace Ixdalin.Vms.Client.OpClient.Ptz.PtzController.Controller
{
    public class DomeManagerClient : ServerClient { public DomeManagerClient(ICentralServerProxyInfo s) : base(s) { } }
}

namespace Ixdalin.Vms.Core
{
    public class EventSubmissionServerAdapter : ServerClient, IEventSubmissionClient
    {
        public EventSubmissionServerAdapter(ICentralServerProxyInfo s) : base(s) { }
    }
}

namespace Ixdalin.Vms.Client.OpClient.DurableEventQueue.Contracts
{
    public interface IEventSubmissionClient { }
    public interface IDurableEventQueue { string InstanceId { get; } }
}

namespace Ixdalin.Vms.Client.OpClient.DurableEventQueue
{
    public interface IDurableEventQueueFactory
    {
        IDurableEventQueue Create(IEventSubmissionClient client, string instanceId);
    }

    /// <summary>A queue per application instance that submits through the given client.</summary>
    public class DurableEventQueueFactory : IDurableEventQueueFactory
    {
        public IDurableEventQueue Create(IEventSubmissionClient client, string instanceId) => new Queue(instanceId);

        private class Queue : IDurableEventQueue
        {
            public Queue(string instanceId) { InstanceId = instanceId; }
            public string InstanceId { get; }
        }
    }
}

namespace Ixdalin.Vms.Client.OpClient.DurableEventQueue.Adapter
{
    using Ixdalin.Vms.Frontend.OpClient.ServerManagement;

    public class LogbookWriterClientAdapter : ServerClient
    {
        public LogbookWriterClientAdapter(IDurableEventQueue queue, ICentralServerProxy server, IMultisiteStatusProvider multisiteStatusProvider, ITimeZoneService timeZoneService)
            : base(server)
        {
        }
    }
}

namespace ObjectRepository
{
    public interface IObjectBroker { }
}

namespace ObjectRepository.Packages.Trees
{
    public class LogicalTreeNode { }
}

namespace ObjectRepository.Types
{
    public class ObjectId
    {
        public ObjectId(string guid) { Guid = guid; }
        public string Guid { get; }
    }
}

namespace Ixdalin.Vms.Frontend.OpClient.ServerManagement
{
    using Ixdalin.Vms.Client.OpClient.Ptz.PtzController.Controller;
    using Ixdalin.Vms.Frontend.OpClient.Grpc.Metadata;
    using Ixdalin.Vms.Frontend.OpClient.Remoting.SingleSiteClient;
    using Ixdalin.Vms.Frontend.OpClient.StateService;
    using Ixdalin.Vms.Frontend.OpClient.Wcf;
    using Ixdalin.Vms.Frontend.OpClient.Wcf.AllegiantControl;
    using Ixdalin.Vms.Shared.Communication.Client;
    using Ixdalin.Vms.Shared.WebServices.ClientContracts;

    public interface ICentralServerManagerInfo { }
    public interface IServerIdProvider { }
    public interface IMultisiteStatusProvider { }
    public class CentralServerProxyDescriptor { }
    public class NetworkServersInitializer { }
    public class ConfigChangePoller { }

    /// <summary>Not a multisite setup: one main server with its network servers.</summary>
    public class SingleSiteStatusProvider : IMultisiteStatusProvider
    {
    }

    public interface ICentralServerProxyFactory
    {
        IApplicationInstanceIdProvider ApplicationInstanceIdProvider { get; }
        ICentralServerProxy CreateNetworkServerProxy(ICentralServerManagerInfo centralServerManager, CentralServerProxyDescriptor serverProxyDescriptor, IServerIdProvider serverIdProvider, NetworkServersInitializer networkServersInitializer);
        IEnumerable<ISingleSiteClient> CreateClientsForRemoteAuthenticationViaWcf(ICentralServerProxy serverProxy);
        ISingleSiteClient CreateUserPreferencesClient(ICentralServerProxy serverProxy);
        ISingleSiteClient CreateAuthenticationTokenServiceClient(ICentralServerProxy serverProxy);
        IObjectBrokerClient CreateObjectBrokerClient(ICentralServerProxy serverProxy, IServerIdProvider serverIdProvider);
        ISingleSiteClient CreateServerStateClient(ICentralServerProxy serverProxy, ILogicalTreeNodeRootClient logicalTreeNodeRootClient);
        IEnumerable<ISingleSiteClient> UpgradeMainServerToSingleSiteServer(ICentralServerProxy mainServer);
        List<ISingleSiteClient> CreateLogBookSearchAndSearchEventClient(ICentralServerProxy server);
        ISingleSiteClient CreateDataAccessServiceClient(ICentralServerProxy server, ICredentialProvider credentialProvider);
        IAuthenticationServiceClient CreateAuthenticationServiceClient(ICentralServerProxyInfo server, UserCredentials creationCredentials);
        ILogicalTreeNodeRootClient CreateLogicalTreeNodeRootClientForSingleSiteProxy(ICentralServerProxyInfo centralServerProxyInfo, IObjectBroker objectBroker);
        ILogicalTreeNodeRootClient CreateLogicalTreeNodeRootClientForEnabler(ICentralServerProxyInfo centralServerProxyInfo);
        ILogicalTreeNodeRootClient CreateLogicalTreeNodeRootForNetworkServer(ICentralServerProxy centralServerProxy, LogicalTreeNode multisiteLogicalTreeNodeRoot, int serverTreeNodeCriteriaIndex);
        IServerInformationClient CreateServerInformationClient(ICentralServerProxyInfo server, IServerIdProvider serverIdProvider);
        FileTransferClientService CreateFileTransferSingleSiteClient(ICentralServerProxyInfo server);
        ConfigChangePoller CreateConfigChangePoller(ICentralServerProxyInfo server, IConfigChangeRestartHandler configChangeRestartHandler, Guid configId);
        DeviceStateControllerClient CreateDeviceStateControllerClient(ICentralServerProxyInfo server);
        DeviceControlServiceClient CreateDeviceControlClient(ICentralServerProxy server);
        AllegiantControlClient CreateAllegiantControlClient(ICentralServerProxyInfo server);
        EventSubmissionServerAdapter CreateEventSubmissionClient(ICentralServerProxyInfo server);
        DomeManagerClient CreateDomeManagerClient(ICentralServerProxyInfo server);
        IMetadataClient CreateMetadataClient(ICentralServerProxyInfo server);
        ISingleSiteClient CreateVersionInformationServiceClient(ICentralServerProxy server);
        ISingleSiteClient CreateOrGetDataAccessServiceClient(ICentralServerProxy server);
        IChangePasswordClient CreateClientForChangeUserPasswordViaWcf(ICentralServerProxyInfo server);
        IClient<IUserPreferenceServiceAsync> CreateUserPreferencesChildClient(ICentralServerProxy server);
        bool DoesUserPreferencesClientNeedAuthentication(ICentralServerProxy server);
    }

    /// <summary>The plain factory: each call gives a new client of the given server.</summary>
    public class CentralServerProxyFactory : ICentralServerProxyFactory
    {
        public IApplicationInstanceIdProvider ApplicationInstanceIdProvider => ServiceProvider.GetObject<IApplicationInstanceIdProvider>("GuiApplication");
        public ICentralServerProxy CreateNetworkServerProxy(ICentralServerManagerInfo m, CentralServerProxyDescriptor d, IServerIdProvider i, NetworkServersInitializer n) => new ServerProxy();
        public IEnumerable<ISingleSiteClient> CreateClientsForRemoteAuthenticationViaWcf(ICentralServerProxy s) => new ISingleSiteClient[] { new ServerClient(s) };
        public ISingleSiteClient CreateUserPreferencesClient(ICentralServerProxy s) => new ServerClient(s);
        public ISingleSiteClient CreateAuthenticationTokenServiceClient(ICentralServerProxy s) => new ServerClient(s);
        public IObjectBrokerClient CreateObjectBrokerClient(ICentralServerProxy s, IServerIdProvider i) => new ServerClient(s);
        public ISingleSiteClient CreateServerStateClient(ICentralServerProxy s, ILogicalTreeNodeRootClient r) => new ServerClient(s);
        public IEnumerable<ISingleSiteClient> UpgradeMainServerToSingleSiteServer(ICentralServerProxy s) => new ISingleSiteClient[0];
        public List<ISingleSiteClient> CreateLogBookSearchAndSearchEventClient(ICentralServerProxy s) => new List<ISingleSiteClient> { new ServerClient(s) };
        public ISingleSiteClient CreateDataAccessServiceClient(ICentralServerProxy s, ICredentialProvider c) => new ServerClient(s);
        public IAuthenticationServiceClient CreateAuthenticationServiceClient(ICentralServerProxyInfo s, UserCredentials c) => new ServerClient(s);
        public ILogicalTreeNodeRootClient CreateLogicalTreeNodeRootClientForSingleSiteProxy(ICentralServerProxyInfo s, IObjectBroker b) => new ServerClient(s);
        public ILogicalTreeNodeRootClient CreateLogicalTreeNodeRootClientForEnabler(ICentralServerProxyInfo s) => new ServerClient(s);
        public ILogicalTreeNodeRootClient CreateLogicalTreeNodeRootForNetworkServer(ICentralServerProxy s, LogicalTreeNode n, int i) => new ServerClient(s);
        public IServerInformationClient CreateServerInformationClient(ICentralServerProxyInfo s, IServerIdProvider i) => new ServerClient(s);
        public FileTransferClientService CreateFileTransferSingleSiteClient(ICentralServerProxyInfo s) => new FileTransferClientService(s);
        public ConfigChangePoller CreateConfigChangePoller(ICentralServerProxyInfo s, IConfigChangeRestartHandler h, Guid c) => new ConfigChangePoller();
        public DeviceStateControllerClient CreateDeviceStateControllerClient(ICentralServerProxyInfo s) => new DeviceStateControllerClient(s);
        public DeviceControlServiceClient CreateDeviceControlClient(ICentralServerProxy s) => new DeviceControlServiceClient(s);
        public AllegiantControlClient CreateAllegiantControlClient(ICentralServerProxyInfo s) => new AllegiantControlClient(s);
        public EventSubmissionServerAdapter CreateEventSubmissionClient(ICentralServerProxyInfo s) => new EventSubmissionServerAdapter(s);
        public DomeManagerClient CreateDomeManagerClient(ICentralServerProxyInfo s) => new DomeManagerClient(s);
        public IMetadataClient CreateMetadataClient(ICentralServerProxyInfo s) => null;
        public ISingleSiteClient CreateVersionInformationServiceClient(ICentralServerProxy s) => new ServerClient(s);
        public ISingleSiteClient CreateOrGetDataAccessServiceClient(ICentralServerProxy s) => new ServerClient(s);
        public IChangePasswordClient CreateClientForChangeUserPasswordViaWcf(ICentralServerProxyInfo s) => null;
        public IClient<IUserPreferenceServiceAsync> CreateUserPreferencesChildClient(ICentralServerProxy s) => null;
        public bool DoesUserPreferencesClientNeedAuthentication(ICentralServerProxy s) => true;
    }
}
