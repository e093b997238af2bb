/*
 * Static helpers that prepare a Windows host for the HTTPS server. Inbound firewall rules are
 * added or removed through the firewall COM API. Certificate bindings and URL reservations in
 * HTTP.SYS are made by running netsh.exe without a window. Caller-supplied parts of the netsh
 * arguments are stripped of quotes, and tokens also of whitespace, before being put into format
 * templates. Certificate binding and removal run once for the IPv4 wildcard and once for the IPv6
 * wildcard, and report success only if both exit with code zero.
 */
using NetFwTypeLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace Selnevel.BRIDEMEX.MC.SelfHostHTTPServer
{
    /// <summary>
    /// This class provides methods to operate HTTP servers and windows firewall.
    /// </summary>
    public static class Registerer
    {
        private const string AddSslCertCmdIPv4 = "http add sslcert ipport=0.0.0.0:{0} certhash={1} appid={{{2}}}";
        private const string AddSslCertCmdIPv6 = "http add sslcert ipport=[::]:{0} certhash={1} appid={{{2}}}";
        private const string DeleteSslCertCmdIPv4 = "http delete sslcert ipport=0.0.0.0:{0}";
        private const string DeleteSslCertCmdIPv6 = "http delete sslcert ipport=[::]:{0}";
        private const string AddUrlAclCmdHttps = "http add urlacl url=https://+:{0}/ user=\"{1}\"";
        private const string DeleteUrlAclCmdHttps = "http delete urlacl url=https://+:{0}/";

        /// <summary>
        /// Add TCP port to Windows firewall as an inbound rule.
        /// </summary>
        /// <param name="port">The TCP port to add.</param>
        /// <param name="name">The rule name.</param>
        public static string AddTcpPortToFirewall(int port, string name)
        {
            // Rule and policy objects are created from their COM ProgIDs and used through the
            // NetFwTypeLib interfaces.
            Type tNetFwRule = Type.GetTypeFromProgID("HNetCfg.FWRule");
            INetFwPolicy2 fwPolicy = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
            INetFwRules fwRules = fwPolicy.Rules;

            INetFwRule ruleToAdd = (INetFwRule)Activator.CreateInstance(tNetFwRule);
            ruleToAdd.Name = name;
            ruleToAdd.Protocol = (int)NetFwTypeLib.NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP;
            ruleToAdd.LocalPorts = port.ToString();
            ruleToAdd.Direction = NetFwTypeLib.NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
            ruleToAdd.Enabled = true;
            // Ties the rule to the application name System rather than to a program path.
            ruleToAdd.ApplicationName = "System";

            fwRules.Add(ruleToAdd);
            // The returned name is what RemoveFirewallRules takes to remove the rule later.
            return ruleToAdd.Name;
        }

        public static string AddProgramToFirewall(string program, string name)
        {
            Type tNetFwRule = Type.GetTypeFromProgID("HNetCfg.FWRule");
            INetFwPolicy2 fwPolicy = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
            INetFwRules fwRules = fwPolicy.Rules;

            INetFwRule ruleToAdd = (INetFwRule)Activator.CreateInstance(tNetFwRule);
            ruleToAdd.Name = name;
            ruleToAdd.Direction = NetFwTypeLib.NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
            ruleToAdd.Enabled = true;
            // Unlike the port rule, this one sets no protocol or port and matches traffic by
            // program path instead.
            ruleToAdd.ApplicationName = program;

            fwRules.Add(ruleToAdd);
            return ruleToAdd.Name;
        }

        /// <summary>
        /// Remove added windows firewall rules.
        /// </summary>
        /// <param name="names">Rules to be removed.</param>
        public static void RemoveFirewallRules(ICollection<string> names)
        {
            Type tNetFwPolicy2 = Type.GetTypeFromProgID("HNetCfg.FwPolicy2");
            INetFwPolicy2 fwPolicy = (INetFwPolicy2)Activator.CreateInstance(tNetFwPolicy2);
            INetFwRules fwRules = fwPolicy.Rules;

            foreach (var name in names)
            {
                fwRules.Remove(name);
            }
        }

        /// <summary>
        /// Remove added windows firewall rules with regular expression.
        /// </summary>
        /// <param name="names">Rules to be removed.</param>
        public static void RemoveFirewallRules(ICollection<Regex> names)
        {
            Type tNetFwPolicy2 = Type.GetTypeFromProgID("HNetCfg.FwPolicy2");
            INetFwPolicy2 fwPolicy = (INetFwPolicy2)Activator.CreateInstance(tNetFwPolicy2);
            INetFwRules fwRules = fwPolicy.Rules;

            // Every existing rule is checked against every pattern, and a match removes the rule
            // by its name.
            foreach (var s in fwRules)
            {
                INetFwRule x = s as INetFwRule;
                foreach (var name in names)
                {
                    if (name.IsMatch(x.Name))
                    {
                        fwRules.Remove(x.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Register a SSL cert to HTTP.SYS using netsh.exe
        /// </summary>
        public static bool NetshHttpAddSslCert(string hash, int port, string appid)
        {
            // Both netsh processes start before either is awaited, so the IPv4 and IPv6 bindings
            // run side by side.
            var p1 = StartProcessNoWindow(
                "netsh.exe",
                string.Format(AddSslCertCmdIPv4, port, SanitizeToken(hash), SanitizeToken(appid))
                );
            var p2 = StartProcessNoWindow(
                "netsh.exe",
                string.Format(AddSslCertCmdIPv6, port, SanitizeToken(hash), SanitizeToken(appid))
                );
            p1.WaitForExit();
            p2.WaitForExit();

            // True only if both succeeded; one of the two bindings may be in place even when this
            // returns false.
            return (p1.ExitCode == 0) && (p2.ExitCode == 0);
        }

        /// <summary>
        /// Delete the register of SSL cert from HTTP.SYS using netsh.exe
        /// </summary>
        public static bool NetshHttpDeleteSslCert(string i_httpsPort)
        {
            var p1 = StartProcessNoWindow(
                "netsh.exe",
                string.Format(DeleteSslCertCmdIPv4, SanitizeToken(i_httpsPort))
                );
            var p2 = StartProcessNoWindow(
                "netsh.exe",
                string.Format(DeleteSslCertCmdIPv6, SanitizeToken(i_httpsPort))
                );
            p1.WaitForExit();
            p2.WaitForExit();

            return (p1.ExitCode == 0) && (p2.ExitCode == 0);
        }

        public static bool AddUrlAcl(string i_user, int i_port)
        {
            var p1 = StartProcessNoWindow(
                "netsh.exe",
                string.Format(AddUrlAclCmdHttps, i_port, SanitizeQuoted(i_user))
                );
            p1.WaitForExit();

            return (p1.ExitCode == 0);
        }

        public static bool DeleteUrlAcl(string httpsPort)
        {
            var p1 = StartProcessNoWindow(
                "netsh.exe",
                string.Format(DeleteUrlAclCmdHttps, SanitizeToken(httpsPort))
                );
            p1.WaitForExit();

            return (p1.ExitCode == 0);
        }

        private static string SanitizeToken(string i_value)
        {
            // Removes quotes and all whitespace so the value stays a single netsh token; null
            // becomes empty, e.g. "ab cd" gives "abcd".
            return Regex.Replace(i_value ?? string.Empty, "[\"\\s]", string.Empty);
        }

        private static string SanitizeQuoted(string i_value)
        {
            // Only quotes are removed, since this value sits inside quotes in the command, so
            // spaces in account names are kept.
            return (i_value ?? string.Empty).Replace("\"", string.Empty);
        }

        private static Process StartProcessNoWindow(string i_fileName, string i_args, bool i_redirectStdout = false)
        {
            ProcessStartInfo info = new ProcessStartInfo
            {
                FileName = i_fileName,
                Arguments = i_args,
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = i_redirectStdout,
            };
            return Process.Start(info);
        }

        public static string GetCertHash(string getter, string args = null)
        {
            // getter is run as a program with args, and its whole output is read before the first
            // line is taken.
            Process prcs = StartProcessNoWindow(getter, args, true);
            string strRslt = prcs.StandardOutput.ReadToEnd();
            // Splits on CRLF, CR or LF; empty output yields a single empty element, so an empty
            // string is returned.
            var str_array = Regex.Split(strRslt, "\r\n|\r|\n");
            return str_array[0];
        }
    }
}
