/*
 * Runs the DataCleaner scheduled task on a background task. Every IDataCleaner the factory can
 * create is run once, in turn, and each failure is logged without stopping the remaining cleaners.
 */
using Selnevel.BRIDEMEX.MC.Commons.Extension;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.Node.Storage.Cleanup;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Selnevel.BRIDEMEX.MC.TaskControl.SIM.TaskAssigner;
using NLog;
using System;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.TaskControl.DataCleaner
{
	/// <summary>
	/// the class runs 'DataCleaner' task like as the class name means.
	/// </summary>
	public class DataCleanerTaskRunner : TaskRunner
	{
		public override void GoAsync(ScheduledTask i_task)
		{
			// Only tasks owned by "DataCleaner" are accepted; any other owner throws before any
			// work is queued.
			if (i_task.OwnerClass != "DataCleaner")
				throw new InvalidOperationException();

			// GoAsync returns at once; callers get no handle to wait on the cleaning.
			System.Threading.Tasks.Task.Factory.StartNew(
				() =>
				{
					Go(i_task);
				});
		}

		static void Go(ScheduledTask i_task)
		{
			s_logger.Info("start data clean task: {0}", i_task.TaskId);

			var cleaners = s_dataCleanerFactory.Names.Select(n => s_dataCleanerFactory.Create(n));

			if (!cleaners.Any())
			{
				s_logger.Info("no data to clean, then end this task: {0}", i_task.TaskId);
				return;
			}

			foreach (var cleaner in cleaners)
			{
				// A failing cleaner is logged, and the loop moves on to the next one.
				try
				{
					cleaner.Clean();
				}
				catch (Exception e)
				{
					s_logger.Error(e, "unexpected exception occourred in {0} : {1}", cleaner.GetType().Name, e.Message);
				}
			}

			s_logger.Info("finish data clean task: {0}", i_task.TaskId);
		}

		private static InstanceFactory<IDataCleaner> s_dataCleanerFactory = new InstanceFactory<IDataCleaner>();
		static Logger s_logger = LogManager.GetCurrentClassLogger();
	}
}
