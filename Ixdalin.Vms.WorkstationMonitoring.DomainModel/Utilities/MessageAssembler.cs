/*
 * Converts domain objects back into message types for sending, descending from session groups
 * through sessions to each session's client, user, workstation and state. Optional domain values
 * are flattened, so an absent culture or time zone becomes an empty string, which
 * DomainObjectAssembler reads back as absent. Nested collections are rebuilt with ToDictionary or
 * ToArray, so the messages are given new collections rather than the domain ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdalin.Foundation.Core;
using Ixdalin.Foundation.Domain.Object;
using Ixdalin.Foundation.Messages.Utilities;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Objects;

using MessageTypes = Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages;

namespace Ixdalin.Vms.WorkstationMonitoring.DomainModel.Utilities;

/// <summary>
/// Extension methods that turn domain objects back into message types, mirroring
/// DomainObjectAssembler field for field.
/// </summary>
public static class MessageAssembler
{
    public static MessageTypes.SessionState ToMessageSessionState(this SessionState sessionState)
    {
        switch (sessionState)
        {
            // A null state, or any subtype other than these two, reaches the default branch and
            // throws ArgumentOutOfRangeException.
            case SessionState.Connected:
                return new MessageTypes.SessionState.Connected();
            case SessionState.DisconnectRequested state:
                return new MessageTypes.SessionState.DisconnectRequested(state.RequestedOn.ToMessage(), state.Reason);
            default:
                throw new ArgumentOutOfRangeException(nameof(sessionState));
        }
    }

    public static IReadOnlyDictionary<Guid, MessageTypes.SessionGroupInfo> ToMessageSessionGroupInfos(
        this IEnumerable<SessionGroup> sessionGroups)
    {
        // Groups are keyed by Id. ToDictionary throws ArgumentException if two groups share an Id,
        // which fails the whole conversion.
        return sessionGroups.ToDictionary(sg => sg.Id, ToMessageSessionGroupInfo);
    }

    public static MessageTypes.SessionGroupInfo ToMessageSessionGroupInfo(this SessionGroup sessionGroup)
    {
        // Each session is keyed by its Id and converted together with its state; a repeated
        // session Id throws in the same way.
        return new MessageTypes.SessionGroupInfo(
            sessionGroup.Sessions.ToDictionary(s => s.Id, s => ToMessageSessionInfoWithState(s.SessionInfo)));
    }

    /// <summary>
    /// This differs from ToMessageSessionInfo only by appending the converted session state, and it
    /// is the form SessionGroupInfo stores.
    /// </summary>
    public static MessageTypes.SessionInfoWithState ToMessageSessionInfoWithState(this SessionInfo sessionInfo)
    {
        return new MessageTypes.SessionInfoWithState(
            sessionInfo.StartedOn.ToMessage(),
            ToMessageClientInfo(sessionInfo.ClientInfo),
            ToMessageUserInfo(sessionInfo.UserInfo),
            ToMessageWorkstationInfo(sessionInfo.WorkstationInfo),
            sessionInfo.SupportsDisconnectRequest,
            ToMessageSessionState(sessionInfo.SessionState));
    }

    public static MessageTypes.SessionInfo ToMessageSessionInfo(this SessionInfo sessionInfo)
    {
        return new MessageTypes.SessionInfo(
            sessionInfo.StartedOn.ToMessage(),
            ToMessageClientInfo(sessionInfo.ClientInfo),
            ToMessageUserInfo(sessionInfo.UserInfo),
            ToMessageWorkstationInfo(sessionInfo.WorkstationInfo),
            sessionInfo.SupportsDisconnectRequest);
    }

    public static MessageTypes.VersionInfo ToMessageVersionInfo(this VersionInfo versionInfo)
    {
        // VersionRaw is passed through as held, with no conversion.
        return new MessageTypes.VersionInfo(versionInfo.VersionString, versionInfo.VersionRaw);
    }

    public static MessageTypes.ModuleInfo ToMessageModuleInfo(this ModuleInfo moduleInfo)
    {
        return new MessageTypes.ModuleInfo(
            moduleInfo.Name,
            moduleInfo.DisplayName,
            moduleInfo.Description,
            moduleInfo.Type,
            moduleInfo.ProductName,
            moduleInfo.CompanyName,
            moduleInfo.VersionInfos.ToDictionary(
                entry => entry.Key,
                entry => ToMessageVersionInfo(entry.Value)));
    }

    public static MessageTypes.ClientInfo ToMessageClientInfo(this ClientInfo clientInfo)
    {
        return new MessageTypes.ClientInfo(
            clientInfo.CultureInfo.Map(Ixdalin.Foundation.Messages.Utilities.MessageAssembler.ToMessage).ValueOrElse(String.Empty),
            clientInfo.ModuleInfos.ToDictionary(
                entry => entry.Key,
                entry => ToMessageModuleInfo(entry.Value)),
            clientInfo.KeyOfMainModule,
            clientInfo.Metadata.ToDictionary(entry => entry.Key, entry => entry.Value));
    }

    public static MessageTypes.UserInfo ToMessageUserInfo(this UserInfo userInfo)
    {
        return new MessageTypes.UserInfo(userInfo.Name, userInfo.UserId, userInfo.UserGroup);
    }

    public static MessageTypes.WorkstationInfo ToMessageWorkstationInfo(this WorkstationInfo workstationInfo)
    {
        return new MessageTypes.WorkstationInfo(
            workstationInfo.ComputerName,
            workstationInfo.DisplayName,
            workstationInfo.DnsHostName,
            workstationInfo.DomainName,
            workstationInfo.IpAddresses.Select(ipAddress => ipAddress.ToString()).ToArray(),
            workstationInfo.TimeZoneInfo.Map(tzi => tzi.ToMessage()).ValueOrElse(string.Empty));
    }
}
