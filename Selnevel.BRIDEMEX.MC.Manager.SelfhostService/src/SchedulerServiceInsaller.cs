/*
 * Installs the executable under LocalSystem as the service "Management Console Manager" with
 * delayed automatic start, and starts it as soon as installation finishes. If the install context
 * has an "agent" parameter that parses to true, the service is started with the "--agent"
 * argument.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Selnevel.BRIDEMEX.MC.Manager.SelfhostService
{
    [RunInstaller(true)]
    public class SchedulerServiceInsaller : System.Configuration.Install.Installer
    {
        #region public constructor

        public SchedulerServiceInsaller()
        {
            var process = new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem };
            var service = new ServiceInstaller
            {
                ServiceName = "Management Console Manager",
                DisplayName = "Selnevel Management Console Manager",
                Description = "Selnevel Management Console Manager Service",
                StartType = ServiceStartMode.Automatic,
                DelayedAutoStart = true
            };

            Installers.Add(process);
            Installers.Add(service);

            AfterInstall += SelfhostServiceInsaller_AfterInstall;
        }

        private void SelfhostServiceInsaller_AfterInstall(object sender, InstallEventArgs e)
        {
            // This name must match the ServiceName set in the constructor, or the service just
            // installed is not the one found.
            using (var controller = new ServiceController("Management Console Manager"))
            {
                // bool.Parse accepts only "true" or "false" in any letter case; any other value
                // throws FormatException from this handler.
                if (Context.Parameters.ContainsKey("agent") && bool.Parse(Context.Parameters["agent"]))
                {
                    controller.Start(new[] { "--agent" });
                }
                else
                {
                    controller.Start();
                }
            }
        }
        #endregion
    } 
}
