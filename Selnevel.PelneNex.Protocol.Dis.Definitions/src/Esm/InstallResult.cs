namespace Selnevel.PelneNex.Protocol.Dis.Definitions.Esm
{
  /// <summary>
  /// One licence's outcome of InstallNativeOptionPackage: result 1 is a failure, detail its reason.
  /// </summary>
  [System.Serializable]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.selnevel.com/esmwebservice/")]
  public class InstallResult
  {
    [System.Xml.Serialization.XmlElement(Order = 0)]
    public string name;

    [System.Xml.Serialization.XmlElement(Order = 1)]
    public int result;

    [System.Xml.Serialization.XmlElement(Order = 2)]
    public string detail;

    [System.Xml.Serialization.XmlElement(Order = 3)]
    public int installFormat;
  }

  /// <summary>
  /// SetRawPassword's answer: Result false with the violated password rules in ErrorCode.
  /// </summary>
  [System.Serializable]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.selnevel.com/esmwebservice/")]
  public class SetRawPasswordResult
  {
    [System.Xml.Serialization.XmlElement(Order = 0)]
    public bool Result;

    [System.Xml.Serialization.XmlElementAttribute("ErrorCode", Order = 1)]
    public int[] ErrorCode;
  }
}
