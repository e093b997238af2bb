/*
 * Converts between UTC and wall-clock time in a system time zone, given either as a TimeZoneInfo
 * or as an id looked up with FindSystemTimeZoneById. Also finds the earliest UTC instant at which
 * one wall-clock time occurs across several zones, and picks the zone with the largest or smallest
 * base UTC offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Commons.DateTimeUtils
{
    public static class TZ
    {
        public static DateTime UtcToLocalTime(DateTime i_utc, TimeZoneInfo i_tz)
        {
            // Re-wrapping the ticks as Unspecified means the input's Kind is ignored, since a
            // Local-kind value would make ConvertTimeFromUtc throw.
            return TimeZoneInfo.ConvertTimeFromUtc(
                new DateTime(i_utc.Ticks, DateTimeKind.Unspecified),
                i_tz);
        }

        public static DateTime UtcToLocalTime(DateTime i_utc, string i_tzId)
        {
            return UtcToLocalTime(i_utc, TimeZoneInfo.FindSystemTimeZoneById(i_tzId));
        }

        public static DateTime LocalTimeToUtc(this DateTime i_local, TimeZoneInfo i_tz)
        {
            // The ticks are read as wall-clock time in i_tz whatever Kind the input had. A time
            // inside a daylight-saving gap still throws ArgumentException.
            return TimeZoneInfo.ConvertTimeToUtc(
                new DateTime(i_local.Ticks, DateTimeKind.Unspecified), i_tz);
        }

        public static DateTime LocalTimeToUtc(this DateTime i_local, string i_tzId)
        {
            return LocalTimeToUtc(i_local, TimeZoneInfo.FindSystemTimeZoneById(i_tzId));
        }

        /// <summary>
        /// Zones further east reach a given wall-clock time first, so their UTC value is the
        /// smallest. For 09:00 local, UTC+2 gives 07:00 UTC and UTC-5 gives 14:00 UTC, so the
        /// result is 07:00 UTC. An unknown id throws TimeZoneNotFoundException here.
        /// </summary>
        public static DateTime? FirstOccurence(DateTime i_local, ICollection<string> i_timezones)
        {
            if (i_timezones == null || i_timezones.Count == 0)
            {
                return null;
            }

            DateTime firstTime = LocalTimeToUtc(i_local, i_timezones.ElementAt(0));
            foreach (var tz in i_timezones)
            {
                DateTime t = LocalTimeToUtc(i_local, tz);
                if (t < firstTime)
                {
                    firstTime = t;
                }
            }

            return firstTime;
        }

        public static DateTime? FirstOccurence(DateTime i_local, ICollection<TimeZoneInfo> i_timezones)
        {
            if (i_timezones == null || i_timezones.Count == 0)
            {
                return null;
            }

            DateTime firstTime = LocalTimeToUtc(i_local, i_timezones.ElementAt(0));
            foreach (var tz in i_timezones)
            {
                DateTime t = LocalTimeToUtc(i_local, tz);
                if (t < firstTime)
                {
                    firstTime = t;
                }
            }

            return firstTime;
        }

        public static TimeZoneInfo MaxOffsetTimezone(ICollection<string> i_timezones)
        {
            return MinMaxOffsetTimezone(i_timezones, true);
        }

        public static TimeZoneInfo MinOffsetTimezone(ICollection<string> i_timezones)
        {
            return MinMaxOffsetTimezone(i_timezones, false);
        }

        /// <summary>
        /// Ids that cannot be found are skipped. Only BaseUtcOffset is compared, so daylight saving
        /// is ignored. Because the comparison is strict, a tie keeps the zone that comes first in
        /// the collection.
        /// </summary>
        private static TimeZoneInfo MinMaxOffsetTimezone(ICollection<string> i_timezones, bool max)
        {
            if (i_timezones == null || i_timezones.Count == 0)
            {
                return null;
            }

            List<TimeZoneInfo> tzList = i_timezones.Aggregate(new List<TimeZoneInfo>(),
                (List<TimeZoneInfo> a, string tz) => {
                    try{
                        a.Add(TimeZoneInfo.FindSystemTimeZoneById(tz));
                    }catch{}
                    return a;
                });

            if (tzList.Count == 0)
            {
                return null;
            }

            TimeZoneInfo retVal = tzList[0];
            TimeSpan dt = retVal.BaseUtcOffset;
            for (int i = 1, c = tzList.Count; i < c; ++i)
            {
                TimeSpan t = tzList[i].BaseUtcOffset;
                if (max ? (dt < t) : (dt > t))
                {
                    dt = t;
                    retVal = tzList[i];
                }
            }

            return retVal;
        }
    }
}
