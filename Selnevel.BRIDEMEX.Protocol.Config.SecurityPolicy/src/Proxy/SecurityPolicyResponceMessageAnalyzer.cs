using System.ServiceModel.Channels;
using System.Web.Services.Protocols;
using System.Xml;

namespace Selnevel.BRIDEMEX.Protocol.Config.SecurityPolicy.Proxy
{
  /// <summary>
  /// レスポンスメッセージを解析します。SOAPフォルトは SoapException として送出します。
  /// </summary>
  public static class SecurityPolicyResponceMessageAnalyzer
  {
    /// <summary>名前空間(SOAP)</summary>
    private const string NAMESPACE_SOAP = "http://schemas.xmlsoap.org/soap/envelope/";

    /// <summary>
    /// エラー確認を行います。
    /// </summary>
    /// <param name="i_message">SOAPメッセージ</param>
    public static void ValidateSoapFault(Message i_message)
    {
      if (!i_message.IsFault)
      {
        return;
      }

      using (XmlDictionaryReader reader = i_message.GetReaderAtBodyContents())
      {
        XmlNamespaceManager nsManager = new XmlNamespaceManager(new NameTable());
        nsManager.AddNamespace("s", NAMESPACE_SOAP);
        XmlDocument doc = new XmlDocument();
        doc.Load(reader);

        XmlNode fault = doc.SelectSingleNode("//s:Fault", nsManager);
        if (fault != null)
        {
          XmlNode faultcode = fault.SelectSingleNode("faultcode");
          XmlQualifiedName faultcodeName = (faultcode != null) ? new XmlQualifiedName(faultcode.InnerText.Substring(faultcode.InnerText.IndexOf(':') + 1), NAMESPACE_SOAP) : null;
          throw new SoapException(fault.SelectSingleNode("faultstring")?.InnerText, faultcodeName, string.Empty, fault.SelectSingleNode("detail")?.Clone());
        }
      }
    }
  }
}
