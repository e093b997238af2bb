namespace Selnevel.PelneNex.Protocol.Dis.Definitions.DslMl
{
  [System.Serializable]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.selnevel.com/core/coreDescriptor/")]
  [System.Xml.Serialization.XmlRootAttribute("coreDescriptor", Namespace = "http://www.selnevel.com/core/coreDescriptor/", IsNullable = false)]
  public class coreDescriptorType
  {
    [System.Xml.Serialization.XmlElementAttribute(Order = 0)]
    public string name;

    [System.Xml.Serialization.XmlElementAttribute(Order = 1)]
    public string type;

    [System.Xml.Serialization.XmlElementAttribute(Order = 2)]
    public string version;
  }
}
