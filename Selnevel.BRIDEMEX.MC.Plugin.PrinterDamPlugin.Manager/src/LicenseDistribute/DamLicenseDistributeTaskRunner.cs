namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.LicenseDistribute
{
    using Selnevel.BRIDEMEX.MC.Node;
    using Selnevel.BRIDEMEX.MC.Node.Model;
    using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;
    using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model;
    using Selnevel.BRIDEMEX.MC.Tasks.ScheduleTaskRunner;
    using Selnevel.BRIDEMEX.MC.TaskControl;
    using Selnevel.BRIDEMEX.MC.TaskControl.Model;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Represents a distribute license task class.
    /// </summary>
    public class DamLicenseDistributeTaskRunner : ScheduleTaskRunner
    {
        /// <summary>
        /// Owner class key returned by GetOwnerKlass; changing it detaches this runner from tasks
        /// already registered under the old name.
        /// </summary>
        private const string OWNER_CLASS = "DamLicenseDistribute";

        /// <summary>
        /// Device and license pairs built per run; a device appears once per license, or once with
        /// a null License when it has none.
        /// </summary>
        private ICollection<DeviceWithLicense> m_deviceWithLicenses;

        private LicenseDistributeTaskContents m_taskContents;

        /// <summary>
        /// Gets ownerClass of license distribute registration.
        /// </summary>
        /// <returns>Owner class name.</returns>
        protected override string GetOwnerKlass()
        {
            return OWNER_CLASS;
        }

        /// <summary>
        /// Check the task before the task execution
        /// </summary>
        public override void ValidateTaskContents()
        {
            // Must run before GetTargetDevices or MakeBatchTaskInstance, because both read
            // m_taskContents set here.
            this.ValidateTaskContents(this.ScheduledTask);
        }

        /// <summary>
        /// Check the task before the task execution
        /// </summary>
        /// <param name="i_task">Task.</param>
        public void ValidateTaskContents(ScheduledTask i_task)
        {
            // Null or empty contents cannot describe a distribution, so the task is rejected
            // before any parsing.
            if (string.IsNullOrEmpty(i_task.Contents))
            {
                throw new ScheduleTaskValidateException();
            }

            try
            {
                // Any JSON failure is reported as a validation failure rather than a parse error,
                // so callers only handle ScheduleTaskValidateException.
                this.m_taskContents = JsonConvert.DeserializeObject<LicenseDistributeTaskContents>(i_task.Contents);
            }
            catch (Exception)
            {
                throw new ScheduleTaskValidateException();
            }
        }

        /// <summary>
        /// Gets target devices.
        /// </summary>
        /// <returns>Target device collection.</returns>
        public override ICollection<DeviceBase> GetTargetDevices()
        {
            ICollection<DeviceBase> targetDeviceCollection = base.GetTargetDevices();
            // A manual target selection with no chosen devices leaves nothing to distribute to, so
            // the task is rejected.
            if (this.m_taskContents.TargetSelection && !targetDeviceCollection.Any())
            {
                throw new ScheduleTaskValidateException();
            }

            IEnumerable<DeviceBase> result;

            using (NodeProvider nodeProvider = new NodeProvider())
            using (PrinterDamProvider damProvider = new PrinterDamProvider())
            {
                // Filter active licenses which are found from license file ids.
                // Then merge those licenses with device to create list of device and license entity
                this.m_deviceWithLicenses = this.GetDevicesFromLicenses(this.m_taskContents.LicenseIds, damProvider, nodeProvider).ToList<DeviceWithLicense>();

                // If target selection option choose Create new target,
                // it would select devices manually.
                if (this.m_taskContents.TargetSelection && targetDeviceCollection.Any())
                {
                    // Manual selection: only the chosen devices are kept, paired with their
                    // licenses or with wildcard licenses.
                    result = this.CreateSubtaskTargets(targetDeviceCollection, damProvider).Select(x => x.DeviceBase).ToList();
                }
                else
                {
                    // Otherwise the devices come from the licenses themselves, one entry per
                    // device and license pair, so a device may repeat here.
                    result = this.m_deviceWithLicenses.Select(x => x.DeviceBase).ToList();
                }
            }

            // Only devices whose Manufacturer is exactly "Selnevel" are returned; the comparison
            // is case sensitive.
            return result.Where(dev => dev.Manufacturer == "Selnevel").ToList();
        }

        /// <summary>
        /// Gets the content of a Sub task.
        /// </summary>
        /// <param name="deviceId">Device ID.</param>
        /// <returns>The subtask content</returns>
        public override string GetSubtaskContent(Guid deviceId)
        {
            return this.GetSubTaskContents(deviceId);
        }

        private string GetSubTaskContents(Guid deviceId)
        {
            // Throws if deviceId is not in m_deviceWithLicenses, since FirstOrDefault then yields
            // null; the id must come from the list built in the same run.
            bool canSpeakIpv4 = this.m_deviceWithLicenses.FirstOrDefault(dev => dev.DeviceBase.DeviceId == deviceId).DeviceBase.CanSpeakIpv4();

            // Entries with a null License mark a device with no license, so they are dropped and
            // such a device gets an empty Licenses list.
            var list = this.m_deviceWithLicenses.Where(dev => dev.DeviceBase.DeviceId == deviceId && dev.License != null)
                                                .Select(x => x.License);

            var distributeLicense = new DistributeLicensesDto()
            {
                CanSpeakIpv4 = canSpeakIpv4,
                Licenses = list.ToList(),
            };

            return JsonConvert.SerializeObject(distributeLicense);
        }

        /// <summary>
        /// Returns task instance ID and create subtask instance.
        /// </summary>
        /// <param name="i_task">Task.</param>
        /// <param name="i_batchTaskId">Batch task ID.</param>
        /// <param name="i_batchTaskInstanceId">Batch task instance ID.</param>
        /// <param name="regions">Task instance region.</param>
        /// <returns>Task instance ID.</returns>
        public override Guid MakeBatchTaskInstance(ScheduledTask i_task, Guid i_batchTaskId, Guid i_batchTaskInstanceId, string regions = "*")
        {
            // Re-parses the task contents here, since this entry point does not go through
            // ValidateTaskContents() on ScheduledTask.
            ValidateTaskContents(i_task);

            TaskInstance task = i_task.CreateTaskInstance(regions, i_batchTaskInstanceId);

            var targetDeviceCollection = this.GetBatchTarget(i_batchTaskId, regions);

            IEnumerable<DeviceWithLicense> list;

            using (TaskControlProvider tskCtrlProvider = new TaskControlProvider())
            using (NodeProvider nodeProvider = new NodeProvider())
            using (PrinterDamProvider damProvider = new PrinterDamProvider())
            {
                // Filter active licenses which are found from license file ids.
                // Then merge those licenses with device to create list of device and license entity
                this.m_deviceWithLicenses = this.GetDevicesFromLicenses(this.m_taskContents.LicenseIds, damProvider, nodeProvider).ToList<DeviceWithLicense>();
                // Replaces m_deviceWithLicenses with the batch targets, so GetSubTaskContents
                // below sees only these devices.
                list = this.CreateSubtaskTargets(targetDeviceCollection, damProvider);

                // The task instance is stored before any subtask rows, which reference its
                // InstanceId.
                tskCtrlProvider.AddTaskInstance(task);
            }

            // Subtasks are inserted at most 100 per bulk call; 250 devices give three calls of
            // 100, 100 and 50.
            int limitRow = 100;

            // Devices are made distinct by id first, because a device with several licenses
            // appears once per license but needs one subtask carrying all of them.
            foreach (IEnumerable<DeviceBase> t in list.Select(x => x.DeviceBase).DistinctByDeviceId().ToList<DeviceBase>().SliceIntoChunk<DeviceBase>(limitRow))
            {
                var subTaskInstances = t.Select(dev => new SubtaskInstance
                {
                    AgentId = dev.AgentId,
                    InstanceId = task.InstanceId,
                    DeviceId = dev.DeviceId,
                    Contents = this.GetSubTaskContents(dev.DeviceId)
                });

                using (var provider = new TaskControlProvider())
                {
                    provider.BulkAddSubtaskInstances(subTaskInstances);
                }
            }

            return task.InstanceId;
        }

        /// <summary>
        /// Copy the task content when recover the task.
        /// </summary>
        /// <param name="contents">Contents.</param>
        /// <returns>Content.</returns>
        public override string CopyContentsForRecover(string contents)
        {
            var currentContent = JsonConvert.DeserializeObject<LicenseDistributeTaskContents>(contents);
            // A recovered task always distributes to an explicit device list, never back to the
            // license-derived targets.
            currentContent.TargetSelection = true;

            return JsonConvert.SerializeObject(currentContent);
        }

        /// <summary>
        /// Returns only the given target devices, each paired with its licenses, or once with a
        /// null License if it has none.
        /// </summary>
        private IEnumerable<DeviceWithLicense> CreateSubtaskTargets(IEnumerable<DeviceBase> targetDevices, PrinterDamProvider damProvider)
        {
            // Find license which ApplicationID equal * and targetSelection to all devices.
            IEnumerable<DeviceWithLicense> licenseWithAllPrintersAndLicenseWithAll = damProvider.GetLicenses().Where(l => this.m_taskContents.LicenseIds.Contains(l.FileId.ToString()) && l.Active)
                                                                                                               .Where(s => s.SerialNos.Any(serialNo => serialNo == "*"))
                                                                                                               .Where(l => (l.DeviceIds == null || l.DeviceIds.Count == 0)
                                                                                                                        && (l.GroupIds == null || l.GroupIds.Count == 0))
                                                                                                               .SelectMany(lic => targetDevices.Select(target => new DeviceWithLicense()
                                                                                                               {
                                                                                                                   DeviceBase = target,
                                                                                                                   License = new LicenseDto
                                                                                                                   {
                                                                                                                       ApplicationId = lic.ApplicationId,
                                                                                                                       FileId = lic.FileId,
                                                                                                                       LogicalPath = lic.LogicalPath,
                                                                                                                       Category = (Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA.LicenseCategory)Enum.Parse(typeof(Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA.LicenseCategory), lic.Category.ToString()),
                                                                                                                       Functions = lic.Functions
                                                                                                                   }
                                                                                                               }));

            // Merge object.
            this.m_deviceWithLicenses = this.m_deviceWithLicenses.Concat(licenseWithAllPrintersAndLicenseWithAll).ToList();

            // Find the target devices which have no the license and device in target.
            IEnumerable<DeviceWithLicense> deviceWithoutLicenses = targetDevices.SelectMany(target =>
            {
                // If one device has multiple license then we find list of license from device id and return
                if (!this.m_deviceWithLicenses.Any(dev => dev.DeviceBase.DeviceId == target.DeviceId))
                {
                    // List of Device and License Entity.
                    IEnumerable<DeviceWithLicense> data = new List<DeviceWithLicense>()
                    {
                        new DeviceWithLicense(target)
                    };

                    return data;
                }
                else
                {
                    return this.m_deviceWithLicenses.Where(dev => dev.DeviceBase.DeviceId == target.DeviceId);
                }
            });

            // Materialized so that m_deviceWithLicenses no longer depends on itself through the
            // lazy query above; the returned sequence is still lazy and is enumerated again by
            // callers.
            this.m_deviceWithLicenses = deviceWithoutLicenses.ToList();

            return deviceWithoutLicenses;
        }

        /// <summary>
        /// Only active licenses whose FileId string appears in licenseFileIds are used; ids are
        /// compared as strings, so their format must match Guid.ToString().
        /// </summary>
        private IEnumerable<DeviceWithLicense> GetDevicesFromLicenses(ICollection<string> licenseFileIds, PrinterDamProvider damProvider, NodeProvider nodeProvider)
        {
            IEnumerable<License> activeLicenses = damProvider.GetLicenses().Where(l => licenseFileIds.Contains(l.FileId.ToString()) && l.Active);

            return activeLicenses.MergeWithDevice(nodeProvider);
        }
    }
}
