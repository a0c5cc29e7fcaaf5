/*
 * Decides whether a caller's claims allow a domain message. The token's audience must match the
 * workstation monitoring audience exactly, and the token must not be expired at the current UTC
 * time. The message type must then map to a boolean claim that is set to true. Only disconnect
 * commands and session group queries are mapped; every other message is refused.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Claims;

using Ixdalin.Foundation.Core.Security.Claims;
using Ixdalin.Foundation.Domain.Messages;
using Ixdalin.Foundation.Domain.Services;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Commands;
using Ixdalin.Vms.WorkstationMonitoring.DomainModel.Messages.Queries;

namespace Ixdalin.Vms.WorkstationMonitoring.Infrastructure.DomainModel.Services
{
    public class ClaimsPrincipalAuthorizationService : IAuthorizationService<ClaimsPrincipal>
    {
        public bool IsAuthorized(ClaimsPrincipal credentials, IDomainMessage message)
        {
            var audience = credentials.GetAudience();
            if (ClaimsConstants.WorkstationMonitoringAudienceName.Equals(audience, StringComparison.Ordinal) is false)
            {
                return false;
            }

            if (credentials.IsExpired(DateTimeOffset.UtcNow))
            {
                return false;
            }

            return message switch
            {
                RequestDisconnectSessions
                    => HasClaim(ClaimsConstants.DisconnectWorkstations),
                GetSessionGroups
                    => HasClaim(ClaimsConstants.ReadConnectedWorkstations),
                _
                    => false
            };

            // A claim that is missing or gives no boolean value counts as not granted.
            bool HasClaim(string claimType) => credentials.GetBoolValue(claimType) ?? false;
        }
    }
}
