namespace Selnevel.PelneNex.Protocol.Dis.Definitions.DslMl
{
  [System.Serializable]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.selnevel.com/common/deviceIdentity/")]
  [System.Xml.Serialization.XmlRootAttribute("deviceIdentity", Namespace = "http://www.selnevel.com/common/deviceIdentity/", IsNullable = false)]
  public class deviceIdentityType
  {
    [System.Xml.Serialization.XmlElementAttribute(Order = 0)]
    public string mac;

    [System.Xml.Serialization.XmlElementAttribute(Order = 1)]
    public string ip;

    [System.Xml.Serialization.XmlElementAttribute(Order = 2)]
    public string serialNumber;

    [System.Xml.Serialization.XmlElementAttribute(Order = 3)]
    public string productName;
  }
}
