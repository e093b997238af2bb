/*
 * Turns a faulted WCF reply into a SoapException so the fault reaches the caller as an exception.
 * ValidateSoapFault returns at once for a non-fault message; otherwise it loads the body into an
 * XmlDocument, finds the first Fault element by XPath in the SOAP 1.1 envelope namespace, and
 * copies its faultstring, faultcode and detail into the exception.
 */
using System.ServiceModel.Channels;
using System.Xml;
using System.Web.Services.Protocols;

namespace Selnevel.BRIDEMEX.Protocol.Config.Dcm.Proxy {

	/// <summary>レスポンスメッセージを解析します。</summary>
	/// @attention SOAPフォルトの例外を送出するために、ヘルパークラスで処理しています。
	public static class DcmResponceMessageAnalyzer {

		/// <summary>名前空間(SOAP)</summary>
		private static readonly string NAMESPACE_SOAP = "http://schemas.xmlsoap.org/soap/envelope/";
		/// <summary>名前空間の別名(SOAP)</summary>
		private static readonly string PREFIX_SOAP = "s";

		/// <summary>名前空間(DCM)</summary>
		private static readonly string NAMESPACE_DCM = "http://www.selnevel.com/ns/active/DCM";
		/// <summary>名前空間の別名(DCM)</summary>
		private static readonly string PREFIX_DCM = "ns10";

		/// <summary>ノード(SOAPフォルトノード)</summary>
		private static readonly string NODE_FAULT = "//s:Fault";
		/// <summary>ノード(SOAPフォルトコード)</summary>
		private static readonly string NODE_FAULTCODE = "s:faultcode";
		/// <summary>ノード(SOAPフォルト詳細)</summary>
		private static readonly string NODE_FAULTDETAIL = "s:detail";
		/// <summary>ノード(SOAPフォルト文字列)</summary>
		private static readonly string NODE_FAULTSTRING = "s:faultstring";

		/// <summary>エラー確認を行います。</summary>
		/// <param name="i_message">SOAPメッセージ</param>
		public static void ValidateSoapFault(Message i_message) {
			if(!i_message.IsFault) {
				return;
			}

			// Reading the body consumes the message, which WCF lets be read only once.
			using(XmlDictionaryReader reader = i_message.GetReaderAtBodyContents()) {
				XmlNamespaceManager nsManager = new XmlNamespaceManager(new NameTable());
				nsManager.AddNamespace(PREFIX_SOAP, NAMESPACE_SOAP);
				nsManager.AddNamespace(PREFIX_DCM, NAMESPACE_DCM);

				XmlDocument doc = new XmlDocument();
				doc.Load(reader);

				// SOAPフォルトを確認し、関連データを作成
				XmlNode fault = doc.SelectSingleNode(NODE_FAULT, nsManager);
				// If no Fault element is found, the method returns normally even though IsFault
				// was true.
				if(fault != null) {
					string faultString = fault.SelectSingleNode(NODE_FAULTSTRING, nsManager)?.InnerText;

					XmlNode faultcode = fault.SelectSingleNode(NODE_FAULTCODE, nsManager);
					// The prefix is dropped before the name is requalified, e.g. "s:Client"
					// becomes Client in the SOAP namespace; with no colon IndexOf gives -1, so the
					// whole text is kept.
					XmlQualifiedName faultcodeName = (faultcode != null) ? new XmlQualifiedName(faultcode.InnerText.Trim().Substring(faultcode.InnerText.Trim().IndexOf(':') + 1), NAMESPACE_SOAP) : null;

					// The detail node is cloned, so the exception holds a copy instead of a node
					// of the loaded document.
					XmlNode detail = fault.SelectSingleNode(NODE_FAULTDETAIL, nsManager)?.Clone();

					// SOAPフォルトの例外を送出
					throw new SoapException(faultString, faultcodeName, string.Empty, detail);
				}
			}
		}

	}
}
