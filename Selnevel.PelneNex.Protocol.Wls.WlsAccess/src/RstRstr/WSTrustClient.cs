using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Selnevel.PelneNex.Protocol.Wls.RstRstr
{
	/// <summary>
	/// WS-Trust(2005/02) STSの契約。メッセージは呼出し側がRST/RSTRから組み立てたものをそのまま送る。
	/// </summary>
	[ServiceContract(Namespace = RequestSecurityToken.WST_NS)]
	public interface IWSTrustContract
	{
		[OperationContract(Action = RequestSecurityToken.WST_NS + "/RST/Issue", ReplyAction = "*")]
		Message IssueSecurityToken(Message i_rst);

		[OperationContract(Action = RequestSecurityToken.WST_NS + "/RSTR/Issue", ReplyAction = "*")]
		Message IssueSecurityTokenResponse(Message i_rstr);

		[OperationContract(Action = RequestSecurityToken.WST_NS + "/RST/Cancel", ReplyAction = "*")]
		Message CancelSecurityToken(Message i_rst);

		[OperationContract(Action = RequestSecurityToken.WST_NS + "/RST/Renew", ReplyAction = "*")]
		Message RenewSecurityToken(Message i_rst);
	}

	/// <summary>
	/// STSへRST/RSTRを送るWCFクライアント。
	/// </summary>
	public class WSTrustClient : ClientBase<IWSTrustContract>, IWSTrustContract
	{
		public WSTrustClient(Binding i_binding, EndpointAddress i_address)
			: base(i_binding, i_address)
		{
		}

		public Message IssueSecurityToken(Message i_rst)
		{
			return Channel.IssueSecurityToken(i_rst);
		}

		public Message IssueSecurityTokenResponse(Message i_rstr)
		{
			return Channel.IssueSecurityTokenResponse(i_rstr);
		}

		public Message CancelSecurityToken(Message i_rst)
		{
			return Channel.CancelSecurityToken(i_rst);
		}

		public Message RenewSecurityToken(Message i_rst)
		{
			return Channel.RenewSecurityToken(i_rst);
		}
	}
}
