namespace Selnevel.PelneNex.Protocol.Dis.Definitions.DslMl
{
  [System.Serializable]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1590.0")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.selnevel.com/dynamicServiceLoading/MEAPApplicationInfo")]
  [System.Xml.Serialization.XmlRootAttribute("appDevInfo", Namespace = "http://www.selnevel.com/dynamicServiceLoading/MEAPApplicationInfo", IsNullable = false)]
  public class ApplicationDeviceInfoType
  {
    [System.Xml.Serialization.XmlElementAttribute(Order = 0)]
    public string id;

    [System.Xml.Serialization.XmlElementAttribute(Order = 1)]
    public string version;

    [System.Xml.Serialization.XmlElementAttribute(Order = 2)]
    public string name;

    [System.Xml.Serialization.XmlElementAttribute(Order = 3)]
    public string installDate;

    [System.Xml.Serialization.XmlElementAttribute(Order = 4)]
    public ApplicationStatusType status;

    [System.Xml.Serialization.XmlElementAttribute(Order = 5)]
    public MEAPApplicationCategoryType appType;

    [System.Xml.Serialization.XmlElementAttribute(Order = 6)]
    public string appletName;

    [System.Xml.Serialization.XmlElementAttribute(Order = 7)]
    public string addToFreeRegister;

    [System.Xml.Serialization.XmlElementAttribute(Order = 8)]
    public string setToFreeRegister;

    [System.Xml.Serialization.XmlElementAttribute(Order = 9)]
    public string disVersion;

    [System.Xml.Serialization.XmlElementAttribute(Order = 10)]
    public string fragmentType;

    [System.Xml.Serialization.XmlElementAttribute(Order = 11)]
    public string hostbundleID;

    [System.Xml.Serialization.XmlElementAttribute(Order = 12)]
    public bool automaticControlAtExpiration;

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool automaticControlAtExpirationSpecified;
  }
}
