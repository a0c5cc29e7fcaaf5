/*
 * Holds a client's culture, its modules keyed by name, an optional main-module key and free-form
 * metadata, and validates them whenever they are set. The constructor and each init accessor run
 * the same static predicates, so a with-expression gets the same checks as construction. The
 * main-module key and the module dictionary are checked against each other: a key must name an
 * entry in the dictionary, and the dictionary must contain the current key.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixdalin.Foundation.Core;
using Ixdalin.Foundation.Core.Collections.Generic;

namespace Ixdalin.Vms.WorkstationMonitoring.DomainModel.Objects;

public record ClientInfo
{
    private readonly IReadOnlyDictionary<string, ModuleInfo> _moduleInfos;
    private readonly Opt<string> _keyOfMainModule;
    private readonly IReadOnlyDictionary<string, string> _metadata;

    public ClientInfo(
        CultureInfo? cultureInfo,
        IReadOnlyDictionary<string, ModuleInfo> moduleInfos,
        string? keyOfMainModule,
        IReadOnlyDictionary<string, string> metadata)
    {
        CultureInfo = cultureInfo.Maybe();
        // The entries and the main-module key are both checked here against the raw arguments; an
        // empty dictionary passes only when no key is given.
        _moduleInfos = moduleInfos.ThrowIfNull(nameof(moduleInfos))
            .ThrowIf(
                infos => IsModuleInfosInvalid(infos, keyOfMainModule.Maybe()),
                nameof(moduleInfos))
            .ToValueDictionary();
        // A null key becomes an empty Opt and skips the check, while a non-null key must be a key
        // of moduleInfos; for example, key "app" with modules {"app", "svc"} passes and key "x"
        // does not.
        _keyOfMainModule = keyOfMainModule.Maybe() //nullable string
            .Map(key =>
            {
                return key.ThrowIf(
                    k => IsKeyOfMainModuleInvalid(k, moduleInfos),
                    nameof(keyOfMainModule));
            });
        _metadata = metadata.ThrowIfNull(nameof(metadata))
            .ThrowIf(IsMetadataInvalid, nameof(metadata))
            .ToValueDictionary();
    }

    /// <summary>
    /// Gets the <see cref="CultureInfo" />.
    /// </summary>
    public Opt<CultureInfo> CultureInfo { get; init; }

    /// <summary>
    /// Gets or sets the key of the main module.
    /// </summary>
    public Opt<string> KeyOfMainModule
    {
        get => _keyOfMainModule;
        // The key is checked against the module dictionary held when this accessor runs. In a
        // with-expression, assignments run in written order, so whichever of ModuleInfos and
        // KeyOfMainModule is assigned first is checked against the other's previous value.
        init => _keyOfMainModule = value
            .Map(key =>
            {
                return key.ThrowIf(
                    k => IsKeyOfMainModuleInvalid(k, _moduleInfos),
                    nameof(value));
            });
    }

    /// <summary>
    /// Gets the dictionary of all modules and their information.
    /// </summary>
    public IReadOnlyDictionary<string, ModuleInfo> ModuleInfos
    {
        get => _moduleInfos;
        init => _moduleInfos = value.ThrowIfNull(nameof(value))
            .ThrowIf(infos => IsModuleInfosInvalid(infos, _keyOfMainModule), nameof(value))
            .ToValueDictionary();
    }

    /// <summary>
    /// Gets the metadata of the client (note that all entries are optional).
    /// </summary>
    public IReadOnlyDictionary<string, string> Metadata
    {
        get => _metadata;
        init => _metadata = value.ThrowIfNull(nameof(value))
            .ThrowIf(IsMetadataInvalid, nameof(value))
            .ToValueDictionary();
    }

    #region Helper Methods

    private static bool IsKeyOfMainModuleInvalid(string? keyOfMainModule,
        IReadOnlyDictionary<string, ModuleInfo> moduleInfos)
    {
        return keyOfMainModule is not null && !moduleInfos.ContainsKey(keyOfMainModule);
    }

    private static bool IsMetadataInvalid(IReadOnlyDictionary<string, string> metadata)
    {
        // An empty dictionary passes. A single entry with a null or empty key, a key for which
        // IsTrimmable holds, or a null value rejects the whole dictionary.
        return metadata.Any(entry => string.IsNullOrEmpty(entry.Key) || entry.Key.IsTrimmable() || entry.Value is null);
    }

    private static bool IsModuleInfosInvalid(IReadOnlyDictionary<string, ModuleInfo> moduleInfos,
        Opt<string> keyOfMainModule)
    {
        // Entry checks come first: any key for which IsNullOrTrimmable holds, or any null value,
        // makes the dictionary invalid. Only after that must the main-module key, if present, be
        // one of the keys.
        if (!moduleInfos.Any(entry => entry.Key.IsNullOrTrimmable() || entry.Value is null))
        {
            return keyOfMainModule.Match(key => !moduleInfos.ContainsKey(key), () => false);
        }

        return true;
    }

    #endregion
}
