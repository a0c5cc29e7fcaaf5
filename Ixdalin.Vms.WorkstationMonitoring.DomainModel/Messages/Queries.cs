/*
 * Session-group queries and their results, using the same self-dispatch to the facade as the
 * commands. A result keeps the query id beside a Result of the reply or a Fault.
 * ISessionGroupQueryResult lets a specific result travel as a general one.
 */
using Ixdalin.Foundation.Core;
using Ixdalin.Foundation.Domain.Messages;
using Ixdalin.Foundation.Messages.Core.Query;
using Ixdalin.Vms.WorkstationMonitoring.Ports;

namespace Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Queries;

/// <summary>A query on the session groups; it dispatches itself to the facade method for its type.</summary>
public interface ISessionGroupQuery : IDomainMessage, IQuery
{
    Task<ISessionGroupQueryResult> DispatchToAsync(IWorkstationMonitoringFacade facade);
}

public interface ISessionGroupQueryResult : IDomainMessage
{
    Guid QueryId { get; }
}

public abstract record SessionGroupQueryResult<TReply>(Guid QueryId, Result<TReply, Fault> Result) : ISessionGroupQueryResult;

public sealed record GetSessionGroups(Guid QueryId) : ISessionGroupQuery
{
    public static GetSessionGroups New() => new(Guid.NewGuid());

    /// <summary>
    /// Awaiting lets the facade's Task&lt;GetSessionGroupsResult&gt; be returned as
    /// Task&lt;ISessionGroupQueryResult&gt;, since Task is not covariant.
    /// </summary>
    public async Task<ISessionGroupQueryResult> DispatchToAsync(IWorkstationMonitoringFacade facade) => await facade.HandleQueryAsync(this);
}

/// <summary>Every registered group with its sessions, by group id.</summary>
public sealed record GetSessionGroupsResult(Guid QueryId, Result<IReadOnlyDictionary<Guid, SessionGroupInfo>, Fault> Result)
    : SessionGroupQueryResult<IReadOnlyDictionary<Guid, SessionGroupInfo>>(QueryId, Result)
{
    public static GetSessionGroupsResult New(Guid queryId, Result<IReadOnlyDictionary<Guid, SessionGroupInfo>, Fault> result) => new(queryId, result);
}
