using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Selnevel.BRIDEMEX.ColorManager.Command;
using Selnevel.BRIDEMEX.MC.Commons;
using G10NUtils = Selnevel.BRIDEMEX.MC.Commons.G10NUtils;

namespace Selnevel.BRIDEMEX.ColorManager
{
    internal class Program
    {
        /// <summary>
        /// Options without a value and their short forms.
        /// </summary>
        private static KeyValuePair<string, char>[] OptionsWithoutValue =
        {
            new KeyValuePair<string, char>("help", 'h'),
            new KeyValuePair<string, char>("interactive", 'i'),
            new KeyValuePair<string, char>("overwrite", 'o'),
        };

        /// <summary>
        /// Options with a value and their short forms.
        /// </summary>
        private static KeyValuePair<string, char>[] OptionsWithValue =
        {
            new KeyValuePair<string, char>("user", 'u'),
            new KeyValuePair<string, char>("password", 'p'),
            new KeyValuePair<string, char>("file", 'f'),
            new KeyValuePair<string, char>("usage", 's'),
            new KeyValuePair<string, char>("directory", 'd'),
        };

        internal static string X(string key)
        {
            return G10NUtils.L10N.X("color-manager", key, lang);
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
                // Every command runs; the exit code is 0 only when all of them succeed.
                Environment.Exit(CommandFactory.CreateCommands(cmdargs)
                    .Aggregate(true, (acc, cmd) => acc & ExecuteCommand(cmd)) ? 0 : 1);
            }
            catch (ArgumentException e)
            {
                PrintErrorAndExitProgram(e.Message);
            }
        }

        private static bool ExecuteCommand(ColorCommandBase cmd)
        {
            Console.WriteLine(cmd.Title);
            try
            {
                if (!cmd.CheckAbility())
                {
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

        private static void PrintUsageAndExitProgram()
        {
            Console.Write(ColorCommandBase.Help);
            Environment.Exit(0);
        }

        private static void PrintErrorAndExitProgram(string error)
        {
            PrintErrorMessage(error);
            Environment.Exit(1);
        }
    }
}
