using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Transactions;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.IPUtils;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Newtonsoft.Json;
using NLog;

namespace Selnevel.BRIDEMEX.MC.Node
{
    /// <summary>
    /// Device
    /// </summary>
    public abstract class DeviceAccessor
    {
        /// <summary>
        /// Stores device info.
        /// </summary>
        /// <param name="json">The device info.</param>
        /// <returns>True if success.</returns>
        public abstract bool AddOrUpdateDevices(string json);
       
        /// <summary>
        /// Updates device info.
        /// </summary>
        /// <param name="json">The device info.</param>
        /// <returns>True if success.</returns>
        public abstract bool UpdateDevice(string json);

        /// <summary>
        /// Export all device information.
        /// </summary>
        /// <param name="fileType">Type of the file.</param>
        /// <param name="exportData">if set to <c>true</c> [export data].</param>
        public abstract MemoryStream ExportDevices(DeviceImportResult.FileType fileType, bool exportData);

        /// <summary>
        /// Export device information filtered by region.
        /// </summary>
        /// <param name="fileType">Type of the file.</param>
        /// <param name="exportData">if set to <c>true</c> [export data].</param>
        /// <param name="regionIds">The region ids.</param>
        public abstract MemoryStream ExportDevices(DeviceImportResult.FileType fileType, bool exportData, IEnumerable<Guid> regionIds);

        /// <summary>
        /// Imports the devices from file.
        /// </summary>
        /// <param name="stream">File stream read by ReadFileAsync()</param>
        /// <param name="fileType">Type of the file.</param>
        /// <param name="regions">regions list</param>
        /// <returns>Summary of the import result</returns>
        public ICollection<Guid> ImportDevices(Stream stream, DeviceImportResult.FileType fileType, IEnumerable<Region> regions)
        {
            // Same import with no per-device progress callback.
            return ImportDevices(stream, fileType, regions, null);
        }

        /// <summary>
        /// Imports the devices from file.
        /// </summary>
        /// <param name="stream">File stream read by ReadFileAsync()</param>
        /// <param name="fileType">Type of the file.</param>
        /// <param name="regions">regions list</param>
        /// <param name="updateResult">Invokes after each device is imported</param>
        /// <returns>Summary of the import result</returns>
        public abstract ICollection<Guid> ImportDevices(Stream stream, DeviceImportResult.FileType fileType,
            IEnumerable<Region> regions, Action<DeviceImportResult> updateResult);

        /// <summary>
        /// obtains devices by filter condition
        /// </summary>
        /// <param name="id">indicates the device id</param>
        public abstract string GetDevice(Guid id);

        /// <summary>
        /// obtains devices by filter condition
        /// </summary>
        public abstract string GetDevices();
        
        /// <summary>
        /// obtains devices by filter condition
        /// </summary>
        /// <param name="agentId">indicates the agent id</param>       
        public abstract string GetDevices(Guid agentId);
    }
}
