namespace Selnevel.PelneNex.Protocol.Dis.Definitions.DslMl
{
  [System.Serializable]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.selnevel.com/dynamicServiceLoading/dsldevice")]
  public class LicenseAppDeviceInfoType
  {
    [System.Xml.Serialization.XmlElementAttribute(Order = 0)]
    public bool licenseReqd;

    [System.Xml.Serialization.XmlElementAttribute(Order = 1)]
    public LicenseStatusType licenseStatus;

    [System.Xml.Serialization.XmlElementAttribute(Order = 2)]
    public string expirationDate;

    [System.Xml.Serialization.XmlElementAttribute(Order = 3)]
    public string expiresAfter;

    [System.Xml.Serialization.XmlArrayAttribute(Order = 4)]
    [System.Xml.Serialization.XmlArrayItemAttribute("counterInfo", IsNullable = false)]
    public LicenseCounterInfoType[] counterItems;
  }
}
