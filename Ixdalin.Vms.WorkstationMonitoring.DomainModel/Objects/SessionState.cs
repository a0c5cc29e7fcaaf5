using Ixdalin.Foundation.Core;

namespace Ixdalin.Vms.WorkstationMonitoring.DomainModel.Objects;

/// <summary>
/// SessionInfo handles only these two derived states; any other current state makes its validation
/// throw.
/// </summary>
public abstract record SessionState
{
    #region Nested Classes

    /// <summary>
    /// Session is currently connected (and active).
    /// </summary>
    public record Connected : SessionState;

    public record DisconnectRequested(ZonedDateTime RequestedOn, string Reason) : SessionState;

    #endregion
}
