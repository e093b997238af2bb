/*
 * Delivers address book sets to printers as a scheduled task. It reads the task's JSON settings
 * and picks target devices either from the user's selection or from the devices and device groups
 * linked to chosen address book sets. It keeps only devices whose resources pass an AbmAbility
 * filter and builds one JSON subtask content per device, listing that device's sets and their
 * check results. ValidateTaskContents must run before GetTargetDevices, and target computation (or
 * MakeBatchTaskInstance) must run before GetSubtaskContent, because each step fills instance
 * fields the next one reads. Sets collected while building subtask contents are then written as
 * per-book JSON files to storage under the owner class and task instance id. OnEndTask deletes
 * those files and GoFinished forgets the collected state.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Node.Storage;
using Selnevel.BRIDEMEX.MC.Node.Storage.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.AbilityAcquire.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Tasks.ScheduleTaskRunner;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AddrType = Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model.AddrType;
using EmailAddress = Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model.EmailAddress;
using FaxAddress = Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model.FaxAddress;
using FileAddress = Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model.FileAddress;
using IFaxAddress = Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model.IFaxAddress;
using AddressBase = Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA.AddressBase;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.AddressBookDelivery
{
    /// <summary>
    /// タスクランナー
    /// </summary>
    public class AbmAddressBookDeliveryTaskRunner : ScheduleTaskRunner
    {
        #region Const 
        /// <summary>
        /// Owner class
        /// </summary>
        public const string OWNERCLASS = "AbmAddressBookDelivery";

        /// <summary>
        /// File name which intermidate file saved in file storage
        /// </summary>
        private const string FILE_NAME = "addressBookData.json";

        /// <summary>
        /// To trim G3/G4 uriMode whenn return to UI
        /// </summary>
        public const string FAX_G3G4_URICOMMODE = "ip_auto";
        #endregion

        /// <summary>
        /// Address book sets whose books SaveFile writes to storage. Only GetSubtaskContent adds to
        /// it, once per set id, and GoFinished empties it.
        /// </summary>
        private readonly List<AddressBookSet> m_addressBookSets = new List<AddressBookSet>();

        /// <summary>
        /// Computes the check result embedded for each set in the subtask content; this one
        /// instance serves every subtask the runner builds.
        /// </summary>
        private readonly AbmAddressBookSetChecker abmAddressBookSetChecker = new AbmAddressBookSetChecker();

        /// <summary>
        /// Target devices paired with their resources, after the AbmAbility filter.
        /// GetSubtaskContent looks devices up here, so a device that failed the filter is not found
        /// and gets content marked unsupported.
        /// </summary>
        private ICollection<DeviceWithResource> m_deviceWithResources;

        /// <summary>
        /// Each address book set with the ids of its devices. GetSetWithDevice limits these ids to
        /// the current targets; GenerateSetWithDevices does not. GetSubtaskContent chooses a
        /// device's sets from this list.
        /// </summary>
        private ICollection<SetWithDevices> m_setWithDevices;

        /// <summary>
        /// Settings parsed from the task contents by ValidateTaskContents. GetTargetDevices reads
        /// TargetSelection and AddressBookSetIds from it, so validation has to run first.
        /// </summary>
        private AddressBookDeliverySettingsDto m_addressBookDeliverySettingsDto;

        #region Public
        /// <summary>
        /// This function is called when abm task is ended.
        /// Target function TASK-40 Clear temp file in OnEndTask  
        /// </summary>
        /// <param name="instanceId">Task Instance ID</param>
        public override void OnEndTask(Guid instanceId)
        {
            StorageManager storageManager = new StorageManager();
            // Deletes every stored file matching the owner class and this instance id, the same
            // prefix Save builds, e.g.
            // AbmAddressBookDelivery/{instanceId}/{bookId}/addressBookData.json. ToList takes the
            // whole listing before any file is deleted.
            storageManager.List($"^{OWNERCLASS}/" + instanceId.ToString() + "/*", true).ToList().ForEach(file =>
            {
                storageManager.Delete(file);
            }); ;
        }
        #endregion
        #region Inherits
       
        /// <summary>
        /// Get task owner
        /// </summary>
        /// <returns></returns>
        protected override string GetOwnerKlass()
        {
            return OWNERCLASS;
        }

        /// <summary>
        /// 後処理
        /// </summary>
        public override void GoFinished()
        {
            base.GoFinished();
            // After the base class finishes, the collected sets are cleared and the device and set
            // lookups dropped, so nothing from this run reaches later calls. RemoveRange over the
            // full count empties the list; the parsed settings field is kept.
            if (m_addressBookSets != null)
            {
                int count = this.m_addressBookSets.Count;
                m_addressBookSets.RemoveRange(0, count);
                m_deviceWithResources = null;
                m_setWithDevices = null;
            }
        }

        /// <summary>
        /// Validate and save the contents of the task.
        /// </summary>
        public override void ValidateTaskContents()
        {
            // Parses the runner's ScheduledTask contents into the settings field that
            // GetTargetDevices depends on.
            ValidateTaskContents(this.ScheduledTask);
        }

        /// <summary>
        /// Override abstract function to generate target devices for task
        /// </summary>
        public override ICollection<DeviceBase> GetTargetDevices()
        {
            // TargetSelection true takes the base runner's device selection; false resolves
            // devices from the address book sets named in the settings. Either path, when it finds
            // devices, also fills m_deviceWithResources and m_setWithDevices for
            // GetSubtaskContent.
            if (m_addressBookDeliverySettingsDto.TargetSelection)
            {
                return GetTargetDevicesAccordingUserSelected();
            }
            return GetTargetDevicesAccordingAddressBookSets();
        }

        /// <summary>
        /// This function is used for copy task for recover pattern. It must be override if copy function is needed.
        /// </summary>
        /// <param name="contents"></param>
        /// <returns></returns>
        public override string CopyContentsForRecover(string contents)
        {
            // Copy the task TargetSelection : true
            AddressBookDeliverySettingsDto taskContent = JsonConvert.DeserializeObject<AddressBookDeliverySettingsDto>(contents);
            // The recovered copy always targets the user's selection and carries no set ids, so
            // GetTargetDevices takes the base device list instead of resolving sets again. For
            // example, settings with TargetSelection false and two set ids come back with
            // TargetSelection true and an empty array. The other DTO fields are re-serialized as
            // read.
            taskContent.TargetSelection = true;
            taskContent.AddressBookSetIds = new Guid[0];
            return JsonConvert.SerializeObject(taskContent);
        }
        #endregion
        #region Public derived
        /// <summary>
        /// Make batch task instance
        /// </summary>
        /// <param name="i_task">Task</param>
        /// <param name="i_batchTaskId">Batch task ID</param>
        /// <param name="i_batchTaskInstanceId">Batch task instance ID</param>
        /// <param name="regions">Region</param>
        /// <returns></returns>
        public override Guid MakeBatchTaskInstance(ScheduledTask i_task, Guid i_batchTaskId, Guid i_batchTaskInstanceId, string regions = "*")
        {
            // Batch targets for the given batch task and regions. Unlike the GetTargetDevices
            // paths, this list is not filtered, so devices that fail the ability filter still get
            // a subtask below, with unsupported content.
            var targetDevs = GetBatchTarget(i_batchTaskId, regions);

            // Builds the set-to-device map, limited to these targets, before any GetSubtaskContent
            // call reads it.
            GetSetWithDevice(targetDevs);

            var ability = new AbmAbility { IsSupport = true };
            m_deviceWithResources = targetDevs.FilterByAbility<AbmAbility>(new[] { ability.GetAbmAbilityFilter() });

            var resources = m_deviceWithResources.Select(res => res.DeviceResource).ToList();

            // Returns the device's AbmAbility resource, or null when the device failed the filter
            // or its resource is of another type. SelectSubtask receives it together with the
            // content factory.
            Func<Guid, AbmAbility> callback = id => resources.FirstOrDefault(x => x.DeviceId.Equals(id)) as AbmAbility;

            Guid instanceId;
            // The task instance is stored first so its InstanceId exists before the subtasks that
            // refer to it are built.
            using (var taskControlProvider = new TaskControlProvider())
            {
                var savedTaskInstance = i_task.CreateTaskInstance(regions, i_batchTaskInstanceId);
                taskControlProvider.AddTaskInstance(savedTaskInstance);
                instanceId = savedTaskInstance.InstanceId;
            }

            // Devices are de-duplicated by id and added in chunks of 100, each chunk through its
            // own provider. For example, 250 distinct devices give chunks of 100, 100 and 50.
            foreach (var chunk in targetDevs.DistinctByDeviceId().ToList().SliceIntoChunk(100))
            {
                // The Select is deferred, so subtasks, and any GetSubtaskContent calls made
                // through the delegate, are produced only when the chunk is enumerated during the
                // bulk add. Those calls are what fill m_addressBookSets.
                IEnumerable<SubtaskInstance> subtasks = chunk.Select(dev => dev.SelectSubtask(instanceId, callback, () => GetSubtaskContent(dev.DeviceId)));

                using (var taskControlProvider = new TaskControlProvider())
                {
                    taskControlProvider.BulkAddSubtaskInstances(subtasks);
                }
            }

            using (var taskControlProvider = new TaskControlProvider())
            {
                // Runs after every chunk is added, so the end check covers all subtasks of the
                // instance.
                taskControlProvider.TaskEndedIfAllSubtaskEnded(instanceId);
            }

            // Has to follow subtask creation, because the sets it writes are the ones
            // GetSubtaskContent collected.
            SaveFile(instanceId);

            return instanceId;
        }

        /// <summary>
        /// Create subtask content json string according to device and save address book files
        /// </summary>
        /// <param name="deviceId">Device Id.</param>
        /// <returns>subtask content.</returns>
        public override string GetSubtaskContent(Guid deviceId)
        {
            // Passes the runner's ScheduledTask so the content can carry the NeedCheckDidfStatus
            // flag from its contents.
            return GetSubtaskContent(deviceId, this.ScheduledTask);
        }

        #endregion
        #region Private

        /// <summary>
        /// Contents validation
        /// </summary>
        /// <param name="i_task">schedule task</param>
        private void ValidateTaskContents(ScheduledTask i_task)
        {
            // Null or empty contents and any deserialization error are all reported as
            // ScheduleTaskValidateException; the original exception is not kept.
            if (string.IsNullOrEmpty(i_task.Contents))
            {
                throw new ScheduleTaskValidateException();
            }
            try
            {
                m_addressBookDeliverySettingsDto = JsonConvert.DeserializeObject<AddressBookDeliverySettingsDto>(i_task.Contents);
            }
            catch (Exception)
            {
                throw new ScheduleTaskValidateException();
            }
        }

        /// <summary>
        /// Populate addressBook and devices
        /// </summary>
        /// <param name="targets">This time target devices</param>
        private void GetSetWithDevice(ICollection<DeviceBase> targets)
        {
            // Target ids go into a HashSet so each set's devices can be intersected with them. For
            // example, a set linked to d1 and d2 plus a group holding d3, with targets d2, d3 and
            // d9, keeps d2 and d3.
            var ids = new HashSet<Guid>(targets.Select(t => t.DeviceId));
            using (var abmProvider = new PrinterAbmProvider())
            {
                m_setWithDevices = new List<SetWithDevices>();

                // Every set known to the provider is listed, even one left with no targeted
                // devices; such a set then matches no device in GetSubtaskContent.
                foreach (var set in abmProvider.GetAddressBookSets())
                {
                    SetWithDevices devices = ToSetWithDevice(set);

                    devices.DevIds = ids.Intersect(devices.DevIds).ToList();

                    m_setWithDevices.Add(devices);
                }
            }
        }

        /// <summary>
        /// Collect the devices of an address book set, including the members of its device groups
        /// </summary>
        /// <param name="set"></param>
        /// <returns></returns>
        private SetWithDevices ToSetWithDevice(AddressBookSet set)
        {
            // The HashSet drops duplicates when a device is linked directly and also through a
            // group, or through two groups.
            var ids = new HashSet<Guid>(set.DeviceAddressBookSets.Select(d => d.DeviceId));

            foreach (var groupId in set.DeviceGroupAddressBookSets.Select(g => g.DeviceGroupId))
            {
                // A separate NodeProvider is opened and disposed for each linked device group.
                using (var nodeProvider = new NodeProvider())
                {
                    foreach (var dev in nodeProvider.GetGroupMembers(groupId))
                    {
                        ids.Add(dev.DeviceId);
                    }
                }
            }

            var addressBook = new SetWithDevices()
            {
                AddressBookSet = set,
                DevIds = ids
            };

            return addressBook;
        }

        /// <summary>
        /// Calculate target device if selection by user
        /// </summary>
        /// <returns></returns>
        private ICollection<DeviceBase> GetTargetDevicesAccordingUserSelected()
        {
            var ability = new AbmAbility { IsSupport = true };
            // Targets are the base runner's selected devices that pass the AbmAbility filter; the
            // set map built next is limited to exactly these devices.
            m_deviceWithResources = base.GetTargetDevices().FilterByAbility<AbmAbility>(new[] { ability.GetAbmAbilityFilter() });

            var targets = m_deviceWithResources.Select(x => x.DeviceBase).ToList();
            GetSetWithDevice(targets);
            return targets;
        }

        /// <summary>
        /// Calculate target device if selection by AbsSet
        /// </summary>
        /// <returns></returns>
        private ICollection<DeviceBase> GetTargetDevicesAccordingAddressBookSets()
        {
            // Returns no devices when no set ids are configured. In this and the next two early
            // returns, m_deviceWithResources keeps whatever it held before.
            if (!m_addressBookDeliverySettingsDto.AddressBookSetIds.Any())
            {
                return new DeviceBase[0];
            }

            List<AddressBookSet> addressBookSets;
            using (var abmProvider = new PrinterAbmProvider())
            {
                // GetAddressBookSet yields null for an unknown id, and those entries are dropped,
                // so only existing sets count.
                addressBookSets = m_addressBookDeliverySettingsDto.AddressBookSetIds
                    .Select(id => abmProvider.GetAddressBookSet(id)).
                    Where(bookset => bookset != null).
                    ToList();
            }

            if (!addressBookSets.Any())
            {
                return new DeviceBase[0];
            }

            List < SetWithDevices > setDevices = GenerateSetWithDevices(addressBookSets);
            m_setWithDevices = setDevices;

            // Flattened device ids of all selected sets; a device that belongs to two sets appears
            // twice here.
            IEnumerable<Guid> ids = setDevices.Select(l => l.DevIds).SelectMany(devIds => devIds);

            if (!ids.Any())
            {
                return new DeviceBase[0];
            }

            ICollection<DeviceBase> targetDevices;
            using (var nodeProvider = new NodeProvider())
            {
                // Turns the ids into device records, which then pass through the same AbmAbility
                // filter used by the other target paths.
                targetDevices = nodeProvider.GetDevices(ids, true).ToList();
            }

            var ability = new AbmAbility { IsSupport = true };
            m_deviceWithResources = targetDevices.FilterByAbility<AbmAbility>(new[] { ability.GetAbmAbilityFilter() });

            return m_deviceWithResources.Select(d => d.DeviceBase).ToList();
        }

        /// <summary>
        /// Create subtask json string according to device
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="i_task"> task content.</param>
        /// <returns></returns>
        private string GetSubtaskContent(Guid deviceId, ScheduledTask i_task)
        {
            // Resources of this device from the last target computation; empty when the device
            // failed the ability filter.
            var devResource = m_deviceWithResources.Where(d => d.DeviceResource.DeviceId == deviceId).Select(res => res.DeviceResource).ToList();

            var content = new AddressBookDeliveryDto();

            // NeedCheckDidfStatus is read again from the task contents on each call, separately
            // from the settings field.
            if (i_task != null && !string.IsNullOrEmpty(i_task.Contents))
            {
                content.NeedCheckDidfStatus = JsonConvert.DeserializeObject<AddressBookDeliverySettingsDto>(i_task.Contents).NeedCheckDidfStatus;
            }

            DevicePlatform devicePlatform;

            // Supported content needs a resource that is an AbmAbility whose DevicePlatform string
            // parses to the DevicePlatform enum. Any other case falls to the else branch.
            if (devResource.Any() && devResource.ElementAt(0) is AbmAbility ability &&
                Enum.TryParse(ability.DevicePlatform, out devicePlatform))
            {
                content.DevicePlatform = devicePlatform;

                // Every set whose device list includes this device, in map order.
                List<AddressBookSet> targetAddrBookSets = m_setWithDevices.Where(set => set.DevIds.Contains(deviceId))
                                                                    .Select(set => set.AddressBookSet).ToList();

                // A set is queued for SaveFile only when this device belongs to exactly one set
                // and that set id is not queued yet. For example, three devices all in set S queue
                // S once, while a device in both S and T queues neither.
                if (targetAddrBookSets.Count == 1 && !m_addressBookSets.Any(set => set.AddressBookSetId == targetAddrBookSets[0].AddressBookSetId))
                {
                    m_addressBookSets.AddRange(targetAddrBookSets);
                }

                // The projection is deferred: JsonConvert enumerates it at the return, so
                // GetCheckResult runs during serialization, once per set. Each book's type is
                // mapped to the DTO SetType by name, with Enum.GetName finding the name for y.Type
                // and Enum.Parse reading it back while ignoring case.
                content.AddressBookSets = targetAddrBookSets?.Select
                            (x =>
                                new AddressBookSetWoLinksDto
                                {
                                    AddressBookSetId = x.AddressBookSetId,
                                    CheckResult = GetCheckResult(x.AddressBookSetId, x?.AddressBookSetBooks),
                                    AddressBooks = x?.AddressBookSetBooks.Select(
                                        y => new AddressBookDto
                                        {
                                            AddressBookId = y.AddressBookId,
                                            AddressBookSetType = (Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA.SetType)Enum.Parse(typeof(Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA.SetType),
                                                                Enum.GetName(typeof(Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA.SetType), y.Type), true)
                                        })
                                });
                // IsSupport comes from the device's own resource rather than being fixed to true.
                content.IsSupport = ability.IsSupport;
            }
            else
            {
                // Fallback for a device without a usable ability: platform V4, no sets and
                // IsSupport false.
                content.DevicePlatform = DevicePlatform.V4;
                content.AddressBookSets = null;
                content.IsSupport = false;
            }

            return JsonConvert.SerializeObject(content);
        }


        /// <summary>
        /// After create the instance, save the files.
        /// </summary>
        public override void AfterCreateTaskInstances(Guid taskInstanceId)
        {
            // Writes files for the sets collected while the subtask contents were built, under
            // this instance id.
            SaveFile(taskInstanceId);
        }

        /// <summary>
        /// Save address book file by storage
        /// </summary>
        /// <param name="i_taskId"></param>
        private void SaveFile(Guid i_taskId)
        {
            // One provider serves all book reads and address lookups in this save.
            using (var abmProvider = new PrinterAbmProvider())
            {
                foreach (var addrBookSet in m_addressBookSets)
                {
                    foreach (var addrBookSetBook in addrBookSet.AddressBookSetBooks)
                    {
                        var addrBook = abmProvider.GetAddressBook(addrBookSetBook.AddressBookId);
                        AddressBookIntermediateFileDto addrBookFileDto = MapToDtoModel(addrBook, abmProvider);
                        // Each book becomes one JSON file at
                        // AbmAddressBookDelivery/{taskId}/{bookId}/addressBookData.json. A book
                        // that belongs to two collected sets is written twice to the same path.
                        string i_taskIdPath = "/" + i_taskId.ToString();
                        string i_addrBookIdPath = "/" + addrBook.BookId.ToString();
                        Save(addrBookFileDto, i_taskIdPath, i_addrBookIdPath);
                    }
                }
            }
        }

        /// <summary>
        /// チェック結果取得
        /// </summary>
        /// <param name="addressBookSetId">アドレス帳セットID</param>
        /// <param name="addressBookSetBooks">アドレス帳セットBookモデル</param>
        /// <returns>チェック結果DTOモデル</returns>
        private AddressBookSetCheckResultDto GetCheckResult(Guid addressBookSetId, ICollection<AddressBookSetBook> addressBookSetBooks)
        {
            return abmAddressBookSetChecker.GetCheckResult(addressBookSetId, addressBookSetBooks);
        }

        /// <summary>
        /// Save address book file
        /// </summary>
        /// <param name="i_fileDto">address book dto</param>
        /// <param name="i_taskIdPath">task id path</param>
        /// <param name="i_addrBookIdPath">address book id path</param>
        private void Save(AddressBookIntermediateFileDto i_fileDto, string i_taskIdPath, string i_addrBookIdPath)
        {
            // Both path arguments already begin with a slash, so the result reads
            // AbmAddressBookDelivery/{taskId}/{bookId}, the prefix OnEndTask matches.
            string ownerClass = OWNERCLASS + i_taskIdPath + i_addrBookIdPath;
            // The DTO is serialized to JSON and handed to storage as a UTF-8 byte stream.
            Stream stream = new MemoryStream(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(i_fileDto)));
            new StorageManager().Save(ownerClass, FILE_NAME, stream);
        }

        /// <summary>
        /// Change address book model to dto model
        /// </summary>
        /// <param name="i_addressBook">address book</param>
        /// <param name="i_abmProvider">provider</param>
        /// <returns></returns>
        private AddressBookIntermediateFileDto MapToDtoModel(AddressBook i_addressBook, PrinterAbmProvider i_abmProvider)
        {
            var addrBookIntermediateFileDto = new AddressBookIntermediateFileDto
            {
                AddressBookId = i_addressBook.BookId,
                AddressBookName = i_addressBook.Name,
                UseDstNumber = i_addressBook.UseDstNumber
            };
            // Addresses are fetched with GetExistAddressesInAddressBook by book id rather than
            // taken from the model, while groups come straight from the model.
            addrBookIntermediateFileDto.Addresses = MapToDtoAddresses(i_abmProvider.GetExistAddressesInAddressBook(addrBookIntermediateFileDto.AddressBookId));
            addrBookIntermediateFileDto.Groups = MapToDtoGroups(i_addressBook.Groups);

            return addrBookIntermediateFileDto;
        }

        /// <summary>
        /// Change address model to dto model
        /// </summary>
        /// <param name="i_addresses">Addresses</param>
        /// <returns></returns>
        private IEnumerable<AddressBase> MapToDtoAddresses(IEnumerable<AddressInAddressBook> i_addresses)
        {
            var addrBookDtoAddresses = new List<AddressBase>();

            // Each input address yields exactly one output entry, in input order.
            i_addresses.ToList().ForEach(address =>
            {
                AddressBase addrBookDtoAddress = new AddressBase();
                switch (address.Address.AddressType)
                {
                    case AddrType.Email:
                        addrBookDtoAddress = CreateEmailAddressContent(address);
                        break;
                    case AddrType.Fax:
                        addrBookDtoAddress = CreateFaxAddressContent(address);
                        break;
                    case AddrType.File:
                        addrBookDtoAddress = CreateFileAddressContent(address);
                        break;
                    case AddrType.IFax:
                        addrBookDtoAddress = CreateIFaxAddressContent(address);
                        break;
                    // An unlisted address type leaves the plain AddressBase created above, with
                    // default values, and it is still added to the output.
                    default:
                        break;
                }

                addrBookDtoAddresses.Add(addrBookDtoAddress);
            });

            return addrBookDtoAddresses;
        }

        /// <summary>
        /// Create email address dto content
        /// </summary>
        /// <param name="i_address">Address</param>
        /// <returns> Email address dto content </returns>
        private AddressBase CreateEmailAddressContent(AddressInAddressBook i_address)
        {
            // The cast relies on the AddressType tag matching the runtime type; a mismatch throws
            // InvalidCastException.
            var emailAddress = (EmailAddress)i_address.Address;
            return new Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA.EmailAddress
            {
                AddressId = emailAddress.AddressId,
                AddressType = Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA.AddrType.Email,
                Name = emailAddress.Name,
                Furigana = emailAddress.Furigana,
                AccessCode = emailAddress.AccessCode,
                Protocol = emailAddress.Protocol,
                ButtonName = i_address.ButtonName,
                EnablePartial = emailAddress.EnablePartial,
                MailAddress = emailAddress.MailAddress,
                DstNumber = i_address.DstNumber
            };
        }

        /// <summary>
        /// Create fax address dto content
        /// </summary>
        /// <param name="i_address"> </param>
        /// <returns> Fax address dto content </returns>
        private AddressBase CreateFaxAddressContent(AddressInAddressBook i_address)
        {
            var faxAddress = (FaxAddress)i_address.Address;

            Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA.FaxAddress innerFaxAddress = null;

            // UriFlag picks the variant: true builds an IPFaxAddress carrying only the Uri, false
            // a G3FaxAddress carrying only the DialData. The shared fields below are set on either
            // one.
            if (faxAddress.UriFlag)
            {
                innerFaxAddress = new IPFaxAddress
                {
                    Uri = faxAddress.Uri
                };
            }
            else
            {
                innerFaxAddress = new G3FaxAddress
                {
                    DialData = faxAddress.DialData
                };
            }

            innerFaxAddress.AddressId = faxAddress.AddressId;
            innerFaxAddress.AddressType = Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA.AddrType.Fax;
            innerFaxAddress.Name = faxAddress.Name;
            innerFaxAddress.Furigana = faxAddress.Furigana;
            innerFaxAddress.AccessCode = faxAddress.AccessCode;
            innerFaxAddress.Protocol = faxAddress.Protocol;
            innerFaxAddress.ButtonName = i_address.ButtonName;
            innerFaxAddress.Password = faxAddress.Password;
            innerFaxAddress.SubAddress = faxAddress.SubAddress;
            innerFaxAddress.FaxProtocol = faxAddress.FaxProtocol;
            innerFaxAddress.ComMode = faxAddress.ComMode;
            innerFaxAddress.EnableECM = faxAddress.EnableECM;
            innerFaxAddress.TxStartSpeed = faxAddress.TxStartSpeed;
            innerFaxAddress.LineSelect = faxAddress.LineSelect;
            // The ip_auto mode is sent as an empty string; any other UriComMode is copied
            // unchanged.
            if (faxAddress.UriComMode == FAX_G3G4_URICOMMODE)
            {
                innerFaxAddress.UriComMode = string.Empty;
            }
            else
            {
                innerFaxAddress.UriComMode = faxAddress.UriComMode;
            }
            innerFaxAddress.UriFlag = faxAddress.UriFlag;
            innerFaxAddress.DstNumber = i_address.DstNumber;

            return innerFaxAddress;
        }

        /// <summary>
        /// Create file address dto content
        /// </summary>
        /// <param name="i_address"> </param>
        /// <returns> File address dto content </returns>
        private AddressBase CreateFileAddressContent(AddressInAddressBook i_address)
        {
            var fileAddress = (FileAddress)i_address.Address;

            return new Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA.FileAddress
            {
                AddressId = fileAddress.AddressId,
                AddressType = Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA.AddrType.File,
                Name = fileAddress.Name,
                Furigana = fileAddress.Furigana,
                AccessCode = fileAddress.AccessCode,
                Protocol = fileAddress.Protocol,
                ButtonName = i_address.ButtonName,
                Password = fileAddress.Password,
                HostName = fileAddress.HostName,
                UserName = fileAddress.UserName,
                Path = fileAddress.Path,
                RememberMe = fileAddress.RememberMe,
                DstNumber = i_address.DstNumber
            };
        }

        /// <summary>
        /// Create Ifax address dto content
        /// </summary>
        /// <param name="i_address"></param>
        /// <returns></returns>
        private AddressBase CreateIFaxAddressContent(AddressInAddressBook i_address)
        {
            var ifaxAddress = (IFaxAddress)i_address.Address;

            return new Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA.IFaxAddress
            {
                AddressId = ifaxAddress.AddressId,
                AddressType = Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA.AddrType.IFax,
                Name = ifaxAddress.Name,
                Furigana = ifaxAddress.Furigana,
                AccessCode = ifaxAddress.AccessCode,
                Protocol = ifaxAddress.Protocol,
                ButtonName = i_address.ButtonName,
                EnablePartial = ifaxAddress.EnablePartial,
                MailAddress = ifaxAddress.MailAddress,
                IFaxMode = ifaxAddress.IFaxMode,
                TransSvcStr1 = ifaxAddress.TransSvcStr1,
                TransSvcStr2 = ifaxAddress.TransSvcStr2,
                IsDirectMode = ifaxAddress.IsDirectMode,
                BwPaperSize = ifaxAddress.BwPaperSize,
                BwCompressionType = ifaxAddress.BwCompressionType,
                BwResolution = ifaxAddress.BwResolution,
                BwPixelType = ifaxAddress.BwPixelType,
                BwBitsPerPixel = ifaxAddress.BwBitsPerPixel,
                ClPaperSize = ifaxAddress.ClPaperSize,
                ClCompressionType = ifaxAddress.ClCompressionType,
                ClResolution = ifaxAddress.ClResolution,
                ClPixelType = ifaxAddress.ClPixelType,
                ClBitsPerPixel = ifaxAddress.ClBitsPerPixel,
                BW_CL = ifaxAddress.BW_CL,
                DstNumber = i_address.DstNumber
            };
        }

        /// <summary>
        /// Change group model to dto model
        /// </summary>
        /// <param name="i_groups">groups</param>
        /// <returns></returns>
        private IEnumerable<Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA.AddressGroup> MapToDtoGroups(IEnumerable<Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model.AddressGroup> i_groups)
        {
            var groupContents = new List<Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA.AddressGroup>();

            i_groups.ToList().ForEach(
                group =>
                {
                    // Each model group maps to one DTO group with the same fields, in input order.
                    var groupContent = new Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA.AddressGroup
                    {
                        GroupId = group.GroupId,
                        Name = group.Name,
                        Furigana = group.Furigana,
                        ButtonName = group.ButtonName,
                        AccessCode = group.AccessCode,
                        AddressIds = group.AddressIds,
                        DstNumber = group.DstNumber
                    };

                    groupContents.Add(groupContent);
                });

            return groupContents;
        }

        /// <summary>
        /// Create SetWithDevice list.
        /// </summary>
        /// <param name="addressBookSets"></param>
        /// <returns></returns>
        private List<SetWithDevices> GenerateSetWithDevices(List<AddressBookSet> addressBookSets)
        {
            var setWithDevices = new List<SetWithDevices>();
            foreach (var addressBookSet in addressBookSets)
            {
                // Direct device links are added first, then group members, and duplicates are
                // removed at the end. For example, direct d1 and d2 with a group holding d2 and d3
                // gives d1, d2, d3.
                var ids = new List<Guid>();

                var devIdsFromSet = addressBookSet.DeviceAddressBookSets?.Select(
                        deviceAddrSet => deviceAddrSet.DeviceId);
                if (devIdsFromSet.Any())
                {
                    ids.AddRange(devIdsFromSet);
                }

                IEnumerable<Guid> devIdsFromGrp = addressBookSet.DeviceGroupAddressBookSets.Select(
                        deviceGroupAddrSet => deviceGroupAddrSet.DeviceGroupId);
                if (devIdsFromGrp.Any())
                {
                    using (var nodeProvider = new NodeProvider())
                    {
                        // The member query is lazy and runs when Any and AddRange enumerate it,
                        // both inside the using block, so GetGroupMembers is called while the
                        // provider is open, once for each enumeration.
                        IEnumerable<IEnumerable<Guid>> members = devIdsFromGrp.Select(id =>
                            nodeProvider.GetGroupMembers(id)?.Select(deviceBase => deviceBase.DeviceId));

                        if (members.Any())
                        {
                            IEnumerable<Guid> distinctIds = members.SelectMany(memberIds => memberIds);

                            if (distinctIds.Any())
                            {
                                ids.AddRange(distinctIds);
                            }
                        }
                    }
                }

                // Distinct keeps the first occurrence of each id and its position.
                setWithDevices.Add(new SetWithDevices()
                {
                    AddressBookSet = addressBookSet,
                    DevIds = ids.Distinct().ToList()
                });
            }

            return setWithDevices;
        }
        #endregion
    }
}
