//! @file FirmRegistInfoDtos.cs
//! @brief DTOs for firmware registration info.
//! @date 2024/05/05 Create
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Selnevel.BRIDEMEX.MC.CdsService.Model;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Firm
{
    #region DTO Classes

    /// <summary>
    /// Firmware registration information data.
    /// </summary>
    public class FirmRegInfoData
    {
        /// <summary>Firmware group information.</summary>
        public FirmGroup FirmGroupInfo { get; set; }

        /// <summary>Baseset information.</summary>
        public BaseSet BasesetInfo { get; set; }

        /// <summary>
        /// Both parts start as empty objects so callers can fill fields without null checks on the
        /// group or baseset.
        /// </summary>
        public FirmRegInfoData()
        {
            FirmGroupInfo = new FirmGroup();
            BasesetInfo = new BaseSet();
        }
    }

    /// <summary>
    /// Firmware group information.
    /// </summary>
    public class FirmGroup
    {
        /// <summary>Firmware group ID.</summary>
        public Guid FirmGroupId { get; set; }

        /// <summary>Firmware group name.</summary>
        public string FirmGroupName { get; set; }

        /// <summary>Firmware group version.</summary>
        public string FirmGroupVersion { get; set; }

        /// <summary>
        /// Defaults are the empty Guid and empty strings, never null, so an unfilled group compares
        /// and displays without null handling.
        /// </summary>
        public FirmGroup()
        {
            FirmGroupId = Guid.Empty;
            FirmGroupName = string.Empty;
            FirmGroupVersion = string.Empty;
        }
    }

    /// <summary>
    /// Baseset information.
    /// </summary>
    public class BaseSet
    {
        /// <summary>Baseset ID.</summary>
        public long BaseSetId { get; set; }

        /// <summary>Firmware info.</summary>
        public string FirmInfo { get; set; }

        /// <summary>Firmware label.</summary>
        public string FirmLabel { get; set; }

        /// <summary>Device product information list.</summary>
        public List<DeviceProduct> DeviceProductInfoList { get; set; }

        /// <summary>Firmware version information list.</summary>
        public FirmVersionInfoData[] FirmInfoList { get; set; }

        /// <summary>Additional set list.</summary>
        public List<AdditionalSet> AdditionaSetList { get; set; }

        /// <summary>Update count.</summary>
        public int UpdateCount { get; set; }

        /// <summary>Update count for DataBand.</summary>
        public int UpdateCountDataBand { get; set; }

        /// <summary>Rule information list.</summary>
        public IEnumerable<RuleInfoData> RuleInfoList { get; set; }

        /// <summary>Firmware file path.</summary>
        public string FirmFilePath { get; set; }

        /// <summary>
        /// Every list and string starts empty rather than null, so callers can enumerate or append
        /// straight after construction.
        /// </summary>
        public BaseSet()
        {
            BaseSetId = 0;
            UpdateCount = 0;
            UpdateCountDataBand = 0;
            FirmInfo = string.Empty;
            FirmLabel = string.Empty;
            DeviceProductInfoList = new List<DeviceProduct>();
            AdditionaSetList = new List<AdditionalSet>();
            // Array.Empty returns a shared zero-length array; replace the array to add entries
            // instead of trying to resize it.
            FirmInfoList = Array.Empty<FirmVersionInfoData>();
            RuleInfoList = Array.Empty<RuleInfoData>();
            FirmFilePath = string.Empty;
        }

        /// <summary>
        /// Add an additional set to the list.
        /// </summary>
        /// <param name="i_oData">Additional set data.</param>
        public void AddAdditionalSet(AdditionalSet i_oData)
        {
            // The list is created in the constructor, so this only throws if a caller has set
            // AdditionaSetList to null since then.
            AdditionaSetList.Add(i_oData);
        }
    }

    /// <summary>
    /// Additional set information.
    /// </summary>
    public class AdditionalSet
    {
        /// <summary>Additional set ID.</summary>
        public long AdditionalSetId { get; set; }

        /// <summary>Firmware info.</summary>
        public string FirmInfo { get; set; }

        /// <summary>Firmware label.</summary>
        public string FirmLabel { get; set; }

        /// <summary>Update count.</summary>
        public int UpdateCount { get; set; }

        /// <summary>Firmware version information list.</summary>
        public FirmVersionInfoData[] FirmInfoList { get; set; }

        /// <summary>Firmware file path.</summary>
        public string FirmFilePath { get; set; }

        public AdditionalSet()
        {
            AdditionalSetId = 0;
            UpdateCount = 0;
            FirmInfo = string.Empty;
            FirmLabel = string.Empty;
            FirmInfoList = Array.Empty<FirmVersionInfoData>();
            FirmFilePath = string.Empty;
        }
    }

    /// <summary>
    /// Firmware version information data.
    /// </summary>
    public class FirmVersionInfoData
    {
        /// <summary>Firmware file type.</summary>
        public string FirmType { get; set; }

        /// <summary>Firmware file name.</summary>
        public string FileName { get; set; }

        /// <summary>Firmware file version.</summary>
        public string Version { get; set; }

        /// <summary>Download flag.</summary>
        public string NoDlFlag { get; set; }

        /// <summary>
        /// Expects at least five fields; the field at index 3 is skipped and index 4 becomes
        /// NoDlFlag.
        /// </summary>
        public FirmVersionInfoData(string[] i_strItems)
        {
            // With fewer than five fields every property stays null rather than empty, unlike the
            // parameterless constructor.
            if (i_strItems.Length < 5)
            {
                return;
            }

            FirmType = i_strItems[0];
            FileName = i_strItems[1];
            Version = i_strItems[2];
            NoDlFlag = i_strItems[4];
        }

        public FirmVersionInfoData()
        {
            FirmType = string.Empty;
            FileName = string.Empty;
            Version = string.Empty;
            NoDlFlag = string.Empty;
        }
    }

    /// <summary>
    /// Rule information data.
    /// </summary>
    public class RuleInfoData
    {
        /// <summary>Firmware group version.</summary>
        public string FirmGroupVersion { get; set; }

        /// <summary>Update flag.</summary>
        public bool UpdateFlag { get; set; }

        public RuleInfoData()
        {
            FirmGroupVersion = string.Empty;
            UpdateFlag = false;
        }
    }

    /// <summary>
    /// Device product registration information.
    /// </summary>
    public class DeviceProductRegistInfo
    {
        private static Logger s_logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>Registration flag.</summary>
        public bool RegistFlag { get; set; }

        /// <summary>Not target firmware count.</summary>
        public int NotTargetFirmCount { get; set; }

        /// <summary>Target firmware count.</summary>
        public int TargetFirmCount { get; set; }

        /// <summary>Device product information.</summary>
        public DeviceProduct DeviceProductInfo { get; set; }

        /// <summary>Output firmware type comparison table.</summary>
        public Dictionary<ComparisionFirmTypeKind, List<string>> OutFirmTypeTable { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public DeviceProductRegistInfo()
        {
            // DeviceProductInfo and OutFirmTypeTable start as null, so readers must check them
            // before use.
            RegistFlag = false;
            NotTargetFirmCount = 0;
            TargetFirmCount = 0;
            DeviceProductInfo = null;
            OutFirmTypeTable = null;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="i_oDevProRegInfo">DeviceProductRegistInfo to copy from.</param>
        public DeviceProductRegistInfo(DeviceProductRegistInfo i_oDevProRegInfo)
        {
            RegistFlag = i_oDevProRegInfo.RegistFlag;
            NotTargetFirmCount = i_oDevProRegInfo.NotTargetFirmCount;
            TargetFirmCount = i_oDevProRegInfo.TargetFirmCount;
            // The device product is shared by reference with the source, not duplicated.
            DeviceProductInfo = i_oDevProRegInfo.DeviceProductInfo;
            // The dictionary is new, but its List values are the same instances as in the source,
            // so changing one list shows in both copies.
            OutFirmTypeTable = i_oDevProRegInfo.OutFirmTypeTable == null
                ? null
                : new Dictionary<ComparisionFirmTypeKind, List<string>>(i_oDevProRegInfo.OutFirmTypeTable);
        }

        /// <summary>
        /// Get device product info list from a list of DeviceProductRegistInfo.
        /// </summary>
        /// <param name="i_devProRegistInfoList">List of DeviceProductRegistInfo.</param>
        /// <returns>List of DeviceProduct.</returns>
        public static IEnumerable<DeviceProduct> GetDeviceProductInfoList(IEnumerable<DeviceProductRegistInfo> i_devProRegistInfoList)
        {
            // A null input gives null instead of an empty sequence, so callers must check the
            // result.
            if (i_devProRegistInfoList == null)
            {
                s_logger.Info("i_devProRegistInfoList is null.");
                return null;
            }

            // The projection is lazy and runs again on each enumeration; null DeviceProductInfo
            // entries pass through unchanged.
            return i_devProRegistInfoList.Select(devProRegistInfo => devProRegistInfo.DeviceProductInfo);
        }
    }

    #endregion
}
