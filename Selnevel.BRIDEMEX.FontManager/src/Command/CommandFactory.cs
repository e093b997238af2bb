/*
 * Turns parsed command-line arguments into a list of font commands, usually one per target host.
 * CreateCommands normalizes the user and password options, picks a builder by the first argument,
 * and returns general help for an unknown verb. Each builder returns a single help command when
 * help is asked for or the arguments don't fit. Otherwise it resolves every host name to an
 * address and builds one command per host. Any host that fails to resolve aborts the whole batch
 * with one ArgumentException listing all the failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;

using Selnevel.BRIDEMEX.FontManager.Cpca;
using Selnevel.BRIDEMEX.MC.Commons;


namespace Selnevel.BRIDEMEX.FontManager.Command
{
	static class CommandFactory
	{
		/// <summary>
		/// Forwards the key to Program.X; every user-facing message and format string here is
		/// fetched through it.
		/// </summary>
		static string X(string key) { return Program.X(key); }

		static string GetHostAddrErr(string host)
		{
			return string.Format(X("cmdfactory.gethostaddr-error"), host);
		}

		static string GetFileNotFoundErr(string file)
		{
			return string.Format(X("cmdfactory.file-not-found"), file);
		}

		static bool IsHelp(CmdArgs cmdargs, string user, string pass)
		{
			return ResourceManagement.Commons.Command.CommandFactoryHelper.IsHelp(cmdargs, user, pass);
		}

		public static bool ValidFileArgs(CmdArgs cmdargs, int argc)
		{
			return ResourceManagement.Commons.Command.CommandFactoryHelper.ValidFileArgs(cmdargs, argc);
		}

		public static IEnumerable<FontCommandBase> CreateCommands(CmdArgs cmdargs)
		{
			// A missing option and a whitespace-only value both become null, so builders see one
			// form of "not given"; for example, --user " " yields null.
			string user = cmdargs.ContainsOption("user") ? cmdargs["user"] : null;
			user = string.IsNullOrWhiteSpace(user) ? null : user;
			string pass = cmdargs.ContainsOption("password") ? cmdargs["password"] : null;
			pass = string.IsNullOrWhiteSpace(pass) ? null : pass;

			// Arguments[0] is the verb, matched case-insensitively, so "LIST" and "list" both
			// reach the list builder; at least one argument is assumed here.
			switch (cmdargs.Arguments[0].ToLowerInvariant())
			{
				case "list":
					return CreateListCommands(cmdargs, user, pass);

				case "install":
					return CreateInstallCommands(cmdargs, user, pass);

				case "delete":
					return CreateDeleteCommands(cmdargs, user, pass);

				case "check":
					return CreateCheckCommands(cmdargs, user, pass);

				default:
					return new FontCommandBase[] { new Help(FontCommandBase.Help) };
			}
		}

		static IEnumerable<FontCommandBase> CreateCheckCommands(CmdArgs cmdargs, string user, string password)
		{
			// Check tests the help option directly rather than through IsHelp.
			if (cmdargs.ContainsOption("help") || !ValidFileArgs(cmdargs, 0))
			{
				return new FontCommandBase[] { new Help(Check.Help) };
			}

			// Positional arguments after the verb are hosts, so "check a b" starts with [a, b];
			// hosts from the file are appended after them.
			var hosts = cmdargs.Arguments.Skip(1).ToList();

			// .. check options
			if (cmdargs.ContainsOption("file"))
			{
				var file = cmdargs["file"];
				if (!File.Exists(file))
				{
					throw new ArgumentException(GetFileNotFoundErr(file));
				}

				// Blank and whitespace-only lines are skipped, and other lines are kept as they
				// are; duplicates are not removed, so a host listed twice gets two commands.
				hosts.AddRange(
					File.ReadAllLines(file).Where(l => !string.IsNullOrWhiteSpace(l)));
			}

			var cmds = new List<FontCommandBase>();
			var errs = new List<string>();

			// Every host is resolved before anything is thrown, so the error names all failing
			// hosts at once, and no command is returned if any host fails.
			foreach (var host in hosts)
			{
				var addr = NetUtils.GetHostAddress(host);
				if (addr != null)
				{
					cmds.Add(new Check(addr, host, user, password));
				}
				else
				{
					errs.Add(GetHostAddrErr(host));
				}
			}

			if (errs.Any())
			{
				throw new ArgumentException(string.Join(Environment.NewLine, errs));
			}

			return cmds;
		}

		static IEnumerable<FontCommandBase> CreateDeleteCommands(CmdArgs cmdargs, string user, string password)
		{
			// Help is shown when only the verb is given, or when --file and --interactive are
			// combined.
			if (IsHelp(cmdargs, user, password) || cmdargs.Arguments.Count < 2 || (cmdargs.ContainsOption("file") && cmdargs.ContainsOption("interactive")))
			{
				return new FontCommandBase[] { new Help(Delete.Help) };
			}

			if (cmdargs.ContainsOption("file"))
			{
				var file = cmdargs["file"];

				if (!File.Exists(file))
				{
					throw new ArgumentException(GetFileNotFoundErr(file));
				}

				// With --file, hosts come only from the file; every positional argument after the
				// verb is a font name, and that list is shared by each host's command.
				var filen = cmdargs.Arguments.Skip(1).ToArray();
				var cmds = new List<FontCommandBase>();
				var errs = new List<string>();

				foreach (var host in File.ReadAllLines(file).Where(l => !string.IsNullOrWhiteSpace(l)))
				{
					var addr = NetUtils.GetHostAddress(host);
					if (addr != null)
					{
						var del = new Delete(addr, host, user, password, false) { Arguments = filen };
						cmds.Add(del);
					}
					else
					{
						errs.Add(GetHostAddrErr(host));
					}
				}

				if (errs.Any())
				{
					throw new ArgumentException(string.Join(Environment.NewLine, errs));
				}

				return cmds;
			}
			else
			{
				// Without --file, Arguments[1] is the single host and the rest are font names; the
				// guard above already requires two arguments.
				string host = cmdargs.Arguments.Count < 2 ? null : cmdargs.Arguments[1];
				IPAddress addr = NetUtils.GetHostAddress(host);
				if (host != null && addr == null)
				{
					throw new ArgumentException(GetHostAddrErr(host));
				}
				string[] files = cmdargs.Arguments.Skip(2).ToArray();

				// The interactive flag is honoured only on this single-host path; the file path
				// always passes false.
				var del = new Delete(addr, host, user, password, cmdargs.ContainsOption("interactive")) { Arguments = files };
				return new FontCommandBase[] { del };
			}
		}

		static IEnumerable<FontCommandBase> CreateInstallCommands(CmdArgs cmdargs, string user, string password)
		{
			if (IsHelp(cmdargs, user, password) || !ValidFileArgs(cmdargs, 1))
			{
				return new FontCommandBase[] { new Help(Install.Help) };
			}
			// The overwrite option applies to every Install built below.
			bool overwriteFont = cmdargs.ContainsOption("overwrite");

			if (cmdargs.ContainsOption("file"))
			{
				var file = cmdargs["file"];

				if (!File.Exists(file))
				{
					throw new ArgumentException(GetFileNotFoundErr(file));
				}

				// With --file, positional arguments after the verb are font path patterns,
				// expanded once and shared by all hosts.
				string[] files = GetFiles(cmdargs.Arguments.Skip(1)).ToArray();
				var cmds = new List<FontCommandBase>();
				var errs = new List<string>();

				foreach (var host in File.ReadAllLines(file).Where(l => !string.IsNullOrWhiteSpace(l)))
				{
					var addr = NetUtils.GetHostAddress(host);
					if (addr != null)
					{
						var inst = new Install(addr, host, user, password, overwriteFont) { Arguments = files };
						cmds.Add(inst);
					}
					else
					{
						errs.Add(GetHostAddrErr(host));
					}
				}

				if (errs.Any())
				{
					throw new ArgumentException(string.Join(Environment.NewLine, errs));
				}

				return cmds;
			}
			else
			{
				// A null host skips the resolution error, because the check requires a non-null
				// host.
				string host = cmdargs.Arguments.Count < 2 ? null : cmdargs.Arguments[1];
				IPAddress addr = NetUtils.GetHostAddress(host);
				if (host != null && addr == null)
				{
					throw new ArgumentException(GetHostAddrErr(host));
				}
				string[] fonts = GetFiles(cmdargs.Arguments.Skip(2)).ToArray();

				var inst = new Install(addr, host, user, password, overwriteFont) { Arguments = fonts };
				return new FontCommandBase[] { inst };
			}
		}

		static IEnumerable<FontCommandBase> CreateListCommands(CmdArgs cmdargs, string user, string password)
		{
			if (IsHelp(cmdargs, user, password) || !ValidFileArgs(cmdargs, 0))
			{
				return new FontCommandBase[] { new Help(List.Help) };
			}

			var hosts = cmdargs.Arguments.Skip(1).ToList();

			// .. check options
			if (cmdargs.ContainsOption("file"))
			{
				var file = cmdargs["file"];
				if (!File.Exists(file))
				{
					throw new ArgumentException(GetFileNotFoundErr(file));
				}

				hosts.AddRange(
					File.ReadAllLines(file).Where(l => !string.IsNullOrWhiteSpace(l)));
			}

			var cmds = new List<FontCommandBase>();
			var errs = new List<string>();

			foreach (var host in hosts)
			{
				var addr = NetUtils.GetHostAddress(host);
				if (addr != null)
				{
					cmds.Add(new List(addr, host, user, password));
				}
				else
				{
					errs.Add(GetHostAddrErr(host));
				}
			}

			if (errs.Any())
			{
				throw new ArgumentException(string.Join(Environment.NewLine, errs));
			}

			return cmds;
		}

		/// <summary>
		/// Splits each path into a directory and a file-name pattern and matches the pattern with
		/// Directory.GetFiles. A bare name such as "*.ttf" searches ".", and a pattern that matches
		/// nothing adds nothing and raises no error.
		/// </summary>
		static IEnumerable<string> GetFiles(IEnumerable<string> pathes)
		{
			List<string> fonts = new List<string>();

			foreach (var p in pathes)
			{
				try
				{
					var dir = Path.GetDirectoryName(p);
					if (string.IsNullOrEmpty(dir))
					{
						dir = ".";
					}
					foreach (var f in Directory.GetFiles(dir, Path.GetFileName(p)))
					{
						fonts.Add(f);
					}
				}
				catch
				{
					// Any exception, such as a missing directory or an invalid path, is reported
					// as a file-not-found ArgumentException naming the offending path.
					throw new ArgumentException(GetFileNotFoundErr(p));
				}
			}

			return fonts;
		}
	}
}
