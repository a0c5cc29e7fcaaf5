using Ixdalin.Foundation.Core;

namespace Ixdalin.Vms.WorkstationMonitoring.DomainModel.Objects;

public record VersionInfo
{
    #region Private Fields

    /// <summary>
    /// new Version() is 0.0 with Build and Revision -1, so "0.0" parses equal to it and is
    /// rejected, while "0.0.0" has Build 0 and is accepted.
    /// </summary>
    private static readonly Version EmptyVersion = new();
    
    /// <summary>
    /// The <em>original</em> version value for which this <see cref="VersionInfo"/> is valid.
    /// </summary>
    private readonly string _versionString;

    /// <summary>
    /// Information about the raw version (if available).
    /// </summary>
    private readonly Opt<Version> _versionRaw;

    #endregion

    #region Public Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="VersionInfo"/> class.
    /// </summary>
    public VersionInfo(string versionString, Version? versionRaw)
    {
        // Trimmability is checked before emptiness here, the reverse of the order in UserInfo.
        _versionString = Arguments.ThrowIfNullOrEmpty(Arguments.ThrowIfTrimmable(versionString), nameof(versionString));
        _versionRaw = versionRaw.Maybe().Map(version => Arguments.ThrowIf(version, IsVersionInvalid, nameof(versionRaw)));
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Gets or sets the version string.
    /// </summary>
    public string VersionString 
    { 
        get => _versionString;
        init => _versionString = Arguments.ThrowIfNullOrEmpty(Arguments.ThrowIfTrimmable(value), nameof(value));
    }

    public Opt<Version> VersionRaw 
    { 
        get => _versionRaw;
        // Revalidated so a with expression cannot bring in the empty version either; an empty Opt
        // stays empty.
        init => _versionRaw = value.Map(version => Arguments.ThrowIf(version, IsVersionInvalid, nameof(value)));
    }

    #endregion

    #region Class Methods

    /// <inheritdoc />
    public override string ToString() => VersionString;

    /// <summary>
    /// Version's == compares components, not references.
    /// </summary>
    private static bool IsVersionInvalid(Version version) => EmptyVersion == version;

    #endregion
}
