/*
 * Names the two well-known module type strings and keeps them in an immutable sorted set for
 * membership checks.
 */
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Ixdalin.Vms.WorkstationMonitoring.DomainModel.Objects {
    public static class ModuleTypes {
        public const string Executable = "Executable";
        public const string Library = "Library";

        public static readonly IReadOnlySet<string> WellKnown = ImmutableSortedSet.Create(new [] { Executable, Library });
    }
}
