/*
 * Probes one discovery target over SNMP and reports whether a printer answers there. The subtask
 * reads the SNMP parameters and the vendor-specific private MIB setting from its parent, so
 * TaskBase must be a PrinterDiscoveryTask. It first asks the device for a vendor id, uses that id
 * to pick the MIB setting, and then reads the printer with it. Every outcome is returned as a
 * SubtaskResult that copies the task id, subtask id and target, with the found printer as Result
 * on success.
 */
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using NLog;
using System;
using System.Net;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Agent.Discovery
{
    using Printer.Agent.Commons;

    public class PrinterDiscoverySubtask : SubtaskBase
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        public override SubtaskResult Go(Subtask i_subtask)
        {
            s_logger.Debug("enter: {0}", i_subtask.Target);

            // Note: this is special circumstance, in order to tell the parent task that the whole thing has done.
            if (i_subtask.Target == "")
            {
                s_logger.Debug("leave: END_OF_THE_DISCOVERY_LIST");
                // For this end marker, Status is left at the enum's default value and Result is
                // null.
                return new SubtaskResult
                {
                    TaskId = i_subtask.TaskId,
                    SubtaskId = i_subtask.SubtaskId,
                    Status = default(SubtaskResult.StatusCode),
                    Target = i_subtask.Target,
                    Result = null
                };
            }


            IPAddress address;
            // A target that does not parse as an IP address, or that NetUtils rejects as a host
            // address, fails before any SNMP traffic is sent; for example, a hostname string fails
            // TryParse here.
            if (!IPAddress.TryParse(i_subtask.Target, out address) || !NetUtils.IsValidHostIP(address))
            {
                return new SubtaskResult
                {
                    TaskId = i_subtask.TaskId,
                    SubtaskId = i_subtask.SubtaskId,
                    Status = SubtaskResult.StatusCode.Failed,
                    Target = i_subtask.Target,
                    Result = "invalid-address"
                };
            }

            // get snmp parameters.
            var smp = ((PrinterDiscoveryTask)this.TaskBase).SnmpParameters;

            // get vendorId
            int vendorId = Device.GetVendorId(address, smp);
            // The vendor id must be read first because the private MIB setting is chosen by it,
            // and GetPrinter depends on that setting. The cast throws if the parent task is of
            // another type.
            Printer.Agent.Commons.Snmp.PrivateMibSetting privateMibSetting = ((PrinterDiscoveryTask) TaskBase).GetPrivateMibSetting(vendorId);

            var printer = Device.GetPrinter(address, smp, privateMibSetting);
            
            // A device that answers but lacks either a product name or a manufacturer is not
            // counted as a printer. Clearing printer below makes the result Failed with a null
            // Result.
            if (string.IsNullOrWhiteSpace(printer.ProductName) || string.IsNullOrWhiteSpace(printer.Manufacturer))
            {
                s_logger.Warn("{0} has no product name '{1}' or manufactuere {2}.",
                    printer.GetAddress(),
                    printer.ProductName ?? "[null]",
                    printer.Manufacturer ?? "[null]");
                printer = null;
            }

            s_logger.Debug("leave: {0}", i_subtask.Target);
            return new SubtaskResult
            {
                TaskId = i_subtask.TaskId,
                SubtaskId = i_subtask.SubtaskId,
                Status = (printer != null) ? SubtaskResult.StatusCode.Success : SubtaskResult.StatusCode.Failed,
                Target = i_subtask.Target,
                Result = printer
            };
        }
    }
}
