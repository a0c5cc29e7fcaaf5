using Ixdalin.Foundation.Messages.System.Event;

namespace Ixdalin.Vms.WorkstationMonitoring.Applications.Backend.ApiWindowsServiceApp;

/// <summary>
/// The two actor names must stay in step with the paths built from them in ActorSystemService and
/// Program. The initialized-event topic is the full type name of SystemInitialized, so renaming
/// that type changes the topic.
/// </summary>
internal static class Constants
{
    /// <summary>
    /// Defines the default relative path to the config json file that defines the actor system settings.
    /// </summary>
    public const string AppSettingsFileName = "appsettings.json";

    /// <summary>
    /// Defines the name of this service's actor system.
    /// </summary>
    public const string ActorSystemName = "CentralServer";

    /// <summary>
    /// Defines the protocol used to communicating between local and remote actors.
    /// </summary>
    public const string AkkaProtocol = "akka.ssl.tcp";

    /// <summary>
    /// The topic name for publishing initialization status events for this sub-system.
    /// </summary>
    public static readonly string SystemInitializedEventTopic = typeof(SystemInitialized).FullName!;

    /// <summary>
    /// The name of the workstation-monitoring facade actor.
    /// </summary>
    public const string WorkstationMonitoringActorName = "WorkstationMonitoring";

    /// <summary>
    /// The name of the workstation-monitoring gateway actor.
    /// </summary>
    public const string WorkstationMonitoringGatewayActorName = "WorkstationMonitoring-Gateway";
}
