/*
 * Extension methods that translate between the gRPC message types (P aliases) and the domain
 * messages (D aliases), in both directions. Incoming command and query requests become domain
 * records. Domain command results, query results and events become protobuf replies. Each public
 * converter switches on the oneof case or the runtime type and throws ArgumentOutOfRangeException
 * for anything it does not map, so a new message kind needs a new arm here. The outgoing path
 * shares private helpers that flatten groups, sessions and modules. Those helpers key the session
 * and group maps by the Guid's string form and send absent optional values as empty strings.
 */
using System.Globalization;
using Ixdalin.Foundation.Core;
using Ixdalin.Foundation.Messages.Protobuf;
using Ixdalin.Foundation.Messages.Protobuf.Utilities;
using D = Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages;
using DC = Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Commands;
using DE = Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Events;
using DQ = Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Queries;
using P = Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc.Messages;
using PC = Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc.Messages.Commands;
using PE = Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc.Messages.Events;
using PQ = Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc.Messages.Queries;

namespace Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc.Messages.Utilities;

/// <summary>Converts the gRPC requests to domain messages, and the domain results and events to gRPC messages.</summary>
public static class MessageConverters
{
    /// <exception cref="ArgumentOutOfRangeException">The command holds no known case.</exception>
    /// <exception cref="FormatException">An id or the timestamp cannot be read.</exception>
    public static DC.ISessionGroupCommand ToMessage(this PC.SessionGroupCommand cmd) => cmd.TypeCase switch
    {
        PC.SessionGroupCommand.TypeOneofCase.RequestDisconnectSessions => new DC.RequestDisconnectSessions(
            Guid.Parse(cmd.RequestDisconnectSessions.CommandId),
            Guid.Parse(cmd.RequestDisconnectSessions.SessionGroupId),
            cmd.RequestDisconnectSessions.SessionIds.Select(Guid.Parse).ToArray(),
            DateTimeOffset.Parse(cmd.RequestDisconnectSessions.Timestamp, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
            cmd.RequestDisconnectSessions.Reason),
        _ => throw new ArgumentOutOfRangeException(nameof(cmd), cmd.TypeCase, "The command is not supported."),
    };

    /// <exception cref="ArgumentOutOfRangeException">The query holds no known case.</exception>
    public static DQ.ISessionGroupQuery ToMessage(this PQ.SessionGroupQuery query) => query.TypeCase switch
    {
        PQ.SessionGroupQuery.TypeOneofCase.GetSessionGroups => new DQ.GetSessionGroups(Guid.Parse(query.GetSessionGroups.QueryId)),
        _ => throw new ArgumentOutOfRangeException(nameof(query), query.TypeCase, "The query is not supported."),
    };

    /// <summary>
    /// Result.Match takes the success branch first and the fault branch second. Success carries
    /// only Unit, so that reply sets just the Ok case of its oneof, and a failure sets the Fault
    /// case. The command id is copied into both, so the caller can pair the reply with its request.
    /// </summary>
    public static CommandResult ToProtobuf(this DC.ISessionGroupCommandResult result) => result.Result.Match(
        _ => new CommandResult { CommandId = result.CommandId.ToString(), Ok = new Ok() },
        fault => new CommandResult { CommandId = result.CommandId.ToString(), Fault = fault.ToProtobuf() });

    /// <summary>
    /// Only GetSessionGroupsResult is mapped, and its query id goes into both the reply form and
    /// the fault form. On success each group becomes one map entry keyed by its Guid string; for
    /// example, a group with two sessions gives one entry whose SessionInfos map holds two entries.
    /// </summary>
    public static PQ.SessionGroupQueryResult ToProtobuf(this DQ.ISessionGroupQueryResult result) => result switch
    {
        DQ.GetSessionGroupsResult groups => groups.Result.Match(
            value => new PQ.SessionGroupQueryResult
            {
                QueryId = result.QueryId.ToString(),
                Result = new PQ.SessionGroupsReply { SessionGroups = { value.ToDictionary(g => g.Key.ToString(), g => g.Value.ToProtobuf()) } },
            },
            fault => new PQ.SessionGroupQueryResult { QueryId = result.QueryId.ToString(), Fault = fault.ToProtobuf() }),
        _ => throw new ArgumentOutOfRangeException(nameof(result), result.GetType(), "The query result is not supported."),
    };

    /// <summary>
    /// The id fields are filled before the switch. Each case then sets exactly one member of the
    /// protobuf oneof, so which member is set tells the receiver the event kind. The registered and
    /// unregistered cases carry nothing beyond the ids.
    /// </summary>
    public static PE.SessionGroupEvent ToProtobuf(this DE.SessionGroupEvent evt)
    {
        var message = new PE.SessionGroupEvent { CommandId = evt.CommandId.ToString(), SessionGroupId = evt.SessionGroupId.ToString() };
        switch (evt)
        {
            case DE.SessionGroupRegistered:
                message.SessionGroupRegistered = new PE.SessionGroupRegisteredEvent();
                break;
            case DE.SessionGroupUnregistered:
                message.SessionGroupUnregistered = new PE.SessionGroupUnregisteredEvent();
                break;
            case DE.DisconnectSessionsRequested requested:
                // The zoned timestamp's Value is copied as is, and the session ids become their
                // string forms in the source order.
                message.DisconnectSessionsRequested = new PE.DisconnectSessionsRequestedEvent
                {
                    SessionIds = { requested.SessionIds.Select(id => id.ToString()) },
                    RequestedOn = requested.RequestedOn.Value,
                    Reason = requested.Reason,
                };
                break;
            case DE.ConnectedSessionsUpdated updated:
                message.ConnectedSessionsUpdated = new PE.ConnectedSessionsUpdatedEvent { SessionInfos = { updated.SessionInfos.ToProtobuf() } };
                break;
            default:
                // Any other SessionGroupEvent subtype throws here, before the half-built message
                // can be returned.
                throw new ArgumentOutOfRangeException(nameof(evt), evt.GetType(), "The event is not supported.");
        }

        return message;
    }

    /// <summary>
    /// Reuses the dictionary helper below, so query replies and ConnectedSessionsUpdated events
    /// flatten sessions the same way.
    /// </summary>
    private static P.SessionGroupInfoData ToProtobuf(this D.SessionGroupInfo group)
        => new() { SessionInfos = { group.SessionInfos.ToProtobuf() } };

    private static Dictionary<string, P.SessionInfoData> ToProtobuf(this IReadOnlyDictionary<Guid, D.SessionInfoWithState> sessions)
        => sessions.ToDictionary(s => s.Key.ToString(), s => s.Value.ToProtobuf());

    /// <summary>
    /// Flattens one session. DisconnectRequested keeps its time and reason, and every other
    /// SessionState, Connected included, is sent as ConnectedState. A missing main-module key is
    /// sent as an empty string.
    /// </summary>
    private static P.SessionInfoData ToProtobuf(this D.SessionInfoWithState session) => new()
    {
        StartedOn = session.StartedOn.Value,
        ClientInfo = new P.ClientInfoData
        {
            CultureInfo = session.ClientInfo.CultureInfo,
            ModuleInfos = { session.ClientInfo.ModuleInfos.ToDictionary(m => m.Key, m => m.Value.ToProtobuf()) },
            KeyOfMainModule = session.ClientInfo.KeyOfMainModule.ValueOrElse(string.Empty),
            Metadata = { session.ClientInfo.Metadata.ToDictionary(m => m.Key, m => m.Value) },
        },
        UserInfo = new P.UserInfoData { Name = session.UserInfo.Name, UserId = session.UserInfo.UserId, UserGroup = session.UserInfo.UserGroup },
        WorkstationInfo = new P.WorkstationInfoData
        {
            ComputerName = session.WorkstationInfo.ComputerName,
            DisplayName = session.WorkstationInfo.DisplayName,
            DnsHostName = session.WorkstationInfo.DnsHostName,
            DomainName = session.WorkstationInfo.DomainName,
            IpAddresses = { session.WorkstationInfo.IpAddresses },
            TimeZoneInfo = session.WorkstationInfo.TimeZoneInfo,
        },
        SupportsDisconnectRequest = session.SupportsDisconnectRequest,
        SessionState = session.SessionState switch
        {
            D.SessionState.DisconnectRequested requested => new P.SessionStateData
            {
                DisconnectRequested = new P.DisconnectRequestedState { RequestedOn = requested.RequestedOn.Value, Reason = requested.Reason },
            },
            _ => new P.SessionStateData { Connected = new P.ConnectedState() },
        },
    };

    private static P.ModuleInfoData ToProtobuf(this D.ModuleInfo module) => new()
    {
        Name = module.Name,
        DisplayName = module.DisplayName,
        Description = module.Description,
        Type = module.Type,
        ProductName = module.ProductName,
        CompanyName = module.CompanyName,
        VersionInfos =
        {
            module.VersionInfos.ToDictionary(v => v.Key, v => new P.VersionInfoData
            {
                VersionString = v.Value.VersionString,
                VersionRaw = v.Value.VersionRaw.Map(raw => raw.ToString()).ValueOrElse(string.Empty),
            }),
        },
    };
}
