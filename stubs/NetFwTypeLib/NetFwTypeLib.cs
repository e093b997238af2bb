// Stand-in for the Windows firewall's COM type library (NetFwTypeLib), which no registry serves:
// the interfaces and enums that Selnevel.BRIDEMEX.MC.SelfHostHTTPServer's Registerer uses. There is no Windows firewall here.
using System.Collections;

namespace NetFwTypeLib
{
	public enum NET_FW_IP_PROTOCOL_
	{
		NET_FW_IP_PROTOCOL_TCP = 6,
		NET_FW_IP_PROTOCOL_UDP = 17,
		NET_FW_IP_PROTOCOL_ANY = 256
	}

	public enum NET_FW_RULE_DIRECTION_
	{
		NET_FW_RULE_DIR_IN = 1,
		NET_FW_RULE_DIR_OUT = 2
	}

	public interface INetFwRule
	{
		string Name { get; set; }
		int Protocol { get; set; }
		string LocalPorts { get; set; }
		NET_FW_RULE_DIRECTION_ Direction { get; set; }
		bool Enabled { get; set; }
		string ApplicationName { get; set; }
	}

	public interface INetFwRules : IEnumerable
	{
		void Add(INetFwRule i_rule);
		void Remove(string i_name);
	}

	public interface INetFwPolicy2
	{
		INetFwRules Rules { get; }
	}
}
