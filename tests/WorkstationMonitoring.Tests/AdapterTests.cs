/*
 * Unit tests for the gRPC adapter layer that run without a server. The unary error interceptor is
 * called directly with a continuation that throws, and the converter extension methods are tested
 * in both directions. Protobuf requests become domain commands and queries through ToMessage, and
 * domain results and events become protobuf through ToProtobuf, each checked field by field. The
 * outbound checks use the session info from DomainTests.NewSessionInfo, so the expected culture,
 * module key, version, user and addresses all come from that helper.
 */
using Akka.Actor;
using Grpc.Core;
using Ixdalin.Foundation.Core;
using Ixdalin.Foundation.Messages;
using Ixdalin.Foundation.Messages.Protobuf;
using Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc;
using Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc.Messages.Commands;
using Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc.Messages.Queries;
using Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc.Messages.Utilities;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using Fault = Ixdalin.Foundation.Core.Fault;
using Domain = Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages;
using DomainCommands = Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Commands;
using DomainEvents = Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Events;
using DomainQueries = Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Queries;

namespace WorkstationMonitoring.Tests;

/// <summary>The gRPC adapter's branches: the unary error mapping and the converters in both directions.</summary>
public class AdapterTests
{
    /// <summary>
    /// Each row pairs an exception type with the status code expected on the RpcException the
    /// interceptor rethrows; InvalidOperationException stands for a general failure and is expected
    /// to come back as Internal.
    /// </summary>
    [Theory]
    [InlineData(typeof(AskTimeoutException), StatusCode.DeadlineExceeded)]
    [InlineData(typeof(TaskCanceledException), StatusCode.Cancelled)]
    [InlineData(typeof(InvalidOperationException), StatusCode.Internal)]
    public async Task ErrorHandlingInterceptor_maps_exceptions_to_status_codes(Type exceptionType, StatusCode expected)
    {
        var interceptor = new ErrorHandlingInterceptor(NullLogger<ErrorHandlingInterceptor>.Instance);
        // Activator picks the constructor that takes one string message, which each listed type is
        // expected to have.
        var exception = (Exception)Activator.CreateInstance(exceptionType, "failed")!;

        // The continuation throws at once, so only the interceptor's error path runs.
        var thrown = await Assert.ThrowsAsync<RpcException>(() => interceptor.UnaryServerHandler<string, string>("", null!, (_, _) => throw exception));
        // An RpcException thrown by the handler must keep its own status, here NotFound, instead
        // of being remapped like the other exceptions.
        var passed = await Assert.ThrowsAsync<RpcException>(() => interceptor.UnaryServerHandler<string, string>("", null!,
            (_, _) => throw new RpcException(new Grpc.Core.Status(StatusCode.NotFound, "kept"))));

        Assert.Equal(expected, thrown.StatusCode);
        Assert.Equal(StatusCode.NotFound, passed.StatusCode);
    }

    [Fact]
    public void Requests_convert_to_domain_messages_and_unknown_cases_throw()
    {
        // Separate fresh GUIDs make each id distinguishable, so a swapped field fails the tuple
        // comparison below.
        Guid commandId = Guid.NewGuid(), groupId = Guid.NewGuid(), sessionId = Guid.NewGuid(), queryId = Guid.NewGuid();
        // The non-UTC offset of +2 hours lets the assertion below tell whether the offset survives
        // the string form or is normalized away.
        var timestamp = new DateTimeOffset(2026, 5, 6, 7, 8, 9, TimeSpan.FromHours(2));
        var command = new SessionGroupCommand
        {
            RequestDisconnectSessions = new RequestDisconnectSessionsCommand
            {
                CommandId = commandId.ToString(), SessionGroupId = groupId.ToString(), SessionIds = { sessionId.ToString() },
                Timestamp = timestamp.ToString("o"), Reason = "r",
            },
        };

        // ToMessage dispatches on the oneof case that is set, here RequestDisconnectSessions, so
        // the result must be the domain command of that type.
        var domain = Assert.IsType<DomainCommands.RequestDisconnectSessions>(command.ToMessage());
        var query = Assert.IsType<DomainQueries.GetSessionGroups>(new SessionGroupQuery { GetSessionGroups = new GetSessionGroupsQuery { QueryId = queryId.ToString() } }.ToMessage());

        // DateTimeOffset equality compares only the instant, so the offset is compared separately;
        // without that, a lost offset would still pass.
        Assert.Equal((commandId, groupId, timestamp, timestamp.Offset, "r"), (domain.CommandId, domain.SessionGroupId, domain.Timestamp, domain.Timestamp.Offset, domain.Reason));
        Assert.Equal(new[] { sessionId }, domain.SessionIds);
        Assert.Equal(queryId, query.QueryId);
        // A message with no oneof case set has no domain counterpart, and both converters must
        // reject it with ArgumentOutOfRangeException.
        Assert.Throws<ArgumentOutOfRangeException>(() => new SessionGroupCommand().ToMessage());
        Assert.Throws<ArgumentOutOfRangeException>(() => new SessionGroupQuery().ToMessage());
    }

    [Fact]
    public void Results_and_events_convert_to_gRPC_messages()
    {
        Guid id = Guid.NewGuid(), groupId = Guid.NewGuid(), sessionId = Guid.NewGuid();
        var fault = new Fault("Some.Fault", "went wrong");
        var info = DomainTests.NewSessionInfo();
        // The zoned time is held as its round-trip string, which the assertion below compares
        // directly with the protobuf field.
        var requestedOn = new ZonedDateTimeMessage("2026-01-02T03:04:05.0000000+01:00");
        var session = new Domain.SessionInfoWithState(info.StartedOn, info.ClientInfo, info.UserInfo, info.WorkstationInfo, true,
            new Domain.SessionState.DisconnectRequested(requestedOn, "why"));
        // One group holds one session in DisconnectRequested, so the reply conversion must walk
        // both nested dictionaries and the state's oneof.
        var groups = new Dictionary<Guid, Domain.SessionGroupInfo> { [groupId] = new(new Dictionary<Guid, Domain.SessionInfoWithState> { [sessionId] = session }) };

        // Ok and Fault results map to the two cases of the protobuf status oneof.
        var ok = DomainCommands.SessionGroupCommandResult.Ok(id).ToProtobuf();
        var failed = DomainCommands.SessionGroupCommandResult.Fault(id, fault).ToProtobuf();
        var reply = DomainQueries.GetSessionGroupsResult.New(id, Result.FromValue<IReadOnlyDictionary<Guid, Domain.SessionGroupInfo>, Fault>(groups)).ToProtobuf();
        var denied = DomainQueries.GetSessionGroupsResult.New(id, Result.FromFailure<IReadOnlyDictionary<Guid, Domain.SessionGroupInfo>, Fault>(fault)).ToProtobuf();
        var updated = DomainEvents.ConnectedSessionsUpdated.New(id, groupId, new Dictionary<Guid, Domain.SessionInfoWithState> { [sessionId] = session }).ToProtobuf();
        var requested = DomainEvents.DisconnectSessionsRequested.New(id, groupId, new[] { sessionId }, requestedOn, "why").ToProtobuf();

        Assert.Equal((id.ToString(), CommandResult.StatusOneofCase.Ok), (ok.CommandId, ok.StatusCase));
        Assert.Equal(("Some.Fault", "went wrong"), (failed.Fault.Id, failed.Fault.Message));
        // Protobuf map keys are strings, so the group and the session are looked up by their GUID
        // strings.
        var data = reply.Result.SessionGroups[groupId.ToString()].SessionInfos[sessionId.ToString()];
        // The expected values come straight from NewSessionInfo, including the user id built as
        // the user name plus the -id suffix.
        Assert.Equal((info.StartedOn.Value, "de-DE", "main", "1.2.3", "operator-id"),
            (data.StartedOn, data.ClientInfo.CultureInfo, data.ClientInfo.KeyOfMainModule, data.ClientInfo.ModuleInfos["main"].VersionInfos["FileVersion"].VersionRaw, data.UserInfo.UserId));
        // Both the IPv4 and the IPv6 address are kept as strings, in order.
        Assert.Equal(new[] { "127.0.0.1", "::1" }, data.WorkstationInfo.IpAddresses);
        Assert.Equal((requestedOn.Value, "why"), (data.SessionState.DisconnectRequested.RequestedOn, data.SessionState.DisconnectRequested.Reason));
        Assert.Equal("Some.Fault", denied.Fault.Id);
        // The user name defaults to operator in NewSessionInfo.
        Assert.Equal((groupId.ToString(), "operator"), (updated.SessionGroupId, updated.ConnectedSessionsUpdated.SessionInfos[sessionId.ToString()].UserInfo.Name));
        Assert.Equal(new[] { sessionId.ToString() }, requested.DisconnectSessionsRequested.SessionIds);
        // Events without payload still need their oneof case set, which is all these two lines
        // check.
        Assert.NotNull(DomainEvents.SessionGroupRegistered.New(id, groupId).ToProtobuf().SessionGroupRegistered);
        Assert.NotNull(DomainEvents.SessionGroupUnregistered.New(id, groupId).ToProtobuf().SessionGroupUnregistered);
    }
}
