using Selnevel.BRIDEMEX.MC.Commons;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static Selnevel.BRIDEMEX.ColorManager.Program;

namespace Selnevel.BRIDEMEX.ColorManager.Command
{
    /// <summary>
    /// Turns parsed command-line arguments into one command per printer address; Arguments[0] is
    /// the subcommand name, matched case-insensitively.
    /// </summary>
    class CommandFactory
    {
        /// <summary>
        /// Accepted values for the install "usage" option, compared after lower-casing.
        /// </summary>
        static string[] ValidUsages = new string[] { "source", "destination", "devicelink", "spotcolor" };
        static string X(string key) => Program.X(key);
        static string GetHostAddrErr(string host)
            => $"{string.Format(X("cmdfactory.gethostaddr-error"), host)}";
        static string GetFileNotFoundErr(string file)
            => $"{string.Format(X("cmdfactory.file-not-found"), file)}";

        static bool IsHelp(CmdArgs cmdargs, string user, string pass)
            => ResourceManagement.Commons.Command.CommandFactoryHelper.IsHelp(cmdargs, user, pass);
        public static bool ValidFileArgs(CmdArgs cmdargs, int argc)
            => ResourceManagement.Commons.Command.CommandFactoryHelper.ValidFileArgs(cmdargs, argc);

        /// <summary>
        /// Blank or whitespace-only user and password become null so later checks see a single "not
        /// given" value.
        /// </summary>
        public static IEnumerable<ColorCommandBase> CreateCommands(CmdArgs cmdargs)
        {
            string user = cmdargs.ContainsOption("user") ? cmdargs["user"] : null;
            user = string.IsNullOrWhiteSpace(user) ? null : user;
            string password = cmdargs.ContainsOption("password") ? cmdargs["password"] : null;
            password = string.IsNullOrWhiteSpace(password) ? null : password;

            switch (cmdargs.Arguments[0].ToLowerInvariant())
            {
                case "list":
                    return CreateListCommands(cmdargs, user, password);
                case "check":
                    return CreateCheckCommands(cmdargs, user, password);
                case "info":
                    return CreateInfoCommands(cmdargs);
                case "delete":
                    return CreateDeleteCommands(cmdargs, user, password);
                case "install":
                    return CreateInstallCommands(cmdargs, user, password);
                case "backup":
                    return CreateBackupCommands(cmdargs, user, password);
            }
            // An unknown subcommand yields no commands rather than an error.
            return Array.Empty<ColorCommandBase>();
        }

        /// <summary>
        /// Addresses come from the command line and, with "file", from a list file; blank lines in
        /// the file are skipped.
        /// </summary>
        static IEnumerable<ColorCommandBase> CreateBackupCommands(CmdArgs cmdargs, string user, string password)
        {
            if (IsHelp(cmdargs, user, password) || !ValidFileArgs(cmdargs, 0))
            {
                return new ColorCommandBase[] { new Help(Backup.Help) };
            }

            var current = Directory.GetCurrentDirectory();

            if (cmdargs.ContainsOption("directory"))
            {
                string dir = cmdargs["directory"];
                if (!Directory.Exists(dir))
                {
                    // Any failure to create the directory is reported as an argument error naming
                    // the directory.
                    try { Directory.CreateDirectory(dir); }
                    catch { throw new ArgumentException(string.Format(X("backup.error.create-directory"), dir)); }
                }

                current = new DirectoryInfo(dir).FullName;
            }

            // Addresses given directly come first, then those from the list file; duplicates are
            // kept.
            var addrs = cmdargs.Arguments.Skip(1).ToList();

            if (cmdargs.ContainsOption("file"))
            {
                var file = cmdargs["file"];
                if (!File.Exists(file))
                    throw new ArgumentException(GetFileNotFoundErr(file));

                addrs.AddRange(File.ReadAllLines(file).Where(l => !string.IsNullOrWhiteSpace(l)));
            }

            var cmds = new List<ColorCommandBase>();
            var errs = new List<string>();
            // Every address is resolved before any error is raised, so all unresolvable hosts are
            // reported together and no command is returned if any fail.
            foreach (var addr in addrs)
            {
                var ipaddr = NetUtils.GetHostAddress(addr);
                if (ipaddr != null)
                {
                    cmds.Add(new Backup(ipaddr, addr, user, password, Path.Combine(current, addr)));
                }
                else
                {
                    errs.Add(GetHostAddrErr(addr));
                }
            }

            if (errs.Any())
            {
                throw new ArgumentException(string.Join(Environment.NewLine, errs));
            }

            return cmds;
        }

        /// <summary>
        /// Help is shown unless "usage" is given and is one of ValidUsages.
        /// </summary>
        static IEnumerable<ColorCommandBase> CreateInstallCommands(CmdArgs cmdargs, string user, string password)
        {
            if (cmdargs.ContainsOption("help") || !ValidFileArgs(cmdargs, 0) || !cmdargs.ContainsOption("usage") || !ValidUsages.Contains(cmdargs["usage"].ToLowerInvariant()))
            {
                return new ColorCommandBase[] { new Help(Install.Help) };
            }
            var usage = cmdargs["usage"].ToLowerInvariant();

            bool overwrite = cmdargs.ContainsOption("overwrite");
            string[] files;
            if (cmdargs.ContainsOption("file"))
            {
                string file = cmdargs["file"];
                if (!File.Exists(file))
                    throw new ArgumentException(GetFileNotFoundErr(file));

                // With "file", every argument after the subcommand is a profile path and the same
                // files go to every printer in the list.
                files = GetFiles(cmdargs.Arguments.Skip(1)).ToArray();

                var cmds = new List<ColorCommandBase>();
                var errs = new List<string>();
                foreach (var addr in File.ReadAllLines(file).Where(l => !string.IsNullOrWhiteSpace(l)))
                {
                    var ipaddr = NetUtils.GetHostAddress(addr);
                    if (ipaddr != null)
                    {
                        Install c = new Install(ipaddr, addr, user, password, overwrite, usage);
                        c.Arguments = files;
                        cmds.Add(c);
                    }
                    else
                    {
                        errs.Add(GetHostAddrErr(addr));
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
                // Without "file", Arguments[1] is the printer address and the rest are profile
                // paths.
                var addr = cmdargs.Arguments.Count < 2 ? null : cmdargs.Arguments[1];
                var ipaddr = NetUtils.GetHostAddress(addr);
                // A missing address leaves ipaddr null without an error; only an address that
                // fails to resolve is rejected.
                if (addr != null && ipaddr == null)
                {
                    throw new ArgumentException(GetHostAddrErr(addr));
                }
                files = GetFiles(cmdargs.Arguments.Skip(2)).ToArray();

                Install c = new Install(ipaddr, addr, user, password, overwrite, usage);
                c.Arguments = files;
                return new ColorCommandBase[] { c }; 
            }
        }

        /// <summary>
        /// "file" and "interactive" cannot be combined; at least one argument after the subcommand
        /// is required.
        /// </summary>
        static IEnumerable<ColorCommandBase> CreateDeleteCommands(CmdArgs cmdargs, string user, string password)
        {
            if (IsHelp(cmdargs, user, password) || cmdargs.Arguments.Count < 2 || (cmdargs.ContainsOption("file") && cmdargs.ContainsOption("interactive")))
            {
                return new ColorCommandBase[] { new Help(Delete.Help) };
            }
            if (cmdargs.ContainsOption("file"))
            {
                string file = cmdargs["file"];
                if (!File.Exists(file))
                    throw new ArgumentException(GetFileNotFoundErr(file));

                // With "file", all remaining arguments are profile file names and interactive mode
                // is always off.
                var fileargs = cmdargs.Arguments.Skip(1).ToArray();

                var cmds = new List<ColorCommandBase>();
                var errs = new List<string>();
                foreach (var addr in File.ReadAllLines(file).Where(l => !string.IsNullOrWhiteSpace(l)))
                {
                    var ipaddr = NetUtils.GetHostAddress(addr);
                    if (ipaddr != null)
                    {
                        var cmd = new Delete(ipaddr, addr, user, password, false);
                        cmd.Arguments = fileargs;
                        cmds.Add(cmd);
                    }
                    else
                    {
                        errs.Add(GetHostAddrErr(addr));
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
                var addr = cmdargs.Arguments.Count < 2 ? null : cmdargs.Arguments[1];
                var ipaddr = NetUtils.GetHostAddress(addr);
                if (addr != null && ipaddr == null)
                {
                    throw new ArgumentException(GetHostAddrErr(addr));
                }
                // Arguments after the address are the profile file names to delete.
                var fileargs = cmdargs.Arguments.Skip(2).ToArray();

                var cmd = new Delete(ipaddr, addr, user, password, cmdargs.ContainsOption("interactive"));
                cmd.Arguments = fileargs;
                return new ColorCommandBase[] { cmd };
            }
        }

        /// <summary>
        /// Info reads local files only, so it needs no printer or credentials.
        /// </summary>
        static IEnumerable<ColorCommandBase> CreateInfoCommands(CmdArgs cmdargs)
        {
            if (cmdargs.ContainsOption("help") || cmdargs.Arguments.Count < 2)
            {
                return new ColorCommandBase[] { new Help(Info.Help) };
            }

            var files = GetFiles(cmdargs.Arguments.Skip(1)).ToArray();

            var cmds = new Info();
            cmds.Arguments = files;
            return new ColorCommandBase[] { cmds };
        }

        static IEnumerable<ColorCommandBase> CreateCheckCommands(CmdArgs cmdargs, string user, string password)
        {
            if (cmdargs.ContainsOption("help") || !ValidFileArgs(cmdargs, 0))
            {
                return new ColorCommandBase[] { new Help(Check.Help) };
            }

            var addrs = cmdargs.Arguments.Skip(1).ToList();

            if (cmdargs.ContainsOption("file"))
            {
                var file = cmdargs["file"];
                if (!File.Exists(file))
                    throw new ArgumentException(GetFileNotFoundErr(file));
                addrs.AddRange(File.ReadAllLines(file).Where(l => !string.IsNullOrWhiteSpace(l)));
            }

            var cmds = new List<ColorCommandBase>();
            var errs = new List<string>();
            foreach (var addr in addrs)
            {
                var ipaddr = NetUtils.GetHostAddress(addr);
                if (ipaddr != null)
                {
                    cmds.Add(new Check(ipaddr, addr, user, password));
                }
                else
                {
                    errs.Add(GetHostAddrErr(addr));
                }
            }

            if (errs.Any())
            {
                throw new ArgumentException(string.Join(Environment.NewLine, errs));
            }

            return cmds;
        }

        static IEnumerable<ColorCommandBase> CreateListCommands(CmdArgs cmdargs, string user, string password)
        {
            if (IsHelp(cmdargs, user, password) || !ValidFileArgs(cmdargs, 0))
            {
                return new ColorCommandBase[] { new Help(List.Help) };
            }

            var addrs = cmdargs.Arguments.Skip(1).ToList();

            if (cmdargs.ContainsOption("file"))
            {
                var file = cmdargs["file"];
                if (!File.Exists(file))
                    throw new ArgumentException(GetFileNotFoundErr(file));
                addrs.AddRange(File.ReadAllLines(file).Where(l => !string.IsNullOrWhiteSpace(l)));
            }

            var cmds = new List<ColorCommandBase>();
            var errs = new List<string>();
            foreach (var addr in addrs)
            {
                var ipaddr = NetUtils.GetHostAddress(addr);
                if (ipaddr != null)
                {
                    cmds.Add(new List(ipaddr, addr, user, password));
                }
                else
                {
                    errs.Add(GetHostAddrErr(addr));
                }
            }

            if (errs.Any())
            {
                throw new ArgumentException(string.Join(Environment.NewLine, errs));
            }

            return cmds;
        }

        static IEnumerable<string> GetFiles(IEnumerable<string> pathes)
        {
            var files = new List<string>();
            foreach (var path in pathes)
            {
                try
                {
                    var dir = Path.GetDirectoryName(path);
                    if (dir == string.Empty)
                        dir = ".";
                    // A pattern that matches nothing adds no files and raises no error.
                    foreach (var file in Directory.GetFiles(dir, Path.GetFileName(path)))
                    {
                        files.Add(file);
                    }
                }
                catch
                {
                    // Any failure while listing, such as a missing directory or an invalid path,
                    // is reported as file not found.
                    throw new ArgumentException(GetFileNotFoundErr(path));
                }
            }
            return files;
        }
    }
}
