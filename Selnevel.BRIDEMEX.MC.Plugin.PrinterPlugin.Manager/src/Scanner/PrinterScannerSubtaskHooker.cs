/*
 * Handles a finished printer scan subtask. It parses the JSON result into a ScanResultDto and
 * posts the printer record to the node provider. It then converts each resource list into model
 * rows tagged with the subtask's device ID and stores them one type at a time. Hook logs and stops
 * on an empty, unparsable or null result, and returns null on every path. HookDirect runs the same
 * work and returns its input unchanged.
 */
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;
using NLog;

using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Scanner.Model;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Scanner
{
	public class PrinterScannerSubtaskHooker : SubtaskHooker
	{
		private static Logger s_logger = LogManager.GetCurrentClassLogger();

        #region Inherited SubtaskHook method
        public override SubtaskInstanceDTO Hook(SubtaskInstanceDTO i_in)
		{
			s_logger.Debug("PrinterScannerSubtaskHooker process device {0}", i_in.DeviceId);

			// An empty result is warned about only when the subtask completed as failed; in every
			// other status it returns quietly.
			if (string.IsNullOrWhiteSpace(i_in.Result))
			{
				if (i_in.Status == SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED)
				{
					s_logger.Warn("no result in printer scanner subtask result: {0}", i_in.Status);
				}

				return null;
			}
            
			ScanResultDto result = null;
            try
            {
                result = JsonConvert.DeserializeObject<ScanResultDto>(i_in.Result);

            }
            catch (JsonException ex)
            {                                  
				// Only JSON errors are caught here, and the raw result is logged so the bad
				// payload can be inspected.
				s_logger.Error(ex, "could not deserialize to ScanResultDTO: {0}", i_in.Result);

                return null;   
            }
            
            if (result == null)
            {
				s_logger.Warn("null result in printer scanner subtask result.");
				return null;
            }

			// A missing list stays null here and becomes an empty list below, so SetResources is
			// called for every resource type even when the scan returned none of that type.
			var apps = result.Applications?.Select(app => new Application(i_in.DeviceId, app)).ToList();
			var firms = result.Firmwares?.Select(firm => new Firmware(i_in.DeviceId, firm)).ToList();
			var options = result.Options?.Select(op => new OptionUnit(i_in.DeviceId, op)).ToList();
			var pdls = result.Interpreters?.Select(pdl => new Interpreter(i_in.DeviceId, pdl)).ToList();
			var storages = result.Storages?.Select(st => new HrStorage(i_in.DeviceId, st)).ToList();

			// The printer is sent as a one-element JSON array before its resources are stored.
			NodeProvider.AddOrUpdateConcreteDevices("Printer", JsonConvert.SerializeObject(new List<PrinterPostDto> { result.Printer }));

			this.SetResources(apps ?? new System.Collections.Generic.List<Application>());
			this.SetResources(firms ?? new System.Collections.Generic.List<Firmware>());
			this.SetResources(options ?? new System.Collections.Generic.List<OptionUnit>());
			this.SetResources(pdls ?? new System.Collections.Generic.List<Interpreter>());
			this.SetResources(storages ?? new System.Collections.Generic.List<HrStorage>());

			s_logger.Debug("Update device resources: {0}", i_in.DeviceId);

			return null;
		}

		private void SetResources<T>(IEnumerable<T> resources) where T: DeviceResource, new()
		{
			// Each call opens and disposes its own NodeProvider, so the five resource types are
			// written in separate provider sessions.
			using (var nodeProvider = new NodeProvider())
			{
				nodeProvider.SetResources(resources);
			}
		}

		public override SubtaskInstanceDTO HookDirect(SubtaskInstanceDTO i_in)
		{
			Hook(i_in);
			return i_in;
		}
        #endregion
    }
}
