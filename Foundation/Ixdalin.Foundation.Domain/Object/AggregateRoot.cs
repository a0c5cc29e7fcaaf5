using System;
using System.Collections.Generic;

namespace Ixdalin.Foundation.Domain.Object
{
    public abstract class Entity<TId>
    {
        protected Entity(TId id)
        {
            Id = id;
        }

        public TId Id { get; }
    }

    /// <summary>The events an aggregate raised and that are not saved yet.</summary>
    public interface IAggregateRoot
    {
        IEnumerable<object> DomainEvents { get; }

        /// <summary>Returns the pending events and clears them.</summary>
        IEnumerable<object> RemoveDomainEvents();
    }

    /// <summary>An event-sourced aggregate: each raised event is applied at once and queued for saving.</summary>
    public abstract class AggregateRoot<TId, TCommandId, TEventId, TEvent> : Entity<TId>, IAggregateRoot
        where TEvent : class
    {
        private readonly List<TEvent> _domainEvents = new List<TEvent>();

        protected AggregateRoot(TId id) : base(id)
        {
        }

        /// <summary>True while raised events wait to be saved.</summary>
        public bool IsDirty { get; private set; }

        IEnumerable<object> IAggregateRoot.DomainEvents => _domainEvents.AsReadOnly();

        IEnumerable<object> IAggregateRoot.RemoveDomainEvents()
        {
            var events = _domainEvents.ToArray();
            _domainEvents.Clear();
            IsDirty = false;
            return events;
        }

        protected void RaiseDomainEvent(TEvent evt)
        {
            OnApplyDomainEvent(evt ?? throw new ArgumentNullException(nameof(evt)));
            _domainEvents.Add(evt);
            IsDirty = true;
        }

        protected abstract void OnApplyDomainEvent(TEvent evt);

        protected abstract void OnRecoverDomainEvent(TEvent evt);
    }

    /// <summary>The sender of a domain message may not send it.</summary>
    public class NotAuthorizedDomainException : Exception
    {
        public NotAuthorizedDomainException() : base("The request is not authorized.")
        {
        }

        public NotAuthorizedDomainException(string? message) : base(message)
        {
        }
    }
}
