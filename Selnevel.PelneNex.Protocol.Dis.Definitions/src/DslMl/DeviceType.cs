namespace Selnevel.PelneNex.Protocol.Dis.Definitions.DslMl
{
  [System.Serializable]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.selnevel.com/dynamicServiceLoading/dsldevice")]
  [System.Xml.Serialization.XmlRootAttribute("device", Namespace = "http://www.selnevel.com/dynamicServiceLoading/dsldevice", IsNullable = false)]
  public class DeviceType
  {
    [System.Xml.Serialization.XmlElementAttribute(Namespace = "http://www.selnevel.com/common/deviceIdentity/", Order = 0)]
    public deviceIdentityType deviceIdentity;

    [System.Xml.Serialization.XmlElementAttribute(Namespace = "http://www.selnevel.com/core/coreDescriptor/", Order = 1)]
    public coreDescriptorType coreDescriptor;

    [System.Xml.Serialization.XmlElementAttribute(Order = 2)]
    public string name;

    [System.Xml.Serialization.XmlElementAttribute(Order = 3)]
    public string deviceSpecificationId;

    [System.Xml.Serialization.XmlElementAttribute(Order = 4)]
    public string meapSpecVesion;

    [System.Xml.Serialization.XmlElementAttribute(Order = 5)]
    public DeviceFunctionInfoType deviceFunctionInfo;

    [System.Xml.Serialization.XmlElementAttribute("installedApplication", Order = 6)]
    public InstalledApplicationType[] installedApplication;

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string deviceId;

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string version;
  }
}
