/*
 * Keeps session groups in memory as immutable snapshots of their session infos, keyed by group id,
 * and rebuilds SessionGroup objects from them on read. Saving goes through each dirty group in
 * turn. The group's first pending domain event decides whether its snapshot is inserted or
 * overwritten. Each event is then awaited through the caller's handler, and an unregister event
 * removes the snapshot. Reads return new objects, so changes reach the store only through
 * SaveAllAsync.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;

using Ixdalin.Foundation.Core;
using Ixdalin.Foundation.Domain.Object;
using Ixdalin.Foundation.Domain.Repository;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Events;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Objects;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Repositories;

using Microsoft.Extensions.Logging;

namespace Ixdalin.Vms.WorkstationMonitoring.Infrastructure.DomainModel.Repositories
{
    public sealed class SessionGroupRepositoryInMemory : ISessionGroupRepository
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Maps a group id to its latest snapshot; the key exists from the saved registration until
        /// the saved unregistration.
        /// </summary>
        private readonly Dictionary<Guid, SessionGroupSnapshot> _snapshotStore = new();

        public SessionGroupRepositoryInMemory(ILogger<SessionGroupRepositoryInMemory> logger)
        {
            _logger = logger.ThrowIfNull();
        }

        /// <summary>
        /// Clears every stored group; the logger is left alone.
        /// </summary>
        public void Dispose()
        {
            _snapshotStore.Clear();
        }

        /// <summary>
        /// Saves dirty groups in enumeration order and stops at the first one that throws
        /// ArgumentException or KeyNotFoundException, returning it as a Fault; groups saved before
        /// it stay stored and their events have already been handled.
        /// </summary>
        public async Task<Result<Unit, Fault>> SaveAllAsync(IEnumerable<SessionGroup> sessionGroups, Func<SessionGroupEvent, Task> asyncEventHandler)
        {
            sessionGroups.ThrowIfNullOrContainsNull();
            // A null handler becomes a no-op, so events are still drained and deletions still
            // applied.
            asyncEventHandler ??= _ => Task.CompletedTask;

            foreach (var sessionGroup in sessionGroups.Where(sg => sg.IsDirty))
            {
                try
                {
                    await SaveAsync(sessionGroup, asyncEventHandler);
                }
                catch (Exception exception) when (exception is ArgumentException or KeyNotFoundException)
                {
                    return Result.FromFailure<Fault>(Fault.FromException(exception));
                }
            }

            return Result.Ok<Fault>();
        }

        private async Task SaveAsync(SessionGroup sessionGroup, Func<SessionGroupEvent, Task> asyncEventHandler)
        {
            // Domain events are reached through the IAggregateRoot interface that SessionGroup
            // implements.
            IAggregateRoot aggregateRoot = sessionGroup;
            var events = aggregateRoot.DomainEvents.Cast<SessionGroupEvent>();

            // SessionGroupRegistered as the first pending event means insert; any other event
            // means overwrite; First needs at least one pending event.
            var isNew = IsCreateEvent(events.First());
            // The snapshot is written before any event is handled, so a handler that reads the
            // repository sees the new state.
            Store(sessionGroup, isNew);

            foreach (var evt in aggregateRoot.RemoveDomainEvents().Cast<SessionGroupEvent>())
            {
                await asyncEventHandler(evt);

                // An unregister removes the snapshot written above and ends dispatch; later events
                // are not passed to the handler.
                if (IsDeleteEvent(evt))
                {
                    Delete(sessionGroup.Id);
                    return;
                }
            }
        }

        public Task<Result<IEnumerable<SessionGroup>, Fault>> GetByIdsAsync(IEnumerable<Guid> aggregateRootIds)
        {
            // Unknown ids are logged and dropped, so the result can be shorter than the input; a
            // repeated id yields separate objects.
            var result = aggregateRootIds.ThrowIfNull()
                .Select(Load)
                .Where(sg => sg is not null)
                .Select(sg => sg!)
                .ToArray();

            return Task.FromResult(Result.FromValue<IEnumerable<SessionGroup>, Fault>(result));
        }

        public Task<Result<IEnumerable<SessionGroup>, Fault>> GetAllAsync(int skip, int take)
        {
            // Pages over the dictionary's key order, which is not sorted by id; a skip past the
            // count yields an empty array.
            var ids = _snapshotStore.Keys.Skip(skip).Take(take);

            // Every id comes from the store itself, so Load finds it and the null-forgiving cast
            // holds.
            var result = ids.Select(Load)
                .Select(sg => sg!)
                .ToArray();

            return Task.FromResult(Result.FromValue<IEnumerable<SessionGroup>, Fault>(result));
        }

        private void Store(SessionGroup sessionGroup, bool isNew)
        {
            var snapshot = SessionGroupSnapshot.From(sessionGroup);
            // Add throws ArgumentException if a registration reuses an id that is already stored.
            if (isNew)
            {
                _snapshotStore.Add(sessionGroup.Id, snapshot);
            }
            else
            {
                // The read throws KeyNotFoundException when an update targets an unknown group,
                // and SaveAllAsync turns that into a Fault; the setter alone would insert the
                // group silently.
                var _ = _snapshotStore[sessionGroup.Id];
                _snapshotStore[sessionGroup.Id] = snapshot;
            }
        }

        private SessionGroup? Load(Guid sessionGroupId)
        {
            if (_snapshotStore.TryGetValue(sessionGroupId, out var snapshot))
            {
                // Each load builds a fresh SessionGroup, so edits to it leave the snapshot
                // unchanged until they are saved.
                return SessionGroup.FromExisting(sessionGroupId, snapshot.SessionInfos);
            }

            _logger.LogUnknownSessionGroupId(sessionGroupId);
            return null;
        }

        private bool Delete(Guid sessionGroupId)
        {
            return _snapshotStore.Remove(sessionGroupId);
        }

        private static bool IsCreateEvent(SessionGroupEvent evt) => evt is SessionGroupRegistered;

        private static bool IsDeleteEvent(SessionGroupEvent evt) => evt is SessionGroupUnregistered;

        /// <summary>
        /// Copies each session's info by session id into an immutable dictionary, so later changes
        /// to the group cannot alter stored state.
        /// </summary>
        private sealed record SessionGroupSnapshot
        {
            public static SessionGroupSnapshot From(SessionGroup sessionGroup) =>
                new(sessionGroup.Sessions.ToDictionary(s => s.Id, s => s.SessionInfo));

            public SessionGroupSnapshot(IDictionary<Guid, SessionInfo> sessionInfos)
            {
                SessionInfos = sessionInfos.ThrowIfNull().ToImmutableDictionary();
            }

            public IReadOnlyDictionary<Guid, SessionInfo> SessionInfos { get; }
        }
    }
}
