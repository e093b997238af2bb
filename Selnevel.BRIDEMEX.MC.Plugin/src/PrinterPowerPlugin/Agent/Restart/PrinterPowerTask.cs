/*
 * Runs a printer power task by loading its subtasks from the router service, ordering them by each
 * device's scheduled time, and releasing them in small batches from a timer into the base task's
 * queues. Go fetches the task instance and starts RestartPrinters on a background thread.
 * RestartPrinters builds the device list and the subtask queue, then starts the timer whose
 * handler dequeues subtasks once their time has come. OnSubtaskStart and OnSubtaskEnd report
 * RUNNING and final states to the router, and OnSubtaskEnd counts finished subtasks so the base
 * learns when the last one is done. Cancel stops the timer and hands every remaining queued
 * subtask to the base queues. BatchPrepare is a separate path that registers all batch subtasks at
 * once.
 */
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using static Selnevel.BRIDEMEX.MC.Agent.Task.SubtaskQueues;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.DateTimeUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.MCAgent.TaskAPI;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPowerPlugin.Agent.Restart
{
    public sealed class PrinterPowerTask : TaskBase, IDisposable
    {
        private const int ADDRS_PER_SECOND = 15;
        private const int FUNC_CALLS_PER_SECOND = 3;
        /// <summary>
        /// Timer period in milliseconds, giving about three ticks a second; with up to five
        /// subtasks per tick that is roughly fifteen per second.
        /// </summary>
        private const int SCAN_INTERVAL = 333;
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        internal ICollection<SnmpParameters> SnmpParameters { get; set; }
        internal CommSettingsDTO CommSettings { get; set; }

        /// <summary>
        /// <see cref="TaskInstanceDTO"/>
        /// </summary>
        public TaskInstanceDTO Task { get; set; }

        /// <summary>
        /// Let the task start it's job. Derived task may override this function.
        /// </summary>
        protected override void Go()
        {
            s_logger.Debug($"{MethodBase.GetCurrentMethod().Name} Start");

            // Task must be set here, before the background run starts, because RestartPrinters and
            // CanSubtaskExecute read its LocalDate and UseTargetTZ.
            this.Task = RouterAPIFacade.GetTaskInstance(Guid.Parse(this.TaskId));
            
            // Runs on the thread pool so Go returns at once while the one-second setup wait and
            // the router calls proceed.
            System.Threading.Tasks.Task.Run(() => RestartPrinters());

            s_logger.Debug($"{MethodBase.GetCurrentMethod().Name} End");
        }

        /// <summary>
        /// Callback function that will be called before a subtask starts its job.
        /// Derived task may override this function to customize its behavior.
        /// </summary>
        /// <param name="i_subtask">A <see cref="Subtask"/> of this task</param>
        /// <param name="i_queueName">A name of queue in which the subtask is dequeued</param>
        public override void OnSubtaskStart(Subtask i_subtask, QueueName i_queueName)
        {
            // EnqueueSubtask routes InitializeData actions to ShortTerm and all others to
            // LongTerm, so RUNNING is reported only for non-InitializeData subtasks.
            if (i_queueName == QueueName.LongTerm)
            {
                RouterAPIFacade.PostSubtaskResult("PrinterPower", Guid.Parse(i_subtask.TaskId), Guid.Parse(i_subtask.Target),
                    i_subtask.Contents, SubtaskInstanceDTO.TaskStatus.RUNNING, "", false);
            }
        }

        private bool m_isCancel = false;
        /// <summary>
        /// Callback function for TaskManager to notify cancellation
        /// Derived task may override this function to customize its behavior.
        /// </summary>
        protected override void Cancel()
        {
            m_isCancel = true;

            // Stopping the timer first keeps RestartPrintersFractionally from dequeuing alongside
            // this drain.
            m_scanTimer?.Stop();
            // The condition stays true while the queue exists; the loop ends when Dequeue throws
            // on an empty queue and the catch breaks out.
            while (m_subtaskQueue != null && m_subtaskQueue.Count >= 0)
            {
                try
                {
                    var subtask = m_subtaskQueue.Dequeue();
                    EnqueueSubtask(subtask);
                }
                catch
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Set from the subtask count in RestartPrinters and compared with CurrentIndexOfSubtask,
        /// which OnSubtaskEnd increments once per finished subtask.
        /// </summary>
        int TotalNumOfSubtask;
        int CurrentIndexOfSubtask;

        /// <summary>
        /// Callback function for TaskManager to notify subtask end.
        /// Derived task may override this function to customize its behavior.
        /// </summary>
        /// <param name="i_result"><see cref="SubtaskResult"/></param>
        /// <param name="isLastSubtask"></param>
        /// <returns></returns>
        protected override bool OnSubtaskEnd(SubtaskResult i_result, bool isLastSubtask)
        {
            s_logger.Debug($"{MethodBase.GetCurrentMethod().Name} Start");
            s_logger.Debug($"{MethodBase.GetCurrentMethod().Name} i_result.Result = {i_result.Result} / i_result.Status = {i_result.Status} / i_result.SubtaskId = {i_result.SubtaskId} / i_result.Target = {i_result.Target} / i_result.TaskId = {i_result.TaskId} / isLastSubtask = {IsLastSubtask()}");

            // Counts before deciding, so with three subtasks the third call brings the index to 3
            // and IsLastSubtask returns true.
            CurrentIndexOfSubtask++; 
            // Success maps to COMPLETED, Cancel to CANCELED, and any other status, including
            // failures, to COMPLETED_FAILED.
            var status = i_result.Status == SubtaskResult.StatusCode.Success ? SubtaskInstanceDTO.TaskStatus.COMPLETED
                                                                             : i_result.Status == SubtaskResult.StatusCode.Cancel ? SubtaskInstanceDTO.TaskStatus.CANCELED
                                                                                                                                  : SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED;
            // The subtask target is parsed as the device Guid, matching the DeviceId string given
            // as target in EnqueueSubtask and BatchPrepare.
            RouterAPIFacade.PostSubtaskResult("PrinterPower", Guid.Parse(this.TaskId), Guid.Parse(i_result.Target), null, status, JsonConvert.SerializeObject(i_result.Result), IsDirect);

            s_logger.Debug($"{MethodBase.GetCurrentMethod().Name} End");
            return IsLastSubtask();
        }

        private bool IsLastSubtask()
        {
            return this.TotalNumOfSubtask == this.CurrentIndexOfSubtask;
        }

        List<DeviceDTO> devices;
        Queue<SubtaskInstanceDTO> m_subtaskQueue;
        internal void RestartPrinters()
        {


            try
            {
                s_logger.Debug($"{MethodBase.GetCurrentMethod().Name} Start");
                s_logger.Debug($"{MethodBase.GetCurrentMethod().Name} TaskId : {TaskId}");
                
                var subtasks = RouterAPIFacade.GetSubtaskInstances(Guid.Parse(this.TaskId));
              
                // A null or empty list ends the task at once, without creating the timer.
                if (subtasks == null || subtasks.Any() != true)
                {
                    s_logger.Debug($"{MethodBase.GetCurrentMethod().Name} subtaskList is null");
                    this.EndTask();
                    return;
                }

                // One router lookup per subtask; the list is searched by DeviceId later to find
                // each device's Timezone.
                this.devices = subtasks.Select(subtask => RouterAPIFacade.GetDevice(subtask.DeviceId)).ToList();

                // Sorts by the value LocalTimeToUtc gives for the task's LocalDate and the
                // device's Timezone, so the earliest-due subtask is at the head, where
                // RestartPrintersFractionally only ever checks.
                this.m_subtaskQueue =
                    new Queue<SubtaskInstanceDTO>(subtasks.OrderBy(subtask => this.Task.LocalDate.LocalTimeToUtc(this.devices.FirstOrDefault(dev => dev.DeviceId == subtask.DeviceId).Timezone)));
                s_logger.Debug($"{MethodBase.GetCurrentMethod().Name} subtaskList.Count = {subtasks.Count()}");
                this.TotalNumOfSubtask = subtasks.Count;

                CommSettings = DefaultSettings.GetDefaultCommSettings();

                System.Threading.Thread.Sleep(1000); // wait

                // A Cancel that arrived before the queue existed found nothing to drain; calling
                // it again now hands the filled queue to the base queues.
                if (m_isCancel)
                {
                    Cancel();
                    return;
                }

                m_scanTimer = new System.Timers.Timer(SCAN_INTERVAL);
                m_scanTimer.Elapsed += RestartPrintersFractionally;
                m_scanTimer.Start();

            }
            catch (Exception e)
            {
                // Any exception in setup, including one from the device lookups or the sort, is
                // logged and ends the task.
                s_logger.Error(e);
                m_scanTimer?.Stop();
                this.EndTask();
            }

            s_logger.Debug($"{MethodBase.GetCurrentMethod().Name} End");
        }

        private void RestartPrintersFractionally(object sender, System.Timers.ElapsedEventArgs e)
        {
            s_logger.Debug($"{MethodBase.GetCurrentMethod().Name} Start");

            // Up to five subtasks are released per tick; the loop stops early on cancel, an empty
            // queue, or a subtask not yet due.
            for (int i = 0; i < 5; i++)
            {
                if (m_isCancel)
                {
                    return;
                }

                if (m_subtaskQueue.Count == 0)
                {
                    m_scanTimer.Stop();
                    s_logger.Debug($"{MethodBase.GetCurrentMethod().Name} End: No more device to restart.");
                    return;
                }

                try
                {
                    // Peek leaves the subtask queued, so a subtask that is not yet due stays at
                    // the head for the next tick.
                    SubtaskInstanceDTO current = m_subtaskQueue.Peek();

                    TimeSpan remain_until_exe = CanSubtaskExecute(current);
                    if (remain_until_exe > TimeSpan.Zero)
                    {
                        // Waits exactly until the head subtask is due, for example 90000 ms when
                        // it is 90 seconds away, instead of polling every SCAN_INTERVAL.
                        m_scanTimer.Interval = remain_until_exe.TotalMilliseconds;
                        m_scanTimer.Start();
                        s_logger.Debug($"{MethodBase.GetCurrentMethod().Name} End: new interval is {remain_until_exe}");
                        return;
                    }

                    current = m_subtaskQueue.Dequeue();
                    EnqueueSubtask(current);
                }
                catch (InvalidOperationException)
                {
                    return;
                }
            }
           
            // Restores the normal period because an earlier wait may have set a much longer
            // interval.
            m_scanTimer.Interval = SCAN_INTERVAL;
            m_scanTimer.Start();
            s_logger.Debug($"{MethodBase.GetCurrentMethod().Name} End");
        }

        private TimeSpan CanSubtaskExecute(SubtaskInstanceDTO current)
        {
            // When target time zones are off, every subtask counts as due at once and the queue
            // order alone decides release.
            if (Task.UseTargetTZ == false)
                return TimeSpan.Zero;

            var timezone   = this.devices.FirstOrDefault(dev => dev.DeviceId == current.DeviceId).Timezone;
            var local_time = this.Task.LocalDate.LocalTimeToUtc(timezone);
            // Zero or negative means the scheduled time has passed; only a positive remainder
            // makes the caller wait.
            var remain = local_time - DateTime.UtcNow;

            return remain;
        }

        System.Timers.Timer m_scanTimer;
        private void EnqueueSubtask(SubtaskInstanceDTO subtaskInstance)
        {
            s_logger.Debug($"{MethodBase.GetCurrentMethod().Name} Start");

            var subtask = new Subtask(this.TaskId, subtaskInstance.DeviceId.ToString(), typeof(PrinterPowerSubtask).FullName,
                                          subtaskInstance.DeviceId.ToString(), JsonConvert.DeserializeObject<RestartContentsDto>(subtaskInstance.Contents));

            var restartContent = JsonConvert.DeserializeObject<RestartContentsDto>(subtaskInstance.Contents);
            // InitializeData goes to ShortTerm; any other action goes to LongTerm, where
            // OnSubtaskStart reports RUNNING.
            base.Enqueue(subtask, restartContent.Action == RestartContentsDto.RestartAction.InitializeData ? QueueName.ShortTerm : QueueName.LongTerm);

            s_logger.Debug($"{MethodBase.GetCurrentMethod().Name} End");
        }

        public override void BatchPrepare(string i_taskId, object i_instance)
        {
            base.BatchPrepare(i_taskId, i_instance);

            var subtasks = RouterAPIFacade.GetSubtaskInstancesForBatch(Guid.Parse(i_taskId)).ToList();

            CommSettings = DefaultSettings.GetDefaultCommSettings();

            // Each subtask keeps its stored status through StatusToStatus and is registered under
            // its device Guid, bypassing the timer and scheduled times.
            subtasks.Select(s => new Subtask(this.TaskId, s.DeviceId.ToString(), typeof(PrinterPowerSubtask).FullName,
                                                          s.DeviceId.ToString(), JsonConvert.DeserializeObject<RestartContentsDto>(s.Contents), TaskAPIController.StatusToStatus(s.Status)))
                       .ToList()
                       .ForEach(s => this.AddBatchSubtask(Guid.Parse(s.Target), s));
                       
        }

        #region IDisposable Support
        private bool disposedValue = false;
        private void Dispose(bool disposing)
        {
            s_logger.Debug($"{MethodBase.GetCurrentMethod().Name} Start");
            // The flag makes repeated Dispose calls do nothing after the first.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // 関連付けられているタイマを解放します。
                    this.m_scanTimer?.Dispose();
                }

                disposedValue = true;
            }
            s_logger.Debug($"{MethodBase.GetCurrentMethod().Name} End");
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
