using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Selnevel.PelneNex.Protocol.Cpca.Data
{
    /// <summary>
    /// Date as 8 ASCII digits YYYYMMDD. A relative date (a number of days) has year 0000 and the
    /// days in the last four digits.
    /// </summary>
    public class CpcaDate : CpcaObject
    {
        private int m_year;
        private int m_month;
        private int m_day;

        public bool IsRealDate { get { return m_year != 0; } }

        public bool IsRelativeDate { get { return m_year == 0; } }

        public DateTime Date { get { return new DateTime(m_year, m_month, m_day); } }

        public int Days
        {
            get { return m_month * 100 + m_day; }
            set { m_year = 0; m_month = value / 100; m_day = value % 100; }
        }

        public TimeSpan Span { get { return TimeSpan.FromDays(Days); } }

        public void SetDate(int i_year, int i_month, int i_day)
        {
            m_year = i_year;
            m_month = i_month;
            m_day = i_day;
        }

        public override void Encode(List<byte> o_buffer)
        {
            o_buffer.AddRange(Encoding.ASCII.GetBytes(string.Format("{0:D4}{1:D2}{2:D2}", m_year, m_month, m_day)));
        }

        public override int Decode(byte[] i_buffer, int i_start)
        {
            string text = Encoding.ASCII.GetString(i_buffer, i_start, 8);
            m_year = int.Parse(text.Substring(0, 4), CultureInfo.InvariantCulture);
            m_month = int.Parse(text.Substring(4, 2), CultureInfo.InvariantCulture);
            m_day = int.Parse(text.Substring(6, 2), CultureInfo.InvariantCulture);
            return i_start + 8;
        }
    }

    /// <summary>
    /// Time of day as hour, minute and second bytes followed by two bytes of milliseconds.
    /// </summary>
    public class CpcaTime : CpcaObject
    {
        public TimeSpan Span { get; private set; }

        public void SetTime(int i_hour, int i_minute, int i_second, int i_millisecond)
        {
            Span = new TimeSpan(0, i_hour, i_minute, i_second, i_millisecond);
        }

        public override void Encode(List<byte> o_buffer)
        {
            o_buffer.Add((byte)Span.Hours);
            o_buffer.Add((byte)Span.Minutes);
            o_buffer.Add((byte)Span.Seconds);
            PutUInt(o_buffer, (uint)Span.Milliseconds, 2);
        }

        public override int Decode(byte[] i_buffer, int i_start)
        {
            SetTime(i_buffer[i_start], i_buffer[i_start + 1], i_buffer[i_start + 2], (int)GetUInt(i_buffer, i_start + 3, 2));
            return i_start + 5;
        }
    }
}
