using System.Security.Claims;
using Ixdalin.Foundation.Core;
using Ixdalin.Foundation.Domain.Object;
using Ixdalin.Foundation.Messages;
using Ixdalin.Foundation.Messages.Utilities;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Commands;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Events;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Queries;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Utilities;
using Ixdalin.Vms.WorkstationMonitoring.Infrastructure.DomainModel.Repositories;
using Ixdalin.Vms.WorkstationMonitoring.Infrastructure.DomainModel.Services;
using Ixdalin.Vms.WorkstationMonitoring.Infrastructure.Ports;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using Domain = Ixdalin.Vms.WorkstationMonitoring.DomainModel.Objects;

namespace WorkstationMonitoring.Tests;

/// <summary>The session-group commands, query and events through the facade over the in-memory repository, as the service joins them.</summary>
public class DomainTests
{
    /// <summary>
    /// xUnit builds a new instance of the class for each test, so each test gets its own facade,
    /// repository and event list, and no state passes between tests.
    /// </summary>
    private readonly WorkstationMonitoringFacade _facade = new(
        new SessionGroupRepositoryInMemory(NullLogger<SessionGroupRepositoryInMemory>.Instance),
        NullLogger<WorkstationMonitoringFacade>.Instance);

    private readonly List<SessionGroupEvent> _events = new();

    /// <summary>
    /// Events are appended in the order the facade raises them; the Assert.Collection and
    /// Assert.Single checks depend on that order.
    /// </summary>
    public DomainTests() => _facade.SessionGroupEvent += (_, evt) => _events.Add(evt);

    /// <summary>
    /// The user parameter varies the user name and id so two sessions in one group can differ;
    /// supportsDisconnect decides whether a disconnect request is an allowed transition.
    /// </summary>
    internal static SessionInfo NewSessionInfo(string user = "operator", bool supportsDisconnect = true) => new(
        new ZonedDateTime(new DateTimeOffset(2026, 1, 2, 3, 4, 5, TimeSpan.FromHours(1))).ToMessage(),
        new ClientInfo("de-DE",
            new Dictionary<string, ModuleInfo>
            {
                ["main"] = new("Client", "Client", "", "Executable", "VMS", "Maker",
                    new Dictionary<string, VersionInfo> { ["FileVersion"] = new("1.2.3", Opt.Some(new Version(1, 2, 3))) }),
            },
            Opt.Some("main"), new Dictionary<string, string> { ["site"] = "north" }),
        new UserInfo(user, user + "-id", "operators"),
        new WorkstationInfo("WS1", "Workstation 1", "ws1.example", "example", new[] { "127.0.0.1", "::1" }, "UTC"),
        supportsDisconnect);

    /// <summary>
    /// Reads the group through the public query, so the tests see state as a client would.
    /// OrElseThrow turns a failed query into an exception, and the indexer throws if the group is
    /// absent.
    /// </summary>
    private async Task<SessionGroupInfo> GroupAsync(Guid groupId)
    {
        var result = await _facade.HandleQueryAsync(GetSessionGroups.New());
        return result.Result.OrElseThrow()[groupId];
    }

    [Fact]
    public async Task UpdateConnectedSessions_registers_a_new_group_then_replaces_its_sessions_keeping_known_states()
    {
        Guid groupId = Guid.NewGuid(), kept = Guid.NewGuid(), dropped = Guid.NewGuid(), added = Guid.NewGuid();
        // The first update for an unknown group id registers the group, so two events are
        // expected: SessionGroupRegistered, then ConnectedSessionsUpdated.
        var first = await _facade.HandleCommandAsync(new UpdateConnectedSessions(Guid.NewGuid(), groupId,
            new Dictionary<Guid, SessionInfo> { [kept] = NewSessionInfo(), [dropped] = NewSessionInfo("other") }));
        Assert.True(first.Result.IsSuccess);
        Assert.Collection(_events, e => Assert.IsType<SessionGroupRegistered>(e), e => Assert.IsType<ConnectedSessionsUpdated>(e));

        var requestedOn = DateTimeOffset.UtcNow;
        // Puts kept into DisconnectRequested before the second update, so the test can see whether
        // a session present in both updates keeps its state.
        await _facade.HandleCommandAsync(new RequestDisconnectSessions(Guid.NewGuid(), groupId, new[] { kept }, requestedOn, "maintenance"));
        // Clearing the list leaves only the second update's events to check.
        _events.Clear();
        // kept stays, dropped is left out and added is new. The expected outcome is exactly kept
        // and added, with kept still DisconnectRequested at the same time and added Connected.
        var second = await _facade.HandleCommandAsync(new UpdateConnectedSessions(Guid.NewGuid(), groupId,
            new Dictionary<Guid, SessionInfo> { [kept] = NewSessionInfo(), [added] = NewSessionInfo("new") }));

        Assert.True(second.Result.IsSuccess);
        // The group already exists, so no second registration event is raised.
        Assert.IsType<ConnectedSessionsUpdated>(Assert.Single(_events));
        var sessions = (await GroupAsync(groupId)).SessionInfos;
        // Ordering both sides makes the check independent of dictionary order.
        Assert.Equal(new[] { kept, added }.OrderBy(id => id), sessions.Keys.OrderBy(id => id));
        var keptState = Assert.IsType<SessionState.DisconnectRequested>(sessions[kept].SessionState);
        // The requested time passes through message form and back, so this also checks that it is
        // not shifted.
        Assert.Equal(requestedOn, keptState.RequestedOn.ToNative().DateTimeOffset);
        Assert.IsType<SessionState.Connected>(sessions[added].SessionState);
    }

    [Fact]
    public async Task RequestDisconnectSessions_moves_sessions_or_faults_with_the_command_id()
    {
        Guid groupId = Guid.NewGuid(), sessionId = Guid.NewGuid();
        // A command for a group that was never registered must fail, and its result must still
        // carry the command's id so a caller can match it.
        var unregistered = new RequestDisconnectSessions(Guid.NewGuid(), groupId, new[] { sessionId }, DateTimeOffset.UtcNow, "r");
        var unregisteredResult = await _facade.HandleCommandAsync(unregistered);
        Assert.True(unregisteredResult.Result.IsFailure);
        Assert.Equal(unregistered.CommandId, unregisteredResult.CommandId);

        await _facade.HandleCommandAsync(new UpdateConnectedSessions(Guid.NewGuid(), groupId, new Dictionary<Guid, SessionInfo> { [sessionId] = NewSessionInfo() }));
        // A random session id that the registered group does not contain must also fail.
        var unknown = new RequestDisconnectSessions(Guid.NewGuid(), groupId, new[] { Guid.NewGuid() }, DateTimeOffset.UtcNow, "r");
        var unknownResult = await _facade.HandleCommandAsync(unknown);
        Assert.True(unknownResult.Result.IsFailure);
        Assert.Equal(unknown.CommandId, unknownResult.CommandId);

        _events.Clear();
        // The +2 hour offset checks that the stored time equals the requested time after
        // conversion.
        var at = new DateTimeOffset(2026, 3, 4, 5, 6, 7, TimeSpan.FromHours(2));
        var ok = await _facade.HandleCommandAsync(new RequestDisconnectSessions(Guid.NewGuid(), groupId, new[] { sessionId }, at, "update"));
        Assert.True(ok.Result.IsSuccess);
        var evt = Assert.IsType<DisconnectSessionsRequested>(Assert.Single(_events));
        Assert.Equal(new[] { sessionId }, evt.SessionIds);
        var state = Assert.IsType<SessionState.DisconnectRequested>((await GroupAsync(groupId)).SessionInfos[sessionId].SessionState);
        Assert.Equal(at, state.RequestedOn.ToNative().DateTimeOffset);
        Assert.Equal("update", state.Reason);
    }

    [Fact]
    public async Task UnregisterSessionGroup_removes_the_group_and_faults_for_an_unknown_one()
    {
        var groupId = Guid.NewGuid();
        await _facade.HandleCommandAsync(new UpdateConnectedSessions(Guid.NewGuid(), groupId, new Dictionary<Guid, SessionInfo> { [Guid.NewGuid()] = NewSessionInfo() }));
        _events.Clear();

        // After removal the query returns no groups, and removing the same id a second time fails
        // because the group is gone.
        Assert.True((await _facade.HandleCommandAsync(new UnregisterSessionGroup(Guid.NewGuid(), groupId))).Result.IsSuccess);
        Assert.IsType<SessionGroupUnregistered>(Assert.Single(_events));
        Assert.Empty((await _facade.HandleQueryAsync(GetSessionGroups.New())).Result.OrElseThrow());
        Assert.True((await _facade.HandleCommandAsync(new UnregisterSessionGroup(Guid.NewGuid(), groupId))).Result.IsFailure);
    }

    [Fact]
    public async Task GetSessionGroups_returns_every_group_with_its_sessions_in_message_form()
    {
        Guid a = Guid.NewGuid(), b = Guid.NewGuid(), session = Guid.NewGuid();
        var info = NewSessionInfo();
        await _facade.HandleCommandAsync(new UpdateConnectedSessions(Guid.NewGuid(), a, new Dictionary<Guid, SessionInfo> { [session] = info }));
        // An update with an empty session dictionary still registers group b, which the query then
        // reports with no sessions.
        await _facade.HandleCommandAsync(new UpdateConnectedSessions(Guid.NewGuid(), b, new Dictionary<Guid, SessionInfo>()));
        var query = GetSessionGroups.New();

        var result = await _facade.HandleQueryAsync(query);

        // The result echoes the id of the query it answers.
        Assert.Equal(query.QueryId, result.QueryId);
        var groups = result.Result.OrElseThrow();
        Assert.Equal(2, groups.Count);
        Assert.Empty(groups[b].SessionInfos);
        var got = groups[a].SessionInfos[session];
        Assert.Equal(info.UserInfo, got.UserInfo);
        Assert.Equal(info.StartedOn, got.StartedOn);
        Assert.Equal(info.WorkstationInfo.IpAddresses, got.WorkstationInfo.IpAddresses);
        // The version is compared by its string form, the field on the message side.
        Assert.Equal("1.2.3", got.ClientInfo.ModuleInfos["main"].VersionInfos["FileVersion"].VersionString);
        Assert.IsType<SessionState.Connected>(got.SessionState);
    }

    [Fact]
    public void ClaimsPrincipalAuthorizationService_checks_audience_expiry_and_the_claim_of_the_message_type()
    {
        var service = new ClaimsPrincipalAuthorizationService();
        // Builds a principal directly, without a token: each granted claim has the value true, and
        // aud and exp claims are added, with exp in Unix seconds.
        ClaimsPrincipal User(string audience, DateTimeOffset expires, params string[] claims) => new(new ClaimsIdentity(
            claims.Select(c => new Claim(c, "true"))
                .Append(new Claim("aud", audience))
                .Append(new Claim("exp", expires.ToUnixTimeSeconds().ToString()))));
        var later = DateTimeOffset.UtcNow.AddHours(1);
        var disconnect = new RequestDisconnectSessions(Guid.NewGuid(), Guid.NewGuid(), Array.Empty<Guid>(), DateTimeOffset.UtcNow, "r");
        var read = GetSessionGroups.New();
        // ReadConnectedWorkstations guards the query and DisconnectWorkstations guards the
        // disconnect command; as the next lines show, each claim alone grants only its own message
        // type.
        var all = new[] { ClaimsConstants.DisconnectWorkstations, ClaimsConstants.ReadConnectedWorkstations };

        Assert.True(service.IsAuthorized(User("BVMS-WM", later, all), disconnect));
        Assert.True(service.IsAuthorized(User("BVMS-WM", later, all), read));
        Assert.False(service.IsAuthorized(User("BVMS-WM", later, ClaimsConstants.ReadConnectedWorkstations), disconnect));
        Assert.False(service.IsAuthorized(User("BVMS-WM", later, ClaimsConstants.DisconnectWorkstations), read));
        // An audience that differs only in letter case is rejected, so the audience comparison is
        // case-sensitive.
        Assert.False(service.IsAuthorized(User("bvms-wm", later, all), read));
        // An expiry one minute in the past is rejected even when every claim is granted.
        Assert.False(service.IsAuthorized(User("BVMS-WM", DateTimeOffset.UtcNow.AddMinutes(-1), all), read));
        // UnregisterSessionGroup is refused even with both claims, so neither claim grants it.
        Assert.False(service.IsAuthorized(User("BVMS-WM", later, all), new UnregisterSessionGroup(Guid.NewGuid(), Guid.NewGuid())));
    }

    [Fact]
    public void FaultResponseFactory_answers_a_failed_result_of_the_request_type_with_its_id()
    {
        var factory = new FaultResponseFactory();
        // The factory must wrap this fault unchanged in a result that matches the request's type.
        var fault = Fault.FromException(new NotAuthorizedDomainException());
        var cmd = new UnregisterSessionGroup(Guid.NewGuid(), Guid.NewGuid());
        var query = GetSessionGroups.New();

        var cmdResult = Assert.IsType<SessionGroupCommandResult>(factory.CreateFaultResponse(cmd, fault));
        var queryResult = Assert.IsType<GetSessionGroupsResult>(factory.CreateFaultResponse(query, fault));

        Assert.Equal(cmd.CommandId, cmdResult.CommandId);
        Assert.Equal(query.QueryId, queryResult.QueryId);
        // Invoke takes a success branch and a failure branch; the success branch fails the test,
        // so the result must be the fault that was passed in.
        cmdResult.Result.Invoke(() => Assert.Fail("expected a fault"), f => Assert.Equal(fault, f));
        Assert.True(queryResult.Result.IsFailure);
    }
}

/// <summary>The rules beneath the facade: session-state transitions, the round trip through message form and the in-memory repository.</summary>
public class DomainRuleTests
{
    /// <summary>
    /// Converts the shared message session info to domain form with the given disconnect support
    /// and state.
    /// </summary>
    private static Domain.SessionInfo DomainSession(bool supportsDisconnect, Domain.SessionState state)
        => DomainTests.NewSessionInfo(supportsDisconnect: supportsDisconnect).ToDomainSessionInfo(state);

    /// <summary>
    /// Disconnect requests that differ only in the minute, used to order request times in the
    /// transition checks.
    /// </summary>
    private static Domain.SessionState.DisconnectRequested Requested(int minute)
        => new(new ZonedDateTime(new DateTimeOffset(2026, 1, 1, 10, minute, 0, TimeSpan.Zero)), "r");

    [Fact]
    public void Session_transitions_follow_the_state_rules()
    {
        // From Connected, a disconnect request is allowed only when the session supports it.
        // ValidateTransitionTo returns null when a transition is allowed and an ArgumentException
        // when it is refused.
        Assert.Null(DomainSession(true, new Domain.SessionState.Connected()).ValidateTransitionTo(Requested(0)));
        Assert.IsType<ArgumentException>(DomainSession(false, new Domain.SessionState.Connected()).ValidateTransitionTo(Requested(0)));
        // A repeated request at the same time is allowed and an earlier one (minute 4 after minute
        // 5) is refused. Going back to Connected is allowed, and TransitionTo throws where
        // validation would refuse.
        Assert.Null(DomainSession(true, Requested(5)).ValidateTransitionTo(Requested(5)));
        Assert.IsType<ArgumentException>(DomainSession(true, Requested(5)).ValidateTransitionTo(Requested(4)));
        Assert.Null(DomainSession(true, Requested(5)).ValidateTransitionTo(new Domain.SessionState.Connected()));
        Assert.Throws<ArgumentException>(() => DomainSession(true, Requested(5)).TransitionTo(Requested(1)));
    }

    [Fact]
    public void Session_infos_survive_the_round_trip_through_message_form()
    {
        var message = DomainTests.NewSessionInfo();
        var domain = DomainSession(true, Requested(3));

        // Converts the domain form back to message form, to compare it with the message form it
        // started from.
        var back = domain.ToMessageSessionInfoWithState();

        Assert.Equal(message.StartedOn, back.StartedOn);
        Assert.Equal(message.UserInfo, back.UserInfo);
        Assert.Equal(message.ClientInfo.CultureInfo, back.ClientInfo.CultureInfo);
        Assert.Equal(message.ClientInfo.KeyOfMainModule, back.ClientInfo.KeyOfMainModule);
        Assert.Equal(message.ClientInfo.Metadata, back.ClientInfo.Metadata);
        // The parsed Version survives the round trip, not only its string.
        Assert.Equal(new Version(1, 2, 3), back.ClientInfo.ModuleInfos["main"].VersionInfos["FileVersion"].VersionRaw.ValueOrElseThrow());
        // Copies the returned addresses onto the original so that record equality covers every
        // other field without depending on the collection instance; the next line compares the
        // addresses by content.
        Assert.Equal(message.WorkstationInfo with { IpAddresses = back.WorkstationInfo.IpAddresses }, back.WorkstationInfo);
        Assert.Equal(message.WorkstationInfo.IpAddresses, back.WorkstationInfo.IpAddresses);
        Assert.Equal(Requested(3).RequestedOn.ToMessage(), Assert.IsType<SessionState.DisconnectRequested>(back.SessionState).RequestedOn);
        // Converting the returned message forms back gives domain values equal to the ones the
        // round trip started from.
        Assert.Equal(domain.ClientInfo, back.ClientInfo.ToDomainClientInfo());
        Assert.Equal(domain.WorkstationInfo, back.WorkstationInfo.ToDomainWorkstationInfo());
    }

    [Fact]
    public async Task Repository_saves_replaces_and_deletes_and_reports_faults()
    {
        // A repository of its own, outside the facade, so saves and their event callbacks can be
        // observed directly.
        var repository = new SessionGroupRepositoryInMemory(NullLogger<SessionGroupRepositoryInMemory>.Instance);
        var groupId = Guid.NewGuid();
        var handled = new List<SessionGroupEvent>();
        // Records the events the repository passes to this callback during saves.
        Task Handle(SessionGroupEvent evt) { handled.Add(evt); return Task.CompletedTask; }
        // Builds an update for the test's group with one fresh session info per given id; with no
        // ids, the session set is empty.
        UpdateConnectedSessions Update(params Guid[] ids) => new(Guid.NewGuid(), groupId, ids.ToDictionary(id => id, _ => DomainTests.NewSessionInfo()));

        // Saving a newly created group succeeds and marks it clean.
        var created = Domain.SessionGroup.New(Update(Guid.NewGuid()), out _)!;
        Assert.True((await repository.SaveAllAsync(new[] { created }, Handle)).IsSuccess);
        Assert.False(created.IsDirty);
        // A second creation of the same id is refused as a fault.
        Assert.True((await repository.SaveAllAsync(new[] { Domain.SessionGroup.New(Update(), out _)! }, Handle)).IsFailure);

        // A freshly loaded copy gets an update whose only session is replacement; after saving,
        // the stored group holds just that one session.
        var loaded = (await repository.GetByIdsAsync(new[] { groupId })).OrElseThrow().Single();
        var replacement = Guid.NewGuid();
        loaded.HandleCommand(Update(replacement));
        Assert.True((await repository.SaveAllAsync(new[] { loaded }, Handle)).IsSuccess);
        Assert.Equal(new[] { replacement }, (await repository.GetAllAsync(0, 10)).OrElseThrow().Single().Sessions.Select(s => s.Id));

        // Updating a group that is no longer stored is refused as a fault.
        var stale = (await repository.GetByIdsAsync(new[] { groupId })).OrElseThrow().Single();
        // Two copies are loaded from the same stored group. One removes the group, then the other,
        // now outdated, tries to save an update and must get a fault.
        var remover = (await repository.GetByIdsAsync(new[] { groupId })).OrElseThrow().Single();
        remover.HandleCommand(new UnregisterSessionGroup(Guid.NewGuid(), groupId));
        Assert.True((await repository.SaveAllAsync(new[] { remover }, Handle)).IsSuccess);
        Assert.Empty((await repository.GetByIdsAsync(new[] { groupId })).OrElseThrow());
        stale.HandleCommand(Update());
        Assert.True((await repository.SaveAllAsync(new[] { stale }, Handle)).IsFailure);
        // Only the successful saves produce events: registration and the first update from the
        // creation, one update from the replacement, and the unregistration. The refused creation
        // and the stale save add none.
        Assert.Equal(new[] { typeof(SessionGroupRegistered), typeof(ConnectedSessionsUpdated), typeof(ConnectedSessionsUpdated), typeof(SessionGroupUnregistered) },
            handled.Select(e => e.GetType()));
    }
}

/// <summary>
/// Holds the conversion helper that the domain rule tests use.
/// </summary>
internal static class TestAssembly
{
    /// <summary>The domain form of a message session info, in the given state.</summary>
    public static Domain.SessionInfo ToDomainSessionInfo(this SessionInfo info, Domain.SessionState state) => new(
        info.StartedOn.ToNative(), info.ClientInfo.ToDomainClientInfo(), info.UserInfo.ToDomainUserInfo(),
        info.WorkstationInfo.ToDomainWorkstationInfo(), info.SupportsDisconnectRequest, state);
}
