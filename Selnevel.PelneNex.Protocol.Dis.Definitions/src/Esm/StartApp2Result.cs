/*
 * Holds the two-part result of an application start call, which XML serialization reads and writes
 * as elements in the esmwebservice namespace.
 */
namespace Selnevel.PelneNex.Protocol.Dis.Definitions.Esm
{
  [System.Serializable, System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1590.0"), System.Diagnostics.DebuggerStepThroughAttribute(), System.ComponentModel.DesignerCategoryAttribute("code"), System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.selnevel.com/esmwebservice/")]
  public class StartApp2Result
  {
    /// <summary>
    /// Resolves to the Esm namespace's ApplicationStatusType, not the identically named DslMl enum.
    /// </summary>
    [System.Xml.Serialization.XmlElement(Order = 0)]
    public ApplicationStatusType AppResult;

    /// <summary>
    /// XmlSerializer needs an Order on every element once any element has one.
    /// </summary>
    [System.Xml.Serialization.XmlElement(Order = 1)]
    public ApplicationPolicyStatusType SecurityPolicyResult;
  }
}
