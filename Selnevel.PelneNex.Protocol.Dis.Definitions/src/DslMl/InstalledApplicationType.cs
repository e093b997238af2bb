namespace Selnevel.PelneNex.Protocol.Dis.Definitions.DslMl
{
  [System.Serializable]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.selnevel.com/dynamicServiceLoading/dsldevice")]
  public class InstalledApplicationType
  {
    [System.Xml.Serialization.XmlElementAttribute(Namespace = "http://www.selnevel.com/dynamicServiceLoading/MEAPApplicationInfo", Order = 0)]
    public ApplicationDeviceInfoType appDevInfo;

    [System.Xml.Serialization.XmlElementAttribute(Order = 1)]
    public LicenseAppDeviceInfoType licenseInfo;
  }
}
