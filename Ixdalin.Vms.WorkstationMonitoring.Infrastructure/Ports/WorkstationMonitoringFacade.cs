/*
 * Handles session-group commands and queries. Each command handler loads the group from the
 * repository and lets the group decide on the command. It saves the group only when the group
 * accepts the command. SaveAsync gets PublishDomainEvent as a callback, and that callback raises
 * SessionGroupEvent. Every command and query result passes through a logging step that records
 * failures and returns the result unchanged.
 */
namespace Ixdalin.Vms.WorkstationMonitoring.Infrastructure.Ports;

using Ixdalin.Foundation.Core;
using Ixdalin.Foundation.Domain.Repository;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Commands;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Events;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Queries;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Objects;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Repositories;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Utilities;
using Ixdalin.Vms.WorkstationMonitoring.Ports;
using Microsoft.Extensions.Logging;

public class WorkstationMonitoringFacade : IWorkstationMonitoringFacade
{
    private readonly ILogger _logger;
    private readonly ISessionGroupRepository _sessionGroupRepository;

    /// <summary>
    /// Both dependencies are checked for null here, so a missing one throws at construction instead
    /// of at the first command.
    /// </summary>
    public WorkstationMonitoringFacade(ISessionGroupRepository sessionGroupRepository, ILogger<WorkstationMonitoringFacade> logger)
    {
        _logger = logger.ThrowIfNull(nameof(logger));
        _sessionGroupRepository = sessionGroupRepository.ThrowIfNull(nameof(sessionGroupRepository));
    }

    /// <summary>
    /// Raised from PublishDomainEvent while SaveAsync runs, so subscribers execute inline before
    /// the save callback returns.
    /// </summary>
    public event EventHandler<SessionGroupEvent>? SessionGroupEvent;

    public async Task<SessionGroupCommandResult> HandleCommandAsync(RequestDisconnectSessions cmd)
    {
        cmd.ThrowIfNull(nameof(cmd));

        // The outer match turns a repository failure into a fault carrying this command's id. A
        // success holds an optional group: when present, the group handles the command; when
        // absent, the result is a fault wrapping an ArgumentOutOfRangeException.
        var cmdResult =
            await (await _sessionGroupRepository.GetByIdAsync(cmd.SessionGroupId)).MatchAsync(
                async (sessionGroupOpt) => await sessionGroupOpt.MatchAsync(
                    async sessionGroup =>
                    {
                        var cmdResult = sessionGroup.HandleCommand(cmd);
                        // A rejected command returns the group's own result and nothing is saved.
                        // An accepted one is saved, and the save outcome becomes the command's
                        // result, so a failed save reports failure even though the group accepted.
                        return await cmdResult.Result.MatchAsync(
                            async _ =>
                            {
                                var saveResult = await _sessionGroupRepository.SaveAsync(sessionGroup, PublishDomainEvent);
                                return SessionGroupCommandResult.New(cmd.CommandId, saveResult);
                            },
                            _ => Task.FromResult(cmdResult));
                    },
                    () => Task.FromResult(SessionGroupCommandResult.Fault(cmd.CommandId, Fault.FromException(new ArgumentOutOfRangeException(nameof(cmd)))))),
                failure => Task.FromResult(SessionGroupCommandResult.Fault(cmd.CommandId, failure)));

        return LogCommandResult(cmdResult);
    }

    /// <summary>
    /// Follows the same load, decide, save flow as RequestDisconnectSessions, including the fault
    /// when no group exists.
    /// </summary>
    public async Task<SessionGroupCommandResult> HandleCommandAsync(UnregisterSessionGroup cmd)
    {
        cmd.ThrowIfNull(nameof(cmd));

        var cmdResult =
            await (await _sessionGroupRepository.GetByIdAsync(cmd.SessionGroupId)).MatchAsync(
                async (sessionGroupOpt) => await sessionGroupOpt.MatchAsync(
                    async sessionGroup =>
                    {
                        var cmdResult = sessionGroup.HandleCommand(cmd);
                        return await cmdResult.Result.MatchAsync(
                            async _ =>
                            {
                                var saveResult = await _sessionGroupRepository.SaveAsync(sessionGroup, PublishDomainEvent);
                                return SessionGroupCommandResult.New(cmd.CommandId, saveResult);
                            },
                            _ => Task.FromResult(cmdResult));
                    },
                    () => Task.FromResult(SessionGroupCommandResult.Fault(cmd.CommandId, Fault.FromException(new ArgumentOutOfRangeException(nameof(cmd)))))),
                failure => Task.FromResult(SessionGroupCommandResult.Fault(cmd.CommandId, failure)));

        return LogCommandResult(cmdResult);
    }

    /// <summary>
    /// Unlike the other commands, a missing group is not an error here: the command creates one.
    /// </summary>
    public async Task<SessionGroupCommandResult> HandleCommandAsync(UpdateConnectedSessions cmd)
    {
        cmd.ThrowIfNull(nameof(cmd));

        var cmdResult =
            await (await _sessionGroupRepository.GetByIdAsync(cmd.SessionGroupId)).MatchAsync(
                async (sessionGroupOpt) => await sessionGroupOpt.MatchAsync(
                    async sessionGroup => 
                    {
                        var cmdResult= sessionGroup.HandleCommand(cmd);
                        return await cmdResult.Result.MatchAsync(
                            async _ =>
                            {
                                var saveResult = await _sessionGroupRepository.SaveAsync(sessionGroup, PublishDomainEvent);
                                return SessionGroupCommandResult.New(cmd.CommandId, saveResult);
                            },
                            _ => Task.FromResult(cmdResult));
                    },
                    async () =>
                    {
                        // SessionGroup.New reports acceptance through the out result. The new
                        // group is saved only if that result succeeded; otherwise the result is
                        // returned and the group is discarded.
                        var sessionGroup = SessionGroup.New(cmd, out var cmdResult);
                        return await cmdResult.Result.MatchAsync(
                            async _ =>
                            {
                                var saveResult = await _sessionGroupRepository.SaveAsync(sessionGroup, PublishDomainEvent);
                                return SessionGroupCommandResult.New(cmd.CommandId, saveResult);
                            },
                            _ => Task.FromResult(cmdResult));
                    }),
                failure => Task.FromResult(SessionGroupCommandResult.Fault(cmd.CommandId, failure)));

        return LogCommandResult(cmdResult);
    }

    public async Task<GetSessionGroupsResult> HandleQueryAsync(GetSessionGroups query)
    {
        // Reads with the bounds 0 and int.MaxValue. MapValue converts the groups to message infos
        // only on success, so a repository fault reaches the query result as it is.
        var queryResult = await _sessionGroupRepository.GetAllAsync(0, int.MaxValue);

        var result = GetSessionGroupsResult.New(
            query.QueryId,
            queryResult.MapValue(sessionGroups => sessionGroups.ToMessageSessionGroupInfos()));

        return LogQueryResult(result, result.Result);
    }

    /// <summary>
    /// Completes synchronously and returns an already completed task. A null event throws before
    /// any subscriber is called.
    /// </summary>
    private Task PublishDomainEvent(SessionGroupEvent domainEvent)
    {
        domainEvent.ThrowIfNull(nameof(domainEvent));

        SessionGroupEvent?.Invoke(this, domainEvent);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Logs only when the result holds a failure and returns the same instance, so callers can
    /// return it directly.
    /// </summary>
    private SessionGroupCommandResult LogCommandResult(SessionGroupCommandResult cmdResult)
    {
        cmdResult.Result.OnFailure(_ => _logger.LogFailedCommand(cmdResult));

        return cmdResult;
    }

    /// <summary>
    /// Takes the inner Result separately because the failure check needs the typed reply. The
    /// constraint ties TQueryReply to the query result type.
    /// </summary>
    private TQueryResult LogQueryResult<TQueryResult, TQueryReply>(TQueryResult queryResult, Result<TQueryReply, Fault> result) where TQueryResult : SessionGroupQueryResult<TQueryReply>
    {
        result.OnFailure(_ => _logger.LogFailedQuery(queryResult));

        return queryResult;
    }
}
