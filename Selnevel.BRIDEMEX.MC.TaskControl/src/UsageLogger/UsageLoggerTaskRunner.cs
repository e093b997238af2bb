/*
 * Runs a scheduled task that asks every usage logger the factory can create to record usage. The
 * work runs on a background task, so GoAsync returns at once. Loggers run one after another, and
 * an exception in one is logged so the others still run.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.Manager.Usage;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using NLog;

namespace Selnevel.BRIDEMEX.MC.TaskControl.UsageLogger
{
    public class UsageLoggerTaskRunner : TaskRunner
    {
        private static InstanceFactory<Manager.Usage.UsageLogger> s_usageLoggerFactory =
            new InstanceFactory<Manager.Usage.UsageLogger>();

        static readonly Logger s_logger = LogManager.GetCurrentClassLogger();

        public override void GoAsync(ScheduledTask i_task)
        {
            // Accepts only tasks whose OwnerClass is exactly "UsageLogger", with case counting;
            // anything else throws before any work starts.
            if (i_task.OwnerClass != "UsageLogger") throw new InvalidOperationException();
            
            Task.Factory.StartNew(() => Go(i_task));
        }

        private static void Go(ScheduledTask i_task)
        {
            s_logger.Info("start usage log task: {0}", i_task.TaskId);

            // This query is lazy: Any creates the first logger, and the foreach below creates
            // every logger again.
            var loggers = s_usageLoggerFactory.Names.Select(n => s_usageLoggerFactory.Create(n));
            if (!loggers.Any()) {
                s_logger.Info("no usage logger, end task: {0}", i_task.TaskId);
                return;
            }

            foreach (Manager.Usage.UsageLogger logger in loggers)
            {
                try
                {
                    s_logger.Debug("log usage of {0}", logger.GetType().Name);
                    logger.Log();
                }
                catch (Exception ex)
                {
                    // Catches the exception so that one failing logger does not stop the rest of
                    // the loop.
                    s_logger.Error(ex, "unexpected exception occourred in {0} : {1}", logger.GetType().Name, ex.Message);
                }
            }

            s_logger.Info("finish usage log task: {0}", i_task.TaskId);
        }
    }
}
