using Selnevel.BRIDEMEX.MC.Agent.Router;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace Selnevel.BRIDEMEX.MC.Agent.Task
{
    /// <summary>
    /// A procxy object to call API defined in agent router from Task
    /// </summary>
    public static class RouterAPIFacade
    {
        /// <summary>
        /// Agent Router
        /// </summary>
        public static Selnevel.BRIDEMEX.MC.Agent.Router.Routing Routing { get; set; }

        /// <summary>
        /// Service names the router dispatches on; each call adds a method name and its arguments.
        /// </summary>
        private const string TaskAPI = "TaskAPI";
        private const string DeviceAPI = "DeviceAPI";
        private const string StorageAPI = "StorageAPI";
        private const string AgentAPI = "AgentAPI";

        /// <summary>
        /// get task instance
        /// </summary>
        /// <param name="i_instanceId"></param>
        /// <returns></returns>
        public static TaskInstanceDTO GetTaskInstance(Guid i_instanceId)
        {
            return Routing.FuncCall<Guid, TaskInstanceDTO>(TaskAPI, "GetTaskInstance", i_instanceId);
        }

        /// <summary>
        /// get subtask instances
        /// </summary>
        /// <param name="i_instanceId"></param>
        /// <returns></returns>
        public static ICollection<SubtaskInstanceDTO> GetSubtaskInstances(Guid i_instanceId)
        {
            return Routing.FuncCall<Guid, ICollection<SubtaskInstanceDTO>>(TaskAPI, "GetSubtaskInstances", i_instanceId);
        }

        /// <summary>
        /// get subtask instances
        /// </summary>
        /// <param name="i_instanceId"> As batchId</param>
        /// <returns></returns>
        public static ICollection<SubtaskInstanceDTO> GetSubtaskInstancesForBatch(Guid i_instanceId)
        {
            return Routing.FuncCall<Guid, ICollection<SubtaskInstanceDTO>>(TaskAPI, "GetSubtaskInstancesForBatch", i_instanceId);
        }

        /// <summary>
        /// get subtask instance
        /// </summary>
        /// <param name="i_instanceId"></param>
        /// <returns></returns>
        public static SubtaskInstanceDTO GetSubtaskInstance(Guid i_instanceId)
        {
            return Routing.FuncCall<Guid, SubtaskInstanceDTO>(TaskAPI, "GetSubtaskInstance", i_instanceId);
        }

        /// <summary>
        /// get all Subtask Instances
        /// including running subtask instances
        /// </summary>
        /// <param name="i_instananceId"></param>
        /// <returns></returns>
        public static ICollection<SubtaskInstanceDTO> GetAllSubtaskInstances(Guid i_instananceId)
        {
            return Routing.FuncCall<Guid, ICollection<SubtaskInstanceDTO>>(TaskAPI, "GetAllSubtaskInstances", i_instananceId);
        }

        /// <summary>
        /// get task configuration
        /// </summary>
        /// <param name="i_instanceId"></param>
        /// <param name="i_class"></param>
        /// <param name="i_name"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static string GetTaskConfig(Guid i_instanceId, string i_class, string i_name, params string[] args)
        {
            // The router receives the class name first and then the instance id, which differs
            // from this method's parameter order.
            return Routing.FuncCall<string, Guid, string, string[], string>(TaskAPI, "GetTaskConfig", i_class, i_instanceId, i_name, args);
        }

        /// <summary>
        /// post subtask result
        /// </summary>
        /// <param name="i_hooker"></param>
        /// <param name="i_instanceId"></param>
        /// <param name="i_deviceId"></param>
        /// <param name="i_contents"></param>
        /// <param name="i_status"></param>
        /// <param name="i_result"></param>
        /// <param name="i_isDirect"></param>
        public static void PostSubtaskResult(string i_hooker, Guid i_instanceId, Guid i_deviceId, string i_contents,
            SubtaskInstanceDTO.TaskStatus i_status, string i_result, bool i_isDirect)
        {
            Routing.ActionCall(TaskAPI, "PostSubtaskResult", i_hooker, i_instanceId, i_deviceId, i_contents, i_status, i_result, i_isDirect);
        }

        /// <summary>
        /// post subtask result
        /// the seq number is set manually
        /// </summary>
        /// <param name="i_hooker"></param>
        /// <param name="i_instanceId"></param>
        /// <param name="i_deviceId"></param>
        /// <param name="i_contents"></param>
        /// <param name="i_status"></param>
        /// <param name="i_result"></param>
        /// <param name="i_isDirect"></param>
        /// <param name="i_postId"></param>
        /// <param name="i_seq"></param>
        public static void PostSubtaskResult(string i_hooker, Guid i_instanceId, Guid i_deviceId, string i_contents,
            SubtaskInstanceDTO.TaskStatus i_status, string i_result, bool i_isDirect, Guid i_postId, int i_seq)
        {
            // The caller supplies the post id and sequence number instead of the defaults.
            Routing.ActionCall(TaskAPI, "PostSubtaskResult", i_hooker, i_instanceId, i_deviceId, i_contents, i_status, i_result, i_isDirect, i_postId, i_seq);
        }

        /// <summary>
        /// send subtask result
        /// </summary>
        /// <param name="i_hooker"></param>
        /// <param name="i_instanceId"></param>
        /// <param name="i_deviceId"></param>
        /// <param name="i_contents"></param>
        /// <param name="i_status"></param>
        /// <param name="i_result"></param>
        /// <param name="i_isDirect"></param>
        public static void SendSubtaskResult(string i_hooker, Guid i_instanceId, Guid i_deviceId, string i_contents,
            SubtaskInstanceDTO.TaskStatus i_status, string i_result, bool i_isDirect)
        {
            Routing.ActionCall(TaskAPI, "SendSubtaskResult", i_hooker, i_instanceId, i_deviceId, i_contents, i_status, i_result, i_isDirect);
        }

        #region Device
        /// <summary>
        /// get all device
        /// </summary>
        /// <returns></returns>
        public static ICollection<DeviceDTO> GetDevices()
        {
            return Routing.FuncCall<ICollection<DeviceDTO>>(DeviceAPI, "GetDevices");
        }

        /// <summary>
        /// get all device
        /// </summary>
        /// <param name="i_deviceType"></param>
        /// <returns></returns>
        public static ICollection<DeviceDTO> GetDevices(string i_deviceType)
        {
            return Routing.FuncCall<string, ICollection<DeviceDTO>>(DeviceAPI, "GetDevices", i_deviceType);
        }

        /// <summary>
        /// Gets the device dto.
        /// </summary>
        /// <param name="i_deviceId">The i_device id.</param>
        /// <returns></returns>
        public static DeviceDTO GetDevice(Guid i_deviceId)
        {
            return Routing.FuncCall<Guid, DeviceDTO>(DeviceAPI, "GetDevice", i_deviceId);
        }

        /// <summary>
        /// Gets the device credential.
        /// </summary>
        /// <param name="i_deviceId">The i_device id.</param>
        /// <param name="i_protorol">The i_protorol.</param>
        /// <param name="i_privilege">The i_privilege.</param>
        /// <returns></returns>
        public static DeviceAuthInfoDto GetDeviceCredential(Guid i_deviceId, string i_protorol, DeviceAuthInfoDto.AccessPrivilege i_privilege)
        {
            return Routing.FuncCall<Guid, string, DeviceAuthInfoDto.AccessPrivilege, DeviceAuthInfoDto>(DeviceAPI, "GetDeviceCredential", i_deviceId, i_protorol, i_privilege);
        }

        /// <summary>
        /// Sets the device credential.
        /// </summary>
        /// <param name="i_credential">The i_credential.</param>
        public static void SetDeviceCredential(DeviceAuthInfoDto i_credential)
        {
            Routing.ActionCall(DeviceAPI, "SetDeviceCredential", i_credential);
        }

        /// <summary>
        /// Gets the device default authentication.
        /// </summary>
        /// <param name="i_protocol">The i_protocol.</param>
        /// <param name="i_privilege">The i_privilege.</param>
        /// <returns></returns>
        public static ICollection<T> GetDeviceDefaultCredential<T>(string i_protocol, DeviceAuthInfoDto.AccessPrivilege i_privilege)
        {
            // The router returns JSON text, which is read as a collection of the caller's type.
            return JsonConvert.DeserializeObject<ICollection<T>>(Routing.FuncCall<string, DeviceAuthInfoDto.AccessPrivilege, string>(DeviceAPI, "GetDefaultCredentials", i_protocol, i_privilege));
        }

        /// <summary>
        /// set device power state
        /// </summary>
        /// <param name="i_deviceId"></param>
        /// <param name="i_state"></param>
        /// <returns></returns>
        public static bool SetDevicePowerState(Guid i_deviceId, DevStatus i_state)
        {
            return Routing.FuncCall<Guid, DevStatus, bool>(DeviceAPI, "SetDevicePowerState", i_deviceId, i_state);
        }

        /// <summary>
        /// get device power state
        /// </summary>
        /// <param name="i_deviceId"></param>
        /// <returns></returns>
        public static DevStatus GetDevicePowerState(Guid i_deviceId)
        {
            return Routing.FuncCall<Guid, DevStatus>(DeviceAPI, "GetDevicePowerState", i_deviceId);
        }

        /// <summary>
        /// add devices into Agent.Database
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="i_deviceType"></param>
        /// <param name="i_devices"></param>
        public static void AddDevices<T>(string i_deviceType, IList<T> i_devices) where T : class
        {
            // Devices travel as JSON so the router does not need to know the concrete type.
            Routing.ActionCall(DeviceAPI, "AddOrUpdateDevices", i_deviceType, JsonConvert.SerializeObject(i_devices));
        }

        /// <summary>
        /// add device into Agent.Database
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="i_deviceType"></param>
        /// <param name="i_device"></param>
        public static void UpdateDevice<T>(string i_deviceType, T i_device) where T : class
        {
            Routing.ActionCall(DeviceAPI, "UpdateDevice", i_deviceType, JsonConvert.SerializeObject(i_device));
        }

        /// <summary>
        /// get concrete device from database
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="i_deviceId"></param>
        /// <returns></returns>
        public static T GetConcreteDevice<T>(Guid i_deviceId) where T : class
        {
            var device = Routing.FuncCall<Guid, string>(DeviceAPI, "GetConcreteDevice", i_deviceId);
            // A blank or whitespace reply means no device and gives null rather than a deserialize
            // error.
            return string.IsNullOrWhiteSpace(device) ? null : JsonConvert.DeserializeObject<T>(device);
        }

        /// <summary>
        /// get concrete device from database
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="i_deviceType"></param>
        /// <returns></returns>
        public static IList<T> GetConcreteDevices<T>(string i_deviceType) where T : class
        {
            var device = Routing.FuncCall<string, string>(DeviceAPI, "GetConcreteDevices", i_deviceType);
            // A blank reply gives null, not an empty list.
            return string.IsNullOrWhiteSpace(device) ? null : JsonConvert.DeserializeObject<List<T>>(device);
        }

        /// <summary>
        /// Gets the device identifier.
        /// </summary>
        /// <param name="i_addr">The i_addr.</param>
        /// <returns></returns>
        public static Guid GetDeviceId(PhysicalAddress i_addr)
        {
            return Routing.FuncCall<PhysicalAddress, Guid>(DeviceAPI, "GetDeviceId", i_addr);
        }

        /// <summary>
        /// is in service periods
        /// </summary>
        /// <param name="i_local"></param>
        /// <returns></returns>
        public static bool IsInServicePeriods(DateTime i_local)
        {
            return Routing.FuncCall<DateTime, bool>(DeviceAPI, "IsInServicePeriods", i_local);
        }
        
        /// <summary>
        /// get device query setting
        /// </summary>
        /// <returns></returns>
        public static CommSettingsDTO GetCommSettings()
        {
            return Routing.FuncCall<CommSettingsDTO>(DeviceAPI, "GetCommSettings");
        }

        #endregion

        #region Storage
        /// <summary>
        /// get file 
        /// </summary>
        /// <param name="i_path"></param>
        /// <returns></returns>
        public static FileInfo GetFile(string i_path)
        {
            return Routing.FuncCall<string, FileInfo>(StorageAPI, "GetFile", i_path);
        }

        /// <summary>
        /// save file
        /// </summary>
        /// <param name="i_path"></param>
        /// <param name="i_node"></param>
        /// <param name="i_data"></param>
        public static void SaveFile(string i_path, string i_node, FileInfo i_data)
        {
            // A new id and sequence 0 are used, so each call counts as a separate single-part
            // save.
            Routing.ActionCall(StorageAPI, "SaveFile", i_path, i_node, Guid.NewGuid(), 0, i_data);
        }

        /// <summary>
        /// save file
        /// </summary>
        /// <param name="i_path"></param>
        /// <param name="i_node"></param>
        /// <param name="i_id"></param>
        /// <param name="i_seq"></param>
        /// <param name="i_data"></param>
        public static void SaveFile(string i_path, string i_node, Guid i_id, int i_seq, FileInfo i_data)
        {
            Routing.ActionCall(StorageAPI, "SaveFile", i_path, i_node, i_id, i_seq, i_data);
        }
        #endregion

        #region Cash
      

        /// <summary>
        /// Built once, when the class is first used; it stays null when no implementation is found.
        /// </summary>
        private static ILastDataStore LastDataStoreInstance { get; } = CreateLastDataStoreInstance();

        private static ILastDataStore CreateLastDataStoreInstance()
        {
            // The first implementation the factory names is used; any others are ignored.
            var factory = new InstanceFactory<ILastDataStore>();
            if (factory.Names.Count == 0)
                return null;

            return factory.Create(factory.Names.ElementAt(0));
        }

        /// <summary>
        /// get lats data
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="i_name"></param>
        /// <param name="i_source"></param>
        /// <returns></returns>
        public static LastData<T> GetLastData<T>(string i_name, Guid i_source) where T : class
        {
            // Returns null when no store exists, the same as when nothing is stored.
            return LastDataStoreInstance?.GetLastData<T>(i_name, i_source);
        }

        /// <summary>
        /// set las data
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="i_name"></param>
        /// <param name="i_source"></param>
        /// <param name="i_data"></param>
        public static void SetLastData<T>(string i_name, Guid i_source, T i_data) where T : class
        {
            // Does nothing when no store exists.
            LastDataStoreInstance?.SetLastData(i_name, i_source, i_data);
        }

        #endregion

        #region Agent

        /// <summary>
        /// Get agent status information
        /// </summary>
        /// <returns></returns>
        public static AgentDTO GetAgentInformation()
        {
            return Routing.FuncCall<AgentDTO>(AgentAPI, "GetAgentInformation");
        }
        #endregion
    }
}
