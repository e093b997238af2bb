using Selnevel.BRIDEMEX.MC.DTO.MA;
using System;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.MCAgent.DeviceAPI
{
    /// <summary>
    /// Source of device data and settings for the agent. Devices come back two ways: GetDevices
    /// returns typed DeviceDTO objects, while the GetConcrete and update methods pass each device
    /// or batch as an opaque string keyed by a device type string. A credential is looked up by
    /// device id, protocol and AccessPrivilege together, so a read credential and a write
    /// credential for the same protocol are separate entries. This interface does not define what
    /// happens on an unknown id, type or name.
    /// </summary>
    public interface IDeviceSourceApi
    {
        /// <summary>
        /// Gets all devices.
        /// </summary>
        /// <returns>List of device object.</returns>
        ICollection<DeviceDTO> GetDevices();

        /// <summary>
        /// Gets the device credential.
        /// </summary>
        /// <param name="deviceId">The device id.</param>
        /// <param name="protocol">The protocol.</param>
        /// <param name="privilege">Denotes read or write privilege of credential.</param>
        /// <returns>Device credential.</returns>
        DeviceAuthInfoDto GetDeviceCredential(Guid deviceId, string protocol, DeviceAuthInfoDto.AccessPrivilege privilege);

        /// <summary>
        /// Sets the device credential.
        /// </summary>
        /// <param name="credential">The credential.</param>
        void SetDeviceCredential(DeviceAuthInfoDto credential);

        /// <summary>
        /// Gets the device.
        /// </summary>
        /// <param name="deviceId">The device id.</param>
        /// <returns>Device string.</returns>
        string GetConcreteDevice(Guid deviceId);

        /// <summary>
        /// Gets the devices.
        /// </summary>
        /// <param name="deviceType">The device type.</param>
        /// <returns>Device string.</returns>
        string GetConcreteDevices(string deviceType);

        /// <summary>
        /// Adds the or update devices.
        /// </summary>
        /// <param name="deviceType">The device type.</param>
        /// <param name="devices">The device collection.</param>
        void AddOrUpdateDevices(string deviceType, string devices);

        /// <summary>
        /// Updates the device.
        /// </summary>
        /// <param name="deviceType">The device type.</param>
        /// <param name="device">The device.</param>
        void UpdateDevice(string deviceType, string device);

        /// <summary>
        /// Gets the configuration.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>Configuration string.</returns>
        string GetConfig(string name);
    }
}
