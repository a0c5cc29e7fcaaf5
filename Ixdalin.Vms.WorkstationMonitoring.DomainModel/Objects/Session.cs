/*
 * An entity identified by a Guid that holds a replaceable SessionInfo value. Every exposed
 * property reads through the current SessionInfo. State changes go only through TransitionTo,
 * which swaps in whatever SessionInfo.TransitionTo returns. ValidateTransitionTo asks the same
 * value object whether a move is allowed and returns an exception or null without changing
 * anything.
 */
using System;
using Ixdalin.Foundation.Core;
using Ixdalin.Foundation.Domain.Object;

namespace Ixdalin.Vms.WorkstationMonitoring.DomainModel.Objects {
    public class Session : Entity<Guid> {
        private SessionInfo _sessionInfo;

        internal Session(Guid id, SessionInfo sessionInfo) : base(id) {
            _sessionInfo = sessionInfo.ThrowIfNull(nameof(sessionInfo));
        }

        public ZonedDateTime StartedOn => _sessionInfo.StartedOn;
        public SessionInfo SessionInfo => _sessionInfo;
        public SessionState SessionState => _sessionInfo.SessionState;
        public ClientInfo ClientInfo => _sessionInfo.ClientInfo;
        public UserInfo UserInfo => _sessionInfo.UserInfo;
        public WorkstationInfo WorkstationInfo => _sessionInfo.WorkstationInfo;
        public bool SupportsDisconnectRequest => _sessionInfo.SupportsDisconnectRequest;

        public void TransitionTo(SessionState newSessionState) {
            // The entity stays the same object, and only the held SessionInfo is replaced, so
            // property values read before this call are not updated.
            _sessionInfo = _sessionInfo.TransitionTo(newSessionState);
        }

        public Exception? ValidateTransitionTo(SessionState newSessionState) {
            return _sessionInfo.ValidateTransitionTo(newSessionState);
        }
    }
}
