/*
 * Converts DateTime values to and from a fixed, culture-independent UTC text form with seven
 * fractional digits and a literal Z.
 */
using System;
using System.Globalization;

namespace CaldeDor.Extensions
{
    public static class DateExtensions
    {
        private const string TimestampFormat = "yyyy-MM-dd'T'HH:mm:ss.fffffff'Z'";

        public static string ToTimestamp(this DateTime date)
        {
            // Local and Unspecified kinds are converted to UTC first, with Unspecified treated as
            // local time.
            return date.ToUniversalTime().ToString(TimestampFormat, CultureInfo.InvariantCulture);
        }

        public static bool TryParseTimestamp(string value, out DateTime date)
        {
            // Only text in this exact format parses, and the result has Kind Utc.
            return DateTime.TryParseExact(value, TimestampFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out date);
        }
    }
}
