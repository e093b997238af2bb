/*
 * Turns a SOAP 1.1 fault reply into a thrown SoapException and returns quietly for any other
 * message. The body is loaded into an XmlDocument and searched with XPath under an s prefix bound
 * to the SOAP envelope namespace, which picks up faultstring, faultcode and an optional detail
 * element.
 */
namespace Selnevel.BRIDEMEX.Protocol.Config.Abm.Proxy
{
    using System.ServiceModel.Channels;
    using System.Web.Services.Protocols;
    using System.Xml;


    /// <summary>
    /// ABMレスポンス解析クラスです。
    /// </summary>
    public static class AbmResponseMessageAnalizer
    {
        /// <summary>
        /// Soapフォルトレスポンスを検証します。
        /// </summary>
        /// <param name="i_message">MMAG レスポンスメッセージ</param>
        public static void ValidateSoapFault(Message i_message)
        {
            // Non-fault messages return before the body is read, so the caller can still read
            // them.
            if (!i_message.IsFault)
            {
                return;
            }

            // Reading the body consumes the Message, so a fault message cannot be read again after
            // this point.
            using (XmlDictionaryReader xmlReader = i_message.GetReaderAtBodyContents())
            {
                XmlNamespaceManager nsManager = new XmlNamespaceManager(new NameTable());
                // The s prefix exists only for these XPath queries and need not match the prefix
                // used in the reply.
                nsManager.AddNamespace(PREFIX_SOAP, NAMESPACE_SOAP);

                // Fault要素を取得する
                var messageDoc = new XmlDocument();
                messageDoc.Load(xmlReader);

                // //s:Fault matches a Fault element at any depth; if none is found, the method
                // returns without throwing even though IsFault was set.
                XmlNode faultNode = messageDoc.SelectSingleNode(NODE_FAULT, nsManager);
                if (faultNode == null)
                {
                    return;
                }

                // faultstringの情報、faultcodeの情報を取得する
                string faultString = faultNode.SelectSingleNode(NODE_FAULTSTRING, nsManager)?.InnerText;
                XmlNode faultCodeNode = faultNode.SelectSingleNode(NODE_FAULTCODE, nsManager);

                XmlQualifiedName faultCode = (faultCodeNode != null)
                    ? new XmlQualifiedName(faultCodeNode.LocalName, NAMESPACE_SOAP)
                    : null;

                // detailノードがあれば取得する
                XmlNode faultDetail = faultNode.SelectSingleNode(NODE_FAULTDETAIL, nsManager)?.Clone();

                // A missing faultstring, faultcode or detail is passed as null, and the actor is
                // always empty; the cloned detail node goes out with the exception.
                throw new SoapException(faultString, faultCode, string.Empty, faultDetail);
            }
        }

        /// <summary>
        /// SOAPネームスペース
        /// </summary>
        private static readonly string NAMESPACE_SOAP = @"http://schemas.xmlsoap.org/soap/envelope/";

        /// <summary>
        /// SOAPプレフィックス
        /// </summary>
        private static readonly string PREFIX_SOAP = @"s"; 

        /// <summary>
        /// Faultノードパス
        /// </summary>
        private static readonly string NODE_FAULT = @"//s:Fault";

        /// <summary>
        /// faultcode要素名
        /// </summary>
        private static readonly string NODE_FAULTCODE = @"s:faultcode";

        /// <summary>
        /// detail要素名
        /// </summary>
        private static readonly string NODE_FAULTDETAIL = @"s:detail";

        /// <summary>
        /// faultstring要素名
        /// </summary>
        private static readonly string NODE_FAULTSTRING = @"s:faultstring";
    }
}
