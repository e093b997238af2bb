/*
 * Finds or creates a self-signed certificate in the local machine's personal store and prints its
 * thumbprint, returning exit code 0 on success and 1 on failure. Command-line flags first
 * overwrite the static name fields, which the store lookup and the script builders then read. The
 * lookup reuses a certificate whose friendly name contains the requested one and whose subject
 * alternative names match the request. Otherwise a New-SelfSignedCertificate script is formatted,
 * run in a PowerShell runspace, and the new certificate's thumbprint is printed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace mkcert
{
    static class Program
    {
        static readonly string localhost = "localhost";

        /// <summary>
        /// Placeholders are {0} subject, {1} friendly name and {2} container name, which gets a
        /// trailing asterisk; the certificate is valid for five years from creation.
        /// </summary>
        static readonly string newCertCmd = "New-SelfSignedCertificate -Subject \"CN={0}\" -FriendlyName \"{1}\" -Container \"{2}*\" -CertStoreLocation \"cert:\\LocalMachine\\My\" -NotAfter (Get-Date).AddYears(5)";
        static readonly string newCertCmdWithSanLocal = "New-SelfSignedCertificate -Subject \"CN={0}\" -FriendlyName \"{1}\" -DnsName localhost -Container \"{2}*\" -CertStoreLocation \"cert:\\LocalMachine\\My\" -NotAfter (Get-Date).AddYears(5)";
        /// <summary>
        /// After string.Format the doubled braces become a literal {text}, and {3} is placed as the
        /// IP address beside a fixed localhost DNS entry in the subject alternative name extension.
        /// </summary>
        static readonly string newCertCmdWithSanIp = "New-SelfSignedCertificate -Subject \"CN={0}\" -FriendlyName \"{1}\" -TextExtension @(\"2.5.29.17={{text}}DNS=localhost&IPAddress={3}\") -Container \"{2}*\" -CertStoreLocation \"cert:\\LocalMachine\\My\" -NotAfter (Get-Date).AddYears(5)";
        static readonly string newCertCmdWithSanName = "New-SelfSignedCertificate -Subject \"CN={0}\" -FriendlyName \"{1}\" -DnsName localhost,\"{3}\" -Container \"{2}*\" -CertStoreLocation \"cert:\\LocalMachine\\My\" -NotAfter (Get-Date).AddYears(5)";

        static string subjectName = "Example Device Application";
        static string friendlyName = "Example Device Application Certificate";
        static string containerName = "Example Device Application Container";
        /// <summary>
        /// GetCommands overwrites this with an empty string when -san is not given, so a run
        /// without the flag requests no alternative names.
        /// </summary>
        static string subjectAltName = localhost;

        static int Main(string[] args)
        {
            try
            {
                // args: ["-sn", "Example Device Application", "-fn", "Example Device Application Certificate", "-cn", "Example Device Application Container"]
                GetCommands(args);

                // check cert exists
                var certHash = TryGetCertHash();

                if (string.IsNullOrEmpty(certHash))
                {
                    // create cert if cert not exists
                    string psScript;
                    if (subjectAltName == "")
                    {
                        psScript = string.Format(newCertCmd, EscapeForPowerShell(subjectName), EscapeForPowerShell(friendlyName), EscapeForPowerShell(containerName));
                    }
                    else if (subjectAltName == localhost)
                    {
                        psScript = string.Format(newCertCmdWithSanLocal, EscapeForPowerShell(subjectName), EscapeForPowerShell(friendlyName), EscapeForPowerShell(containerName));
                    }
                    else
                    {
                        if (IPAddress.TryParse(subjectAltName, out var address))
                        {
                            psScript = string.Format(newCertCmdWithSanIp, EscapeForPowerShell(subjectName), EscapeForPowerShell(friendlyName), EscapeForPowerShell(containerName), EscapeForPowerShell(subjectAltName));
                        }
                        else
                        {
                            psScript = string.Format(newCertCmdWithSanName, EscapeForPowerShell(subjectName), EscapeForPowerShell(friendlyName), EscapeForPowerShell(containerName), EscapeForPowerShell(subjectAltName));
                        }
                    }
                    certHash = CreateSelfSignCertificate(psScript);
                }

                // exit if error
                if (string.IsNullOrEmpty(certHash))
                {
                    // Reached when the script produced no certificate, so
                    // CreateSelfSignCertificate returned an empty string.
                    Console.WriteLine("Filed to create the certification!");
                    return 1;
                }

                // output
                Console.WriteLine(certHash);

                return 0;
            }
            catch (Exception)
            {
                Console.WriteLine("Unexcepted Error!");
                return 1;
            }
        }

        /// <summary>
        /// Backticks are doubled first so the escape backticks added later are not doubled again;
        /// for example a"b$ becomes a`"b`$. Typographic quotes are escaped too because PowerShell
        /// accepts them as string delimiters.
        /// </summary>
        static string EscapeForPowerShell(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            return value
                .Replace("`", "``")
                .Replace("$", "`$")
                .Replace("\"", "`\"")
                .Replace("\u201C", "`\u201C")
                .Replace("\u201D", "`\u201D")
                .Replace("\u201E", "`\u201E");
        }

        /// <summary>
        /// Must run before TryGetCertHash, which reads the fields set here.
        /// </summary>
        static void GetCommands(string[] args)
        {
            var argsList = args.ToList();

            subjectName = TryGetCommand(argsList, "-sn", subjectName);
            friendlyName = TryGetCommand(argsList, "-fn", friendlyName);
            containerName = TryGetCommand(argsList, "-cn", containerName);
            subjectAltName = TryGetCommand(argsList, "-san", "");
        }

        /// <summary>
        /// Only the first occurrence of the flag counts; if the flag is absent, is the last
        /// argument, or is followed by an empty string, the default comes back unchanged, so
        /// ["-sn", "X"] yields "X".
        /// </summary>
        static string TryGetCommand(List<string> argsList, string cmdFlag, string cmdStr)
        {
            var index = argsList.IndexOf(cmdFlag);
            if (index >= 0 && index + 1 < argsList.Count)
            {
                cmdStr = string.IsNullOrEmpty(argsList[index + 1]) ? cmdStr : argsList[index + 1];
            }

            return cmdStr;
        }

        /// <summary>
        /// Friendly names match by substring, and the first match in store enumeration order wins.
        /// A certificate with alternative names matches only if it has as many entries as requested
        /// and each entry is requested; one without them matches only when no -san was given.
        /// Returns null when nothing matches.
        /// </summary>
        static string TryGetCertHash()
        {
            var localMachineX509Store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            localMachineX509Store.Open(OpenFlags.OpenExistingOnly);
            foreach (var item in localMachineX509Store.Certificates)
            {
                if (item.FriendlyName.Contains(friendlyName))
                {
                    var currentSans = GetAlternativeDnsNames(item);
                    if (currentSans.Any())
                    {
                        var requestedSans = subjectAltName == localhost ? new string[] { localhost } : new string[] { localhost, subjectAltName };
                        if (
                            (currentSans.Length == requestedSans.Length) &&
                            currentSans.All(s => requestedSans.Contains(s))
                           )
                        {
                            return item.GetCertHashString();
                        }
                    }
                    else if (subjectAltName == "")
                    {
                        return item.GetCertHashString();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Runs the script in a fresh runspace and keeps the hash of the last object it emits,
        /// returning an empty string when there is no output.
        /// </summary>
        static string CreateSelfSignCertificate(string psScript)
        {
            using (var rs = RunspaceFactory.CreateRunspace())
            {
                string hash = string.Empty;
                rs.Open();
                PowerShell ps = PowerShell.Create();
                ps.Runspace = rs;
                ps.AddScript(psScript);
                foreach (PSObject cert in ps.Invoke())
                {
                    hash = ((X509Certificate2)cert.BaseObject).GetCertHashString();
                }
                return hash;
            }
        }

        public static string[] GetAlternativeDnsNames(X509Certificate2 cert)
        {
            foreach (X509Extension ext in cert.Extensions)
            {
                if (ext.Oid.Value == "2.5.29.17")
                {
                    var asndata = new AsnEncodedData(ext.Oid, ext.RawData);
                    return asndata.Format(true).Split(new string[] { "\r\n", "DNS Name=", "IP Address=" }, StringSplitOptions.RemoveEmptyEntries);
                }
            }
            return Array.Empty<string>();
        }
    }
}
