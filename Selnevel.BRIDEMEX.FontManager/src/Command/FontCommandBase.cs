using System.Net;
using Selnevel.BRIDEMEX.FontManager.Cpca;

namespace Selnevel.BRIDEMEX.FontManager.Command
{
	/// <summary>
	/// Base for every printer command: CheckAbility must succeed before ExecuteCommand, since it
	/// is what fills CpcaInfo.
	/// </summary>
	abstract class FontCommandBase : ResourceManagement.Commons.Command.CommandBase
	{
		protected static string X(string key) { return Program.X(key); }

		private readonly FontAbilityCheck m_checker;

		protected FontDeviceCpcaInfo CpcaInfo { get; set; }

		public FontCommandBase(IPAddress target, string host, string user, string password)
			: base(host)
		{
			m_checker = new FontAbilityCheck(target, user, password);
		}

		/// <summary>
		/// Credentials first, then the file box attributes and operations; the root boxes are
		/// read only once the printer is known to allow it.
		/// </summary>
		public override bool CheckAbility()
		{
			if (!m_checker.CheckUserPassword())
			{
				Program.PrintErrorMessage(X("cmdbase.auth-error"));
				return false;
			}
			if (!m_checker.HasFileBoxAttributes() || !m_checker.HasNecessaryOperations())
			{
				Program.PrintErrorMessage(X("cmdbase.no-ability"));
				return false;
			}
			m_checker.CpcaInfo.PdlBoxRoots = m_checker.GetPdlBoxRoots();
			CpcaInfo = m_checker.CpcaInfo;
			return true;
		}

		public static string Help = X("cmdbase.help");
	}
}
