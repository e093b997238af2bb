using System.Linq;
using System.Net;

namespace Selnevel.BRIDEMEX.FontManager.Command
{
	/// <summary>
	/// Reports that the printer takes fonts, and for which printer languages.
	/// </summary>
	class Check : FontCommandBase
	{
		public static string Help = X("check.help");

		public Check(IPAddress target, string host, string user, string password)
			: base(target, host, user, password)
		{
		}

		public override string Title
		{
			get { return string.Format(X("check.title"), Host); }
		}

		public override bool ExecuteCommand()
		{
			Output(X("check.success"));
			Output(string.Format(X("check.pdls"), string.Join(", ", CpcaInfo.PdlBoxRoots.Select(r => r.Format))));
			return true;
		}
	}
}
