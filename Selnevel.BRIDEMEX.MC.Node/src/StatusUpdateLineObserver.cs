/*
 * Keeps each device's status timeline and daily status summaries in step with incoming status
 * updates. OnNext reads the device timezone, then runs three steps in order, each with its own
 * NodeProvider: update the timeline, finish the previous day's summary, and rebuild today's. Both
 * summaries are computed from timeline lines, so the line must be written first. Failures are
 * logged and not passed on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons.DateTimeUtils;
using Selnevel.BRIDEMEX.MC.Node.Model;
using NLog;

namespace Selnevel.BRIDEMEX.MC.Node
{
    /// <summary>
    /// Update Status_timeline and Daily_Status_Summaries
    /// </summary>
    public class StatusUpdateLineObserver : System.IObserver<StatusUpdate>
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Called when receive a new status update, it will
        /// 1. update ST properly
        /// 2. shift DSS item to last and set new if necessary
        /// 3. update last DSS item.
        /// </summary>
        public void OnNext(StatusUpdate value)
        {
            try
            {
                var deviceId = value.NewStatus.DeviceId;
                TimeZoneInfo timezone = null;
                using (var provider = new NodeProvider())
                {
                    // The timezone is read once and reused by every step, so all local times in
                    // one update agree.
                    timezone = provider.GetDevice(deviceId).Timezone;
                }

                CallMethodUsingProvider(provider => 
                    AddOrUpdateDeviceStatusLineIfChanged(value, timezone, provider));
                
                // Steps two and three share this local time, so they use the same day boundary.
                var localtime = TZ.UtcToLocalTime(value.NewStatus.ReceivedDate, timezone);
                CallMethodUsingProvider(provider => 
                    UpdateLastDeviceStatusSummaryIfNecessary(deviceId, localtime, provider));
                CallMethodUsingProvider(provider =>
                    SetDeviceStatusSummary(deviceId, localtime, provider));
            }
            catch (System.Exception ex)
            {
                s_logger.Error(ex, ex.Message);
                s_logger.Error(ex.StackTrace);
            }
        }

        /// <summary>
        /// The provider is disposed even when the step throws. The exception then reaches OnNext's
        /// catch, and the remaining steps are skipped.
        /// </summary>
        private void CallMethodUsingProvider(Action<NodeProvider> method)
        {
            using (var provider = new NodeProvider())
            {
                method(provider);
            }
        }

        private void AddOrUpdateDeviceStatusLineIfChanged(StatusUpdate update,
            TimeZoneInfo timezone, NodeProvider provider)
        {
            var prevStatusLine = provider.GetLastDeviceStatusLine(update.NewStatus.DeviceId);
            // The first update for a device opens its first timeline line.
            if(prevStatusLine == null) 
            {
                provider.AddDeviceStatusLine(CreateNewDeviceStatusLine(update.NewStatus, timezone)); 
            } 
            else if (update.NewStatus.Status != update.PrevStatus.Status
                    || update.NewStatus.Severity != update.PrevStatus.Severity 
                    || update.NewStatus.Training != update.PrevStatus.Training)
            {
                // A change in status, severity or training closes the open line at the new
                // received time and opens the next line at that same instant, so lines abut. For
                // example, a Running line open since 08:00 and an Error update at 09:15 give
                // Running 08:00 to 09:15 and a new open Error line from 09:15.
                prevStatusLine.End = TZ.UtcToLocalTime(update.NewStatus.ReceivedDate, timezone);
                provider.UpdateDeviceStatusLine(prevStatusLine);
                provider.AddDeviceStatusLine(CreateNewDeviceStatusLine(update.NewStatus,timezone));
            }
        }

        private void UpdateLastDeviceStatusSummaryIfNecessary(Guid deviceId, DateTime localTime, NodeProvider provider)
        {
            var summaryNew = provider.GetLastDeviceDailyStatusSummary(deviceId);
            var localDate = localTime.Date;
            // if the last summary exists and is not for the local date
            if (summaryNew != null && summaryNew.Date != localDate)
            {
                var summaryPrev = summaryNew;

                // The previous summary is rebuilt only when it is exactly one day before the
                // current local date. Its lines run from that day up to today's midnight. A larger
                // gap, a missing summary or a same-day summary leaves it unchanged.
                if (summaryPrev.Date.AddDays(1) == localDate)
                {
                    var lines = provider.GetDeviceStatusLines(deviceId, summaryPrev.Date, localDate);
                    var summary = CreateDeviceDailyStatusSummary(
                            deviceId,
                            summaryPrev.Date,
                            NodeProvider.GetDeviceAlertDigests(lines),
                            NodeProvider.GetDeviceStatusDigests(lines));
                    summary.IsLast = true;
                    provider.UpdateDeviceDailyStatusSummary(summary);
                }
            }
        }

        private void SetDeviceStatusSummary(Guid deviceId, DateTime localTime, NodeProvider provider)
        {
            // Today's summary is recomputed from local midnight up to the current local time on
            // every update.
            var localDate = localTime.Date;
            var lastDSSDate = localDate;
            var lines = provider.GetDeviceStatusLines(deviceId, lastDSSDate, localTime);
            var summary = CreateDeviceDailyStatusSummary(
                    deviceId,
                    localDate,
                    NodeProvider.GetDeviceAlertDigests(lines),
                    NodeProvider.GetDeviceStatusDigests(lines));
            provider.SetDeviceDailyStatusSummary(summary);
        }

        /// <summary>
        /// If an error occurs
        /// </summary>
        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
        }

        /// <summary>
        /// End stays null while the line is the device's current one.
        /// </summary>
        private DeviceStatusLine CreateNewDeviceStatusLine(DeviceStatus status, TimeZoneInfo timezone)
        {
            return new DeviceStatusLine()
            {
                DeviceId = status.DeviceId,
                Start = TZ.UtcToLocalTime(status.ReceivedDate, timezone),
                End = null,
                Status = status.Status,
                Severity = status.Severity,
                Training = status.Training,
            };
        }

        private DeviceDailyStatusSummary CreateDeviceDailyStatusSummary(
            Guid deviceId,
            DateTime localDate,
            IEnumerable<DeviceAlertDigest> alertDigestions,
            IEnumerable<DeviceStatusDigest> statusDigestions)
        {
            // Seconds are grouped by the error level derived from severity and training, summed,
            // and divided by 60 with integer division, so 90 s plus 45 s gives 2 minutes.
            // ToDictionary throws on a repeated DeviceStatus key. A null digest list gives a null
            // map.
            return new DeviceDailyStatusSummary()
            {
                DeviceId = deviceId,
                Date = localDate,
                MinutesPerErrorLevel = alertDigestions == null ? null : alertDigestions.ToLookup(
                    a => DeviceStatus.ToErrorLevel(a.Severity, a.Training),
                    a => a.Seconds)
                    .ToDictionary(l => l.Key,
                                  l => (int)l.Sum() / 60),
                MinutesPerStatus = statusDigestions == null ? null : statusDigestions.ToDictionary(
                   s => s.DeviceStatus, s => (int)s.Seconds / 60)
            };
        }
    }
}
