/*
 * Repository of SessionGroup aggregates keyed by Guid, whose changes are SessionGroupEvent
 * records; it adds no members to IRepository.
 */
using Ixdalin.Foundation.Domain.Repository;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Events;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Objects;

namespace Ixdalin.Vms.WorkstationMonitoring.DomainModel.Repositories;

public interface ISessionGroupRepository : IRepository<SessionGroup, Guid, SessionGroupEvent>
{
}
