/*
 * Two-member structure of a CpcaDate and a CpcaTime, each reachable by name through the base
 * indexer via Names, which lists them in the same order as Objects. The structure holds either an
 * absolute moment or a relative span. The date member's flags decide which, and the DateTime and
 * Span getters throw InvalidOperationException when the other kind is held. Both setters split
 * their input across the two members: calendar or day parts go into the date, and clock parts go
 * into the time.
 */
using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Data;
using System;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.ColorManager.Cpca {
    /// <summary>
    /// CPCA数据规范(7.4.3) Id:SDT
    /// C1-C1/C202 or CPCa属性规范(7.4.2)
    /// C202-SDT
    /// </summary>
    public class CpcaStructDateTime:CpcaStructure {
        /// <summary>
        /// C1(CpcaDate)
        /// </summary>
        public const String DATE = "Date";
        /// <summary>
        /// C202(CpcaStructTime)
        /// </summary>
        public const String TIME = "Time";
        /// <summary>
        /// C1/C202
        /// </summary>
        private readonly CpcaObject[] m_objects = new CpcaObject[] { new CpcaDate(),new CpcaTime() };
        public CpcaStructDateTime() {
        }
        /// <summary>
        /// Same as the default constructor followed by setting DateTime.
        /// </summary>
        public CpcaStructDateTime(DateTime i_datetime) {
            DateTime = i_datetime;
        }
        /// <summary>
        /// Same as the default constructor followed by setting Span.
        /// </summary>
        public CpcaStructDateTime(TimeSpan i_timespan) {
            Span = i_timespan;
        }
        /// <summary>
        /// m_names and m_objects list the members in matching order; keep the two arrays aligned,
        /// or these casts fail.
        /// </summary>
        public CpcaDate Date {
            get { return (CpcaDate)this[DATE]; }
        }
        public CpcaTime Time {
            get { return (CpcaTime)this[TIME]; }
        }
        public bool IsRelativeDateTime {
            get { return Date.IsRelativeDate; }
        }
        public bool IsRealDateTime {
            get { return Date.IsRealDate; }
        }
        public DateTime DateTime {
            get {
                // Precondition: the date member must hold a real date, not a relative one.
                if(!IsRealDateTime) {
                    throw new InvalidOperationException();
                }
                // The date part gives midnight of the day, and the time's Span adds the clock time
                // on top of it.
                return Date.Date + Time.Span;
            }
            set {
                // Only Year through Millisecond are passed, so sub-millisecond ticks and the
                // DateTime Kind are not stored.
                Date.SetDate(value.Year,value.Month,value.Day);
                Time.SetTime(value.Hour,value.Minute,value.Second,value.Millisecond);
            }
        }
        public TimeSpan Span {
            get {
                if(!IsRelativeDateTime) {
                    throw new InvalidOperationException();
                }
                // Example: a Date.Span of 2 days plus a Time.Span of 03:30:00 gives 2.03:30:00.
                return Date.Span + Time.Span;
            }
            set {
                // Only the Days component goes to the date. Example: 1.02:03:04.005 stores Days =
                // 1 and time 2, 3, 4, 5. A negative span passes negative components, and how they
                // are handled is left to CpcaDate and CpcaTime.
                Date.Days = value.Days;
                Time.SetTime(value.Hours,value.Minutes,value.Seconds,value.Milliseconds);
            }
        }
        /// <summary>
        /// Static and shared by every instance, while each instance has its own m_objects.
        /// </summary>
        private static readonly string[] m_names = new string[] { DATE,TIME };
        protected override IList<string> Names {
            get { return m_names; }
        }
        protected override IList<CpcaObject> Objects {
            get { return m_objects; }
        }
    }
}
