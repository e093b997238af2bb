/*
 * Copies a power summary into a form with no separate sleep figure: sleep minutes are added to
 * power-up minutes, and the other fields are copied as they are.
 */
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device
{
    public class PowerSummaryPerFrequencyWithoutSleep : PowerSummaryPerFrequency
    {
        public PowerSummaryPerFrequencyWithoutSleep(PowerSummaryPerFrequency summary)
        {
            Date = summary.Date;
            NoResponseMinutes = summary.NoResponseMinutes;
            PowerDownMinutes = summary.PowerDownMinutes;
            PowerUpMinutes = AddNullableInts(summary.PowerUpMinutes, summary.SleepMinutes);
            UnknownMinutes = summary.UnknownMinutes;
            ConflictMinutes = summary.ConflictMinutes;
            TotalMinutesInPeriod = summary.TotalMinutesInPeriod;
        }

        private int? AddNullableInts(int? left, int? right)
        {
            // Null only when both are null; otherwise a missing side counts as zero, e.g. 30 and
            // null give 30, while 30 and 15 give 45.
            return left.HasValue ? new int?(right.HasValue ? left.Value + right.Value : left.Value) : (right.HasValue ? new int?(right.Value) : null);
        }
    }
}
