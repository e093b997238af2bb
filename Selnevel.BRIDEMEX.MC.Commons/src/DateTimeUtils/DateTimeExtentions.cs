/*
 * Extension methods that return a copy of a DateTime with one part replaced or cleared, find the
 * next given weekday, and format a short date with year, month or day left out. The With and Clear
 * methods rebuild the value through the DateTime constructor. As a result, Kind becomes
 * Unspecified and ticks below one millisecond are lost. A date that cannot exist, such as
 * WithDay(31) on an April date, throws ArgumentOutOfRangeException.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Selnevel.BRIDEMEX.MC.Commons.DateTimeUtils
{
    public static class DateTimeExtentions
    {
        public static DateTime WithYear(this DateTime src, int year)
        {
            return new DateTime(year, src.Month, src.Day, src.Hour, src.Minute, src.Second, src.Millisecond);
        }

        public static DateTime WithMonth(this DateTime src, int month)
        {
            return new DateTime(src.Year, month, src.Day, src.Hour, src.Minute, src.Second, src.Millisecond);
        }

        public static DateTime WithDay(this DateTime src, int day)
        {
            return new DateTime(src.Year, src.Month, day, src.Hour, src.Minute, src.Second, src.Millisecond);
        }

        public static DateTime WithHour(this DateTime src, int hour)
        {
            return new DateTime(src.Year, src.Month, src.Day, hour, src.Minute, src.Second, src.Millisecond);
        }

        public static DateTime WithMinute(this DateTime src, int minute)
        {
            return new DateTime(src.Year, src.Month, src.Day, src.Hour, minute, src.Second, src.Millisecond);
        }

        public static DateTime WithSecond(this DateTime src, int second)
        {
            return new DateTime(src.Year, src.Month, src.Day, src.Hour, src.Minute, second, src.Millisecond);
        }

        public static DateTime ClearSecond(this DateTime src)
        {
            return new DateTime(src.Year, src.Month, src.Day, src.Hour, src.Minute, 0, 0);
        }

        public static DateTime ClearMillisecond(this DateTime src)
        {
            return new DateTime(src.Year, src.Month, src.Day, src.Hour, src.Minute, src.Second, 0);
        }

        public static DateTime NextDayOf(this DateTime from, DayOfWeek dayOfWeek)
        {
            // Subtracts the weekdays as enum numbers, Sunday 0 to Saturday 6. The result always
            // lies 1 to 7 days ahead, so asking for the current weekday gives next week's. From
            // Wednesday (3) to Monday (1): -2 + 7 = 5 days. The time of day is dropped.
            int days = dayOfWeek - from.DayOfWeek;
            if (days <= 0)
                days += 7;
            return from.AddDays(days).Date;
        }

        /// <summary>
        /// Removes the pattern letters of each omitted part from the culture's short date pattern,
        /// then tidies the separators. With en-US "M/d/yyyy" and y false, "M/d/" becomes "M/d".
        /// </summary>
        public static string ToStringToShortDate(this DateTime t,
                                               bool y, bool m, bool d,
                                               CultureInfo ci)
        {
            String datePattern = ci.DateTimeFormat.ShortDatePattern;
            String splitter = ci.DateTimeFormat.DateSeparator;
            if (!y)
            {
                datePattern = Regex.Replace(datePattern, "[yY]", String.Empty);
            }

            if (!m)
            {
                datePattern = Regex.Replace(datePattern, "[mM]", String.Empty);
            }

            if (!d)
            {
                datePattern = Regex.Replace(datePattern, "[dD]", String.Empty);
            }

            // Removing a middle part leaves two separators side by side, for example "M//yyyy"
            // when d is false, and this joins them into one.
            datePattern = datePattern.Replace(splitter + splitter, splitter);
            if (datePattern.StartsWith(splitter))
            {
                datePattern = datePattern.Substring(splitter.Length);
            }

            if (datePattern.EndsWith(splitter))
            {
                datePattern = datePattern.Substring(0, datePattern.Length - splitter.Length);
            }

            // The trailing space, trimmed afterwards, stops a one-letter pattern such as "d" from
            // being read as a standard format specifier.
            return t.ToString(datePattern + " ").Trim();
        }

        public static string ToStringToShortDate(this DateTime t,
                                               bool y, bool m, bool d)
        {
            return ToStringToShortDate(t, y, m, d, CultureInfo.CurrentCulture);
        }
    }
}
