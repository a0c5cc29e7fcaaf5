/*
 * Immutable description of a module: a required name, optional descriptive strings and a map of
 * version entries keyed by string. Both the constructor and the init setters validate their input,
 * so copies made with `with` follow the same rules as new instances. There is one difference: the
 * constructor turns a null optional string into string.Empty, while the init setters throw on
 * null. The version map must be non-null, and IsVersionInfosInvalid must pass before the map is
 * stored through ToValueDictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdalin.Foundation.Core;
using Ixdalin.Foundation.Core.Collections.Generic;

namespace Ixdalin.Vms.WorkstationMonitoring.DomainModel.Objects {
    public record ModuleInfo {
        private readonly string _name;
        private readonly string _displayName;
        private readonly string _description;
        private readonly string _type;
        private readonly string _productName;
        private readonly string _companyName;
        private readonly IReadOnlyDictionary<string, VersionInfo> _versionInfos;

        public ModuleInfo(string name, string displayName, string description, string type, string productName, string companyName, IReadOnlyDictionary<string, VersionInfo> versionInfos) {
            // Name is the only required string. ThrowIfNullOrEmpty runs after the trimmable check,
            // so a null or empty name throws.
            _name = name.ThrowIfTrimmable(nameof(name)).ThrowIfNullOrEmpty(nameof(name));
            // If the check gives back null, ?? stores string.Empty, so these getters do not return
            // null for a constructor-built instance.
            _displayName = displayName.ThrowIfTrimmable(nameof(displayName)) ?? string.Empty;
            _description = description.ThrowIfTrimmable(nameof(description)) ?? string.Empty;
            _type = type.ThrowIfTrimmable(nameof(type)) ?? string.Empty;
            _productName = productName.ThrowIfTrimmable(nameof(productName)) ?? string.Empty;
            _companyName = companyName.ThrowIfTrimmable(nameof(companyName)) ?? string.Empty;
            // The null check runs before IsVersionInfosInvalid, because that predicate enumerates
            // the dictionary.
            _versionInfos = versionInfos.ThrowIfNull(nameof(versionInfos)).ThrowIf(IsVersionInfosInvalid, nameof(versionInfos)).ToValueDictionary();
        }

        public string CompanyName {
            get => _companyName;
            // Unlike the constructor, an init assignment of null throws here instead of falling
            // back to string.Empty.
            init => _companyName = value.ThrowIfNullOrTrimmable(nameof(value));
        }

        public string Description {
            get => _description;
            init => _description = value.ThrowIfNullOrTrimmable(nameof(value));
        }

        public string DisplayName {
            get => _displayName;
            init => _displayName = value.ThrowIfNullOrTrimmable(nameof(value));
        }

        public string Name {
            get => _name;
            init => _name = value.ThrowIfTrimmable(nameof(value)).ThrowIfNullOrEmpty(nameof(value));
        }

        public string ProductName {
            get => _productName;
            init => _productName = value.ThrowIfNullOrTrimmable(nameof(value));
        }

        public string Type {
            get => _type;
            init => _type = value.ThrowIfNullOrTrimmable(nameof(value));
        }

        public IReadOnlyDictionary<string, VersionInfo> VersionInfos {
            get => _versionInfos;
            init => _versionInfos = value.ThrowIfNull(nameof(value)).ThrowIf(IsVersionInfosInvalid, nameof(value)).ToValueDictionary();
        }

        /// <summary>
        /// Returns true if any key is null, empty or trimmable, or if any value is null. An empty
        /// dictionary passes. For example, a map with key "" fails, and so does a map with key "x"
        /// mapped to null.
        /// </summary>
        private static bool IsVersionInfosInvalid(IReadOnlyDictionary<string, VersionInfo> versionInfos) {
            return versionInfos.Any(entry => string.IsNullOrEmpty(entry.Key) || entry.Key.IsTrimmable()) ||
                versionInfos.Any(entry => entry.Value == null);
        }
    }
}
