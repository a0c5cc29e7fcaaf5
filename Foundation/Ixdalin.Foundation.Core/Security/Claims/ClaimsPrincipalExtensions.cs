using System;
using System.Security.Claims;

namespace Ixdalin.Foundation.Core.Security.Claims
{
    /// <summary>Reads the JWT claims as the token handler hands them on, under their raw names.</summary>
    public static class ClaimsPrincipalExtensions
    {
        public const string AudienceClaimType = "aud";
        public const string ExpirationClaimType = "exp";

        public static string? GetAudience(this ClaimsPrincipal principal)
            => principal.FindFirst(AudienceClaimType)?.Value;

        /// <summary>True when the expiry (Unix seconds) is at or before <paramref name="now" />, or missing or unreadable.</summary>
        public static bool IsExpired(this ClaimsPrincipal principal, DateTimeOffset now)
            => !long.TryParse(principal.FindFirst(ExpirationClaimType)?.Value, out var seconds) ||
               DateTimeOffset.FromUnixTimeSeconds(seconds) <= now;

        public static bool? GetBoolValue(this ClaimsPrincipal principal, string claimType)
            => bool.TryParse(principal.FindFirst(claimType)?.Value, out var value) ? value : null;
    }
}
