using System;
using System.ServiceModel;
using System.Xml.Serialization;

namespace Selnevel.BRIDEMEX.MC.CdsService
{
    // The SOAP data of CdsServiceSoap (LCdsService.cs holds its message contracts). Every member is
    // serialized by the XmlSerializer in the namespace of the message part it sits in.

    [MessageContract(WrapperName = "testCommunication", WrapperNamespace = "http://www.selnevel.com/ns/active/cds/", IsWrapped = true)]
    public class testCommunicationRequest
    {
        [MessageBodyMember(Namespace = "http://www.selnevel.com/ns/active/cds/")]
        public string serialNumber;

        [MessageBodyMember(Namespace = "http://www.selnevel.com/ns/active/cds/")]
        public bool? httpsEnabled;
    }

    /// <summary>The result of every call: resultCode (see ResultCode), details, message and the server's UTC time.</summary>
    public partial class responseType
    {
        public int resultCode;
        public string details;
        public string message;
        public DateTime timestamp;
    }

    public partial class downloadFileType
    {
        public string fileUrl;
        public long fileSize;
        public byte[] fileHashcode;
    }

    public partial class firmComponentType
    {
        public string firmType;
        public string firmVersion;
    }

    public partial class communicationResponseType
    {
        public responseType result;
        public downloadFileType testFileInfo;
    }

    public partial class versionInfoRequestType
    {
        public string areaCode;
        public firmComponentType[] currentFirmComponentList;
    }

    public partial class updateType
    {
        public int id;
        public int value;
    }

    public partial class deliveryTimeType
    {
        public int timeSettingType;
        public DateTime currentTime;
        public DateTime deliveryTime;
    }

    public partial class baseSetType
    {
        public long baseSetId;
        public string firmGroupVersion;
        public string firmLabel;
    }

    public partial class additionalSetType
    {
        public long additionalSetId;
        public string firmLabel;
        public bool requiredInstallation;
    }

    public partial class installSetType
    {
        public baseSetType baseSetInfo;
        public additionalSetType[] selectedAdditionalSetInfoList;
    }

    public partial class deliveryType
    {
        public installSetType installSetInfo;
        public deliveryTimeType deliveryTime;
        public updateType[] updateTypeList;
        public int operatorType;
    }

    public partial class deliveryInfoResponseType
    {
        public responseType result;
        public long deliveryId;
        public deliveryType deliveryInfo;
    }

    public partial class reservationResponseType
    {
        public responseType result;
        public long deliveryId;
        public deliveryType deliveryInfo;
    }

    public partial class firmDownloadInfoRequestType
    {
        public long deliveryId;
        public bool? httpsEnabled;
        public firmComponentType[] currentFirmComponentList;
    }

    public partial class downloadFirmComponentType
    {
        public firmComponentType firmComponentInfo;
        public downloadFileType[] dlFileInfoList;
    }

    public partial class firmDownloadInfoResponseType
    {
        public responseType result;
        public downloadFirmComponentType[] dlFirmComponentList;
    }

    public partial class downloadEndRequestType
    {
        public long deliveryId;
        public Selnevel.BRIDEMEX.MC.DTO.DeliveryMA.DeliveryKind deliveryKind;
        public responseType result;
    }

    public partial class updateEndRequestType
    {
        public long deliveryId;
        public responseType result;
        public firmComponentType[] currentFirmComponentList;
    }

    public partial class errorInfoRequestType
    {
        public responseType error;
    }

    /// <summary>The firmware group a device last reported (postVersionInfo): group name and version.</summary>
    public partial class deviceVersionInfoType
    {
        public string serialNumber;
        public string deviceFirmVersion;
        public string deviceFirmVersionBelongTo;
    }

    public partial class deviceVersionInfoResponseType
    {
        public responseType result;
        [XmlArrayItem("deviceVersionInfo")]
        public deviceVersionInfoType[] devices;
    }

    public partial class deliveryStatusInfoRequestType
    {
        public string serialNumber;
        [XmlArrayItem("status")]
        public string[] deliveryStatus;
    }

    /// <summary>One firmware delivery of the device.</summary>
    public partial class deliveryStatusInfoType
    {
        public long deliveryId;
        public string status;
        public DateTime dateTime;
        public string firmVersion;
    }

    public partial class deliveryStatusInfoResponseType
    {
        public responseType result;
        [XmlArrayItem("deliveryStatusInfo")]
        public deliveryStatusInfoType[] deliveryStatuses;
    }
}
