/*
 * Periodically reads counters from the devices that the router returns. A one-shot timer starts
 * each round, and a second timer feeds a few printers at a time into the short-term subtask queue,
 * so a round's reads are spread over the configured interval. BeginRetrieve first fires 5 to just
 * under 15 seconds after construction. It rearms itself for the next round, reloads settings and
 * rebuilds the printer list. EnqueueNext then takes successive Skip/Take slices of that list under
 * m_enqueueLocker every 9973 ms until a slice is empty. Successful results are posted back as
 * JSON, and Update applies changes to the interval or strategies during a round.
 */
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Agent.CounterReader.Snmp;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Agent.CounterReader
{
    [AutoStart]
    public sealed class PrinterCounterReaderTask : TaskBase, IDisposable
    {
        /// <summary>
        /// Interval in hours, used when the configured value is missing, zero or not an integer.
        /// </summary>
        private const int DefaultInterval = 4;

        private const string TaskName = "PrinterCounterReader";

        private const double DelayToFirst = 5000;

        private static NLog.Logger s_logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Taken while m_timer's interval is changed.
        /// </summary>
        private readonly object m_locker = new object();

        /// <summary>
        /// Counter-reading strategies keyed by the uint keys of the configured dictionary; filled
        /// on the first round when empty and refreshed by Update.
        /// </summary>
        private readonly IDictionary<uint, Strategy[]> m_straDic = new Dictionary<uint, Strategy[]>();

        private Timer m_timer;

        private Timer m_enqueueTimer;

        private IEnumerable<DeviceDTO> m_printers;

        /// <summary>
        /// Enqueue tick rounded up to whole seconds (9973 ms gives 10), so that an interval in
        /// seconds can be divided into a count of ticks.
        /// </summary>
        private static int EnqueueIntervalCeiling = (int)Math.Ceiling(EnqueueInterval / 1000.0);

        private const int EnqueueInterval = 9973; /* prime number*/

        private const int MinimumTake = 3;

        /// <summary>
        /// Printers enqueued per tick; guarded together with m_printers and m_skip by
        /// m_enqueueLocker.
        /// </summary>
        private int m_take = MinimumTake;

        /// <summary>
        /// Number of printers already handed out from m_printers in the current round.
        /// </summary>
        private int m_skip;

        /// <summary>
        /// Round length in milliseconds, set by GetInterval.
        /// </summary>
        private int m_interval;

        /// <summary>
        /// UTC start of the current round; Update adds m_interval to it to find when the next round
        /// is due.
        /// </summary>
        private DateTime m_timerStart;

        /// <summary>
        /// Toggled by Update when an interval change starts a new round before every printer was
        /// handed out, so the printers left out go first.
        /// </summary>
        private bool m_reverse;

        /// <summary>
        /// Set by Stop; EnqueueNext checks it so that no further subtasks are queued after
        /// stopping.
        /// </summary>
        private bool m_stopped;

        internal CommSettingsDTO CommSettings
        {
            get;
            set;
        }

        internal IEnumerable<int> ExcludeCounters = CounterDto.ServiceModeCouterIds;

        private object m_enqueueLocker = new object();

        public PrinterCounterReaderTask()
        {
            m_timer = new Timer { Interval = DelayToFirst + new Random().Next(10000), AutoReset = false };
            m_timer.Elapsed += BeginRetrieve;

            m_enqueueTimer = new Timer { Interval = EnqueueInterval, AutoReset = true };
            m_enqueueTimer.Elapsed += EnqueueNext;
        }

        protected override void Go()
        {
            s_logger.Info("start task.");
            m_timerStart = DateTime.UtcNow;
            m_timer?.Start();
        }

        protected override void Stop()
        {
            m_stopped = true;
            m_timer?.Stop();
            m_timer = null;
        }

        protected override bool OnSubtaskEnd(SubtaskResult i_result, bool isLastSubtask)
        {
            // Only successful results are posted; a result that is not a DeviceCounterDto
            // serializes as the JSON text null.
            s_logger.Debug("{0}: {1}", i_result.Target, i_result.Status);
            if (i_result.Status == SubtaskResult.StatusCode.Success)
            {
                RouterAPIFacade.PostSubtaskResult("Counter"
                    , Guid.Parse(i_result.TaskId)
                    , Guid.Parse(i_result.Target)
                    , null
                    , SubtaskInstanceDTO.TaskStatus.COMPLETED
                    , Newtonsoft.Json.JsonConvert.SerializeObject(i_result.Result as DeviceCounterDto)
                    , IsDirect);
            }
            return false;
        }

        private void BeginRetrieve(object _source, ElapsedEventArgs _e)
        {
            s_logger.Info("start read counter from devices.");

            // Pending subtasks of this task in the short-term queue mean the previous round is
            // still running, so this round waits 30 seconds and tries again instead of
            // overlapping.
            if (Routing.FuncCall<SubtaskQueues.QueueName, string, int>("Task", "CountSubtasksInQueue", SubtaskQueues.QueueName.ShortTerm, TaskId) != 0)
            {
                RestartTimer(30000);
                return;
            }

            GetInterval();

            if (m_straDic.Count == 0)
            {
                GetStrategies();
            }

            CommSettings = DefaultSettings.GetDefaultCommSettings();

            // The timer is one-shot, so it is rearmed here for the next round before this round's
            // list is enqueued.
            m_timerStart = DateTime.UtcNow;
            RestartTimer(m_interval);
            EnqueueSubtasks();
        }

        private void RestartTimer(int interval)
        {
            lock (m_locker)
            {
                if (m_timer != null)
                {
                    m_timer.Interval = interval;
                }
            }
            // Stop sets m_timer to null, so the start is skipped once the task has stopped.
            m_timer?.Start();
        }

        private IEnumerable<DeviceDTO> GetNextPrinters()
        {
            lock (m_enqueueLocker)
            {
                // Skip and Take receive the current m_skip and m_take as values, so advancing
                // m_skip on the next line does not change this slice.
                var nextPrinters = m_printers.Skip(m_skip).Take(m_take);
                m_skip += m_take;
                return nextPrinters;
            }
        }

        private static int CalcTake(int interval, int count)
        {
            // Interval is in seconds. For example, 4 hours is 14400 s, which gives 1440 ticks;
            // 5000 printers then give ceil(5000/1440) = 4 per tick, and 100 printers give 1, which
            // is raised to 3.
            var numberOfInterval = interval / EnqueueIntervalCeiling;
            if (numberOfInterval == 0)
                numberOfInterval = 1;
            return Math.Max(MinimumTake, (int)Math.Ceiling((double)count / numberOfInterval));
        }

        private int RecalcTake(int interval)
        {
            // Although inaccurate, we use the snapshot number to calc. This is because we cannot access
            // the UI-thread-only object from a random thread. This process is not time-critical.
            lock (m_enqueueLocker)
            {
                var snapshotPrinterCount = m_printers.Count();
                var remains = snapshotPrinterCount - m_skip;
                // Fewer than three printers left, or none, still yields the minimum so that the
                // last slice is taken in one tick.
                if (remains <= MinimumTake)
                {
                    return MinimumTake;
                }
                else
                {
                    // Since the latency between the last printer and the end of the process depends on the
                    // tread pool, we leave some room. As for the last not-enqueued printers, we periodically
                    // check this method, so those printers can also be adjusted on their way.
                    return CalcTake(interval, remains);
                }
            }
        }

        private void EnqueueSubtasks()
        {
            // Stopped first so that no tick reads the list while it is being replaced.
            m_enqueueTimer.Stop();
            lock (m_enqueueLocker)
            {
                // create printer list
                m_printers = RouterAPIFacade.GetDevices().AsEnumerable();
                if (m_reverse)
                {
                    m_printers = m_printers.Reverse();
                }

                m_skip = 0;

                var remains = m_printers.Count();
                // Spreads the whole list over the full round; m_interval is in milliseconds, so it
                // is divided down to the seconds that CalcTake expects.
                m_take = CalcTake(m_interval / 1000, remains);
            }

            s_logger.Info("number of printers to read counter: {0}, reverse order: {1}", m_printers.Count(), m_reverse);

            // The first slice is taken one enqueue tick later, not immediately.
            m_enqueueTimer.Start();
        }

        private void EnqueueNext(object _source, ElapsedEventArgs _e)
        {
            try
            {
                var printers = GetNextPrinters();
                // An empty slice means the whole list has been handed out, so ticks stop until the
                // next round.
                if (printers.Count() == 0)
                {
                    m_enqueueTimer.Stop();
                    return;
                }

                s_logger.Info("enqueue {0} printers to the subtask queue.", printers.Count());

                foreach (var printer in printers)
                {
                    // Each printer is checked against the service periods at its own local time; a
                    // printer outside them is skipped for this round and not retried.
                    if ((!m_stopped) && (RouterAPIFacade.IsInServicePeriods(Selnevel.BRIDEMEX.MC.Commons.DateTimeUtils.TZ.UtcToLocalTime(DateTime.UtcNow, printer.Timezone))))
                    {
                        s_logger.Debug("add {0}/{1} to subtask queue", printer.ProductName, printer.GetAddress());
                        var subtask = new Subtask(TaskId, printer.DeviceId.ToString(), typeof(PrinterCounterReaderSubtask).FullName,
                            printer.DeviceId.ToString(), printer);
                        Enqueue(subtask, SubtaskQueues.QueueName.ShortTerm);
                    }
                }
            }
            catch (Exception ex)
            {
                s_logger.Warn("exception on enqueue timer process: {0}", ex.Message);
                // After a failure the rest of this round's list is not enqueued; the next
                // BeginRetrieve rebuilds it.
                m_enqueueTimer.Stop();
            }
        }

        private void GetInterval()
        {
            string inter = null;
            try
            {
                inter = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(RouterAPIFacade.GetTaskConfig(Guid.Empty, TaskName, "Interval", new string[] { }));
            }
            catch (Exception ex)
            {
                s_logger.Warn("failed to retrieve interval: {0}", ex.Message);
            }
            s_logger.Debug("{0}", inter);

            m_interval = DefaultInterval * 3600 * 1000;
            if (!string.IsNullOrWhiteSpace(inter))
            {
                if (Int32.TryParse(inter, out int tmp))
                {
                    if (tmp != 0)
                    {
                        // Positive values are hours and negative values are minutes: 2 gives
                        // 7,200,000 ms, and -30 gives 1,800,000 ms.
                        m_interval = tmp < 0 ? (-tmp) * 60 * 1000 : tmp * 3600 * 1000;
                    }
                }
            }

            s_logger.Info("counter read interval = {0} minute(s)",
                m_interval / 1000 / 60);
        }

        private void GetStrategies()
        {
            try
            {
                // The config holds a JSON string whose text is itself a dictionary, and each value
                // in it is again JSON for a Strategy array.
                var str = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(RouterAPIFacade.GetTaskConfig(Guid.Empty, TaskName, "StrategiesDictionary", new string[] { }));
                var dic = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(str);
                foreach (var kv in dic)
                {
                    var key = uint.Parse(kv.Key);
                    var value = Newtonsoft.Json.JsonConvert.DeserializeObject<Strategy[]>(kv.Value);

                    // Keys are parsed as uint. Any parse or deserialize failure ends the loop
                    // and is logged, and entries added before it are kept.
                    m_straDic[key] = value;
                }
            }
            catch (Exception ex)
            {
                s_logger.Warn("failed to retrieve strategies dictionary: {0}", ex.Message);
            }

            // The dictionary is never cleared, so keys missing from a newer config keep their
            // previous strategies.
            s_logger.Info(string.Format("counter read strategies count = {0}.", m_straDic.Count));
        }

        public Strategy[] GetStrategies(uint i_manufacturerId)
        {
            if (m_straDic.Keys.Contains(i_manufacturerId))
            {
                return m_straDic[i_manufacturerId];
            }

            // An unknown id gets an empty array rather than null.
            return new Strategy[] { };
        }

        public override void Update(string i_item)
        {
            switch (i_item.ToLowerInvariant())
            {
                case "interval":
                    s_logger.Info("change interval.");
                    // Before the first round there is no list to reschedule: that round reads the new interval.
                    if (m_printers == null)
                    {
                        break;
                    }
                    m_timer?.Stop();
                    GetInterval();
                    // For example, with a round started at 10:00, a new 2-hour interval and now
                    // 10:30, the next round is due at 12:00 and the timer is set to 89 + 1 = 90
                    // minutes.
                    var nextSchedule = m_timerStart.AddMilliseconds(m_interval);
                    var oneMinuteAfterNow = DateTime.UtcNow.AddMinutes(1); // at least one minute may have passed
                    double newInterval = nextSchedule <= oneMinuteAfterNow ? m_interval : (nextSchedule - oneMinuteAfterNow).TotalMilliseconds + 60000; // +1min for latency
                    lock (m_locker)
                    {
                        if (m_timer != null)
                        {
                            m_timer.Interval = newInterval;
                        }
                    }

                    if (nextSchedule <= oneMinuteAfterNow)
                    {
                        // The previous round did not hand out every printer, so the new round runs
                        // in the opposite order.
                        if (m_skip < m_printers.Count())
                        {
                            m_reverse = !m_reverse;
                        }
                        EnqueueSubtasks();
                    }
                    else
                    {
                        var before = m_take;
                        // Spreads the printers not yet handed out over the time left until the
                        // next round.
                        m_take = RecalcTake((int)newInterval / 1000);
                        s_logger.Info("adjust enqueue takes from {0} to {1}", before, m_take);
                    }

                    m_timer?.Start();
                    break;
                case "strategiesdictionary":
                    // Takes effect on the next subtask that reads the strategies, without
                    // restarting the round.
                    GetStrategies();
                    break;
            }
        }

        #region IDisposable Support

        /// <summary>
        /// Makes repeated Dispose calls do nothing after the first.
        /// </summary>
        private bool disposedValue = false; // 重複する呼び出しを検出するには

        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // マネージ状態を破棄します (マネージ オブジェクト)。
                    m_timer?.Dispose();
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// このコードは、破棄可能なパターンを正しく実装できるように追加されました。
        /// </summary>
        public void Dispose()
        {
            // このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
            Dispose(true);
            // Dispose(true) has already released the timer, so finalization is not needed.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
