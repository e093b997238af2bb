using Selnevel.BRIDEMEX.MC.Commons;

namespace Selnevel.BRIDEMEX.ResourceManagement.Commons.Command
{
    /// <summary>
    /// Checks of the command line that the tools' command factories share.
    /// </summary>
    public static class CommandFactoryHelper
    {
        /// <summary>
        /// Help is shown for "help", and for a user without a password or a password without a
        /// user.
        /// </summary>
        public static bool IsHelp(CmdArgs cmdargs, string user, string pass)
        {
            return cmdargs.ContainsOption("help") || (user == null) != (pass == null);
        }

        /// <summary>
        /// At least argc arguments follow the subcommand; without a host list file ("file") the
        /// first of them is the host, so one more is needed.
        /// </summary>
        public static bool ValidFileArgs(CmdArgs cmdargs, int argc)
        {
            return cmdargs.Arguments.Count - 1 >= argc + (cmdargs.ContainsOption("file") ? 0 : 1);
        }
    }
}
