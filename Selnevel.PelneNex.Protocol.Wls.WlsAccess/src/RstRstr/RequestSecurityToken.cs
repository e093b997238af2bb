using System.ServiceModel.Channels;
using System.Xml;
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Security;

namespace Selnevel.PelneNex.Protocol.Wls.RstRstr
{
	/// <summary>
	/// WS-Trust RequestSecurityToken（Issue/Cancel/Renew）のSOAPボディ。
	/// </summary>
	public class RequestSecurityToken : BodyWriter
	{
		public const string WST_NS = "http://schemas.xmlsoap.org/ws/2005/02/trust";
		public const string WST_PREFIX = "wst";
		public const string WSSE_NS = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";

		public RequestSecurityToken()
			: base(true)
		{
		}

		public string RequestType { get; set; }

		public string TokenType { get; set; }

		public string Context { get; set; }

		/// <summary>認証要求情報のInfo（ポリシーのAuthInfo/Infoに対応）</summary>
		public string AuthInfo { get; set; }

		/// <summary>認証方式（ポリシーのAuthInfo/AuthTypeに対応）</summary>
		public string AuthType { get; set; }

		/// <summary>wls:AuthenticationData要素（セキュリティコンテキストが生成）</summary>
		public XmlElement AuthData { get; set; }

		/// <summary>Cancel/Renew対象のSAML AssertionID</summary>
		public string AssertionID { get; set; }

		protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
		{
			writer.WriteStartElement(WST_PREFIX, "RequestSecurityToken", WST_NS);
			if (Context != null)
			{
				writer.WriteAttributeString("Context", Context);
			}
			if (TokenType != null)
			{
				writer.WriteElementString(WST_PREFIX, "TokenType", WST_NS, TokenType);
			}
			if (RequestType != null)
			{
				writer.WriteElementString(WST_PREFIX, "RequestType", WST_NS, RequestType);
			}
			if (AuthInfo != null || AuthType != null)
			{
				writer.WriteStartElement(WSTrustElementNames.WLS_PREFIX, "AuthInfo", WSTrustElementNames.WLS_NS);
				if (AuthInfo != null)
				{
					writer.WriteElementString(WSTrustElementNames.WLS_PREFIX, "Info", WSTrustElementNames.WLS_NS, AuthInfo);
				}
				if (AuthType != null)
				{
					writer.WriteElementString(WSTrustElementNames.WLS_PREFIX, "AuthType", WSTrustElementNames.WLS_NS, AuthType);
				}
				writer.WriteEndElement();
			}
			if (AuthData != null)
			{
				AuthData.WriteTo(writer);
			}
			if (AssertionID != null)
			{
				// Cancel/Renewの対象はSAML AssertionIDのKeyIdentifierで示す
				writer.WriteStartElement(WST_PREFIX, RequestType != null && RequestType.EndsWith("/Renew") ? "RenewTarget" : "CancelTarget", WST_NS);
				writer.WriteStartElement("wsse", "SecurityTokenReference", WSSE_NS);
				writer.WriteStartElement("wsse", "KeyIdentifier", WSSE_NS);
				writer.WriteAttributeString("ValueType", SamlV11Constants.SamlV11ValueTypeQName.Namespace + "#" + SamlV11Constants.SamlV11ValueTypeQName.Name);
				writer.WriteString(AssertionID);
				writer.WriteEndElement();
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}
	}
}
