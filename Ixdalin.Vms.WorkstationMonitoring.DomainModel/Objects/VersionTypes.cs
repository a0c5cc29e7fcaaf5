using System.Collections.Immutable;

namespace Ixdalin.Vms.WorkstationMonitoring.DomainModel.Objects;

public static class VersionTypes
{
    /// <summary>
    /// The constants are compile-time values, so using them above their declarations is fine. The
    /// set enumerates in sorted order under the default string comparer.
    /// </summary>
    public static readonly IReadOnlySet<string> WellKnown = ImmutableSortedSet.Create(FileVersion, ModuleVersion, ProductVersion);

    // Information about the file version.
    public const string FileVersion = nameof(FileVersion);

    // Information about the module version.
    public const string ModuleVersion = nameof(ModuleVersion);

    // Information about the product version.
    public const string ProductVersion = nameof(ProductVersion);
}
