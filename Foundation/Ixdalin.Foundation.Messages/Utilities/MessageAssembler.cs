using global::System;
using global::System.Globalization;
using Ixdalin.Foundation.Core;

namespace Ixdalin.Foundation.Messages
{
    /// <summary>The message form of a <see cref="ZonedDateTime" />: its round-trip ("o") text.</summary>
    public sealed record ZonedDateTimeMessage(string Value);
}

namespace Ixdalin.Foundation.Messages.Utilities
{
    /// <summary>Turns Foundation types into their message form and back.</summary>
    public static class MessageAssembler
    {
        public static ZonedDateTimeMessage ToMessage(this ZonedDateTime zonedDateTime)
            => new ZonedDateTimeMessage(zonedDateTime.DateTimeOffset.ToString("o", CultureInfo.InvariantCulture));

        public static ZonedDateTime ToNative(this ZonedDateTimeMessage message)
            => new ZonedDateTime(DateTimeOffset.ParseExact(message.Value, "o", CultureInfo.InvariantCulture, DateTimeStyles.None));

        public static string ToMessage(this CultureInfo cultureInfo) => cultureInfo.Name;

        /// <summary>Throws <see cref="CultureNotFoundException" /> for a name no culture has.</summary>
        public static CultureInfo ToNativeCultureInfo(this string cultureName) => CultureInfo.GetCultureInfo(cultureName, predefinedOnly: true);

        public static string ToMessage(this TimeZoneInfo timeZoneInfo) => timeZoneInfo.Id;

        /// <summary>Throws <see cref="TimeZoneNotFoundException" /> for an id no time zone has.</summary>
        public static TimeZoneInfo ToNativeTimeZoneInfo(this string timeZoneId) => TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
    }
}
