/*
 * Runs external console tools and switches the local agent's Windows service on or off, reporting
 * results as a Result with an exit code and captured text. Enable reads a port from a file and
 * runs the activator with that port, passing the activation message on standard input. Only when
 * the activator exits with 0 does Enable call UpdateLocalAgentStatus, which Disable also calls
 * directly. UpdateLocalAgentStatus sets the service start mode through WMI and then starts or
 * stops the service through ServiceController. Failures inside these steps come back as ExitCode
 * -1 with the exception message instead of being thrown.
 */
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using System;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Text;
using System.Management;
using System.ServiceProcess;

namespace Selnevel.BRIDEMEX.MC.Installer
{
    public static class InstallerRunner
    {
        /// <summary>
        /// This name is matched both as the WMI Win32_Service Name and as
        /// ServiceController.ServiceName, so it has to be the service's key name.
        /// </summary>
        private const string MCAServiceName = "Management Console Agent";

        /// <summary>
        /// Execute command and get output.
        /// </summary>
        internal static Result Exec(string workDir, string fileName, string args, string input="")
        {
            // Any exception, such as a missing executable, comes back as ExitCode -1 with its
            // message in StandardError instead of being thrown.
            try
            {
                Process proc = new Process();
                proc.StartInfo = new ProcessStartInfo(fileName, args)
                {
                    WorkingDirectory = workDir,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    StandardOutputEncoding = Encoding.UTF8,
                    StandardErrorEncoding = Encoding.UTF8,
                    RedirectStandardInput = !string.IsNullOrWhiteSpace(input)
                };
                proc.Start();
                // Standard input is redirected only for non-blank input, and disposing the writer
                // closes the pipe so a tool that reads to the end of input can finish.
                if (!string.IsNullOrWhiteSpace(input))
                {
                    using (var sw = proc.StandardInput)
                    {
                        sw.WriteLine(input);
                    }
                }

                // Stderr is read in the background while stdout is read to the end, so neither
                // pipe can fill up and block the tool.
                var standardErrorTask = proc.StandardError.ReadToEndAsync();
                string standardOutput = proc.StandardOutput.ReadToEnd();
                string standardError = standardErrorTask.Result;
                proc.WaitForExit();

                // Only standard output passes through L10N.X, with "base" as its first argument;
                // standard error is returned as read.
                return new Result()
                {
                    ExitCode = proc.ExitCode,
                    StandardOutput = L10N.X("base", standardOutput, null),
                    StandardError = standardError
                };
            }
            catch(Exception ex)
            {
                return new Result()
                {
                    ExitCode = -1,
                    StandardOutput = "",
                    StandardError = ex.Message
                };
            }
        }

        internal static Result Enable(string workDir, string installDir, string activator, string activationMessage, string portFile)
        {
            string port = "";
            string serverPort = "10080";
            try
            {
                port = File.ReadLines(Path.Combine(workDir, installDir, portFile)).FirstOrDefault();
            }
            catch (Exception ex)
            {
                return new Result()
                {
                    ExitCode = -1,
                    StandardOutput = "",
                    StandardError = ex.Message
                };
            }

            // FirstOrDefault yields null for an empty file, so an empty file and a blank first
            // line both end here.
            if (string.IsNullOrWhiteSpace(port))
            {
                return new Result()
                {
                    ExitCode = -1,
                    StandardOutput = "",
                    StandardError = "port file is empty."
                };
            }

            // For example, a first line of 5000 gives "-p 5000 -h 10080 -l".
            string arg = $"-p {port} -h {serverPort} -l";
            // A non-zero activator result is returned as is, and the service is left untouched.
            var result = Exec(workDir, Path.Combine(installDir, activator), arg, activationMessage);
            return result.ExitCode == 0 ? UpdateLocalAgentStatus(true) : result;
        }

        internal static Result Disable()
        {
            return UpdateLocalAgentStatus(false);
        }

        internal static Result UpdateLocalAgentStatus(bool enabled)
        {
            try
            {
                // The start mode is changed first because a Disabled service cannot be started;
                // when disabling, the service is marked Disabled and then stopped.
                UpdateServiceStartMode(enabled);
                UpdateServiceStatus(enabled);
            }
            catch (Exception ex)
            {
                return new Result()
                {
                    ExitCode = -1,
                    StandardOutput = "",
                    StandardError = ex.Message,
                };
            }

            return new Result()
            {
                ExitCode = 0,
                StandardOutput = $"{(enabled ? "Enable" : "Disable")} local agent.",
                StandardError = "",
            };
        }

        private static void UpdateServiceStartMode(bool enabled)
        {
            ManagementPath path = new ManagementPath($"Win32_Service.Name='{MCAServiceName}'");
            ManagementObject obj = new ManagementObject(path);
            ManagementBaseObject param = obj.GetMethodParameters("ChangeStartMode");

            param["StartMode"] = enabled ? ServiceStartMode.Automatic : ServiceStartMode.Disabled;
            obj.InvokeMethod("ChangeStartMode", param, null);
        }

        private static void UpdateServiceStatus(bool enabled)
        {
            var controllers = ServiceController.GetServices();
            // If no service has this name, controller is null and the call below throws, which
            // UpdateLocalAgentStatus reports as -1.
            var controller = controllers.FirstOrDefault(s => s.ServiceName == MCAServiceName);
            if (enabled)
            {
                controller.Start();
                // WaitForStatus throws if the service does not reach the state within 60 seconds.
                controller.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 60));
            }
            else
            {
                controller.Stop();
                controller.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 60));
            }
        }
    }

    /// <summary>
    /// ExitCode 0 means success, and the runner reports its own failures as -1.
    /// </summary>
    public class Result
    {
        public int ExitCode { get; set; }
        public string StandardOutput { get; set; }
        public string StandardError { get; set; }
    }
}
