/*
 * Deletes font files from a device's PDL boxes, either by exact name across all boxes or through
 * an interactive menu. ExecuteCommand first fails when no box holds any file. In non-interactive
 * mode each named font is removed in turn, and the interactive mode picks a box and then keeps
 * picking fonts until no selection is made. Both modes report success only if at least one font
 * was deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using NLog;

using Selnevel.BRIDEMEX.FontManager.Cpca;


namespace Selnevel.BRIDEMEX.FontManager.Command
{
	class Delete : FontCommandBase
	{
		static Logger s_logger = LogManager.GetCurrentClassLogger();

		bool Interactive { get; }

		public override string Title
		{
			get { return string.Format(X("delete.title"), base.Host); }
		}

		public Delete(IPAddress target, string host, string user, string password, bool interactive)
			: base(target, host, user, password)
		{
			this.Interactive = interactive;
		}

		public override bool ExecuteCommand()
		{
			s_logger.Debug("enter: {0}", this.CpcaInfo.Target);

			if (!CpcaInfo.PdlBoxRoots.Any(b => b.FileBox.HasFile()))
			{
				base.OutputError(X("delete.no-fonts"));
				return false;
			}

			if (Interactive)
			{
				return DeleteInteractive();
			}
			else
			{
				// Only successes are counted, and a failed name is reported without stopping the
				// rest; three names with one missing still return true.
				int cnt = 0;
				foreach (var f in base.Arguments)
				{
					if (RemoveFont(f))
					{
						++cnt;
						base.Output(string.Format(X("delete.deleted"), f));
					}
				}

				return cnt > 0;
			}
		}

		bool RemoveFont(string fontname)
		{
			s_logger.Debug("enter: {0}", fontname);

			// Flattens the files of every box into one list, so a name is matched across all
			// boxes.
			List<PdlFileInfoWithPath> fonts = CpcaInfo.PdlBoxRoots.Aggregate(
				new List<PdlFileInfoWithPath>(),
				(list, root) => {
					list.AddRange(root.FileBox.ToPdlFileInfos(null)); return list;
				});

			// The name must match exactly one file: zero matches, or the same name in two boxes,
			// both refuse, since the target would be unknown or ambiguous.
			int cnt = fonts.Count(f => f.FileName == fontname);
			if (cnt == 0)
			{
				base.OutputError(string.Format(X("delete.font-not-found"), fontname));
				return false;
			}
			else if (cnt > 1)
			{
				base.OutputError(string.Format(X("delete.has-many"), fontname));
				return false;
			}

			var font = fonts.FirstOrDefault(f => f.FileName == fontname);

			var box = new FileBox(CpcaInfo);
			if (!box.DeleteFont(font))
			{
				base.OutputError(string.Format(X("delete.failed"), fontname));
				return false;
			}

			return true;
		}

		bool DeleteInteractive()
		{
			s_logger.Debug("enter");

			var root = SelectRoot();
			if (root == null)
			{
				return false;
			}

			int cnt = 0;
			var box = new FileBox(CpcaInfo);

			while (true)
			{
				// The menu is rebuilt from root.FileBox on each pass; the refresh at the end of
				// the pass drops deleted fonts from the next menu.
				var fonts = root.FileBox.ToPdlFileInfos(null);
				var target = this._SelectOne(fonts,
						f => string.Format(X("delete.fontpath"), f.Path, f.FileName),
						X("delete.prompt.font"));
				// A null selection ends the loop.
				if (target == null)
				{
					break;
				}
				else 
				{
					if (box.DeleteFont(target))
					{
						base.Output(string.Format(X("delete.deleted"), target.FileName));
						++cnt;
					}
					else
					{
						base.OutputError(string.Format(X("delete.failed"),
								string.Format(X("delete.fontpath"), target.Path, target.FileName)));
					}
					// Re-reads the box after each attempt, successful or not, so the next menu
					// matches the device.
					root.FileBox = box.GetBoxInfo(root.BoxHandle, root.Format);
				}
			}

			return cnt > 0;
		}

		PdlBoxRoot SelectRoot()
		{
			// A single box with files is returned without asking; with several, the prompt lists
			// every root by its format.
			int validcnt = CpcaInfo.PdlBoxRoots.Count(b => b.FileBox.HasFile());
			if (validcnt == 0)
			{
				return null;
			}
			if (validcnt == 1)
			{
				return CpcaInfo.PdlBoxRoots.First(b => b.FileBox.HasFile());
			}
			else
			{
				return this._SelectOne(CpcaInfo.PdlBoxRoots, b => b.Format.ToString(), X("delete.prompt.pdl"));
			}
		}

		/// <summary>
		/// Wraps the caller's prompt in the delete prompt format before handing it to
		/// base.SelectOne.
		/// </summary>
		T _SelectOne<T>(IEnumerable<T> selection, Func<T, string> StringGetter, string prompt) where T : class
		{
			return base.SelectOne(selection, StringGetter, string.Format(X("delete.prompt"), prompt));
		}


		public static string Help = X("delete.help");
	}
}
