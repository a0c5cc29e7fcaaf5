using System;
using System.Globalization;
using System.Linq;
using System.Net;
using Ixdalin.Foundation.Core;
using Ixdalin.Foundation.Messages.Utilities;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Objects;

using MessageTypes = Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages;

namespace Ixdalin.Vms.WorkstationMonitoring.DomainModel.Utilities;

public static class DomainObjectAssembler
{
    public static VersionInfo ToDomainVersionInfo(this MessageTypes.VersionInfo versionInfo)
    {
        return new VersionInfo(
            versionInfo.VersionString,
            versionInfo.VersionRaw.IsSome ? versionInfo.VersionRaw.ValueOrElseThrow() : null);
    }

    public static ModuleInfo ToDomainModuleInfo(this MessageTypes.ModuleInfo moduleInfo)
    {
        return new ModuleInfo(
            moduleInfo.Name,
            moduleInfo.DisplayName,
            moduleInfo.Description,
            moduleInfo.Type,
            moduleInfo.ProductName,
            moduleInfo.CompanyName,
            moduleInfo.VersionInfos.ToDictionary(
                entry => entry.Key,
                entry => entry.Value.ToDomainVersionInfo()));
    }

    public static ClientInfo ToDomainClientInfo(this MessageTypes.ClientInfo clientInfo)
    {
        return new ClientInfo(
            !string.IsNullOrEmpty(clientInfo.CultureInfo) ? LoadCultureInfo(clientInfo.CultureInfo) : null,
            clientInfo.ModuleInfos.ToDictionary(
                entry => entry.Key,
                entry => entry.Value.ToDomainModuleInfo()),
            clientInfo.KeyOfMainModule.IsSome ? clientInfo.KeyOfMainModule.ValueOrElseThrow() : null,
            clientInfo.Metadata);
    }

    public static UserInfo ToDomainUserInfo(this MessageTypes.UserInfo userInfo)
    {
        return new UserInfo(userInfo.Name, userInfo.UserId, userInfo.UserGroup);
    }

    public static SessionState ToDomainSessionState(this MessageTypes.SessionState sessionState)
    {
        // ReSharper disable once ConvertSwitchStatementToSwitchExpression
        switch (sessionState)
        {
            // Connected is matched by type only. A null state, or any subtype other than these
            // two, falls through to the default branch and throws.
            case MessageTypes.SessionState.Connected:
                return new SessionState.Connected();
            case MessageTypes.SessionState.DisconnectRequested state:
                // The request time is converted with ToNative, and the reason is copied unchanged.
                return new SessionState.DisconnectRequested(state.RequestedOn.ToNative(), state.Reason);
            default:
                throw new ArgumentOutOfRangeException(nameof(sessionState));
        }
    }

    public static WorkstationInfo ToDomainWorkstationInfo(this MessageTypes.WorkstationInfo workstationInfo)
    {
        return new WorkstationInfo(
            workstationInfo.ComputerName,
            workstationInfo.DisplayName,
            workstationInfo.DnsHostName,
            workstationInfo.DomainName,
            workstationInfo.IpAddresses.Select(IPAddress.Parse),
            !string.IsNullOrEmpty(workstationInfo.TimeZoneInfo)
                ? workstationInfo.TimeZoneInfo.ToNativeTimeZoneInfo()
                : null);
    }

    #region Helper Methods

    /// <summary>
    /// Only CultureNotFoundException is caught, so any other exception from ToNativeCultureInfo
    /// still reaches the caller.
    /// </summary>
    internal static CultureInfo? LoadCultureInfo(string cultureName)
    {
        try
        {
            return cultureName.ToNativeCultureInfo();
        }
        catch (CultureNotFoundException)
        {
            // No culture information can be loaded therefore we will ignore the problem and return just null
            return null;
        }
    }

    #endregion
}
