using Ixdalin.Foundation.Core;

namespace Ixdalin.Vms.WorkstationMonitoring.DomainModel.Objects;

/// <summary>
/// Information about the user, who is logged in to the application.
/// </summary>
public record UserInfo
{
    #region Properties

    /// <summary>
    /// Gets information about a user, which has no information.
    /// </summary>
    /// <remarks>The properties are set to <c>"n/a"</c> strings.</remarks>
    public static readonly UserInfo None = new(
        "n/a",
        "n/a",
        "n/a");
    #endregion

    #region Private Fields

    /// <summary>
    /// Gets operating system defined name for user (if available).
    /// </summary>
    private readonly string _name;

    /// <summary>
    /// Gets authentication ID.
    /// </summary>
    private readonly string _userId;

    /// <summary>
    /// Gets operating system defined user group for this user (if available).
    /// </summary>
    private readonly string _userGroup;

    #endregion

    #region Public Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="UserInfo"/> class.
    /// </summary>
    /// <param name="name">
    ///     <para>Operating system defined name for user (if available).</para>
    ///     <para>It may be <see langword="null"/>.</para>
    /// </param>
    /// <param name="userId">Authentication ID (if available). Must not be <see langword="null"/>.</param>
    /// <param name="userGroup">
    ///     <para>Operating system defined user group for this user (if available).</para>
    ///     <para>It may also be <see langword="null"/>.</para>
    /// </param>
    /// <exception cref="ArgumentNullException"><paramref name="userId"/> <see langword="null"/>.</exception>
    public UserInfo(string? name, string? userId, string? userGroup)
    {
        // The ?? fallback keeps Name and UserGroup non-null; UserId has no fallback and must carry
        // a value.
        _name = Arguments.ThrowIfTrimmable(name) ?? string.Empty;
        // Null or empty is checked first, then trimmability. The parameter name is passed
        // explicitly because the argument here is a nested call, not the parameter itself.
        _userId = Arguments.ThrowIfNullOrTrimmable(Arguments.ThrowIfNullOrEmpty(userId), nameof(userId));
        _userGroup = Arguments.ThrowIfTrimmable(userGroup) ?? string.Empty;
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Record equality compares the stored fields, so instances built with a null name and with an
    /// empty name are equal.
    /// </summary>
    public string Name => _name;

    public string UserId => _userId;

    public string UserGroup => _userGroup;

    #endregion
}
