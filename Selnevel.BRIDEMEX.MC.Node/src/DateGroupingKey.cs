using System;

namespace Selnevel.BRIDEMEX.MC.Node
{
    /// <summary>
    /// Key grouping data by device and by year, month or day (unused parts are 0).
    /// </summary>
    public class DateGroupingKey : IEquatable<DateGroupingKey>
    {
        public DateGroupingKey(Guid? deviceId, int year, int month = 0, int day = 0)
        {
            DeviceId = deviceId;
            Year = year;
            Month = month;
            Day = day;
        }

        public Guid? DeviceId { get; }
        public int Year { get; }
        public int Month { get; }
        public int Day { get; }

        public bool Equals(DateGroupingKey other)
        {
            return other != null && DeviceId == other.DeviceId && Year == other.Year && Month == other.Month && Day == other.Day;
        }

        public override bool Equals(object obj) => Equals(obj as DateGroupingKey);

        public override int GetHashCode() => (DeviceId?.GetHashCode() ?? 0) ^ (Year * 400 + Month * 32 + Day);
    }
}
