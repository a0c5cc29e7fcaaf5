/*
 * Describes an installable prerequisite that is loaded through XML serialization. It holds the
 * command to run (Path and Arguments) and lookups that tell whether the prerequisite is already
 * present. IsInstalled needs every lookup to be satisfied, and a lookup is satisfied when its
 * registry check or its filesystem check passes.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace Setup
{
    public class Prerequisite
    {
        [ApplicationScopedSetting]
        [System.Xml.Serialization.XmlAttribute]
        [SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public string Path { get; set; }

        [ApplicationScopedSetting]
        [System.Xml.Serialization.XmlAttribute]
        [SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public string Arguments { get; set; }

        public List<Lookup> Lookups { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsInstalled
        {
            get
            {
                // Returns true for an empty list, because All over no elements succeeds.
                return Lookups.All(l => l.IsSatisfied);
            }
        }

        [DebuggerDisplay("REG: {RegistryKey}  /  FS: {Filesystem}")]
        public class Lookup
        {
            [System.Xml.Serialization.XmlAttribute]
            public string RegistryKey { get; set; }

            [System.Xml.Serialization.XmlAttribute]
            public string RegistryValue { get; set; }

            [System.Xml.Serialization.XmlAttribute]
            public string RegistryData { get; set; }

            [System.Xml.Serialization.XmlAttribute]
            public string Filesystem { get; set; }

            [System.Xml.Serialization.XmlAttribute]
            public string FilesystemFileVersion { get; set; }

            [System.Xml.Serialization.XmlIgnore]
            public bool IsSatisfied
            {
                get
                {
                    // Null marks a check that is not configured, and GetValueOrDefault turns it
                    // into false, so a lookup with neither a key nor a path is never satisfied.
                    bool? registryResult = null;
                    bool? fileSystemResult = null;

                    if (!string.IsNullOrEmpty(RegistryKey))
                    {
                        registryResult = RegistryLookup();
                    }

                    if (!string.IsNullOrEmpty(Filesystem))
                    {
                        fileSystemResult = FileSystemLookup();
                    }

                    return registryResult.GetValueOrDefault() || fileSystemResult.GetValueOrDefault();
                }
            }

            bool RegistryLookup()
            {
                // Registry.GetValue returns null when the key is missing and returns the given
                // default when the value is missing. Passing this instance as the default lets the
                // next check tell a missing value apart from real data.
                var data = Registry.GetValue(RegistryKey, RegistryValue, this);
                if (data == null)
                {
                    return false;
                }

                if (ReferenceEquals(this, data) && !string.IsNullOrEmpty(RegistryValue))
                {
                    return false;
                }

                // Compares the text form with case-sensitive, culture-sensitive rules; for
                // example, a DWORD of 1 prints as "1" and matches RegistryData "1".
                if (string.Compare(data.ToString(), RegistryData) != 0)
                {
                    return false;
                }

                return true;
            }

            bool FileSystemLookup()
            {
                FileInfo fi = new FileInfo(Environment.ExpandEnvironmentVariables(Filesystem));

                // A path that ends in a separator has an empty file name, so when no version is
                // required only the folder's existence is checked.
                if (string.IsNullOrEmpty(fi.Name) && string.IsNullOrEmpty(FilesystemFileVersion))
                {
                    return fi.Directory.Exists;
                }

                if (!fi.Exists)
                {
                    return false;
                }

                return (string.IsNullOrEmpty(FilesystemFileVersion))
                    || (string.Compare(FileVersionInfo.GetVersionInfo(fi.FullName).FileVersion, FilesystemFileVersion) == 0);
            }
        }

        public override string ToString()
        {
            // Puts quotes around the path and appends the arguments without quotes.
            return string.Format(@"""{0}"" {1}", Path, Arguments);
        }
    }
}
