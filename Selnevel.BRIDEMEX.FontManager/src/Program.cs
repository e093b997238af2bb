/*
 * Command-line entry point. It parses options into CmdArgs, gets the commands from CommandFactory,
 * and runs each one after a capability check with console output attached, exiting with 0 only if
 * all succeed. A parse error or no arguments prints help; an ArgumentException prints an error and
 * exits with 1.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Selnevel.BRIDEMEX.FontManager.Command;
using Selnevel.BRIDEMEX.FontManager.Macro;
using Selnevel.BRIDEMEX.MC.Commons;
using G10NUtils = Selnevel.BRIDEMEX.MC.Commons.G10NUtils;

namespace Selnevel.BRIDEMEX.FontManager
{
    internal class Program
    {
        /// <summary>
        /// 値を取らないオプションとその省略形を指定する.
        /// </summary>
        private static KeyValuePair<string, char>[] OptionsWithoutValue =
        {
            new KeyValuePair<string, char>("help", 'h'),
            new KeyValuePair<string, char>("interactive",'i'),
            new KeyValuePair<string, char>("overwrite",'o'),
        };

        /// <summary>
        /// 値を取るオプションとその省略形を指定する.
        /// </summary>
        private static KeyValuePair<string, char>[] OptionsWithValue =
        {
             new KeyValuePair<string, char>("user",'u'),
             new KeyValuePair<string, char>("password",'p'),
            new KeyValuePair<string, char>("file",'f')
        };

        /// <summary>
        /// Looks up a localized message by key in the "font-manager" set, for the culture name
        /// captured at startup.
        /// </summary>
        internal static string X(string key)
        {
            return G10NUtils.L10N.X("font-manager", key, lang);
        }

        private static string lang = CultureInfo.CurrentCulture.Name;

        private static void Main(string[] args)
        {
            var cmdargs = new CmdArgs(OptionsWithoutValue, OptionsWithValue);
            try
            {
                cmdargs.Parse(args);
            }
            catch
            {
                PrintUsageAndExitProgram();
            }

            if (cmdargs.Arguments.Count == 0)
            {
                PrintUsageAndExitProgram();
            }

            try
            {
                // The non-short-circuit & keeps running later commands after one fails; only the
                // exit code reflects the failure.
                Environment.Exit(CommandFactory.CreateCommands(cmdargs)
                    // ExecuteCommand()の戻り値がいずれも true の場合のみ終了コードが 0 になる
                    .Aggregate(true, (acc, cmd) => acc & ExecuteCommand(cmd)) ? 0 : 1);
            }
            catch (ArgumentException e)
            {
                // Catches an ArgumentException from building or running the commands, prints its
                // message and exits with code 1.
                PrintErrorAndExitProgram(e.Message);
            }
        }

        /// <summary>
        /// A false capability check skips the command, and an exception from the check is reported
        /// as no response. The output callbacks are attached only after the check passes, just
        /// before ExecuteCommand.
        /// </summary>
        private static bool ExecuteCommand(FontCommandBase cmd)
        {
            Console.WriteLine(cmd.Title);
            try
            {
                if (!cmd.CheckAbility())
                {
                    // 能力取得結果がNG
                    return false;
                }
            }
            catch
            {
                PrintErrorMessage(X("program.no-response"));
                return false;
            }

            cmd.Out = PrintMessage;
            cmd.ErrorOut = PrintErrorMessage;

            return cmd.ExecuteCommand();
        }

        public static void PrintErrorMessage(string message)
        {
            Console.Error.WriteLine(string.Format(X("program.error"), message));
        }

        private static void PrintMessage(string message)
        {
            Console.WriteLine(message);
        }

        /// <summary>
        /// Help goes to standard output and the exit code is 0, even when a parse failure triggered
        /// it.
        /// </summary>
        private static void PrintUsageAndExitProgram()
        {
            Console.Write(FontCommandBase.Help);
            Environment.Exit(0);
        }

        private static void PrintErrorAndExitProgram(string error)
        {
            PrintErrorMessage(error);
            Environment.Exit(1);
        }
    }
}
