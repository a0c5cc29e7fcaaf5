/*
 * Event-sourced aggregate that tracks the sessions of one group and whether the group is
 * registered. The HandleCommand overloads check the command against the current state and either
 * return a fault or raise a domain event. They never modify _sessions or _registered themselves.
 * Those fields change in ApplyEventHandler, which both the apply and recover hooks dispatch to, so
 * raised and replayed events rebuild the same state. New builds a group by running
 * UpdateConnectedSessions, and FromExisting restores one from stored session infos without events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdalin.Foundation.Core;
using Ixdalin.Foundation.Domain.Messages.Event;
using Ixdalin.Foundation.Domain.Object;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Commands;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Events;
using Ixdalin.Foundation.Messages.Core.Event;
using Ixdalin.Foundation.Messages.Utilities;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Utilities;

namespace Ixdalin.Vms.WorkstationMonitoring.DomainModel.Objects {
    public class SessionGroup : AggregateRoot<Guid, Guid, Guid, SessionGroupEvent> {
        /// <summary>
        /// The new group starts unregistered, so the command raises SessionGroupRegistered before
        /// ConnectedSessionsUpdated. On a fault, null is returned and the caller reads the reason
        /// from cmdResult.
        /// </summary>
        public static SessionGroup? New(UpdateConnectedSessions cmd, out SessionGroupCommandResult cmdResult) {
            SessionGroup sessionGroup = new SessionGroup(cmd.SessionGroupId);
            cmdResult = sessionGroup.HandleCommand(cmd);
            return cmdResult.Result.Match<SessionGroup?, Fault, Unit>(
                _ => sessionGroup,
                _ => null
            );
        }

        /// <summary>
        /// Marks the group registered and builds one Session per entry directly, with no domain
        /// events raised.
        /// </summary>
        public static SessionGroup FromExisting(Guid sessionGroupId, IReadOnlyDictionary<Guid, SessionInfo> sessionInfos) {
            return new SessionGroup(sessionGroupId, sessionInfos);
        }

        private readonly Dictionary<Guid, Session> _sessions = new();

        private readonly IDomainEventHandler _applyEventHandler;
        private readonly IDomainEventHandler _recoverEventHandler;

        /// <summary>
        /// Set only by the constructors and by the registration events. UnregisterSessionGroup and
        /// RequestDisconnectSessions fault while it is false.
        /// </summary>
        private bool _registered;

        protected SessionGroup(Guid id) : base(id) {
            _applyEventHandler = new ApplyEventHandler(this);
            // Recovery shares the apply handler, so replaying stored events goes through the same
            // state changes as applying new ones.
            _recoverEventHandler = _applyEventHandler;
            _registered = false;
        }

        protected SessionGroup(Guid sessionGroupId, IReadOnlyDictionary<Guid, SessionInfo> sessionInfos) : this(sessionGroupId) {
            // The dictionary key becomes each Session's id, and this replaces the empty dictionary
            // from the field initializer.
            _sessions = sessionInfos.ToDictionary(kvp => kvp.Key, kvp => new Session(kvp.Key, kvp.Value));
            _registered = true;
        }

        public IReadOnlyCollection<Session> Sessions => _sessions.Values;

        protected override void OnApplyDomainEvent(SessionGroupEvent evt) {
            evt.DispatchTo(_applyEventHandler);
        }

        protected override void OnRecoverDomainEvent(SessionGroupEvent evt) {
            evt.DispatchTo(_recoverEventHandler);
        }

        public SessionGroupCommandResult HandleCommand(UnregisterSessionGroup cmd) {
            if (!Id.Equals(cmd.SessionGroupId)) {
                return SessionGroupCommandResult.Fault(cmd.CommandId, Fault.FromException(new ArgumentException("Command has wrong session group id", nameof(cmd))));
            }
            if (!_registered) {
                return SessionGroupCommandResult.Fault(cmd.CommandId, Fault.FromException(new ArgumentException("Session group not registered", nameof(cmd))));
            }

            // The unregister event clears only the flag. Existing sessions stay in _sessions.
            RaiseDomainEvent(SessionGroupUnregistered.New(cmd.CommandId, Id));

            return SessionGroupCommandResult.Ok(cmd.CommandId);
        }

        public SessionGroupCommandResult HandleCommand(RequestDisconnectSessions cmd) {
            if (!Id.Equals(cmd.SessionGroupId)) {
                return SessionGroupCommandResult.Fault(cmd.CommandId, Fault.FromException(new ArgumentException("Command has wrong session group id", nameof(cmd))));
            }
            if (!_registered) {
                return SessionGroupCommandResult.Fault(cmd.CommandId, Fault.FromException(new ArgumentException("Session group not registered", nameof(cmd))));
            }

            // Except works as a set difference, so each unknown id is reported once. With known
            // sessions {a, b} and a request for {a, x, x}, the fault lists only x.
            Guid[] unknownSessionIds = cmd.SessionIds.Except(_sessions.Keys).ToArray();
            if (unknownSessionIds.Length > 0) {
                return SessionGroupCommandResult.Fault(cmd.CommandId, Fault.FromException(new ArgumentException("Unknown session ids: " + string.Join(", ", unknownSessionIds), nameof(cmd))));
            }

            ZonedDateTime now = new ZonedDateTime(cmd.Timestamp);
            SessionState.DisconnectRequested disconnectRequested = new SessionState.DisconnectRequested(now, cmd.Reason);
            
            // Every requested session is validated before any event is raised, so either all of
            // them move to DisconnectRequested or none do. The first failing session's exception
            // becomes the fault.
            Exception? transitionException = cmd.SessionIds
                .Select(sessionId => _sessions[sessionId])
                .Select(s => s.ValidateTransitionTo(disconnectRequested))
                .FirstOrDefault(ex => ex != null);
            if (transitionException != null) {
                return SessionGroupCommandResult.Fault(cmd.CommandId, Fault.FromException(transitionException));
            }

            // The time goes into the event in message form. The handler converts it back, so
            // applying the event yields the same DisconnectRequested value that was validated.
            RaiseDomainEvent(DisconnectSessionsRequested.New(cmd.CommandId, Id, cmd.SessionIds, now.ToMessage(), cmd.Reason));

            return SessionGroupCommandResult.Ok(cmd.CommandId);
        }

        public SessionGroupCommandResult HandleCommand(UpdateConnectedSessions cmd) {
            if (!Id.Equals(cmd.SessionGroupId)) {
                return SessionGroupCommandResult.Fault(cmd.CommandId, Fault.FromException(new ArgumentException("Command has wrong session group id", nameof(cmd))));
            }
            // Unlike the other commands, an unregistered group is not a fault here. The
            // registration event is raised first, so it comes before the update.
            if (!_registered) {
                RaiseDomainEvent(SessionGroupRegistered.New(cmd.CommandId, Id));
            }

            Dictionary<Guid, Messages.SessionInfoWithState> sessionInfos = new Dictionary<Guid, Messages.SessionInfoWithState>();
            foreach ((Guid sessionId, Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.SessionInfo sessionInfo) in cmd.SessionInfos) {
                // A session already known keeps its current state, and a new id starts as
                // Connected. For example, a session in DisconnectRequested that is reported again
                // stays DisconnectRequested instead of resetting.
                Messages.SessionState sessionState = _sessions.TryGetValue(sessionId, out Session? s)
                    ? s.SessionState.ToMessageSessionState()
                    : new Messages.SessionState.Connected();
                Messages.SessionInfoWithState sessionInfoWithState = new Messages.SessionInfoWithState(
                    sessionInfo.StartedOn, sessionInfo.ClientInfo, sessionInfo.UserInfo, sessionInfo.WorkstationInfo, sessionInfo.SupportsDisconnectRequest, sessionState);
                sessionInfos.Add(sessionId, sessionInfoWithState);
            }
            
            // Sessions missing from the command disappear when this event is applied, because the
            // handler clears the dictionary before refilling it.
            RaiseDomainEvent(ConnectedSessionsUpdated.New(cmd.CommandId, Id, sessionInfos));

            return SessionGroupCommandResult.Ok(cmd.CommandId);
        }

        private sealed class ApplyEventHandler : IDomainEventHandler<SessionGroupRegistered>, IDomainEventHandler<SessionGroupUnregistered>, IDomainEventHandler<DisconnectSessionsRequested>, IDomainEventHandler<ConnectedSessionsUpdated> {
            private readonly SessionGroup _self;

            public ApplyEventHandler(SessionGroup self) {
                _self = self;
            }

            public void HandleEvent(SessionGroupRegistered evt) {
                _self._registered = true;
            }

            public void HandleEvent(SessionGroupUnregistered evt) {
                _self._registered = false;
            }

            public void HandleEvent(DisconnectSessionsRequested evt) {
                SessionState.DisconnectRequested disconnectRequested = new SessionState.DisconnectRequested(evt.RequestedOn.ToNative(), evt.Reason);
                // The indexer throws for an id that is not present. The command path rejects
                // unknown ids before raising, but replayed events are not re-checked.
                foreach (Session session in evt.SessionIds.Select(sessionId => _self._sessions[sessionId])) {
                    session.TransitionTo(disconnectRequested);
                }
            }

            public void HandleEvent(ConnectedSessionsUpdated evt) {
                // Full replacement: every Session object is recreated, so Session references taken
                // from Sessions before the event no longer reflect the group.
                _self._sessions.Clear();
                foreach ((Guid sessionId, Messages.SessionInfoWithState sessionInfo) in evt.SessionInfos) {
                    ZonedDateTime startedOn = sessionInfo.StartedOn.ToNative();
                    ClientInfo clientInfo = sessionInfo.ClientInfo.ToDomainClientInfo();
                    UserInfo userInfo = sessionInfo.UserInfo.ToDomainUserInfo();
                    WorkstationInfo workstationInfo = sessionInfo.WorkstationInfo.ToDomainWorkstationInfo();
                    bool supportsDisconnectRequest = sessionInfo.SupportsDisconnectRequest;
                    // The state carried in the event is used as is. This is how the preserved
                    // states chosen in HandleCommand reach the rebuilt sessions.
                    SessionState sessionState = sessionInfo.SessionState.ToDomainSessionState();
                    SessionInfo domainSessionInfo = new SessionInfo(startedOn, clientInfo, userInfo, workstationInfo, supportsDisconnectRequest, sessionState);
                    _self._sessions[sessionId] = new Session(sessionId, domainSessionInfo);
                }
            }
        }
    }
}
