using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Foundation.Core;

namespace Ixdalin.Foundation.Domain.Repository
{
    /// <summary>Stores aggregates; saving hands each pending event to the event handler.</summary>
    public interface IRepository<TAggregateRoot, TId, TEvent> : IDisposable
    {
        Task<Result<Unit, Fault>> SaveAllAsync(IEnumerable<TAggregateRoot> aggregateRoots, Func<TEvent, Task> asyncEventHandler);

        Task<Result<IEnumerable<TAggregateRoot>, Fault>> GetByIdsAsync(IEnumerable<TId> aggregateRootIds);

        Task<Result<IEnumerable<TAggregateRoot>, Fault>> GetAllAsync(int skip, int take);
    }

    /// <summary>The single-aggregate forms of the repository calls.</summary>
    public static class RepositoryExtensions
    {
        /// <summary>The aggregate with that id, or none when it is unknown.</summary>
        public static async Task<Result<Opt<TAggregateRoot>, Fault>> GetByIdAsync<TAggregateRoot, TId, TEvent>(
            this IRepository<TAggregateRoot, TId, TEvent> repository, TId aggregateRootId)
            => (await repository.GetByIdsAsync(new[] { aggregateRootId }))
                .MapValue(found => found.Select(Opt.Some).FirstOrDefault());

        public static Task<Result<Unit, Fault>> SaveAsync<TAggregateRoot, TId, TEvent>(
            this IRepository<TAggregateRoot, TId, TEvent> repository, TAggregateRoot aggregateRoot, Func<TEvent, Task> asyncEventHandler)
            => repository.SaveAllAsync(new[] { aggregateRoot }, asyncEventHandler);
    }
}
