/*
 * Prints a fixed help text without contacting any device; it has no target, so it passes nulls to
 * the base and always reports itself able to run.
 */
using System;


namespace Selnevel.BRIDEMEX.FontManager.Command
{
	class Help : FontCommandBase
	{
		readonly string m_help;

		public Help(string help)
			:
			base(null, null, null, null)
		{
			m_help = help;
		}

		public override string Title { get { return string.Empty; } }

		public override bool CheckAbility() { return true; }

		public override bool ExecuteCommand()
		{
			Console.Write(m_help);
			return true;
		}
	}
}
