namespace Selnevel.PelneNex.Protocol.Dis.Definitions.Esm
{
  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1590.0")]
  public delegate void GetMEAPApplicationInfoCompletedEventHandler(object sender, GetMEAPApplicationInfoCompletedEventArgs e);
}
