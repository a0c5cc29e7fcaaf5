/*
 * Integration tests that drive the monitoring service over gRPC through a shared ServiceFixture,
 * which starts the service and supplies a gRPC client, a workstation that registers sessions, and
 * bearer tokens minted with chosen claims and audience. Each test registers sessions through that
 * workstation, then queries, commands or subscribes over gRPC and checks the outcome. They check
 * that the read claim gates queries and subscriptions, the disconnect claim gates commands, and
 * tokens that are missing or carry another audience fail authentication. Through IClassFixture one
 * fixture instance, with its workstation and session group, is shared by every test in the class.
 */
using Grpc.Core;
using Ixdalin.Foundation.Messages;
using Ixdalin.Foundation.Messages.Protobuf;
using Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc.Messages.Commands;
using Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc.Messages.Events;
using Ixdalin.Vms.WorkstationMonitoring.Adapters.Grpc.Messages.Queries;
using Ixdalin.Vms.WorkstationMonitoring.Infrastructure.DomainModel.Services;
using WorkstationMonitoring.Example;
using Xunit;
using Domain = Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages;
using DomainEvents = Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Events;

namespace WorkstationMonitoring.Tests;

/// <summary>The service's gRPC calls through its own start, with a gRPC client and tokens minted here.</summary>
public class ServiceTests : IClassFixture<ServiceFixture>
{
    /// <summary>
    /// Grants queries and event subscriptions; tests pass it alone to show that it does not allow
    /// disconnect commands.
    /// </summary>
    private const string Read = ClaimsConstants.ReadConnectedWorkstations;
    /// <summary>
    /// Grants disconnect commands; tests pass it alone to show that it does not allow queries or
    /// subscriptions.
    /// </summary>
    private const string Disconnect = ClaimsConstants.DisconnectWorkstations;
    private readonly ServiceFixture _service;

    public ServiceTests(ServiceFixture service) => _service = service;

    /// <summary>
    /// Sends a one-entry map through the fixture's workstation. As the workstation test shows, each
    /// update replaces the group's session set rather than adding to it. The success assert stops a
    /// test early instead of letting it query a session that was never stored.
    /// </summary>
    private async Task<(Guid SessionId, Domain.SessionInfo Info)> RegisterSessionAsync()
    {
        var sessionId = Guid.NewGuid();
        var info = DomainTests.NewSessionInfo();
        var result = await _service.Workstation.UpdateSessionsAsync(new Dictionary<Guid, Domain.SessionInfo> { [sessionId] = info });
        Assert.True(result.Result.IsSuccess);
        return (sessionId, info);
    }

    /// <summary>
    /// Uses a fresh query id and a token holding only the given claims. A missing claim comes back
    /// as a Fault result, not as an RpcException.
    /// </summary>
    private Task<SessionGroupQueryResult> QueryAsync(params string[] claims) => _service.Client.ExecuteQueryAsync(
        new SessionGroupQuery { GetSessionGroups = new GetSessionGroupsQuery { QueryId = Guid.NewGuid().ToString() } },
        ServiceFixture.Bearer(_service.Token(grantedClaims: claims))).ResponseAsync;

    /// <summary>
    /// Targets Guid.Empty as the group, which matches no registered group, so the command faults
    /// even with the right claim; the timestamp uses the round-trip "o" format.
    /// </summary>
    private static SessionGroupCommand DisconnectCommand(Guid sessionId, string reason) => new()
    {
        RequestDisconnectSessions = new RequestDisconnectSessionsCommand
        {
            CommandId = Guid.NewGuid().ToString(),
            SessionGroupId = Guid.Empty.ToString(),
            SessionIds = { sessionId.ToString() },
            Timestamp = DateTimeOffset.UtcNow.ToString("o"),
            Reason = reason,
        },
    };

    /// <summary>
    /// Replaces the empty group id with the workstation's own group so the disconnect reaches a
    /// session that exists.
    /// </summary>
    private SessionGroupCommand DisconnectOwnSession(Guid sessionId, string reason)
    {
        var command = DisconnectCommand(sessionId, reason);
        command.RequestDisconnectSessions.SessionGroupId = _service.Workstation.SessionGroupId.ToString();
        return command;
    }

    [Fact]
    public async Task Start_forms_the_cluster_registers_the_actors_and_publishes_SystemInitialized()
    {
        // WaitAsync throws a TimeoutException after 60 seconds if the service never reports
        // initialization.
        var initialized = await _service.SystemInitialized.Task.WaitAsync(TimeSpan.FromSeconds(60));

        Assert.Equal("WorkstationMonitoring", initialized.SystemName);
        // A successful query shows the gRPC path is serving once start has finished.
        Assert.Equal(SessionGroupQueryResult.TypeOneofCase.Result, (await QueryAsync(Read)).TypeCase);
    }

    [Fact]
    public async Task ExecuteQuery_returns_the_registered_groups_only_with_the_read_claim()
    {
        var (sessionId, info) = await RegisterSessionAsync();

        var result = await QueryAsync(Read);
        var denied = await QueryAsync(Disconnect);

        // Results are keyed first by group id, then by session id, both as strings.
        var session = result.Result.SessionGroups[_service.Workstation.SessionGroupId.ToString()].SessionInfos[sessionId.ToString()];
        Assert.Equal(info.UserInfo.UserId, session.UserInfo.UserId);
        Assert.Equal(info.WorkstationInfo.ComputerName, session.WorkstationInfo.ComputerName);
        Assert.Equal(SessionGroupQueryResult.TypeOneofCase.Fault, denied.TypeCase);
        // The fault id is the full type name of the domain exception raised on the missing claim.
        Assert.Equal(typeof(Ixdalin.Foundation.Domain.Object.NotAuthorizedDomainException).FullName, denied.Fault.Id);
    }

    [Fact]
    public async Task ExecuteCommand_RequestDisconnectSessions_changes_the_session_state_only_with_the_disconnect_claim()
    {
        var (sessionId, _) = await RegisterSessionAsync();

        // A read-only token is refused, so only the later "maintenance" request may change the
        // state.
        var denied = await _service.Client.ExecuteCommandAsync(DisconnectOwnSession(sessionId, "no"), ServiceFixture.Bearer(_service.Token(grantedClaims: Read)));
        Assert.Equal(CommandResult.StatusOneofCase.Fault, denied.StatusCase);
        var result = await _service.Client.ExecuteCommandAsync(DisconnectOwnSession(sessionId, "maintenance"), ServiceFixture.Bearer(_service.Token(grantedClaims: Disconnect)));

        Assert.Equal(CommandResult.StatusOneofCase.Ok, result.StatusCase);
        // The reason sent with the accepted command is read back from the session state through a
        // query.
        var state = (await QueryAsync(Read)).Result.SessionGroups[_service.Workstation.SessionGroupId.ToString()].SessionInfos[sessionId.ToString()].SessionState;
        Assert.Equal("maintenance", state.DisconnectRequested.Reason);
        // With the correct claim but the empty group id, the command still faults.
        var unknown = await _service.Client.ExecuteCommandAsync(DisconnectCommand(sessionId, "x"), ServiceFixture.Bearer(_service.Token(grantedClaims: Disconnect)));
        Assert.Equal(CommandResult.StatusOneofCase.Fault, unknown.StatusCase);
    }

    [Fact]
    public async Task SubscribeToDomainEvents_streams_the_group_events_until_the_client_cancels()
    {
        var (sessionId, _) = await RegisterSessionAsync();
        // Bounds the whole test at 30 seconds, and cancelling this source also ends the server
        // stream.
        using var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        // The same subscription object is reused below so that the duplicate carries the same
        // StreamSubscriptionId.
        var subscription = Subscription();
        using var call = _service.Client.SubscribeToDomainEvents(subscription, ServiceFixture.Bearer(_service.Token(grantedClaims: Read)), cancellationToken: cancel.Token);
        async Task<SessionGroupEvent?> NextDisconnectAsync(string reason)
        {
            // The background reader skips events whose disconnect reason differs, such as those
            // from earlier repeats. It returns null if the stream ends without a match.
            var reading = Task.Run(async () =>
            {
                // The call's own token, not this one, is what ends the read when the test cancels.
                while (await call.ResponseStream.MoveNext(CancellationToken.None))
                {
                    if (call.ResponseStream.Current.DisconnectSessionsRequested?.Reason == reason)
                    {
                        return call.ResponseStream.Current;
                    }
                }

                return null;
            });

            // Events reach the stream once the subscription is authorized, so the request is repeated until one arrives.
            while (!reading.IsCompleted && !cancel.IsCancellationRequested)
            {
                await _service.Client.ExecuteCommandAsync(DisconnectOwnSession(sessionId, reason), ServiceFixture.Bearer(_service.Token(grantedClaims: Disconnect)));
                // Each attempt waits at most one second for the reader before sending the request
                // again.
                await Task.WhenAny(reading, Task.Delay(TimeSpan.FromSeconds(1)));
            }

            return await reading;
        }

        var evt = Assert.IsType<SessionGroupEvent>(await NextDisconnectAsync("stream"));
        Assert.Equal(_service.Workstation.SessionGroupId.ToString(), evt.SessionGroupId);
        // A second subscription under the same id is refused, and the first one goes on streaming.
        using var duplicate = _service.Client.SubscribeToDomainEvents(subscription, ServiceFixture.Bearer(_service.Token(grantedClaims: Read)), cancellationToken: cancel.Token);
        // The refusal only surfaces on the first read, as an Internal status.
        var refused = await Assert.ThrowsAsync<RpcException>(() => duplicate.ResponseStream.MoveNext(CancellationToken.None));
        Assert.Equal(StatusCode.Internal, refused.StatusCode);
        // A fresh reason proves that the first subscription still delivers after the duplicate was
        // refused.
        Assert.IsType<SessionGroupEvent>(await NextDisconnectAsync("again"));
        cancel.Cancel();
        // After cancellation, the next read on the original stream fails with Cancelled.
        var ended = await Assert.ThrowsAsync<RpcException>(() => call.ResponseStream.MoveNext(CancellationToken.None));
        Assert.Equal(StatusCode.Cancelled, ended.StatusCode);
    }

    [Fact]
    public async Task SubscribeToDomainEvents_without_the_read_claim_is_PermissionDenied()
    {
        // The token has only the disconnect claim; the refusal shows up on the first read as
        // PermissionDenied.
        using var call = _service.Client.SubscribeToDomainEvents(Subscription(), ServiceFixture.Bearer(_service.Token(grantedClaims: Disconnect)));

        var denied = await Assert.ThrowsAsync<RpcException>(() => call.ResponseStream.MoveNext(CancellationToken.None));

        Assert.Equal(StatusCode.PermissionDenied, denied.StatusCode);
    }

    [Fact]
    public async Task Calls_without_a_token_or_with_another_audience_are_Unauthenticated()
    {
        var query = new SessionGroupQuery { GetSessionGroups = new GetSessionGroupsQuery { QueryId = Guid.NewGuid().ToString() } };

        // With no token at all, the call fails as an RpcException, unlike claim denials, which
        // return a Fault in the body.
        var anonymous = await Assert.ThrowsAsync<RpcException>(() => _service.Client.ExecuteQueryAsync(query).ResponseAsync);
        var otherAudience = await Assert.ThrowsAsync<RpcException>(() =>
            _service.Client.ExecuteQueryAsync(query, ServiceFixture.Bearer(_service.Token("OTHER", Read))).ResponseAsync);

        Assert.Equal(StatusCode.Unauthenticated, anonymous.StatusCode);
        Assert.Equal(StatusCode.Unauthenticated, otherAudience.StatusCode);
    }

    [Fact]
    public async Task Workstation_registers_updates_and_unregisters_its_sessions_and_receives_the_events()
    {
        var events = new List<DomainEvents.SessionGroupEvent>();
        var workstation = _service.Workstation;
        // Keeps only this group's events, because the second workstation's events also pass
        // through the port. The lock guards the list against the handler running alongside the
        // test.
        EventHandler<DomainEvents.SessionGroupEvent> collect = (_, evt) => { lock (events) { if (evt.SessionGroupId == workstation.SessionGroupId) events.Add(evt); } };
        workstation.Port.SessionGroupEvent += collect;
        try
        {
            var (first, _) = await RegisterSessionAsync();
            var second = Guid.NewGuid();
            // Registering only the second session replaces the first, so the query below lists the
            // second key alone.
            Assert.True((await workstation.UpdateSessionsAsync(new Dictionary<Guid, Domain.SessionInfo> { [second] = DomainTests.NewSessionInfo("second") })).Result.IsSuccess);
            var sessions = (await QueryAsync(Read)).Result.SessionGroups[workstation.SessionGroupId.ToString()].SessionInfos;
            Assert.Equal(new[] { second.ToString() }, sessions.Keys);

            // A second workstation registers its own group and asks the cluster for all groups (as the example does).
            await using (var other = await Workstation.JoinAsync(_service.SeedAddress, Guid.NewGuid(), TimeSpan.FromSeconds(60)))
            {
                Assert.True((await other.UpdateSessionsAsync(new Dictionary<Guid, Domain.SessionInfo> { [Guid.NewGuid()] = DomainTests.NewSessionInfo("other") })).Result.IsSuccess);
                // Queries through the other workstation's port directly rather than over gRPC;
                // OrElseThrow turns a failed result into an exception.
                var groups = (await other.Port.HandleQueryAsync(Domain.Queries.GetSessionGroups.New())).Result.OrElseThrow();
                Assert.Contains(workstation.SessionGroupId, groups.Keys);
                Assert.Contains(other.SessionGroupId, groups.Keys);
                Assert.True((await other.UnregisterAsync()).Result.IsSuccess);
            }

            Assert.True((await workstation.UnregisterAsync()).Result.IsSuccess);
            Assert.False((await QueryAsync(Read)).Result.SessionGroups.ContainsKey(workstation.SessionGroupId.ToString()));
            // Unregistering a group that is already gone reports failure.
            Assert.False((await workstation.UnregisterAsync()).Result.IsSuccess);

            // Events arrive asynchronously, so this polls for the unregistered event for at most
            // 50 × 100 ms = 5 seconds.
            for (var wait = 0; wait < 50 && !events.OfType<DomainEvents.SessionGroupUnregistered>().Any(); wait++)
            {
                await Task.Delay(100);
            }

            lock (events)
            {
                Assert.Contains(events, e => e is DomainEvents.ConnectedSessionsUpdated updated && updated.SessionInfos.ContainsKey(first));
                // The second update's event carries only the second session, which matches the
                // replace behaviour seen in the query.
                Assert.Contains(events, e => e is DomainEvents.ConnectedSessionsUpdated updated && updated.SessionInfos.Keys.SequenceEqual(new[] { second }));
                Assert.Contains(events, e => e is DomainEvents.SessionGroupUnregistered);
            }
        }
        finally
        {
            // Detaching in finally keeps the handler from collecting events for later tests that
            // use the shared workstation.
            workstation.Port.SessionGroupEvent -= collect;
        }
    }

    /// <summary>
    /// Each call gets a new stream subscription id, so separate tests never collide as duplicate
    /// subscriptions.
    /// </summary>
    private static SessionGroupEventSubscription Subscription()
        => new() { Header = new StreamHeader { StreamSubscriptionId = Guid.NewGuid().ToString() } };
}
