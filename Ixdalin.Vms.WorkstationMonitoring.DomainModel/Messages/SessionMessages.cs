/*
 * Immutable records that carry session data inside domain messages. A group maps session Guids to
 * SessionInfoWithState, which extends the plain SessionInfo from workstations with a SessionState.
 * SessionState is a closed pair of nested cases: Connected, or DisconnectRequested with a time and
 * a reason. Optional fields use Opt, which the gRPC converter sends as empty strings when absent.
 */
using Ixdalin.Foundation.Core;
using Ixdalin.Foundation.Messages;

namespace Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages;

// The message forms of the domain objects (see Utilities/MessageAssembler and DomainObjectAssembler).

public sealed record VersionInfo(string VersionString, Opt<Version> VersionRaw);

public sealed record ModuleInfo(
    string Name,
    string DisplayName,
    string Description,
    string Type,
    string ProductName,
    string CompanyName,
    IReadOnlyDictionary<string, VersionInfo> VersionInfos);

public sealed record ClientInfo(
    string CultureInfo,
    IReadOnlyDictionary<string, ModuleInfo> ModuleInfos,
    Opt<string> KeyOfMainModule,
    IReadOnlyDictionary<string, string> Metadata);

public sealed record UserInfo(string Name, string UserId, string UserGroup);

public sealed record WorkstationInfo(
    string ComputerName,
    string DisplayName,
    string DnsHostName,
    string DomainName,
    IEnumerable<string> IpAddresses,
    string TimeZoneInfo);

/// <summary>
/// The cases are nested sealed records, so code can switch on them. The gRPC converter treats
/// anything that is not DisconnectRequested as connected.
/// </summary>
public abstract record SessionState
{
    public sealed record Connected : SessionState;

    public sealed record DisconnectRequested(ZonedDateTimeMessage RequestedOn, string Reason) : SessionState;
}

public record SessionInfo(
    ZonedDateTimeMessage StartedOn,
    ClientInfo ClientInfo,
    UserInfo UserInfo,
    WorkstationInfo WorkstationInfo,
    bool SupportsDisconnectRequest);

public sealed record SessionInfoWithState(
    ZonedDateTimeMessage StartedOn,
    ClientInfo ClientInfo,
    UserInfo UserInfo,
    WorkstationInfo WorkstationInfo,
    bool SupportsDisconnectRequest,
    SessionState SessionState)
    : SessionInfo(StartedOn, ClientInfo, UserInfo, WorkstationInfo, SupportsDisconnectRequest);

public sealed record SessionGroupInfo(IReadOnlyDictionary<Guid, SessionInfoWithState> SessionInfos);
