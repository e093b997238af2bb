/*
 * Registers the agent as a Windows service when the .NET installer tooling runs it. The service
 * runs under LocalSystem and starts automatically on a delayed start, and the AfterInstall handler
 * starts it as soon as installation finishes.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Selnevel.BRIDEMEX.MC.MCAgent
{
    [RunInstaller(true)]
    public class AgentServiceInstaller : Installer
    {
        public AgentServiceInstaller()
        {
            // Management Console Agent installer
            ServiceProcessInstaller process = new ServiceProcessInstaller
            {
                Account = ServiceAccount.LocalSystem
            };

            // ServiceName must match the name passed to ServiceController in the AfterInstall
            // handler, because that handler looks the service up by this exact string.
            ServiceInstaller service = new ServiceInstaller
            {
                ServiceName = "Management Console Agent",
                DisplayName = "Selnevel Management Console Agent",
                Description = "Selnevel Management Console Agent Service",
                StartType = ServiceStartMode.Automatic,
                DelayedAutoStart = true,
            };

            this.Installers.Add(process);
            this.Installers.Add(service);

            // AfterInstall fires after both installers in Installers have run, so the service is
            // registered by the time Start is called.
            AfterInstall += (sender, e) =>
            {
                using (ServiceController sc = new ServiceController("Management Console Agent"))
                {
                    sc.Start();
                }
            };
        }
    }
}
