/*
 * Lists every font file in each PDL box of a device, one line per file with its box format, path
 * and name. Any exception while listing is printed as an error and makes the command fail rather
 * than propagate.
 */
using System;
using System.Net;

using NLog;


namespace Selnevel.BRIDEMEX.FontManager.Command
{
	class List : FontCommandBase
	{
		public List(IPAddress target, string host, string user, string password)
			:
			base(target, host, user, password)
		{
		}

		public override string Title
		{
			get { return string.Format(string.Format(X("list.title"), base.Host)); }
		}

		public override bool ExecuteCommand()
		{
			try
			{
				PrintFonts();
				return true;
			}
			catch (Exception e)
			{
				base.OutputError(e.Message);
				return false;
			}
		}

		void PrintFonts()
		{
			// Boxes without files print nothing.
			foreach (var root in CpcaInfo.PdlBoxRoots)
			{
				foreach (var file in root.FileBox.ToPdlFileInfos(null))
				{
					base.Output(string.Format(X("list.path"), root.Format, file.Path, file.FileName));
				}
			}
		}

		public static string Help = X("list.help");
	}
}
