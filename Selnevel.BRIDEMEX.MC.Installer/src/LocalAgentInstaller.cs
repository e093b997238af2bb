/*
 * Binds agent activation to fixed names (the agent folder, activatorCui.exe and port.txt) and
 * turns InstallerRunner's Result into a success flag plus the output texts.
 */
using System;

namespace Selnevel.BRIDEMEX.MC.Installer
{
    public static class LocalAgentInstaller
    {
        private const string InstallDir = @"agent";
        private const string Activator = @"activatorCui.exe";
        private const string AgentPortFile = @"port.txt";

        public static Result Install(string webappPath, string activationMessage)
        {
            return InstallerRunner.Enable(webappPath, InstallDir, Activator, activationMessage, AgentPortFile);
        }

        public static Result Uninstall()
        {
            return InstallerRunner.Disable();
        }

        public static bool InstallLocalAgent(string i_activationMessage, out string stdout, out string stderr)
        {
            // The application base directory is the working directory, so the port is read from
            // agent\port.txt under it.
            Result result = Install(AppDomain.CurrentDomain.BaseDirectory, i_activationMessage);

            stdout = result.StandardOutput;
            stderr = result.StandardError;

            return result.ExitCode == 0;
        }

        public static bool UninstallLocalAgent(out string stdout, out string stderr)
        {
            Result result = Uninstall();

            stdout = result.StandardOutput;
            stderr = result.StandardError;

            return result.ExitCode == 0;
        }
    }
}
