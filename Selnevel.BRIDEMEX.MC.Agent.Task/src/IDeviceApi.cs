/*
 * Declares the device operations a task can call: looking up devices by id, type or physical
 * address, adding and updating devices from string payloads, reading and writing credentials per
 * protocol and privilege, controlling power state, reading communication settings, and checking
 * whether a local time falls in a service period. The four On… members take no arguments and
 * return nothing.
 */
using Selnevel.BRIDEMEX.MC.DTO.MA;
using System;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Agent.Task
{
    public interface IDeviceApi
    {
        void OnUpdateDevices();
        void OnUpdateCredentials();
        void OnUpdateCommSettings();
        void OnUpdateServicePeriod();
        ICollection<DeviceDTO> GetDevices();
        ICollection<DeviceDTO> GetDevices(string i_deviceType);
        DeviceDTO GetDevice(Guid i_deviceId);
        void AddOrUpdateDevices(string i_deviceType, string i_devices);
        void UpdateDevice(string i_deviceType, string i_devices);
        DeviceAuthInfoDto GetDeviceCredential(Guid i_deviceId, string i_protocol, DeviceAuthInfoDto.AccessPrivilege i_privilege);
        void SetDeviceCredential(DeviceAuthInfoDto i_credential);
        string GetDefaultCredentials(string i_protocol, DeviceAuthInfoDto.AccessPrivilege i_privilege);
        bool SetDevicePowerState(Guid i_deviceId, DevStatus i_state);
        DevStatus GetDevicePowerState(Guid i_deviceId);
        string GetConcreteDevice(Guid i_deviceId);
        string GetConcreteDevices(string i_deviceType);
        Guid GetDeviceId(System.Net.NetworkInformation.PhysicalAddress i_addr);
        bool IsInServicePeriods(DateTime i_local);
        CommSettingsDTO GetCommSettings();
    }
}
