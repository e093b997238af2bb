namespace Selnevel.PelneNex.Protocol.Dis.Definitions.DslMl
{
  [System.Serializable]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.selnevel.com/dynamicServiceLoading/dsldevice")]
  public class DeviceFunctionInfoType
  {
    [System.Xml.Serialization.XmlElementAttribute(Order = 0)]
    public int securityType;

    [System.Xml.Serialization.XmlElementAttribute(Order = 1)]
    public bool optionProduct;

    [System.Xml.Serialization.XmlArrayAttribute(Order = 2)]
    [System.Xml.Serialization.XmlArrayItemAttribute("provider", IsNullable = false)]
    public string[] enableProviders;

    [System.Xml.Serialization.XmlArrayAttribute("e-commSupportServices", Order = 3)]
    [System.Xml.Serialization.XmlArrayItemAttribute("service", IsNullable = false)]
    public applicationSettingServiceType[] ecommSupportServices;
  }
}
