using System;
using System.Collections.Generic;
using Selnevel.BRIDEMEX.MC.Commons.DateTimeUtils;
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.Node
{
    /// <summary>
    /// TimeFrequency
    /// </summary>
    public abstract class TimeFrequency
    {
        /// <summary>
        /// Type
        /// </summary>
        public abstract Frequency Frequency { get; }

        /// <summary>
        /// Requested Time of TimeFrequency
        /// </summary>
        public DateTime RequestedTime { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        protected TimeFrequency(DateTime requestedTime)
        {
            RequestedTime = requestedTime;
        }

        /// <summary>
        /// Make Time Periods
        /// </summary>
        public IEnumerable<DateTime> MakeTimePeriods()
        {
            // Yields period starts from LowerDate up to RequestedTime, newest first, time of day
            // dropped. Example: monthly for mid-June gives twelve month starts, June back to the
            // previous July.
            var beginDate = LowerDate();
            var incremental = GetIncrementFunction(); 
            var result = new List<DateTime>();
            var x = beginDate;
            // The bound includes RequestedTime, so a period starting exactly at that moment is
            // kept.
            while (x <= RequestedTime)
            {
                result.Add(x.Date);
                x = incremental(x);
            }

            // The list is built oldest first and then reversed, so callers get the latest period
            // first.
            result.Reverse();
            return result;
        }

        /// <summary>
        /// LowerDate
        /// </summary>
        public abstract DateTime LowerDate();

        /// <summary>
        /// Upper Date
        /// </summary>
        public abstract DateTime UpperDate();

        /// <summary>
        /// ToL10n
        /// </summary>
        /// <param name="dateTime">date time for converting</param>
        /// <returns>converted date text</returns>
        public abstract string ToL10n(DateTime dateTime);

        /// <summary>
        /// To increment function
        /// </summary>
        protected abstract Func<DateTime, DateTime> GetIncrementFunction();

        /// <summary>
        /// Total time in the time period
        /// </summary>
        public abstract TimeSpan GetTotalTimeInTimePeriod(DateTime thisTime);

        /// <summary>
        /// Create By
        /// </summary>
        public static TimeFrequency CreateBy(Frequency frequency, DateTime requestedTime)
        {
            // Any value other than Daily, Weekly or Monthly falls back to yearly periods.
            switch (frequency)
            {
                case Frequency.Daily: return new TimeFrequencyPerDay(requestedTime);
                case Frequency.Weekly: return new TimeFrequencyPerWeek(requestedTime);
                case Frequency.Monthly: return new TimeFrequencyPerMonth(requestedTime);
                default: return new TimeFrequencyPerYear(requestedTime);
            }
        }

        /// <summary>
        /// 根据时间段及设备ID来构建MonitorDateGroup实例
        /// </summary>
        /// <param name="receiveDate">接受信息的时间，格式(yyyy/MM/dd)</param>
        /// <param name="deviceId">设备ID</param>
        /// <returns>MonitorDateGroup对象</returns>
        public abstract DateGroupingKey CreateDateGroupingKey(DateTime receiveDate, Guid? deviceId = null);
    }

    /// <summary>
    /// Time Frequency Per Month
    /// </summary>
    public class TimeFrequencyPerMonth : TimeFrequency
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public TimeFrequencyPerMonth(DateTime requestedTime)
            : base(requestedTime)
        {
        }

        /// <summary>
        /// Type
        /// </summary>
        public override Frequency Frequency => Frequency.Monthly;

        /// <summary>
        /// 根据时间段及设备ID来构建MonitorDateGroup实例
        /// </summary>
        /// <param name="receiveDate">接受信息的时间，格式(yyyy/MM/dd)</param>
        /// <param name="deviceId">设备ID</param>
        /// <returns>MonitorDateGroup对象</returns>
        public override DateGroupingKey CreateDateGroupingKey(DateTime receiveDate, Guid? deviceId = null)
        {
            return new DateGroupingKey(deviceId, receiveDate.Date.Year, receiveDate.Date.Month);
        }

        /// <summary>
        /// LowerDate
        /// </summary>
        public override DateTime LowerDate()
        {
            // Twelve months in all: the requested month plus the eleven before it, each starting
            // on the 1st.
            return new DateTime(RequestedTime.Year, RequestedTime.Month, 1).AddMonths(-11);
        }

        /// <summary>
        /// Upper Date
        /// </summary>
        public override DateTime UpperDate()
        {
            // Exclusive end: the 1st of the month after the requested one.
            return new DateTime(RequestedTime.Year, RequestedTime.Month, 1).AddMonths(1);
        }

        /// <summary>
        /// ToL10n
        /// </summary>
        /// <param name="dateTime">date time for converting</param>
        /// <returns>converted date text</returns>
        public override string ToL10n(DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM");
        }

        /// <summary>
        /// To increment function
        /// </summary>
        protected override Func<DateTime, DateTime> GetIncrementFunction()
        {
            return x => x.AddMonths(1);
        }

        /// <summary>
        /// Total time in the time period
        /// </summary>
        public override TimeSpan GetTotalTimeInTimePeriod(DateTime thisTime)
        {
            // The length follows the calendar, 28 to 31 days, so February counts fewer hours than
            // March.
            var thisMonth = new DateTime(thisTime.Year, thisTime.Month, 1);
            return thisMonth.AddMonths(1) - thisMonth;
        }
    }

    /// <summary>
    /// Time Frequency Per Day
    /// </summary>
    public class TimeFrequencyPerDay : TimeFrequency
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public TimeFrequencyPerDay(DateTime requestedTime)
            : base(requestedTime)
        {
        }

        /// <summary>
        /// Type
        /// </summary>
        public override Frequency Frequency => Frequency.Daily;

        /// <summary>
        /// 根据时间段及设备ID来构建MonitorDateGroup实例
        /// </summary>
        /// <param name="receiveDate">接受信息的时间，格式(yyyy/MM/dd)</param>
        /// <param name="deviceId">设备ID</param>
        /// <returns>MonitorDateGroup对象</returns>
        public override DateGroupingKey CreateDateGroupingKey(DateTime receiveDate, Guid? deviceId = null)
        {
            return new DateGroupingKey(deviceId, receiveDate.Year, receiveDate.Month, receiveDate.Day);
        }

        /// <summary>
        /// LowerDate
        /// </summary>
        public override DateTime LowerDate()
        {
            // One month back plus a day. Example: requested 15 March gives 16 February, so the
            // range covers 16 Feb to 15 Mar.
            return RequestedTime.AddMonths(-1).AddDays(1).Date;
        }

        /// <summary>
        /// Upper Date
        /// </summary>
        public override DateTime UpperDate()
        {
            // Exclusive end at midnight after the requested day; any time of day is dropped.
            return new DateTime(RequestedTime.Year, RequestedTime.Month, RequestedTime.Day).AddDays(1);
        }

        /// <summary>
        /// ToL10n
        /// </summary>
        /// <param name="dateTime">date time for converting</param>
        /// <returns>converted date text</returns>
        public override string ToL10n(DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// To increment function
        /// </summary>
        protected override Func<DateTime, DateTime> GetIncrementFunction()
        {
            return x => x.AddDays(1);
        }

        /// <summary>
        /// Total time in the time period
        /// </summary>
        public override TimeSpan GetTotalTimeInTimePeriod(DateTime thisTime)
        {
            return TimeSpan.FromDays(1);
        }
    } 

    /// <summary>
    /// Time Frequency Per Year
    /// </summary>
    public class TimeFrequencyPerYear : TimeFrequency
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public TimeFrequencyPerYear(DateTime requestedTime)
            : base(requestedTime)
        {
        }

        /// <summary>
        /// Type
        /// </summary>
        public override Frequency Frequency => Frequency.Yearly;

        /// <summary>
        /// 根据时间段及设备ID来构建MonitorDateGroup实例
        /// </summary>
        /// <param name="receiveDate">接受信息的时间，格式(yyyy/MM/dd)</param>
        /// <param name="deviceId">设备ID</param>
        /// <returns>MonitorDateGroup对象</returns>
        public override DateGroupingKey CreateDateGroupingKey(DateTime receiveDate, Guid? deviceId = null)
        {
            return new DateGroupingKey(deviceId, receiveDate.Date.Year);
        }

        /// <summary>
        /// LowerDate
        /// </summary>
        public override DateTime LowerDate()
        {
            // Five years: the requested year and the four before it, each starting on 1 January.
            return new DateTime(RequestedTime.Year, 1, 1).AddYears(-4);
        }

        /// <summary>
        /// Upper Date
        /// </summary>
        public override DateTime UpperDate()
        {
            // Exclusive end on 1 January of the next year.
            return new DateTime(RequestedTime.Year + 1, 1, 1);
        }

        /// <summary>
        /// ToL10n
        /// </summary>
        /// <param name="dateTime">date time for converting</param>
        /// <returns>converted date text</returns>
        public override string ToL10n(DateTime dateTime)
        {
            return dateTime.ToStringToShortDate(true, false, false);
        }

        /// <summary>
        /// To increment function
        /// </summary>
        protected override Func<DateTime, DateTime> GetIncrementFunction()
        {
            return x => x.AddYears(1);
        }

        /// <summary>
        /// Total time in the time period
        /// </summary>
        public override TimeSpan GetTotalTimeInTimePeriod(DateTime thisTime)
        {
            var thisYear = new DateTime(thisTime.Year, 1, 1);
            // 366 days in a leap year, 365 otherwise.
            return thisYear.AddYears(1) - thisYear;
        }
    }

    /// <summary>
    /// Time Frequency Per Week
    /// </summary>
    public class TimeFrequencyPerWeek : TimeFrequency
    {
        /// <summary>
        /// Weeks that LowerDate goes back.
        /// </summary>
        private const int NumberOfWeeks = 25;

        /// <summary>
        /// Constructor
        /// </summary>
        public TimeFrequencyPerWeek(DateTime requestedTime)
            : base(requestedTime)
        {
        }

        /// <summary>
        /// Type
        /// </summary>
        public override Frequency Frequency => Frequency.Weekly;

        /// <summary>
        /// 根据时间段及设备ID来构建MonitorDateGroup实例
        /// </summary>
        /// <param name="receiveDate">接受信息的时间，格式(yyyy/MM/dd)</param>
        /// <param name="deviceId">设备ID</param>
        /// <returns>MonitorDateGroup对象</returns>
        public override DateGroupingKey CreateDateGroupingKey(DateTime receiveDate, Guid? deviceId = null)
        {
            // Weeks are counted in whole 7-day blocks from LowerDate, so keys line up with the
            // starts MakeTimePeriods yields. A date before LowerDate has negative days, and since
            // integer division rounds towards zero it falls into the first block.
            var lowerDate = LowerDate();
            int days = (receiveDate - lowerDate.Date).Days;
            int j = days / 7;
            var keyDateTime = lowerDate.AddDays(j * 7);
            return new DateGroupingKey(deviceId, keyDateTime.Year, keyDateTime.Month, keyDateTime.Day);
        }

        /// <summary>
        /// LowerDate
        /// </summary>
        public override DateTime LowerDate()
        {
            // The week boundary follows the current thread's culture, so the same data can be
            // grouped differently under other cultures.
            var firstDayOfWeek = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            return RequestedTime.NextDayOf(firstDayOfWeek).AddDays(-NumberOfWeeks * 7);
        }

        /// <summary>
        /// Upper Date
        /// </summary>
        public override DateTime UpperDate()
        {
            var firstDayOfWeek = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            return RequestedTime.NextDayOf(firstDayOfWeek);
        }

        /// <summary>
        /// ToL10n
        /// </summary>
        /// <param name="dateTime">date time for converting</param>
        /// <returns>converted date text</returns>
        public override string ToL10n(DateTime dateTime)
        {
            var firstDayOfWeek = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            // Labels the week by its start, seven days before the next first day of the week from
            // the given date.
            var startDay = dateTime.NextDayOf(firstDayOfWeek).AddDays(-7);
            return startDay.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// To increment function
        /// </summary>
        protected override Func<DateTime, DateTime> GetIncrementFunction()
        {
            return x => x.AddDays(7);
        }

        /// <summary>
        /// Total time in the time period
        /// </summary>
        public override TimeSpan GetTotalTimeInTimePeriod(DateTime thisTime)
        {
            return TimeSpan.FromDays(7);
        }
    }
}
