namespace Selnevel.PelneNex.Protocol.Dis.Definitions.DslMl
{
  [System.Serializable]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.selnevel.com/dynamicServiceLoading/dsldevice")]
  public class LicenseCounterInfoType
  {
    [System.Xml.Serialization.XmlElementAttribute(Order = 0)]
    public LicenseCounterNamesType name;

    [System.Xml.Serialization.XmlElementAttribute(Order = 1)]
    public long currentCount;

    [System.Xml.Serialization.XmlElementAttribute(Order = 2)]
    public long usageLimit;

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool usageLimitSpecified;
  }
}
