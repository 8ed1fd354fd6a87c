using System;

namespace Util
{
    public static class Time
    {
        /// <summary>
        /// A time stored as microseconds since 1970-01-01 UTC, as Firefox stores it.
        /// </summary>
        public static DateTime FromFirefoxTime(long microseconds)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddTicks(microseconds * 10);
        }
    }
}
