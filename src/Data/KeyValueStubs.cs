/*
 * Pairs of converters between typed values and strings: each In delegate turns a value into text
 * and each Out delegate parses that text back. Numbers and dates use the invariant culture, so the
 * text reads the same whatever culture the machine runs under.
 */
namespace SELVEREN.Common.Data
{
    using System;
    using System.Globalization;

    public static class KeyValueStubs
    {
        public static readonly Func<string, string> StringIn = value => value;
        public static readonly Func<string, string> StringOut = value => value;
        public static readonly Func<int, string> IntIn = value => value.ToString(CultureInfo.InvariantCulture);
        /// <summary>
        /// Null becomes an empty string, which NullableIntOut reads back as null; IntOut instead
        /// turns empty or null text into 0, so a stored null comes back as 0.
        /// </summary>
        public static readonly Func<int?, string> NullableIntIn = value => value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;
        public static readonly Func<string, int> IntOut = value => string.IsNullOrEmpty(value) ? 0 : int.Parse(value, CultureInfo.InvariantCulture);
        public static readonly Func<string, int?> NullableIntOut = value => string.IsNullOrEmpty(value) ? (int?)null : int.Parse(value, CultureInfo.InvariantCulture);
        public static readonly Func<double, string> DoubleIn = value => value.ToString(CultureInfo.InvariantCulture);
        public static readonly Func<double?, string> NullableDoubleIn = value => value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;
        public static readonly Func<string, double> DoubleOut = value => string.IsNullOrEmpty(value) ? 0 : double.Parse(value, CultureInfo.InvariantCulture);
        public static readonly Func<string, double?> NullableDoubleOut = value => string.IsNullOrEmpty(value) ? (double?)null : double.Parse(value, CultureInfo.InvariantCulture);
        /// <summary>
        /// Converted to UTC before the round-trip "o" format is applied; DateTimeOut has no empty
        /// check, so null or empty text throws instead of giving a default.
        /// </summary>
        public static readonly Func<DateTime, string> DateTimeIn = value => value.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
        public static readonly Func<string, DateTime> DateTimeOut = value => DateTime.ParseExact(value, "o", CultureInfo.InvariantCulture);
        /// <summary>
        /// TimeSpan text takes no culture argument: ToString gives the constant form such as
        /// 01:30:00, which TimeSpan.Parse reads back; empty text maps to zero or null.
        /// </summary>
        public static readonly Func<TimeSpan, string> TimeSpanIn = value => value.ToString();
        public static readonly Func<TimeSpan?, string> NullableTimeSpanIn = value => value.HasValue ? value.Value.ToString() : string.Empty;
        public static readonly Func<string, TimeSpan> TimeSpanOut = value => string.IsNullOrEmpty(value) ? TimeSpan.Zero : TimeSpan.Parse(value);
        public static readonly Func<string, TimeSpan?> NullableTimeSpanOut = value => string.IsNullOrEmpty(value) ? (TimeSpan?)null : TimeSpan.Parse(value);
    }
}
