/*
 * Post-processes the printer discovery results that agents report, saving each printer with its
 * credentials and keeping per-agent running totals of added and unmanaged devices. Hook handles
 * batched results: AddOrUpdateDevices saves the batch and removes new printers that fail the
 * task's filters, checked through IsMatch, or, with no filters and the flag on, whose manufacturer
 * differs from a fixed string. UpdateTempCounts then adds the batch counts to totals held in
 * temporary local storage, under one key per task instance and agent. HookDirect handles a single
 * posted printer and then runs every registered end-of-discovery plugin on it. The task runner
 * deletes the stored totals when the task ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.PrinterDevice.Model;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using Selnevel.BRIDEMEX.MC.Manager;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Newtonsoft.Json;
using NLog;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Selnevel.BRIDEMEX.MC.Commons.Flagger;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Discovery
{
    public class PrinterDiscoverySubtaskHooker : SubtaskHooker
    {
        /// <summary>
        /// Feature flag name checked through Flagger to decide whether newly created printers from
        /// other manufacturers are removed.
        /// </summary>
        private const string FlagRenmevik = "renmevik";
        /// <summary>
        /// A subtask that already failed is returned unchanged. Otherwise Result must hold
        /// DiscoveryResultDto JSON, and it is rewritten with Printers cleared and with Added and
        /// Unmanaged set to the running totals for this instance and agent, not only this batch.
        /// Any exception marks the subtask COMPLETED_FAILED with a null Result.
        /// </summary>
        public override SubtaskInstanceDTO Hook(SubtaskInstanceDTO i_in)
        {
            if (i_in.Status == SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED)
            {
                return i_in;
            }

            try
            {
                var discoveryResult = JsonConvert.DeserializeObject<DiscoveryResultDto>(i_in.Result);
                if (discoveryResult.Printers != null)
                {
                    long[] addUnmanaged;
                    if (discoveryResult.Printers.Count != 0)
                    {
                        int[] added2Unmanaged = AddOrUpdateDevices(discoveryResult.Printers, i_in.InstanceId);
                        addUnmanaged = this.UpdateTempCounts(i_in.InstanceId, i_in.AgentId, added2Unmanaged);
                    }
                    else
                    {
                        // An empty batch still goes through UpdateTempCounts with zero counts, so
                        // Added and Unmanaged report the totals stored so far; for example, stored
                        // [4, 1] stays [4, 1].
                        addUnmanaged = this.UpdateTempCounts(i_in.InstanceId, i_in.AgentId, new int[2]);
                    }

                    discoveryResult.Added = addUnmanaged[0];
                    discoveryResult.Unmanaged = addUnmanaged[1];

                    // Agents are told to refresh their devices only when IsTerminated reports
                    // true, not after each intermediate batch.
                    if (i_in.IsTerminated())
                    {
                        TaskControlProvider.SendAgentNotifications("DeviceAPI", "OnUpdateDevices");
                    }
                }
                // Printers is cleared before reserializing, so the stored Result carries only the
                // summary fields.
                discoveryResult.Printers = null;
                i_in.Result = JsonConvert.SerializeObject(discoveryResult);
            }
            catch (Exception e)
            {
                s_logger.Warn("Failed to deserialize JSON to DiscoveryResultDTO.");
                s_logger.Warn(e.ToString());
                i_in.Result = null;
                i_in.Status = SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED;
            }

            return i_in;
        }

        /// <summary>
        /// Handles one printer posted directly by an agent; a subtask in any status other than
        /// COMPLETED is returned untouched.
        /// </summary>
        public override SubtaskInstanceDTO HookDirect(SubtaskInstanceDTO i_in)
        {
            if (i_in.Status == SubtaskInstanceDTO.TaskStatus.COMPLETED)
            {
                var postDto = JsonConvert.DeserializeObject<PrinterPostDto>(i_in.Result);
                Printer printer = null;
                bool isSaved = false;
                // A printer whose CreationDate is at or after this moment, 100 ms before now, is
                // taken as created by the AddOrUpdateDiscoveredPrinter call below; an older date
                // means an existing printer was updated.
                DateTime threshold = DateTime.UtcNow.AddMilliseconds(-100);

                using (var provider = new PrinterProvider())
                {
                    try
                    {
                        printer = provider.AddOrUpdateDiscoveredPrinter(ModelConverter.DtoToPrinter(postDto), out isSaved);
                        // With the flag on, a new printer whose manufacturer is not "selnevel" is
                        // removed as a device. A missing manufacturer counts as not "selnevel".
                        if (Flagger.IsEnabled(FlagRenmevik) &&
                            printer != null &&
                            printer.Manufacturer?.ToLowerInvariant() != "selnevel" &&
                            printer.CreationDate>= threshold)
                        {
                            using (var nodeProvider = new NodeProvider())
                            {
                                nodeProvider.RemoveDevice(printer.DeviceId);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        s_logger.Error(e, "failed to add/update printer.");
                        // Resetting printer skips the credential, notification and post-process
                        // steps below; the subtask is marked failed with an empty DeviceId and the
                        // Result "others".
                        printer = null;
                        i_in.Status = SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED;
                        i_in.DeviceId = Guid.Empty;
                        i_in.Result = "others";
                    }
                }

                // A printer removed under the flag above is still non-null here, so it still gets
                // its credentials, the notification and the post processes.
                if (printer != null)
                {
                    foreach (var credential in postDto.Credentials)
                    {
                        var info = new DeviceAuthInfo(printer.DeviceId, credential.Protocol, credential.Privilege)
                        {
                            AuthData = credential.AuthData
                        };

                        using (var nodeProvider = new NodeProvider())
                        {
                            nodeProvider.SetDeviceCredential(info);
                        }
                    }

                    // notify agent controller
                    if (isSaved)
                    {
                        // Sent only when AddOrUpdateDiscoveredPrinter reports isSaved, and only to
                        // the posting agent, which is looked up by AgentId.
                        var notification = new Selnevel.BRIDEMEX.MC.TaskControl.Model.AgentNotification()
                        {
                            AgentId = i_in.AgentId,
                            ObserverClass = "DeviceAPI",
                            Operation = "OnUpdateDevices",
                            Arguments = null
                        };
                        Agent agent;
                        using (var provider = new NodeProvider())
                        {
                            agent = provider.GetAgent(i_in.AgentId);
                        }

                        Scheduler.Scheduler.SendAgentNotification(agent, notification);
                    }

                    // run comlemental postprocesses
                    foreach (var proc in s_onEndDiscoveryFactory.Names.Select(n => s_onEndDiscoveryFactory.Create(n)))
                    {
                        // Each plugin runs in its own try block, so a failing plugin is logged and
                        // the rest still run.
                        try
                        {
                            proc.OnEndDirectDiscovery(printer.DeviceId);
                        }
                        catch (Exception ex)
                        {
                            s_logger.Error(ex, "exception thrown in {0}.OnEndDirectDiscovery", proc.GetType().FullName);
                        }
                    }
                }
            }

            return i_in;
        }

        /// <summary>
        /// Saves a batch of posted printers and returns a two-element array {added, unmanaged} for
        /// this batch. Filters and AsManaged come from the task instance contents; if the instance
        /// is not found, filters stay null, AsManaged stays true and no filter is applied.
        /// </summary>
        private int[] AddOrUpdateDevices(ICollection<PrinterPostDto> printerPostDtos, Guid instanceId)
        {
            Filter[] filters = null;
            bool asManaged = true;

            using (var provider = new TaskControlProvider())
            {
                var taskInstance = provider.GetTaskInstance(instanceId);
                if (taskInstance != null)
                {
                    var contents = JsonConvert.DeserializeObject<PrinterDiscoveryTaskContents>(taskInstance.Contents);
                    filters = contents.Filters;
                    asManaged = contents.AsManaged;

                    if (filters != null && filters.Any())
                    {
                        // lowercase conversions for filters
                        foreach (var filter in filters)
                        {
                            // Filter values are lowercased once here, so IsMatch can compare them
                            // with lowercased printer fields.
                            filter.Values = filter.Values.Select(v => v.ToLowerInvariant()).ToArray();
                        }
                    }
                }
            }

            // A printer whose CreationDate is at or after one second before now counts as newly
            // created in this call; updated existing printers have earlier dates.
            var deviceThreshold = DateTime.UtcNow.AddSeconds(-1);

            int addedCount = 0;
            int unmanagedCount = 0;
            using (var printerProvider = new PrinterProvider())
            using (var nodeProvider = new NodeProvider())
            {
                foreach (var printer in printerPostDtos)
                {
                    s_logger.Debug("add or update printer entiry: mac={0}, serial={1}, ip={2}, productName={3}",
                        printer.PhysicalAddress, printer.SerialNumber, printer.IPv4Address, printer.ProductName);

                    try
                    {
                        Printer savedPrinter;
                        bool isSaved;

                        savedPrinter = printerProvider.AddOrUpdateDiscoveredPrinter(ModelConverter.DtoToPrinter(printer), out isSaved);
                        // if saved new devce (discovered/registered) is not match filter then set its state unmanaged
                        if (savedPrinter != null && savedPrinter.CreationDate >= deviceThreshold)
                        {
                            if (filters != null && filters.Any())
                            {
                                // A new printer is removed when its match result differs from
                                // AsManaged. With AsManaged true, printers that don't match are
                                // removed; with AsManaged false, printers that match are.
                                if (IsMatch(savedPrinter, filters) != asManaged)
                                {
                                    // filter out this printer and set unmanaged
                                    nodeProvider.RemoveDevice(savedPrinter.DeviceId);
                                    // Setting State locally is what makes the counter below treat
                                    // this printer as unmanaged.
                                    savedPrinter.State = DeviceBase.DeviceState.Removed;
                                }
                            } else if (Flagger.IsEnabled(FlagRenmevik))
                            {
                                // Without filters, the flag applies the same manufacturer rule as
                                // HookDirect, and a null Manufacturer also counts as different.
                                if (savedPrinter.Manufacturer?.ToLowerInvariant() != "selnevel")
                                {
                                    nodeProvider.RemoveDevice(savedPrinter.DeviceId);
                                    savedPrinter.State = DeviceBase.DeviceState.Removed;
                                }
                            }
                        }

                        // register credentials
                        if (savedPrinter != null)
                        {
                            // Credentials are stored for every saved printer, including one that
                            // was just removed.
                            foreach (var credential in printer.Credentials)
                            {
                                var info = new DeviceAuthInfo(savedPrinter.DeviceId, credential.Protocol, credential.Privilege)
                                {
                                    AuthData = credential.AuthData
                                };

                                nodeProvider.SetDeviceCredential(info);
                            }

                            // A printer in the Removed state counts only as unmanaged, even if it
                            // was created in this call. An existing printer that was only updated
                            // counts toward neither total.
                            if (savedPrinter.State == DeviceBase.DeviceState.Removed)
                            {
                                ++unmanagedCount;
                            }
                            else if (savedPrinter.CreationDate > deviceThreshold)
                            {
                                ++addedCount;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A printer that throws is logged and skipped, adds to neither count, and
                        // the loop goes on to the next one.
                        s_logger.Error(ex, "failed to add/update printer.");
                    }
                }

                return new int[2] { addedCount, unmanagedCount };
            }
        }

        /// <summary>
        /// Returns true only if the printer passes every filter. A filter name other than the four
        /// listed leaves the value empty, and an unlisted operation leaves isOk false, which fails
        /// the match. Example: ProductName StartsWith ["lx"] on "LX-200" compares "lx-200" and
        /// passes.
        /// </summary>
        private static bool IsMatch(Printer printer, Filter[] filters)
        {
            foreach (var filter in filters)
            {
                string value = string.Empty;
                switch (filter.Name)
                {
                    case nameof(Printer.Manufacturer): value = printer.Manufacturer; break;
                    case nameof(Printer.ProductName): value = printer.ProductName; break;
                    case nameof(Printer.DeviceName): value = printer.DeviceName; break;
                    case nameof(Printer.Location): value = printer.Location; break;
                }

                // values were converted to lower at first time.
                bool isOk = false;
                value = value.ToLowerInvariant();
                switch (filter.Operation)
                {
                    case Filter.Op.In:
                        isOk = filter.Values.Contains(value);
                        break;

                    case Filter.Op.StartsWith:
                        isOk = filter.Values.Any(v => value.StartsWith(v));
                        break;

                    case Filter.Op.EndsWith:
                        isOk = filter.Values.Any(v => value.EndsWith(v));
                        break;

                    case Filter.Op.Contains:
                        isOk = filter.Values.Any(v => value.Contains(v));
                        break;

                    case Filter.Op.NotIn:
                        isOk = !filter.Values.Contains(value);
                        break;
                }

                if (!isOk)
                {
                    return false;
                }
            }

            return true;
        }

        private static NLog.Logger s_logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Supplies the plugins that HookDirect runs, created by name on each call.
        /// </summary>
        private static InstanceFactory<IEndPrinterDiscovery> s_onEndDiscoveryFactory = new InstanceFactory<IEndPrinterDiscovery>();
        /// <summary>
        /// Static, so every hooker instance in the process serializes the read-add-write of the
        /// temp counts.
        /// </summary>
        private static readonly object s_locker = new object();
        /// <summary>
        /// Temp counters expire after 24 hours, which also clears entries the task runner never
        /// deletes.
        /// </summary>
        private static readonly TimeSpan DefaultExpire = new TimeSpan(24, 0, 0);
        /// <summary>
        /// Adds counts[0] (added) and counts[1] (unmanaged) to the totals stored under the key,
        /// starting from [0, 0] when nothing is stored, then writes the totals back and returns
        /// them. Example: stored [3, 1] plus [2, 0] gives [5, 1]. The key format must match the one
        /// the task runner deletes.
        /// </summary>
        private long[] UpdateTempCounts(Guid taskId, Guid agentId, int[] counts)
        {
            var key = $"PrinterDiscoveryTask_{taskId}_{agentId}";
            lock (s_locker)
            {
                using (var localConfigProvider = new LocalConfigProvider())
                {
                    var tempStorage = localConfigProvider.GetTempStorage<long[]>(key) ?? new long[2];
                    tempStorage[0] += counts[0];
                    tempStorage[1] += counts[1];
                    localConfigProvider.SetTempStorage(key, tempStorage, DefaultExpire);
                    return tempStorage;
                }
            }
        }
    }
}
