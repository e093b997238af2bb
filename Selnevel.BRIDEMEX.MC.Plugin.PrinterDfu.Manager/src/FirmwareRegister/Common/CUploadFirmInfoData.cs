/*
 * Defines the XML shape of a firmware-set upload description and reads or writes it with
 * XmlSerializer. CUploadFirmInfoData is the root. It holds a rule file with per-version update
 * flags, the device products to register, firm groups that each have one base set and optional
 * additional sets, a family-kind warning, log headers and folders. CUploadFirmUtil.CreateXmlFile
 * serializes a root object to a path, and ReadXmlFile deserializes the first .xml file found in a
 * folder; both log any failure and rethrow it as CdsException. The Convert extension in
 * FTPRegisterProgress.cs turns the deserialized root into a FirmwareDetail.
 */
using Selnevel.BRIDEMEX.MC.CdsService.Model;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Selnevel.BRIDEMEX.MC.CdsService.Common;
using static Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Firm.VersionFileUtil;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Common
{
    /// <summary>
    /// Each property maps to a lower-camel XML element. An element missing from the input leaves
    /// its property at the default, so the lists here can be null rather than empty.
    /// </summary>
    [XmlRoot("UploadFirmInfoData")]
    public class CUploadFirmInfoData
    {
        [XmlElement("ruleFileInfo")]
        public RuleFileInfo RuleFileInfo { get; set; }
        [XmlArray("deviceProductForRegistInfoList")]
        [XmlArrayItem("deviceProductForRegistInfo")]
        public List<DeviceProductForRegistInfo> DeviceProductForRegistInfoList { get; set; }
        [XmlArray("firmInfoList")]
        [XmlArrayItem("firmInfo")]
        public List<FirmInfo> FirmInfoList { get; set; }
        /// <summary>
        /// Not nullable, so a missing element reads as false; Convert copies it to
        /// FirmwareDetail.ForwardCompatible.
        /// </summary>
        [XmlElement("displayCompatibleFlag")]
        public bool DisplayCompatibleFlag { get; set; }
        [XmlElement("firmKindWarnInfo")]
        public FirmKindWarnInfo FirmKindWarnInfo { get; set; }
        [XmlArray("logHeaderInfoList")]
        [XmlArrayItem("logHeaderInfo")]
        public List<LogHeaderInfo> LogHeaderInfoList { get; set; }
        [XmlElement("folderInfo")]
        public FolderInfo FolderInfo { get; set; }
    }

    public class RuleFileInfo
    {
        [XmlElement("formatVersion")]
        public string FormatVersion { get; set; }
        /// <summary>
        /// Nullable, so an absent element stays null; Convert passes it unchanged to
        /// RuleFile.AllUpdate.
        /// </summary>
        [XmlElement("attributeAllUpdate")]
        public int? AttributeAllUpdate { get; set; }
        /// <summary>
        /// The element name keeps the spelling comfirmDate. Its text must parse as an XML dateTime
        /// or deserialization fails; Convert copies it to RuleFile.ExportTime.
        /// </summary>
        [XmlElement("comfirmDate")]
        public DateTime ComfirmDate { get; set; }
        [XmlArray("updateRuleInfoList")]
        [XmlArrayItem("updateRuleInfo")]
        public List<UpdateRuleInfo> UpdateRuleInfoList { get; set; }
    }

    public class UpdateRuleInfo
    {
        [XmlElement("firmGroupVersion")]
        public string FirmGroupVersion { get; set; }
        /// <summary>
        /// Only entries whose flag is true reach FirmwareDetail.UpdateRule; null and false are both
        /// dropped.
        /// </summary>
        [XmlElement("updateFlag")]
        public bool? UpdateFlag { get; set; }
    }

    /// <summary>
    /// Same three fields as the start of DeviceProductForRegistInfo; Convert reads only
    /// DeviceProductCode from these entries of a base set.
    /// </summary>
    public class DeviceProductInfo
    {
        [XmlElement("deviceProductCode")]
        public string DeviceProductCode { get; set; }
        [XmlElement("dataBandFrom")]
        public string DataBandFrom { get; set; }
        [XmlElement("dataBandTo")]
        public string DataBandTo { get; set; }
    }

    /// <summary>
    /// Registration-side product entry; Convert keeps only the code and the data band range and
    /// drops the flag, the counts and OutFirmTypeInfoList.
    /// </summary>
    public class DeviceProductForRegistInfo
    {
        [XmlElement("deviceProductCode")]
        public string DeviceProductCode { get; set; }
        [XmlElement("dataBandFrom")]
        public string DataBandFrom { get; set; }
        [XmlElement("dataBandTo")]
        public string DataBandTo { get; set; }
        [XmlElement("registFlag")]
        public bool RegistFlag { get; set; }
        [XmlElement("notTargetFirmCount")]
        public int NotTargetFirmCount { get; set; }
        [XmlElement("targetFirmCount")]
        public int TargetFirmCount { get; set; }
        [XmlArray("outFirmTypeInfoList")]
        [XmlArrayItem("outFirmTypeInfo")]
        public List<OutFirmTypeInfo> OutFirmTypeInfoList { get; set; }
    }

    public class OutFirmTypeInfo
    {
        [XmlElement("firmType")]
        public string FirmType { get; set; }
        /// <summary>
        /// Read from its element text as a ComparisionFirmTypeKind member; text that matches no
        /// member makes deserialization fail.
        /// </summary>
        [XmlElement("firmTypeKind")]
        public ComparisionFirmTypeKind FirmTypeKind { get; set; }
    }

    public class FirmInfo
    {
        /// <summary>
        /// Must hold Guid text; anything else makes ReadXmlFile fail with its wrapped CdsException.
        /// </summary>
        [XmlElement("firmGroupId")]
        public Guid FirmGroupId { get; set; }
        [XmlElement("firmGroupName")]
        public string FirmGroupName { get; set; }
        [XmlElement("firmGroupVersion")]
        public string FirmGroupVersion { get; set; }
        [XmlElement("baseSetInfo")]
        public BaseSetInfo BaseSetInfo { get; set; }
        [XmlArray("addSetInfoList")]
        [XmlArrayItem("addSetInfo")]
        public List<AddSetInfo> AddSetInfoList { get; set; }
    }
    
    /// <summary>
    /// Convert dereferences this, its FirmVersionFileInfo and its DeviceProductInfoList without
    /// checks, so each firm group is expected to carry all three.
    /// </summary>
    public class BaseSetInfo
    {
        [XmlElement("baseSetId")]
        public long BaseSetId { get; set; }
        [XmlElement("firmInfo")]
        public string FirmInfo { get; set; }
        [XmlElement("firmLabel")]
        public string FirmLabel { get; set; }
        [XmlElement("updateCount")]
        public int UpdateCount { get; set; }
        [XmlElement("updateCountDataBand")]
        public int UpdateCountDataBand { get; set; }
        [XmlElement("firmFilePath")]
        public string FirmFilePath { get; set; }
        [XmlElement("firmVersionFileInfo")]
        public FirmVersionFileInfo FirmVersionFileInfo { get;set; }
        [XmlArray("firmComponentInfoList")]
        [XmlArrayItem("firmComponentInfo")]
        public List<FirmComponentInfo> FirmComponentInfoList { get; set; }
        [XmlArray("deviceProductInfoList")]
        [XmlArrayItem("deviceProductInfo")]
        public List<DeviceProductInfo> DeviceProductInfoList { get; set; }
    }

    public class FirmVersionFileInfo
    {
        /// <summary>
        /// Convert takes the first firm group whose flag is true as the base set to register.
        /// </summary>
        [XmlElement("targetFirmFlag")]
        public bool TargetFirmFlag { get; set; }
        [XmlElement("changeType")]
        public ChangeType ChangeType { get; set; }
    }

    public class FirmComponentInfo
    {
        [XmlElement("firmType")]
        public string FirmType { get; set; }
        [XmlElement("firmVersion")]
        public string FirmVersion { get; set; }
        [XmlElement("noDlFlag")]
        public string NoDlFlag { get; set; }
        [XmlElement("filePath")]
        public string FilePath { get; set; }
    }

    public class AddSetInfo
    {
        [XmlElement("addSetId")]
        public long AddSetId { get; set; }
        [XmlElement("firmInfo")]
        public string FirmInfo { get; set; }
        [XmlElement("firmLabel")]
        public string FirmLabel { get; set; }
        [XmlElement("updateCount")]
        public int UpdateCount { get; set; }
        [XmlElement("firmFilePath")]
        public string FirmFilePath { get; set; }
        [XmlArray("firmComponentInfoList")]
        [XmlArrayItem("firmComponentInfo")]
        public List<FirmComponentInfo> FirmComponetInfoList { get; set; }
    }
    
    public class FirmKindWarnInfo
    {
        /// <summary>
        /// Convert maps 0, 1 and 2 to confirmation types, treats -1 as no family info, and treats
        /// any other value as needing no confirmation.
        /// </summary>
        [XmlElement("firmKindWarnResult")]
        public int FirmKindWarnResult { get; set; }
        [XmlArray("firmwareKindInfoList")]
        [XmlArrayItem("firmwareKindInfo")]
        public List<FirmwareKindInfo> FirmwareKindInfoList { get; set; }
    }

    public class FirmwareKindInfo
    {
        /// <summary>
        /// Convert reads the first entry with kind 0 as the current printer's series and version,
        /// and the first with kind 1 as the selected one.
        /// </summary>
        [XmlElement("firmwareKind")]
        public int FirmwareKind { get; set; }
        [XmlElement("firmwareVersion")]
        public string FirmwareVersion { get; set; }
        [XmlElement("familyAttribute")]
        public string FamilyAttribute { get; set; }
        [XmlElement("firmwareSeriesId")]
        public FamilyKind FirmwareSeriesId { get; set; }
    }

    public class LogHeaderInfo
    {
        [XmlElement("firmwareKind")]
        public ComparisionFirmTypeKind FirmwareKind { get; set; }
        [XmlElement("logHeader")]
        public string LogHeader { get; set; }
    }

    public class FolderInfo
    {
        [XmlElement("webSharedFolder")]
        public string WebSharedFolder { get; set; }
        [XmlElement("tempFolder")]
        public string TempFolder { get; set; }
    }
    
    /// <summary>
    /// Holds no state apart from the static logger, so one instance can serve both calls.
    /// </summary>
    public class CUploadFirmUtil
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger(); //! ログ出力用

        /// <summary>
        /// File.Create truncates any existing file at the path, and the serializer is built from
        /// the runtime type of i_uploadData. A null argument fails after the file has been created,
        /// leaving it empty. Every failure is logged and rethrown as CdsException with the original
        /// as the inner exception.
        /// </summary>
        public void CreateXmlFile(CUploadFirmInfoData i_uploadData, string i_xmlFilePath)
        {
            try
            {
                using (Stream stream = File.Create(i_xmlFilePath))
                {
                    XmlSerializer serializer = new XmlSerializer(i_uploadData.GetType());
                    serializer.Serialize(stream, i_uploadData);
                }
            }
            catch (Exception ex)
            {
                s_logger.Error(ex, "Create Xml File error");
                throw new CdsException("E", 16777216L, "Create Xml File error", ex);
            }
        }

        /// <summary>
        /// Reads only the first path Directory.GetFiles returns for *.xml in the folder; any other
        /// XML files there are ignored. An empty folder gives a CdsException.
        /// </summary>
        public CUploadFirmInfoData ReadXmlFile(string i_tempFolderPath)
        {
            try
            {
                string[] xmlFiles = Directory.GetFiles(i_tempFolderPath, "*.xml");
                if (!xmlFiles.Any())
                {
                    s_logger.Error("XmlFile Not Exist");
                    throw new CdsException("E", 16777216L, "XmlFile Not Exist");
                }

                using (FileStream stream = File.OpenRead(xmlFiles[0]))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(CUploadFirmInfoData));
                    return (CUploadFirmInfoData)serializer.Deserialize(stream);
                }
            }
            catch (CdsException)
            {
                // Lets the XmlFile Not Exist exception pass unchanged instead of wrapping it a
                // second time in the general handler below.
                throw;
            }
            catch (Exception ex)
            {
                s_logger.Error(ex, "Read Xml File error");
                // Covers a missing folder, an unreadable file and XML that does not match these
                // classes, such as bad Guid, dateTime or enum text.
                throw new CdsException("E", 16777216L, "Read Xml File error", ex);
            }

        }
    }
}
