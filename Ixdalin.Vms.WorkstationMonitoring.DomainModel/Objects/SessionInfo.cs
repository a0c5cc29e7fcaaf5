using Ixdalin.Foundation.Core;

namespace Ixdalin.Vms.WorkstationMonitoring.DomainModel.Objects;

/// <summary>
/// Represents the current state of a session of the application.
/// </summary>
public record SessionInfo
{
    #region Private Fields

    /// <summary>
    /// Gets or sets information about the client of the session.
    /// </summary>
    private readonly ClientInfo _clientInfo;

    /// <summary>
    /// Gets or sets information about the user, who is logged in to the application.
    /// </summary>
    private readonly UserInfo _userInfo;

    /// <summary>
    /// Gets or sets information about the workstation, if the application runs on.
    /// </summary>
    private readonly WorkstationInfo _workstationInfo;

    /// <summary>
    /// Gets or sets information about the state of the session.
    /// </summary>
    private readonly SessionState _sessionState;

    #endregion

    #region Public Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="SessionInfo"/> class.
    /// </summary>
    /// <param name="startedOn">Timestamp when the session started, i.e. the user has logged on to the application.</param>
    /// <param name="clientInfo">Information about the client of the session.</param>
    /// <param name="userInfo">Information about the user, who is logged in to the application.</param>
    /// <param name="workstationInfo">Information about the workstation, if the application runs on.</param>
    /// <param name="supportsDisconnectRequest">Flag whether the session supports disconnection requests or not (e.g. if it has been requested by a local user).</param>
    /// <param name="sessionState">Information about the state of the session.</param>
    public SessionInfo(ZonedDateTime startedOn, ClientInfo clientInfo, UserInfo userInfo, WorkstationInfo workstationInfo, bool supportsDisconnectRequest, SessionState sessionState)
    {
        // Every reference field is checked both here and in its init accessor, so neither
        // construction nor a with expression can leave one null.
        StartedOn = startedOn;
        _clientInfo = Arguments.ThrowIfNull(clientInfo);
        _userInfo = Arguments.ThrowIfNull(userInfo);
        _workstationInfo = Arguments.ThrowIfNull(workstationInfo);
        SupportsDisconnectRequest = supportsDisconnectRequest;
        _sessionState = Arguments.ThrowIfNull(sessionState);
    }

    #endregion

    #region ClientInfo

    /// <summary>
    /// Gets or sets information about the client of the session.
    /// </summary>
    public ClientInfo ClientInfo
    {
        get => _clientInfo;
        // A with expression runs this init accessor, so `with { ClientInfo = null }` throws just
        // as the constructor would.
        init => _clientInfo = Arguments.ThrowIfNull(value);
    }

    #endregion

    #region SupportsDisconnectRequest

    /// <summary>
    /// Flag whether the session supports disconnection requests or not (e.g. if it has been requested by a local user).
    /// </summary>
    public bool SupportsDisconnectRequest { get; init; }

    #endregion

    #region StartedOn

    /// <summary>
    /// Gets the timestamp when the session started, i.e. the user has logged on to the application.
    /// </summary>
    public ZonedDateTime StartedOn { get; init; }

    #endregion

    #region UserInfo

    /// <summary>
    /// Gets or sets information about the user, who is logged in to the application.
    /// </summary>
    public UserInfo UserInfo
    {
        get => _userInfo;
        init => _userInfo = Arguments.ThrowIfNull(value);
    }

    #endregion

    #region WorkstationInfo

    /// <summary>
    /// Gets or sets information about the workstation, if the application runs on.
    /// </summary>
    public WorkstationInfo WorkstationInfo
    {
        get => _workstationInfo;
        init => _workstationInfo = Arguments.ThrowIfNull(value);
    }

    #endregion

    #region SessionState

    /// <summary>
    /// Gets or sets information about the state of the session.
    /// </summary>
    public SessionState SessionState
    {
        get => _sessionState;
        init => _sessionState = Arguments.ThrowIfNull(value);
    }

    #endregion

    #region Class Methods

    /// <summary>
    /// Creates a new <see cref="SessionInfo"/> instance with the specified session state.
    /// Throws an exception if the transition is not valid.
    /// </summary>
    /// <param name="newSessionState">New session state to transition to.</param>
    /// <returns>New <see cref="SessionInfo"/> instance with the specified session state.</returns>
    /// <exception cref="ArgumentException"><paramref name="newSessionState"/> is invalid for the transition from <see cref="SessionState"/>.</exception>
    /// <exception cref="InvalidOperationException">Transition not allowed from the current <see cref="SessionState"/>.</exception>
    public SessionInfo TransitionTo(SessionState newSessionState)
    {
        // Validate arguments (and throw if invalid).
        var exception = ValidateTransitionTo(newSessionState);
        // Validation hands back the exception instead of throwing it, so callers can test a
        // transition without try/catch; only this method turns it into a throw.
        if (exception != null)
        {
            throw exception;
        }

        // The record copy leaves this instance unchanged. The SessionState init accessor runs
        // again on the copy and rejects null.
        return this with { SessionState = newSessionState };
    }

    /// <summary>
    /// Validates if the transition to a new <see cref="SessionState"/> is valid.
    /// </summary>
    /// <param name="newSessionState">New <see cref="SessionState"/> to transition to.</param>
    /// <returns>
    /// <para><see langword="null"/> if <paramref name="newSessionState"/> is a valid <see cref="SessionState"/> for the current <see cref="SessionInfo"/> instance,</para>
    /// <para>or an exception that would be thrown if it was used in a call to <see cref="TransitionTo"/>.</para>
    /// </returns>
    /// <exception cref="InvalidOperationException">Transition not allowed from the current <see cref="SessionState"/>.</exception>
    public Exception? ValidateTransitionTo(SessionState newSessionState)
    {
        // A null argument is thrown at once, not returned like the other failures, so this method
        // can throw even though it reports through its result.
        Arguments.ThrowIfNull(newSessionState);

        switch (SessionState)
        {
            case SessionState.Connected:

                // From Connected, any new state is accepted, including Connected again. The one
                // exception is DisconnectRequested on a session whose SupportsDisconnectRequest is
                // false.
                if (newSessionState is SessionState.DisconnectRequested && !SupportsDisconnectRequest)
                {
                    return new ArgumentException("Session doesn't support disconnect requests", nameof(newSessionState));
                }
                break;

            // From DisconnectRequested, the session may return to Connected or take a newer
            // request.
            case SessionState.DisconnectRequested disconnectRequested:

                if (newSessionState is SessionState.Connected)
                {
                    break;
                }

                if (newSessionState is SessionState.DisconnectRequested newDisconnectRequested)
                {
                    // Only an older request is rejected; an equal instant passes. The comparison
                    // uses DateTimeOffset, so zones do not matter: 10:00+01:00 equals 09:00Z.
                    // Reason is not compared.
                    if (disconnectRequested.RequestedOn.DateTimeOffset > newDisconnectRequested.RequestedOn.DateTimeOffset)
                    {
                        return new ArgumentException("Requested-on timestamp must be newer", nameof(newSessionState));
                    }
                    break;
                }

                // Reached for any other SessionState subtype given as the new state.
                return new ArgumentException("Session must be in 'Connected' or 'DisconnectRequested' state", nameof(newSessionState));

            default:
                // An unrecognised current state throws rather than being returned, so callers of
                // ValidateTransitionTo must be ready for it.
                throw new InvalidOperationException($"Unexpected session state: {SessionState}");
        }

        // Null means the transition is allowed.
        return null;
    }

    #endregion
}
