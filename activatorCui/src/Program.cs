/*
 * Reads two port numbers, a key and a local-host flag, runs an activation with them, and reports
 * the outcome. The option tables go to CmdArgs, and after parsing each option is looked up by its
 * long name. The key comes from a named file, or from all of standard input when no key option is
 * given. A successful result writes SUCCESS and exits with 0, while a failed result or any
 * exception writes to standard error and exits with 1.
 */
using System;
using System.Net.Security;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.MCAgent.Activate;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.IO;

namespace activatorCui
{
    static class Program
    {

        /// <summary>
        /// Options that carry a value, each long name paired with a single character; later lookups
        /// use the long name, so a rename here must match the ContainsOption calls below.
        /// </summary>
        private static System.Collections.Generic.KeyValuePair<string, char>[] OptionsWithValue = {
            new System.Collections.Generic.KeyValuePair<string, char>("httpsPort", 'p'),
            new System.Collections.Generic.KeyValuePair<string, char>("httpPort", 'h'),
            new System.Collections.Generic.KeyValuePair<string, char>("key", 'k')
        };
        /// <summary>
        /// Value-less flags; isLocalHost is handed to the activator as a boolean.
        /// </summary>
        private static System.Collections.Generic.KeyValuePair<string, char>[] Options = {
            new System.Collections.Generic.KeyValuePair<string, char>("isLocalHost", 'l')
        };

        static void Main(string[] args)
        {
            int httpsPort = 443;
            int httpPort = 10080;

            string key;

            // 引数を解析
            CmdArgs cmdArgs = new CmdArgs(Options, OptionsWithValue);
            cmdArgs.Parse(args);

            // HTTPSのポート番号
            var httpsPortArg = 0;
            // A value that does not parse as an int keeps the default 443; no range check is made,
            // so 0 or a negative number is passed through.
            if (cmdArgs.ContainsOption("httpsPort") && int.TryParse(cmdArgs["httpsPort"], out httpsPortArg))
            {
                httpsPort = httpsPortArg;
            }
            // HTTPのポート番号
            var httpPortArg = 0;
            // Same rule as above, with a default of 10080.
            if (cmdArgs.ContainsOption("httpPort") && int.TryParse(cmdArgs["httpPort"], out httpPortArg))
            {
                httpPort = httpPortArg;
            }

            if (cmdArgs.ContainsOption("key"))
            {
                var keyFile = cmdArgs["key"];
                // A missing file stops here, before any activation is attempted.
                if (!File.Exists(keyFile))
                {
                    Console.Error.WriteLine("key file " + keyFile + " not found.");
                    return;
                }
                key = File.ReadAllText(@keyFile);
            }
            else
            {
                var sb = new StringBuilder();
                // Reads until end of stream; lines are joined with no separator, so a key split
                // over several lines becomes one string.
                while (true)
                {
                    string line = Console.ReadLine();
                    if (line == null)
                    {
                        break;
                    }
                    sb.Append(line);

                }
                key = sb.ToString();
            }

            // アクティベート実行
            try
            {
                ActivateResult result = new Selnevel.BRIDEMEX.MC.MCAgent.Activate.Activator(key, httpsPort, httpPort, cmdArgs.ContainsOption("isLocalHost")).Activate();
                if (result.IsSucceed)
                {
                    Console.Out.WriteLine("SUCCESS");
                    Environment.Exit(0);
                }
                else
                {
                    Console.Error.WriteLine("ERROR: " + result.Message);
                    Environment.Exit(1);
                }
            }
            catch
            {
                Console.Error.WriteLine("ERROR");
                Environment.Exit(1);
            }
        }
    }
}
