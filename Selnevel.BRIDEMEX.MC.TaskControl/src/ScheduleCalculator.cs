/*
 * Computes the next run time of a task schedule in UTC from a new copy of its recurrence rule, its
 * start date and its time zone. The constructor fills empty months, days, hours and minutes from
 * the start date (SetDefaults), so later steps can take ElementAt(0) from those lists as the first
 * value of a period; the lists are therefore expected in ascending order. GetNext works in local
 * time: it picks a starting point, then steps GetNextDate until the result is after the search
 * time. GetNextDate dispatches by frequency to per-unit helpers. The month and year helpers
 * recurse and return the local expiry once the search passes a five-year horizon. The setpos
 * helpers gather all hits of a month or year and pick them by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.DateTimeUtils;
using DateTimeUtils = Selnevel.BRIDEMEX.MC.Commons.DateTimeUtils;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;


namespace Selnevel.BRIDEMEX.MC.TaskControl
{
	/// <summary>
	/// スケジュール計算を行うクラス.
	/// </summary>
	public class ScheduleCalculator
	{
		/// <summary>
		/// Null means the schedule fires once at its start date. Otherwise it is a new Recurrence
		/// filled by CopyFrom, so SetDefaults and the setpos month path can change its lists
		/// without touching the caller's schedule.
		/// </summary>
		private readonly Recurrence m_recur;
		/// <summary>
		/// Zone used to turn UTC arguments into the local times that every calculation uses, and to
		/// turn results back into UTC.
		/// </summary>
		private readonly TimeZoneInfo m_tz;
		private readonly DateTime m_start;

		/// <summary>
		/// 計算満期とみなす最大年数.
		/// </summary>
		/// <remarks>
		/// 毎年スケジュールの満期が現在から100年とかだと計算が数秒かかる。
		/// デバッグ時にいらいらするので5年しか計算しない
		/// </remarks>
		private const int YearMax = 5;

		// ReSharper disable once InconsistentNaming
		/// <summary>
		/// 次のスケジュールが存在しない場合に返される日時(UTC).
		/// </summary>
		public static readonly DateTime ExpiredUTC = Recurrence.DefaultEndDate;
		/// <summary>
		/// ExpiredUTC in local time, returned by the month and year helpers when the search passes
		/// the year horizon.
		/// </summary>
		private readonly DateTime m_expired;
		/// <summary>
		/// True when SetDefaults filled DaysOfMonth itself, which lets the setpos month path
		/// replace that day list.
		/// </summary>
		private bool m_daysOfMonthDefaulted;


		/// <summary>
		/// Scheduleから ScheduleCalculatorを構築する.
		/// </summary>
		/// <param name="i_schedule"> スケジュール </param>
		public ScheduleCalculator(TaskSchedule i_schedule)
		{
			m_recur = i_schedule.Recurrence != null ? new Recurrence().CopyFrom(i_schedule.Recurrence) : null;
			m_tz = i_schedule.Timezone;
			m_start = i_schedule.StartDate;
			m_expired = DateTimeUtils.TZ.UtcToLocalTime(ExpiredUTC, m_tz);
			// Must run after m_start is set, since every default is taken from the start date.
			SetDefaults();
		}


		/// <summary>
		/// 指定された日時より後の、次のスケジュール発生日時を返す.
		/// </summary>
		/// <param name="i_spotUTC">
		/// 検索開始日時(UTC).
		/// 
		/// この引数直前のタイミングで起動したと見なしてスケジュール時刻を
		/// 算出する.
		/// たとえば「10:00に起動して11:00が次のスケジュール時刻で、この引数
		/// が 11:30だったとすると 12:00が結果となる。
		/// </param>
		/// <param name="i_prevUTC">
		/// 直前のスケジュール(UTC).
		/// 
		/// この値がnullの場合は、i_spotからの算出となる。
		/// 「11時にスケジュールして11:30に正確に起動した場合と、11:15くらいに
		/// 起動した場合とで、スケジュール時間を変えたくない」という要求に対応する
		/// ために必要。
		/// 
		/// このパラメタについては初回起動か否かにより具体的な運用が決定されるので
		/// 
		///  ・初回起動ならnull
		///  ・初回起動でないなら、直前に取得したNextの値
		/// 
		/// となる見込み。
		/// </param>
		/// <returns>
		/// 発生日時(UTC)
		/// 該当なしの場合は<code>ExpiredUTC</code>
		/// </returns>
		/// <see cref="ExpiredUTC"/>
		public DateTime GetNext(DateTime i_spotUTC, DateTime? i_prevUTC)
		{
			// TaskSchedule の仕様として DateTimeはLocalで保持することになっている
			DateTime spot = DateTimeUtils.TZ.UtcToLocalTime(i_spotUTC, m_tz);

			if (m_recur == null)
			{
				// A one-time schedule: the first call (no previous run) returns the start date in
				// UTC even if it is before the spot, and any later call returns ExpiredUTC.
				return i_prevUTC.HasValue ? ExpiredUTC : DateTimeUtils.TZ.LocalTimeToUtc(m_start, m_tz);
			}

			// Resuming from the previous occurrence keeps a late start from shifting the grid. On
			// the first run, AdjustStartDate moves the start up near the spot so stepping does not
			// begin far in the past.
			DateTime current = i_prevUTC.HasValue ? DateTimeUtils.TZ.UtcToLocalTime(i_prevUTC.Value, m_tz) : AdjustStartDate(spot);
			DateTime next = GetNextDate(current);

			// Ensures the result is strictly after the spot. With hourly runs, a previous run at
			// 11:00 and a spot of 13:30, this yields 12:00, then 13:00, then 14:00.
			while (next <= spot)
			{
				next = GetNextDate(next);
			}

			// Any result at or past the recurrence EndDate is reported as ExpiredUTC.
			return next < m_recur.EndDate ? DateTimeUtils.TZ.LocalTimeToUtc(next, m_tz) : ExpiredUTC;
		}


		/// <summary>
		/// For minute, hour, day and week frequencies with a start before the spot, moves the start
		/// forward by the largest whole number of intervals that does not pass the spot, so it
		/// stays on the interval grid. Example: start 09:00, every 3 hours, spot 17:30 gives 8
		/// hours, 8/3*3 = 6, so 15:00. Month and year frequencies, or a start not before the spot,
		/// return the start unchanged.
		/// </summary>
		private DateTime AdjustStartDate(DateTime i_spot)
		{
			if (m_start < i_spot)
			{
				if (m_recur.Frequency == Recurrence.RecurrenceFrequency.Minute)
				{
					// The cast and the integer division both round down.
					long total = (long) ((i_spot - m_start).TotalSeconds/60);
					return m_start.AddMinutes(total/m_recur.Interval*m_recur.Interval);
				}
				if (m_recur.Frequency == Recurrence.RecurrenceFrequency.Hour)
				{
					long total = (long) ((i_spot - m_start).TotalSeconds/(60*60));
					return m_start.AddHours(total/m_recur.Interval*m_recur.Interval);
				}
				if (m_recur.Frequency == Recurrence.RecurrenceFrequency.Day)
				{
					var total = (i_spot - m_start).Days;
					return m_start.AddDays(total/m_recur.Interval*m_recur.Interval);
				}
				if (m_recur.Frequency == Recurrence.RecurrenceFrequency.Week)
				{
					var total = (i_spot - m_start).Days/7;
					return m_start.AddDays(total/m_recur.Interval*m_recur.Interval*7);
				}
			}
			return m_start;
		}


		/// <summary>
		/// yearMax, the current year plus YearMax, bounds the recursion of the month and year
		/// helpers.
		/// </summary>
		private DateTime GetNextDate(DateTime i_current)
		{
			int yearMax = i_current.Year + YearMax;
			int interval = m_recur.Interval;
			switch (m_recur.Frequency)
			{
				case Recurrence.RecurrenceFrequency.Year:
					if (!IsCollectionNullOrEmpty(m_recur.Setpos))
					{
						return GetNextSetposInYear(interval, i_current, yearMax);
					}
					return GetNextYear(interval, i_current, yearMax);
				case Recurrence.RecurrenceFrequency.Month:
					if (!IsCollectionNullOrEmpty(m_recur.Setpos))
					{
						return GetNextSetposInMonth(interval, i_current, yearMax);
					}
					return GetNextMonth(interval, i_current, yearMax);
				case Recurrence.RecurrenceFrequency.Week:
					return GetNextWeek(interval, i_current);
				case Recurrence.RecurrenceFrequency.Day:
					return GetNextDay(interval, i_current);
				case Recurrence.RecurrenceFrequency.Hour:
					return GetNextHour(interval, i_current);
				case Recurrence.RecurrenceFrequency.Minute:
					return GetNextMinute(interval, i_current);
				default:
					throw new InvalidOperationException("unknown frequency type.");
			}
		}


		private static DateTime GetNextMinute(int i_interval, DateTime i_point)
		{
			return i_point.AddMinutes(i_interval);
		}


		/// <summary>
		/// Tries a later listed minute in the same hour. GetNextInt throws when there is none, and
		/// then the time moves interval hours on, at the first minute. With Minutes {0,30}, an
		/// interval of 2 and a point of 10:30, the result is 12:00.
		/// </summary>
		private DateTime GetNextHour(int i_interval, DateTime i_point)
		{
			try
			{
				return i_point.WithMinute(GetNextInt(m_recur.Minutes, i_point.Minute));
			}
			catch (InvalidOperationException)
			{
				return i_point.AddHours(i_interval).WithMinute(m_recur.Minutes.ElementAt(0));
			}
		}



		/// <summary>
		/// A listed hour first tries a later minute in that hour. Otherwise the minute resets to
		/// the first one and a later listed hour is sought. Failing that, the time moves interval
		/// days on at the first hour. With Hours {9,18}, Minutes {0} and a point of 18:00, the
		/// result is 09:00 the next day.
		/// </summary>
		private DateTime GetNextDay(int i_interval, DateTime i_point)
		{
			DateTime next;
			if (!m_recur.Hours.Contains(i_point.Hour))
			{
				next = i_point.WithMinute(m_recur.Minutes.ElementAt(0));
			}
			else
			{
				try
				{
					return i_point.WithMinute(GetNextInt(m_recur.Minutes, i_point.Minute));
				}
				catch (InvalidOperationException)
				{
					next = i_point.WithMinute(m_recur.Minutes.ElementAt(0));
				}
			}

			try
			{
				return next.WithHour(GetNextInt(m_recur.Hours, next.Hour));
			}
			catch (InvalidOperationException)
			{
				return next.AddDays(i_interval).WithHour(m_recur.Hours.ElementAt(0));
			}
		}


		/// <summary>
		/// On a listed weekday, tries a later minute in the same listed hour, then a later hour, on
		/// the same day. Otherwise it steps day by day to the next listed weekday, skipping
		/// (interval-1) extra weeks each time it lands on a Monday. With an interval of 2 and
		/// Fridays only, a Friday run leads through Monday, a jump of 7 days, and on to the Friday
		/// 14 days later.
		/// </summary>
		private DateTime GetNextWeek(int i_interval, DateTime i_point)
		{
			var monday = DayOfWeek.Monday;
			DateTime next;
			if (!m_recur.DaysOfWeek.Contains(i_point.DayOfWeek))
			{
				next = i_point.WithHour(m_recur.Hours.ElementAt(0)).WithMinute(m_recur.Minutes.ElementAt(0));
			}
			else
			{
				// ReSharper disable RedundantJumpStatement
				try
				{
					int minute = GetNextInt(m_recur.Minutes, i_point.Minute);
					// A later minute counts only if the current hour is also listed.
					if (m_recur.Hours.Contains(i_point.Hour))
					{
						return i_point.WithMinute(minute);
					}
				}
				catch (InvalidOperationException)
				{
					// NOP
				}

				next = i_point.WithMinute(m_recur.Minutes.ElementAt(0));
				try
				{
					return next.WithHour(GetNextInt(m_recur.Hours, next.Hour));
				}
				catch (InvalidOperationException)
				{
					// NOP
				}

				next = next.WithHour(m_recur.Hours.ElementAt(0));
				// ReSharper restore RedundantJumpStatement
			}
			do
			{
				next = next.AddDays(1);
				if (next.DayOfWeek == monday && 1 < i_interval)
				{
					next = next.AddDays((i_interval - 1)*7);
				}
			} while (!m_recur.DaysOfWeek.Contains(next.DayOfWeek));
			return next;
		}


		/// <summary>
		/// Walks to the next hit in an allowed month. It first skips to an allowed month, then
		/// looks later within the day, then for a later listed day of the month or weekday. Failing
		/// that, it moves interval months on and checks or recurses. i_nest &gt; 0 marks a
		/// recursive call: a point already moved to a new month counts as a hit itself.
		/// </summary>
		private DateTime GetNextMonth(int i_interval, DateTime i_point, int i_yearMax, int i_nest = 0)
		{
			if (i_yearMax < i_point.Year)
				return m_expired;

			if (IsNotInMonths(i_point))
			{
				return GetNextMonth(1, GetNextInMonths(i_point, i_interval), i_yearMax, i_nest + 1);
			}

			DateTime next;
			if ((!IsCollectionNullOrEmpty(m_recur.DaysOfMonth) && !(m_recur?.DaysOfMonth?.Contains(i_point.Day) ?? false))
				|| (!IsCollectionNullOrEmpty(m_recur.DaysOfWeek) && !(m_recur?.DaysOfWeek?.Contains(i_point.DayOfWeek) ?? false)))
			{
				// The day does not match, so the time resets to the first hour and minute; only
				// later days are searched.
				next = i_point.WithHour(m_recur.Hours.ElementAt(0)).WithMinute(m_recur.Minutes.ElementAt(0));
			}
			else
			{
				next = FindNextInTheDay(i_point);
				if (0 < i_nest && i_point == next)
				{
					return next;
				}
				// FindNextInTheDay returns a time not after the point when no later time is left
				// today.
				if (i_point < next)
				{
					return next;
				}
			}

			if (!IsCollectionNullOrEmpty(m_recur.DaysOfMonth))
			{
				try
				{
					// The upper bound of the month length skips listed days the month lacks. For
					// example, 31 in a 30-day month falls through to the next month.
					return next.WithDay(GetNextInt(m_recur.DaysOfMonth, next.Day, GetLastDayOfMonth(next)));
				}
				catch (InvalidOperationException)
				{
					// The 1st of the month interval months ahead is accepted only if day 1 and
					// that month are listed; otherwise the search recurses from it.
					next = next.WithDay(1).AddMonths(i_interval);
					return m_recur.DaysOfMonth.Contains(next.Day)
						&& (
							   IsCollectionNullOrEmpty(m_recur.Months)
							   || m_recur?.Months != null && m_recur.Months.Contains(next.Month)
						   )
						? next
						: GetNextMonth(1, next, i_yearMax, i_nest + 1);
				}
			}
			if (!IsCollectionNullOrEmpty(m_recur.DaysOfWeek))
			{
				next = GetNextOfDaysOfWeek(next);
				if (i_point.Month == next.Month)
				{
					return next;
				}
				// next already lies in the following month, so interval-1 more months reach the
				// target.
				next = next.WithDay(1).AddMonths(i_interval - 1);
				return (m_recur?.DaysOfWeek?.Contains(next.DayOfWeek) ?? false) && (IsCollectionNullOrEmpty(m_recur.Months) || m_recur?.Months != null && m_recur.Months.Contains(next.Month)) ? next : GetNextMonth(1, next, i_yearMax, i_nest + 1);
			}
			// Reached when neither day list is set; SetDefaults fills DaysOfMonth for month and
			// year schedules in that case.
			throw new InvalidOperationException("illegal schedule settings.");
		}


		/// <summary>
		/// Collects every hit in the point's month by walking GetNextMonth from the first of the
		/// month, selects them with MakeWithSetpos, and returns the earliest one after the point.
		/// If none is after the point, it repeats for the month interval months ahead.
		/// </summary>
		private DateTime GetNextSetposInMonth(int i_interval, DateTime i_point, int i_yearMax)
		{
			if (i_yearMax < i_point.Year)
			{
				return m_expired;
			}

			var dates = new List<DateTime>();
			int year = i_point.Year;
			int month = i_point.Month;
			for (DateTime d = GetNextMonth(i_interval, GetFirstDayOfMonth(i_point), i_yearMax); d.Month == month && d.Year == year; d = GetNextMonth(i_interval, d, i_yearMax))
			{
				dates.Add(d);
			}

			List<DateTime> setpos = MakeWithSetpos(dates);

			try
			{
				return setpos.OrderBy(d => d).First(d => i_point < d);
			}
			catch (InvalidOperationException)
			{
				if (m_daysOfMonthDefaulted && IsCollectionNullOrEmpty(m_recur.DaysOfWeek))
				{
					// When the day list was filled by SetDefaults, it is reset to the last day of
					// the target month. This writes into the copied recurrence, so it affects
					// later calls too.
					m_recur.DaysOfMonth = new List<int> { GetLastDayOfMonth(i_point.AddMonths(i_interval)) };
				}
				return GetNextSetposInMonth(1, GetFirstDayOfMonth(i_point.AddMonths(i_interval)), i_yearMax);
			}
		}


		/// <summary>
		/// Same as the month version, but it gathers a whole year's hits via GetNextYear and moves
		/// interval years on when none is after the point.
		/// </summary>
		private DateTime GetNextSetposInYear(int i_interval, DateTime i_point, int i_yearMax)
		{
			if (i_yearMax < i_point.Year)
			{
				return m_expired;
			}

			var dates = new List<DateTime>();
			int year = i_point.Year;
			for (DateTime d = GetNextYear(i_interval, GetFirstDayOfYear(i_point), i_yearMax); d.Year == year; d = GetNextYear(i_interval, d, i_yearMax))
			{
				dates.Add(d);
			}

			List<DateTime> setpos = MakeWithSetpos(dates);
			try
			{
				return setpos.OrderBy(d => d).First(d => i_point < d);
			}
			catch (InvalidOperationException)
			{
				return GetNextSetposInYear(1, GetFirstDayOfYear(i_point.AddYears(i_interval)), i_yearMax);
			}
		}


		/// <summary>
		/// A positive position counts from 1 at the start, and a negative one from the end.
		/// Positions out of range are dropped. With 4 dates and setpos {1,-1}, it picks indexes 0
		/// and 3. Results follow setpos order, so callers sort them.
		/// </summary>
		private List<DateTime> MakeWithSetpos(List<DateTime> withoutSetpos)
		{
			var dates = new List<DateTime>();
			int count = withoutSetpos.Count;
			// ReSharper disable once LoopCanBeConvertedToQuery
			foreach (int setpos in m_recur.Setpos)
			{
				if (setpos < 0)
				{
					if (0 <= setpos + count)
					{
						dates.Add(withoutSetpos.ElementAt(count + setpos));
					}
				}
				else if (setpos <= count)
				{
					dates.Add(withoutSetpos.ElementAt(setpos - 1));
				}
			}
			return dates;
		}


		/// <summary>
		/// Requires Months, which SetDefaults fills from the start month. A result is kept if it is
		/// in the same year or at least interval years ahead. Otherwise the search restarts on 1
		/// January, interval years on. With an interval of 2, a hit in the next year is rejected
		/// and the search restarts two years on.
		/// </summary>
		private DateTime GetNextYear(int i_interval, DateTime i_point, int i_yearMax, int i_nest = 0)
		{
			if (i_yearMax < i_point.Year)
			{
				return m_expired;
			}

			if (IsCollectionNullOrEmpty(m_recur.Months))
			{
				throw new InvalidOperationException("illegal schedule settings.");
			}

			int current_year = i_point.Year;
			// For a month that is not listed, the search starts from day 1 of that month at the
			// first hour and minute.
			DateTime next = GetNextMonth(1, m_recur.Months.Contains(i_point.Month) 
												? i_point 
												: i_point.WithMinute(m_recur.Minutes.ElementAt(0))
														 .WithHour(m_recur.Hours.ElementAt(0))
														 .WithDay(1)
										, i_yearMax
										, i_nest);
			return (next.Year == current_year || current_year + i_interval <= next.Year)
				? next
				: GetNextYear(1, new DateTime(i_point.Year, 1, 1, m_recur.Hours.ElementAt(0), m_recur.Minutes.ElementAt(0), i_point.Second, i_point.Millisecond).AddYears(i_interval), i_yearMax, i_nest + 1);
		}


		/// <summary>
		/// Hour and minute are zeroed, but seconds and milliseconds are kept.
		/// </summary>
		private static DateTime GetFirstDayOfMonth(DateTime i_date)
		{
			return new DateTime(i_date.Year, i_date.Month, 1, 0, 0, i_date.Second, i_date.Millisecond);
		}


		private static DateTime GetFirstDayOfYear(DateTime i_date)
		{
			return new DateTime(i_date.Year, 1, 1, 0, 0, i_date.Second, i_date.Millisecond);
		}


		/// <summary>
		/// First throws InvalidOperationException when no value is larger; callers catch this to
		/// roll over to the next unit.
		/// </summary>
		private static int GetNextInt(ICollection<int> i_list, int i_lower)
		{
			return i_list.First(i => i_lower < i);
		}


		/// <summary>
		/// The upper bound is inclusive.
		/// </summary>
		private static int GetNextInt(ICollection<int> i_list, int i_lower, int i_upper)
		{
			return i_list.First(i => i_lower < i && i <= i_upper);
		}


		private DateTime GetNextInMonths(DateTime i_point, int i_interval)
		{
			// Goes to the 1st of the month interval months ahead at 00:00, then forward one month
			// at a time until a listed month.
			var next = i_point.WithMinute(0).WithHour(0).WithDay(1).AddMonths(i_interval);
			while (!m_recur.Months.Contains(next.Month))
			{
				next = next.AddMonths(1);
			}
			return next;
		}


		private bool IsNotInMonths(DateTime i_point)
		{
			// Null or empty Months allows every month.
			return !(m_recur.Months == null || m_recur.Months.Count == 0 || m_recur.Months.Contains(i_point.Month));
		}


		private static int GetLastDayOfMonth(DateTime i_date)
		{
			// The 1st of the next month minus one day, so a February in a leap year gives 29.
			var date = i_date.AddMonths(1).WithDay(1);
			date = date.AddDays(-1);
			return date.Day;
		}


		/// <summary>
		/// Returns the next listed hour and minute on the same day after the point. If there is
		/// none, it returns the first hour and minute of that day, which is not after the point.
		/// </summary>
		private DateTime FindNextInTheDay(DateTime i_point)
		{
			DateTime next = i_point;
			if (!m_recur.Hours.Contains(i_point.Hour))
			{
				next = next.WithMinute(m_recur.Minutes.ElementAt(0));
				// ReSharper disable once RedundantJumpStatement
				try
				{
					return next.WithHour(m_recur?.Hours?.First(h => next.Hour < h) ?? 0);
				}
				catch (InvalidOperationException)
				{
					// NOP
				}
			}
			else
			{
				// ReSharper disable once RedundantJumpStatement
				try
				{
					return next.WithMinute(m_recur?.Minutes?.First(m => next.Minute < m) ?? 0);
				}
				catch (InvalidOperationException)
				{
					// NOP
				}
				next = next.WithMinute(m_recur?.Minutes?.ElementAt(0) ?? 0);
				// ReSharper disable once RedundantJumpStatement
				try
				{
					return next.WithHour(m_recur.Hours.First(h => next.Hour < h));
				}
				catch (InvalidOperationException)
				{
					// NOP
				}
			}
			return next.WithHour(m_recur?.Hours?.ElementAt(0) ?? 0);
		}


		/// <summary>
		/// The search starts on the following day, so the result is always a later date.
		/// </summary>
		private DateTime GetNextOfDaysOfWeek(DateTime i_current)
		{
			DateTime next = i_current;
			do
			{
				next = next.AddDays(1);
			} while (!m_recur.DaysOfWeek.Contains(next.DayOfWeek));
			return next;
		}


		/// <summary>
		/// Falls through with goto: Year fills Months, Month fills DaysOfMonth with the last day of
		/// the start month (when both day lists are empty), Week fills DaysOfWeek, Day fills Hours
		/// and Hour fills Minutes, all from the start date. Minute needs nothing.
		/// </summary>
		private void SetDefaults()
		{
			if (m_recur == null)
			{
				return;
			}
			switch (m_recur.Frequency)
			{
				case Recurrence.RecurrenceFrequency.Year:
					if (IsCollectionNullOrEmpty(m_recur.Months))
					{
						m_recur.Months = new List<int> { m_start.Month };
					}
					goto case Recurrence.RecurrenceFrequency.Month;
				case Recurrence.RecurrenceFrequency.Month:
					if (IsCollectionNullOrEmpty(m_recur.DaysOfMonth) && IsCollectionNullOrEmpty(m_recur.DaysOfWeek))
					{
						m_recur.DaysOfMonth = new List<int> { GetLastDayOfMonth(m_start) };
						m_daysOfMonthDefaulted = true;
					}
					goto case Recurrence.RecurrenceFrequency.Week;
				case Recurrence.RecurrenceFrequency.Week:
					if ((m_recur.Frequency == Recurrence.RecurrenceFrequency.Week) && IsCollectionNullOrEmpty((m_recur.DaysOfWeek)))
					{
						m_recur.DaysOfWeek = new List<DayOfWeek> { m_start.DayOfWeek };
					}
					goto case Recurrence.RecurrenceFrequency.Day;
				case Recurrence.RecurrenceFrequency.Day:
					if (IsCollectionNullOrEmpty(m_recur.Hours))
					{
						m_recur.Hours = new List<int> { m_start.Hour };
					}
					goto case Recurrence.RecurrenceFrequency.Hour;
				case Recurrence.RecurrenceFrequency.Hour:
					if ((IsCollectionNullOrEmpty(m_recur.Minutes)))
					{
						m_recur.Minutes = new List<int> { m_start.Minute };
					}
					break;
				case Recurrence.RecurrenceFrequency.Minute:
					break;
				default:
					throw new InvalidOperationException("unknown frequency type.");
			}
		}


		private static bool IsCollectionNullOrEmpty<T>(ICollection<T> i_collection)
		{
			return i_collection == null || i_collection.Count == 0;
		}
	}
}
