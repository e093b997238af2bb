namespace Selnevel.PelneNex.Protocol.Dis.Definitions.Esm
{
  [System.Serializable]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1590.0")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.selnevel.com/esmwebservice/")]
  public enum ApplicationPolicyStatusType
  {
    Support,
    Warning,
    Error
  }
}
