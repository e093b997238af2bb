using System;
using System.Configuration;
using System.ServiceProcess;
using NLog;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Dashboard;
using Selnevel.BRIDEMEX.MC.Manager.PkgUpdater;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Controllers;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.Manager.WebHook;
using Selnevel.BRIDEMEX.MC.ManagerCore.Init;
using Selnevel.BRIDEMEX.MC.TaskControl.SendMailService;

namespace Selnevel.BRIDEMEX.MC.Manager.SelfhostService
{
    /// <summary>
    /// The Manager's start: the service "Management Console Manager" (named by
    /// SchedulerServiceInsaller) runs the database migration, the package updater, the initial
    /// data, the Web API and SOAP self-host, the mail and webhook queues, the scheduler and the
    /// request statistics; it stops them on stop.
    /// </summary>
    public class Program
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        private SelfHost m_selfHost;
        private Scheduler.Scheduler m_scheduler;

        static void Main(string[] args)
        {
            ServiceBase.Run(new ManagerService());
        }

        private static int GetPort(string i_key)
        {
            return int.TryParse(ConfigurationManager.AppSettings[i_key], out int port) ? port : 0;
        }

        internal void Start()
        {
            // Mono's FormsAuthentication outside ASP.NET needs the application paths.
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            AppDomain.CurrentDomain.SetData("DataDirectory", AppDomain.CurrentDomain.BaseDirectory);

            new Migration().Migrate();
            new ManagerPkgUpdater().Update();
            new Initializer().Initialize();

            int httpPort = GetPort("HttpPort"), httpsPort = GetPort("HttpsPort");
            int wcfHttpPort = GetPort("WcfHttpPort"), wcfHttpsPort = GetPort("WcfHttpsPort");
            DebugController.s_ports = new[] { httpPort, httpsPort, wcfHttpPort, wcfHttpsPort };
            m_selfHost = new SelfHost(httpPort, httpsPort, wcfHttpPort, wcfHttpsPort);
            m_selfHost.Start();

            SendWebhookService.Instance.Start();
            SendEmailService.Instance.Start();
            int interval = int.TryParse(ConfigurationManager.AppSettings["SchedulerInterval"], out int seconds) ? seconds : -1;
            m_scheduler = new Scheduler.Scheduler(interval);
            m_scheduler.Start();
            RequestsStatistics.Start();
            s_logger.Info("manager started.");
        }

        internal void Stop()
        {
            RequestsStatistics.Stop();
            m_scheduler?.Stop();
            SendEmailService.Instance.Stop();
            SendWebhookService.Instance.Stop();
            m_selfHost?.Stop();
            s_logger.Info("manager stopped.");
        }
    }

    /// <summary>
    /// The Windows service (hosted here by mono-service).
    /// </summary>
    public class ManagerService : ServiceBase
    {
        private readonly Program m_program = new Program();

        public ManagerService()
        {
            ServiceName = "Management Console Manager";
        }

        protected override void OnStart(string[] args)
        {
            m_program.Start();
        }

        protected override void OnStop()
        {
            m_program.Stop();
        }
    }
}
