namespace Selnevel.PelneNex.Protocol.Dis.Definitions.Esm
{
  [System.Serializable]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1590.0")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.selnevel.com/esmwebservice/")]
  public class VerifyRawPasswordResult
  {
    [System.Xml.Serialization.XmlElement(Order = 0)]
    public bool Result;

    [System.Xml.Serialization.XmlElementAttribute("ErrorCode", Order = 1)]
    public int[] ErrorCode;
  }
}
