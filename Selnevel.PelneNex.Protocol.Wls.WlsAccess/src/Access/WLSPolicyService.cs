using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;

namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.Access
{
	/// <summary>
	/// WLSPolicyService（/wls/WLSPolicyService.actv）のSOAPクライアント。
	/// </summary>
	[WebServiceBinding(Name = "WLSPolicyServiceBinding", Namespace = WLSPolicyService.POLICY_NS)]
	public class WLSPolicyService : SoapHttpClientProtocol
	{
		public const string POLICY_NS = "http://www.selnevel.com/ns/active/meap/login";

		/// <summary>
		/// 指定エンドポイントのポリシーを取得する。
		/// </summary>
		[SoapDocumentMethod(RequestNamespace = POLICY_NS, ResponseNamespace = POLICY_NS)]
		[return: XmlElement("Policy")]
		public Policy GetPolicy(string endPoint)
		{
			object[] results = Invoke("GetPolicy", new object[] { endPoint });
			return (Policy)results[0];
		}
	}

	/// <summary>
	/// GetPolicyの応答。各要素の子がポリシー本体（AuthInfo, ProtectionTokenを含む）。
	/// </summary>
	[XmlType(Namespace = WLSPolicyService.POLICY_NS)]
	public class Policy
	{
		public XmlElement LoginAppCustomPolicy { get; set; }

		public XmlElement WsSecurity11LoginAppPolicy { get; set; }
	}
}
