using System.Net;

using Ixdalin.Foundation.Core;
using Ixdalin.Foundation.Core.Collections.Generic;

namespace Ixdalin.Vms.WorkstationMonitoring.DomainModel.Objects;

/// <summary>
/// Information about the workstation, if the application runs on.
/// </summary>
public record WorkstationInfo
{
    #region Private Fields

    /// <summary>
    /// Gets NETBIOS name of the computer.
    /// </summary>
    private readonly string _computerName;

    /// <summary>
    /// Gets friendly name for the computer.
    /// </summary>
    /// <remarks>
    /// For friendly name please refer to:
    /// <para>https://docs.microsoft.com/en-us/windows/win32/api/iptypes/ns-iptypes-fixed_info_w2ksp1</para>
    /// <para>https://en.wikipedia.org/wiki/Link-local_Multicast_Name_Resolution </para>
    /// </remarks>
    private readonly string _displayName;

    /// <summary>
    /// Gets fully qualified DNS name of the computer.
    /// </summary>
    private readonly string _dnsHostName;

    /// <summary>
    /// Gets domain in which workstation participates.
    /// </summary>
    private readonly string _domainName;

    /// <summary>
    /// Gets the IP addresses of the workstation.
    /// </summary>
    private readonly IEnumerable<IPAddress> _ipAddresses;

    /// <summary>
    /// A missing time zone is held as an Opt, so callers must check for a value before use.
    /// </summary>
    private readonly Opt<TimeZoneInfo> _timeZoneInfo;

    #endregion

    #region Public Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="WorkstationInfo"/> class.
    /// </summary>
    /// <param name="computerName">NETBIOS name of the computer.</param>
    /// <param name="displayName">Friendly name for the computer.</param>
    /// <param name="dnsHostName">Fully qualified DNS name of the computer.</param>
    /// <param name="domainName">Domain in which workstation participates.</param>
    /// <param name="ipAddresses">The IP addresses of the workstation.</param>
    /// <param name="timeZoneInfo">Time zone information (e.g., GMT+1, EET etc.). It may be <see langword="null"/>.</param>
    /// <exception cref="ArgumentNullException"><paramref name="ipAddresses"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentException"><paramref name="ipAddresses"/> contains <see langword="null"/> elements.</exception>
    public WorkstationInfo(string? computerName, string? displayName, string? dnsHostName, string? domainName, IEnumerable<IPAddress> ipAddresses, TimeZoneInfo? timeZoneInfo)
    {
        // The properties have no init accessors, so these checks are the only way values get in,
        // and a with expression can only copy. The ?? fallback turns each absent name into an
        // empty string, which is also what Empty relies on.
        _computerName = Arguments.ThrowIfTrimmable(computerName) ?? string.Empty;
        _displayName = Arguments.ThrowIfTrimmable(displayName) ?? string.Empty;
        _dnsHostName = Arguments.ThrowIfTrimmable(dnsHostName) ?? string.Empty;
        _domainName = Arguments.ThrowIfTrimmable(domainName) ?? string.Empty;
        // Null and null-element checks run before the uniqueness check, so a duplicate is reported
        // only for a sequence that is otherwise valid. An empty sequence is allowed, as Empty
        // shows.
        _ipAddresses = Arguments.ThrowIfNotUnique(Arguments.ThrowIfNullOrContainsNull(ipAddresses), nameof(ipAddresses)).ToValueArray();
        // A null time zone becomes an empty Opt instead of being rejected.
        _timeZoneInfo = timeZoneInfo.Maybe();
    }
    #endregion

    #region Public Properties
    /// <summary>
    /// Gets NETBIOS name of the computer.
    /// </summary>
    public string ComputerName => _computerName;

    /// <summary>
    /// Gets friendly name for the computer.
    /// </summary>
    public string DisplayName => _displayName;

    /// <summary>
    /// Gets fully qualified DNS name of the computer.
    /// </summary>
    public string DnsHostName => _dnsHostName;

    /// <summary>
    /// Gets domain in which workstation participates.
    /// </summary>
    public string DomainName => _domainName;

    /// <summary>
    /// Gets the IP addresses of the workstation.
    /// </summary>
    public IEnumerable<IPAddress> IpAddresses => _ipAddresses;
    
    /// <summary>
    /// Gets time zone information (e.g., GMT+1, EET etc.).
    /// </summary>
    public Opt<TimeZoneInfo> TimeZoneInfo => _timeZoneInfo;
    #endregion

    #region Public Fields

    /// <summary>
    /// Gets the empty instance.
    /// </summary>
    /// <remarks>
    /// All string properties are empty strings. All collection properties are empty collections.
    /// 
    /// Hence, the instance can be used in scenarios, where <see langword="null"/> arguments are used...
    /// e.g. <see cref="WorkstationInfo"/> is used as parameter of some method. 
    /// </remarks>
    public static readonly WorkstationInfo Empty = new(
        null,
        null,
        null,
        null,
        Enumerable.Empty<IPAddress>(),
        null);


    #endregion
}
