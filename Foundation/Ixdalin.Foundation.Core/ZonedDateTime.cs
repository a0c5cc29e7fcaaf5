using System;

namespace Ixdalin.Foundation.Core
{
    /// <summary>A point in time with the offset it was recorded in.</summary>
    public sealed record ZonedDateTime
    {
        public ZonedDateTime(DateTimeOffset dateTimeOffset)
        {
            DateTimeOffset = dateTimeOffset;
        }

        public DateTimeOffset DateTimeOffset { get; }

        public override string ToString() => DateTimeOffset.ToString("o");
    }
}
