using System.Xml.Serialization;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb
{
    /// <summary>
    /// App_Data/dsc/DscStandAloneConfig.xml: the devices the settings databases cover, read by
    /// SsdbProvider.GetConfig and checked by DcmDscStorageAction on upload.
    /// </summary>
    [XmlRoot("DscStandAloneConfig")]
    public class DscStandAloneConfig
    {
        [XmlElement("BaseVersion")]
        public string[] BaseVersion { get; set; }
        [XmlElement("ModelDataVersion")]
        public string[] ModelDataVersion { get; set; }
        [XmlElement("SupportRegion")]
        public string[] SupportRegion { get; set; }
        [XmlArray("SupportDevices"), XmlArrayItem("SupportDevice")]
        public SupportDeviceInfo[] SupportDevice { get; set; }
        [XmlArray("ConvertDevices"), XmlArrayItem("ConvertDevice")]
        public ConvertDeviceInfo[] ConvertDevice { get; set; }
    }

    public class SupportDeviceInfo
    {
        public string Name { get; set; }
        public string DeviceID { get; set; }
        public string FirmVersion { get; set; }
        public string SSDBVersion { get; set; }
        public string ResourceDBVersion { get; set; }
    }

    /// <summary>TargetID is handled as the device ConvertID names.</summary>
    public class ConvertDeviceInfo
    {
        public string TargetID { get; set; }
        public string ConvertID { get; set; }
    }
}
