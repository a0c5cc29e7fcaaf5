using Akka.Actor;
using Akka.Configuration;

namespace Ixdalin.Vms.WorkstationMonitoring.Applications.Backend.ApiWindowsServiceApp.Settings;

/// <summary>
/// Denotes all <see cref="ActorSystem"/> realted settings to be used
/// by the application.
/// 
/// If properties of this class are not set, default value will be used instead.
/// Default values of properties are static members of this class.
/// </summary>
public class ActorSystemSettings
{
    /// <summary>
    /// Akka command timeout default
    /// </summary>
    private const int CommandTimeoutSecondsDefault = 10;

    /// <summary>
    /// Akka query timeout default
    /// </summary>
    private const int QueryTimeoutSecondsDefault = 10;

    private static readonly NodeAddress FirstNodeAddressDefault = new() { Host = "localhost", TcpPortNumber = 5398 };

    private const int SystemInitializedEventPublishTimeoutSecondsDefault = 7;

    private static readonly NodeAddress ThisNodeAddressDefault = new() { Host = "localhost", TcpPortNumber = 5410 };

    /// <summary>
    /// Holds the same mutable instances as the two defaults above, which every instance without
    /// overrides also shares; changing one changes them all.
    /// </summary>
    private static readonly List<NodeAddress> SeedNodeAddressesDefault = new()
    {
        FirstNodeAddressDefault,
        ThisNodeAddressDefault
    };

    /// <summary>
    /// Denotes ActoreySystem settings with all default values.
    /// </summary>
    public static readonly ActorSystemSettings Default = new();

    /// <summary>
    /// Left empty so that the getter falls back to the defaults until a non-empty list is set.
    /// </summary>
    private List<NodeAddress> _seedNodeAddresses = [];

    /// <summary>
    /// The command timeout to be used during queries to actor system.
    /// </summary>
    public int CommandTimeoutSeconds { get; set; } = CommandTimeoutSecondsDefault;

    /// <summary>
    /// The query timeout to be used during queries to actor system.
    /// </summary>
    public int QueryTimeoutSeconds { get; set; } = QueryTimeoutSecondsDefault;

    /// <summary>
    /// Node address for the very first <see cref="SeedNodeAddresses"/>.
    /// ... That is the seed node used to initiale cluster.
    ///
    /// Places where used:
    /// 1. <see cref="Akka.Cluster.ClusterSingleton"/> proxy, which represents <see cref="SystemInitializer"/>
    /// 2. <see cref="Akka.Cluster.ClusterSingleton"/> manager, which runs on central server only
    /// </summary>
    public NodeAddress FirstNodeAddress { get; set; } = FirstNodeAddressDefault;

    /// <summary>
    /// This node's address. It is th elocation of the executing node.
    /// </summary>
    public NodeAddress ThisNodeAddress { get; set; } = ThisNodeAddressDefault;

    /// <summary>
    /// <para>
    /// Address of all cluster nodes to be used in central server site.
    /// This is mainly the list of seed node addresses.
    /// In this case list consists of predefined seed nodes only, cluster remains static.
    /// </para>
    ///
    /// Each node is represented by its <see cref="NodeAddress"/> -- hostname + TCP port number.
    /// Once client side app disocvers IP address of the server site, such address is added as "Host".
    /// </summary>
    public List<NodeAddress> SeedNodeAddresses
    {
        // An empty list counts as unset and yields the defaults, so the seeds can never be
        // configured as empty. A null value makes this getter throw.
        get => _seedNodeAddresses.Count > 0 ? _seedNodeAddresses : SeedNodeAddressesDefault;
        // The given list is stored, not copied, so later changes to it are seen here.
        set => _seedNodeAddresses = value;
    }

    /// <summary>
    /// After initialization of the central site, publishing of event
    /// <see cref="Events.SystemInitialized"/> a new event is published to UI of
    /// the central site running on this elapses.
    /// Unit is sceonds.
    /// </summary>
    public int SystemInitializedEventPublishTimeoutSeconds { get; set; } = SystemInitializedEventPublishTimeoutSecondsDefault;

    /// <summary>
    /// Denotes a NODE address in global cluster.
    /// It's a single Akka.NET node address.
    /// </summary>
    public class NodeAddress
    {
        /// <summary>
        /// Host of he node address.
        /// Essentially a hostname or IP address.
        /// </summary>
        public string Host { get; set; } = string.Empty;

        /// <summary>
        /// TCP port number of the node address.
        /// Essentially a cluster node port number.
        /// </summary>
        public int TcpPortNumber { get; set; }

        public Address ToAddress()
        {
            return new Address(Constants.AkkaProtocol, Constants.ActorSystemName, Host, port: TcpPortNumber);
        }
    }
}
