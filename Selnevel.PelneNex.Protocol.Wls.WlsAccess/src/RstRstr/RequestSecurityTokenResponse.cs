using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens;
using System.ServiceModel.Channels;
using System.Xml;
using System.Xml.Linq;
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Security;

namespace Selnevel.PelneNex.Protocol.Wls.RstRstr
{
	/// <summary>
	/// WS-Trust RequestSecurityTokenResponse。STSからの応答（チャレンジまたはSAML 1.1トークン）の読込みと、
	/// チャレンジへの応答の送信に使う。
	/// </summary>
	public class RequestSecurityTokenResponse : BodyWriter
	{
		private static readonly XNamespace s_wst = RequestSecurityToken.WST_NS;
		private static readonly XNamespace s_wls = WSTrustElementNames.WLS_NS;
		private static readonly XNamespace s_saml = SamlV11Constants.SamlV11QName.Namespace;

		public RequestSecurityTokenResponse()
			: base(true)
		{
		}

		/// <summary>
		/// ボディの読込み。readerはRequestSecurityTokenResponse要素に位置していること。
		/// </summary>
		public RequestSecurityTokenResponse(XmlDictionaryReader i_reader)
			: base(true)
		{
			i_reader.MoveToContent();
			XElement rstr = (XElement)XNode.ReadFrom(i_reader);
			Context = (string)rstr.Attribute("Context");
			AuthData = (string)rstr.Element(s_wls + WSTrustElementNames.WS_TRUST_AUTH_DATA_PARENT_ELEMENT_KEY);
			XElement requested = rstr.Element(s_wst + "RequestedSecurityToken");
			XElement assertion = requested == null ? null : requested.Element(s_saml + SamlV11Constants.SamlAssertionQName.Name);
			if (assertion != null)
			{
				RequestedSecurityToken = readAssertion(assertion);
			}
		}

		public string Context { get; set; }

		/// <summary>wls:AuthenticationDataのテキスト（Base64）</summary>
		public string AuthData { get; set; }

		public SecurityToken RequestedSecurityToken { get; private set; }

		protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
		{
			writer.WriteStartElement(RequestSecurityToken.WST_PREFIX, "RequestSecurityTokenResponse", RequestSecurityToken.WST_NS);
			if (Context != null)
			{
				writer.WriteAttributeString("Context", Context);
			}
			if (AuthData != null)
			{
				writer.WriteElementString(WSTrustElementNames.WLS_PREFIX, WSTrustElementNames.WS_TRUST_AUTH_DATA_PARENT_ELEMENT_KEY, WSTrustElementNames.WLS_NS, AuthData);
			}
			writer.WriteEndElement();
		}

		// SAML 1.1 AssertionからSamlSecurityTokenを組み立てる
		private static SecurityToken readAssertion(XElement i_assertion)
		{
			List<SamlStatement> statements = new List<SamlStatement>();
			foreach (XElement statement in i_assertion.Elements(s_saml + SamlV11Constants.AuthnStatementQName.Name))
			{
				XElement subject = statement.Element(s_saml + "Subject");
				XElement nameId = subject == null ? null : subject.Element(s_saml + "NameIdentifier");
				statements.Add(new SamlAuthenticationStatement(
					new SamlSubject((string)nameId?.Attribute("Format"), (string)nameId?.Attribute("NameQualifier"), (string)nameId),
					(string)statement.Attribute("AuthenticationMethod"),
					((DateTime)statement.Attribute("AuthenticationInstant")).ToUniversalTime(),
					null, null, null));
			}

			SamlConditions conditions = null;
			XElement cond = i_assertion.Element(s_saml + "Conditions");
			if (cond != null)
			{
				conditions = new SamlConditions(
					cond.Attribute("NotBefore") == null ? DateTime.MinValue : ((DateTime)cond.Attribute("NotBefore")).ToUniversalTime(),
					cond.Attribute("NotOnOrAfter") == null ? DateTime.MaxValue : ((DateTime)cond.Attribute("NotOnOrAfter")).ToUniversalTime());
			}

			SamlAssertion assertion = new SamlAssertion(
				(string)i_assertion.Attribute(SamlV11Constants.SamlAssertionIdAttrQName.Name),
				(string)i_assertion.Attribute(SamlV11Constants.SamlAssertionIssuerAttrQName.Name),
				((DateTime)i_assertion.Attribute(SamlV11Constants.SamlAssertionIssueInstantAttrQName.Name)).ToUniversalTime(),
				conditions, null, statements);
			return Stubs.IdentityModel.SamlTokenFactory.Create(assertion);
		}
	}
}
