/*
 * Builds the table layout and row source for the per-device results of one task instance. The
 * constructor reads the task once to learn whether it is a batch and, for reports, which optional
 * device columns to include, and then BuildSettings lays out the columns. BuildDataSource fetches
 * the devices in the user's region, joins them with the instance's subtasks and maps each one to a
 * SubTaskLogForDevice row. For batch tasks both halves depend on GetChilds giving the same ordered
 * child list, so that each extra column's index matches its result's position in BatchChildren.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.DBModel;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.TaskLog
{
    public class SubTaskLogDeviceTableSettingsBase : TableSettings<SubTaskLogForDevice, SubtaskNDeviceInstanceEntity>
    {
        /// <summary>
        /// True only when the task instance exists and its OwnerClass is "Batch"; it switches on
        /// the per-child columns and the BatchChildren values.
        /// </summary>
        private readonly bool m_isBatch;
        /// <summary>
        /// Attachment options from the task, present only for report tables. When null, the IP
        /// column is shown and the MAC, host and serial columns are not.
        /// </summary>
        private readonly IDictionary<string, bool> m_options;

        /// <summary>
        /// Both fields must be set before BuildSettings runs, because the column layout reads them.
        /// A missing task gives a non-batch table with no options.
        /// </summary>
        public SubTaskLogDeviceTableSettingsBase(string Language, Guid instanceId, bool isReport = false) : base(Language, "base")
        {
            using (var provider = new TaskControlProvider())
            {
                var task = provider.GetTaskInstance(instanceId);

                m_isBatch = task != null && task.OwnerClass == "Batch";
                m_options = isReport && task != null ? task.NotifyAttachOptions : null;
            }

            BuildSettings(instanceId);
        }

        /// <summary>
        /// Registers the query that produces the rows. An empty region filter returns no rows, and
        /// a null filter passes a null query to GetAllDevices. Users who may edit also get subtasks
        /// whose device was deleted, labelled with a localized placeholder name. Other users get
        /// only subtasks of existing devices.
        /// </summary>
        protected void BuildDataSource(Guid instanceId, string language, UserRegionDto userRegion = null)
        {
            DataFrom<TaskControlProvider>((query, provider) =>
            {
                using (var nodeProvider = new NodeProvider())
                {
                    var task = provider.GetTaskInstance(instanceId);
                    // An explicit region passed in takes precedence over the one looked up for the
                    // current Username.
                    var region = userRegion ?? GetUserRegionInfo(Username);
                    var canEdit = TaskLogTableSettings.CanUserEdit(region, task);

                    var regionFilter = RegionUtils.GetRegionFilter(region);
                    if (RegionUtils.IsFilterEmpty(regionFilter))
                    {
                        return new List<SubTaskLogForDevice>();
                    }
                    
                    var regionQuery = regionFilter == null ? null :  new Query(new List<Filter> { regionFilter }, null);
                    
                    var deviceList = nodeProvider.GetAllDevices(regionQuery);
                    var subtasks = canEdit ?
                        provider.GetSubtaskNDeviceInstances(deviceList, instanceId, L10N.X("base", "tasklog-detail.component.deleted.device", Language), query) :
                        provider.GetSubtaskNExistingDeviceInstances(deviceList, instanceId, query);

                    // The child list is built only for batches, and it must come out in the same
                    // order as the columns made in BuildSettings.
                    IEnumerable<Tuple<Guid, string>> children = null;
                    if (m_isBatch)
                    {
                        var units = JsonConvert.DeserializeObject<BatchTaskUnitDto[]>(task.Contents);
                        children = GetChilds(units, provider);
                    }
                    return subtasks.Select(s =>
                    {
                        // A reduced copy of the subtask: Contents is left empty instead of being
                        // copied from the row.
                        var subtask = new TaskControl.Model.SubtaskInstance()
                            {
                                InstanceId = s.InstanceId, AgentId = s.AgentId, DeviceId = s.DeviceId, Contents = string.Empty,
                                Status = s.Status, Result = s.Result, EndedDate = s.EndedDate
                            };
                            
                            
                        // The address is stored as a long. A value of 0 means no address and
                        // becomes null instead of being converted.
                        return new SubTaskLogForDevice(subtask)
                        {
                            DeviceName = s.DeviceName,
                            IPv4Address = s.IPv4Address == 0 ? null : NetUtils.LongToIPv4Address(s.IPv4Address),
                            Location = s.Location,
                            MacAddress = s.MacAddress,
                            Hostname = s.Hostname,
                            SerialNumber = s.SerialNumber,
                            BatchChildren = m_isBatch ? GetBatchResult(s.Result, children, language) : null
                        };
                    }).ToList();
                }
            }, "");
        }
        
        private UserRegionDto GetUserRegionInfo(string username)
        {
            using (var provider = new NodeProvider())
            {
                return provider.GetUserRegionInfo(username);
            }
        }

        /// <summary>
        /// Returns one localized status text per child, in the order of children, so element i
        /// fills batch column i. The JSON maps child task ids in Guid.ToString() form to status
        /// names. A child with no entry, or a null JSON, yields an empty string. Example:
        /// {"idA":"COMPLETED"} with children A and B gives the localized tasklog.status.COMPLETED
        /// text for A and "" for B.
        /// </summary>
        private static IEnumerable<string> GetBatchResult(string json, IEnumerable<Tuple<Guid, string>> children, string language)
        {
            if (json == null)
            {
                return children.Select((c) => "");
            }

            var results = JsonConvert.DeserializeObject<IDictionary<string, string>>(json);

            return children.Select((c) =>
            {
                string res;
                var found = results.TryGetValue(c.Item1.ToString(), out res);
                return found ? L10N.X("base", "tasklog.status." + res, language) : "";
            });

        }
        
        /// <summary>
        /// Columns come in this order: device name, optional IP, MAC, host and serial, then
        /// location, status and last-modified date, then one column for each batch child.
        /// </summary>
        private void BuildSettings(Guid instanceId)
        {
            var superClass = new List<ColumnSettings>
            {
                Column(vm => vm.DeviceName, X("device.deviceName"), sortable: true, Id: "deviceName",
                    Query: Query<string>(SubtaskNDeviceInstanceEntity=>SubtaskNDeviceInstanceEntity.DeviceName))
            };

            // With no options the IP column is shown by default. With options present it needs
            // includeIp set to true, so a missing key hides it.
            if (m_options == null || (m_options.TryGetValue("includeIp", out bool flag) && flag))
            {
                superClass.Add(Column(vm => vm.IPv4Address, X("device.ipv4Address"), sortable: true, Id: "ipv4Address",
                    Query: Query<long>(SubtaskNDeviceInstanceEntity=>SubtaskNDeviceInstanceEntity.IPv4Address)));
            }
            
            // The MAC, host and serial columns appear only when options exist and the matching
            // flag is true.
            if (m_options != null && (m_options.TryGetValue("includeMac", out flag) && flag))
            {
                superClass.Add(Column(vm => vm.MacAddress, X("device.macAddress"), sortable: true,
                    Query: Query<string>(SubtaskNDeviceInstanceEntity=>SubtaskNDeviceInstanceEntity.MacAddress)));
            }
            
            if (m_options != null && (m_options.TryGetValue("includeHost", out flag) && flag))
            {
                superClass.Add(Column(vm => vm.Hostname, X("device.hostname"), sortable: true,
                    Query: Query<string>(SubtaskNDeviceInstanceEntity=> SubtaskNDeviceInstanceEntity.Hostname)));
            }
            
            if (m_options != null && (m_options.TryGetValue("includeSerial", out flag) && flag))
            {
                superClass.Add(Column(vm => vm.SerialNumber, X("device.serialNumber"), sortable: true,
                    Query: Query<string>(SubtaskNDeviceInstanceEntity=> SubtaskNDeviceInstanceEntity.SerialNumber)));
            }
            
            // Status values are shown as localized text by adding the tasklog.status. prefix
            // before lookup.
            superClass.AddRange(new[] {
                Column(vm => vm.Location, X("device.location"), sortable: true, Id: "location",
                    Query: Query<string>(SubtaskNDeviceInstanceEntity=>SubtaskNDeviceInstanceEntity.Location)),
                Column(vm => vm.SubtaskInstance.Status, X("subtasklog.status"), true, true, null, "status",
                    Query<string>(SubtaskNDeviceInstanceEntity=>SubtaskNDeviceInstanceEntity.Status_),
                    stt => L10N.X("base", "tasklog.status." + stt, Language), true),
                Column(vm => vm.SubtaskInstance.EndedDate, X("common.label.lastModified"), false, true, null,
                    "localeDate",
                    Query<DateTime?>(SubtaskNDeviceInstanceEntity=>SubtaskNDeviceInstanceEntity.EndedDate))
            });
            
            if (m_isBatch)
            {
                using (var provider = new TaskControlProvider())
                {
                    // Reads the task again to get its batch Contents. This branch runs only when
                    // m_isBatch is true, so the instance existed at construction.
                    var units = JsonConvert.DeserializeObject<BatchTaskUnitDto[]>(provider.GetTaskInstance(instanceId).Contents);
                    
                    // Each child column reads BatchChildren at its own index i. It takes the child
                    // task id as its column id and the task name as its header.
                    var otherColumns = GetChilds(units, provider).Select((c, i) =>
                        Column(vm => vm.BatchChildren.ElementAt(i), c.Item2, false, true, null, c.Item1.ToString()));
                    Table(superClass.Concat(otherColumns).ToArray());
                }
            }
            else
            {
                Table(superClass.ToArray());
            }
        }

        /// <summary>
        /// Flattens the batch tree depth-first: each Task unit comes first, then its If branch,
        /// then its Else branch. Units of any other type are skipped, along with everything nested
        /// under them. Example: [A(If: [B], Else: [C]), D] gives A, B, C, D. Each Task unit costs
        /// one GetTaskInstance call to fetch its name.
        /// </summary>
        private IEnumerable<Tuple<Guid,string>> GetChilds(IEnumerable<BatchTaskUnitDto> units, TaskControlProvider provider)
        {
            List<Tuple<Guid, string>> list = new List<Tuple<Guid, string>>();

            foreach (var unit in units.Where((u) => u.UnitType == BatchTaskUnitDto.BatchUnitType.Task))
            {
                var task = provider.GetTaskInstance(unit.TaskId);
                list.Add(Tuple.Create(unit.TaskId, task.Name));
                if (unit.If != null && unit.If.Any())
                {
                    list = list.Concat(GetChilds(unit.If, provider)).ToList();
                }
                if (unit.Else != null && unit.Else.Any())
                {
                    list = list.Concat(GetChilds(unit.Else, provider)).ToList();
                } 
            }

            return list;
        }

        private string GetStatusText(SubtaskInstanceDTO.TaskStatus stt)
        {
            return L10N.X("base", "tasklog.status." + stt, Language);
        }

        private ColumnSettings CreateBatchChildColumn(Tuple<Guid, string> c, int i)
        {
            return Column(vm => vm.BatchChildren.ElementAt(i), c.Item2, false, true, null, c.Item1.ToString());
        }
    }
}
