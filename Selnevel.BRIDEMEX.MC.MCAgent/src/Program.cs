using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.ServiceProcess;
using Selnevel.BRIDEMEX.MC.Agent.Router;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.ConfigProvider;
using Selnevel.BRIDEMEX.MC.Commons.CryptUtils;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.MCAgent.AuthHandler;
using Selnevel.BRIDEMEX.MC.MCAgent.LCds;
using Selnevel.BRIDEMEX.MC.MCAgent.PkgUpdater;
using Selnevel.BRIDEMEX.MC.MCAgent.Poster;
using Selnevel.BRIDEMEX.MC.SelfHostHTTPServer;
using NLog;

namespace Selnevel.BRIDEMEX.MC.MCAgent
{
    /// <summary>
    /// The Agent's start: the service "Management Console Agent" (named by AgentServiceInstaller)
    /// runs this program; its settings are app_data/configs.json as activatorCui writes it.
    /// </summary>
    public class Program
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();
        private static readonly TimeSpan ClockSkew = TimeSpan.FromMinutes(15);
        private const int PerformanceLogSize = 60;

        public static IConfigProvider ConfigProvider { get; private set; }
        public static Program Instance { get; private set; }
        public static PaceMaker PaceMaker { get; } = new PaceMaker();
        public static DateTime StartedUtc { get; private set; }
        public static string UrlHttp { get; private set; }
        public static string UrlHttps { get; private set; }

        private TaskController m_taskController;
        private QueueController m_poster;
        private readonly List<Server> m_servers = new List<Server>();
        private LCdsProxy m_lcdsProxy;
        private System.Timers.Timer m_performanceTimer;
        private readonly LinkedList<PerformanceLog> m_performanceLog = new LinkedList<PerformanceLog>();

        static void Main(string[] args)
        {
            ServiceBase.Run(new AgentService());
        }

        /// <summary>
        /// The agent runs on the Manager's machine: it reaches the Manager's URL from the Manager's own address.
        /// </summary>
        public static bool IsLocalAgent => GetMyAddress().Equals(NetUtils.GetHostAddress(new Uri(ConfigProvider.GetConfig("HostUrl")).Host));

        public static bool IsLCdsProxyEnabled()
        {
            return GetPort("LCdsHttpsPort") != 0 || GetPort("LCdsHttpPort") != 0;
        }

        /// <summary>
        /// appSettings "CachePublicFilesEnabled" = "On" (as AgentBasePkgUpdater writes it): the agent caches the Manager's
        /// public files (route "cache").
        /// </summary>
        public static bool IsCachePublicFilesEnabled()
        {
            return "ON".Equals(ConfigurationManager.AppSettings["CachePublicFilesEnabled"]?.ToUpper());
        }

        /// <summary>
        /// The address this machine reaches the Manager from (loopback for a local agent).
        /// </summary>
        public static IPAddress GetMyAddress()
        {
            return NetUtils.GetMyAddress(new Uri(ConfigProvider.GetConfig("HostUrl")).Host);
        }

        public static IDictionary<string, int> GetPorts()
        {
            return new[] { "HttpsPort", "HttpPort", "LCdsHttpsPort", "LCdsHttpPort" }.ToDictionary(k => k, GetPort);
        }

        private static int GetPort(string i_key)
        {
            return int.TryParse(ConfigProvider.GetConfig(i_key), out int port) ? port : 0;
        }

        internal void Start()
        {
            Instance = this;
            StartedUtc = DateTime.UtcNow;
            // Mono's FormsAuthentication outside ASP.NET needs the application paths.
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            AppDomain.CurrentDomain.SetData("DataDirectory", AppDomain.CurrentDomain.BaseDirectory);
            ConfigProvider = new JsonConfigProvider();
            if (int.TryParse(ConfigurationManager.AppSettings["SnmpPort"], out int snmpPort))
                PelneNex.Protocol.Snmp.Constants.SNMP_PORT = snmpPort;
            new Migration().Migrate();

            RouterAPIFacade.Routing = Routing.Instance;
            m_taskController = new TaskController(new TaskControllerConfig(Routing.Instance) { ConfigProvider = ConfigProvider });
            m_poster = new QueueController();
            m_poster.Start();
            Postman.Instance = new Postman(m_poster);

            var config = new ServerConfiguration { CcaRequestValidator = ValidateCcaRequest };
            var auth = new AuthMessageHandler(config);
            auth.AddAuthHandlers(new HttpsAuthMessageHandler());
            config.MessageHandlers = new DelegatingHandler[] { auth };
            var address = GetMyAddress();
            if (GetPort("HttpsPort") != 0)
                StartServer(config, UrlHttps = $"https://{address}:{GetPort("HttpsPort")}/");
            if (GetPort("HttpPort") != 0)
                StartServer(config, UrlHttp = $"http://{address}:{GetPort("HttpPort")}/");

            if (!IsLocalAgent && IsLCdsProxyEnabled())
            {
                m_lcdsProxy = new LCdsProxy(GetPort("LCdsHttpsPort"), GetPort("LCdsHttpPort")) { LCdsUrlGetter = () => Newtonsoft.Json.JsonConvert.DeserializeObject<string>(RouterAPIFacade.GetTaskConfig(Guid.Empty, "FirmwareUpdate", "lcdsurl")) };
                m_lcdsProxy.Start();
            }
            new AgentPkgUpdater().Update();

            m_taskController.StartSuspendedTasks();
            m_taskController.StartAutoStartTasks();
            m_performanceTimer = new System.Timers.Timer(60000);
            m_performanceTimer.Elapsed += (s, e) => LogPerformance();
            m_performanceTimer.Start();
            s_logger.Info("agent started: {0} {1}", UrlHttps, UrlHttp);
        }

        private void StartServer(ServerConfiguration i_config, string i_url)
        {
            var server = new Server(i_config);
            server.Start(i_url);
            m_servers.Add(server);
        }

        internal void Stop()
        {
            m_performanceTimer?.Stop();
            m_taskController?.StopController();
            m_servers.ForEach(s => s.Stop());
            m_lcdsProxy?.Stop();
            m_poster?.Stop();
            m_poster?.Dispose();
            s_logger.Info("agent stopped.");
        }

        /// <summary>
        /// A Manager's request is signed with the shared key of the activation and dated within
        /// ClockSkew of this machine's clock.
        /// </summary>
        private static ServerConfiguration.CcaRequestValidateResult ValidateCcaRequest(HttpMethod i_method, System.Net.Http.Headers.HttpRequestHeaders i_headers)
        {
            var key = ConfigProvider.GetConfig("$SharedKey");
            if (key == null || !AgentAuth.Validate(Convert.FromBase64String(key), i_method, i_headers))
                return ServerConfiguration.CcaRequestValidateResult.AuthError;
            if (!i_headers.TryGetValues("X-Selnevel-Date", out IEnumerable<string> dates)
                || !DateTime.TryParse(dates.First(), null, System.Globalization.DateTimeStyles.AdjustToUniversal, out DateTime date)
                || (DateTime.UtcNow - date).Duration() > ClockSkew)
                return ServerConfiguration.CcaRequestValidateResult.ClockError;
            return ServerConfiguration.CcaRequestValidateResult.OK;
        }

        public IDictionary<string, bool> Diagnose()
        {
            var result = new Dictionary<string, bool>
            {
                { "activated", ConfigProvider.GetConfig("AgentId") != null && ConfigProvider.GetConfig("$SharedKey") != null },
                { "server", m_servers.Any() }
            };
            result["database"] = Try(() => { using (var db = new DbAccessor()) db.GetPostings(); });
            result["manager"] = Try(() => { if (new AgentAPIController().GetAgentInformation() == null) throw new InvalidOperationException(); });
            return result;
        }

        private static bool Try(Action i_action)
        {
            try
            {
                i_action();
                return true;
            }
            catch (Exception e)
            {
                s_logger.Warn(e, "diagnose");
                return false;
            }
        }

        public ICollection<PerformanceLog> GetPerformanceLog()
        {
            lock (m_performanceLog)
                return m_performanceLog.ToList();
        }

        private void LogPerformance()
        {
            var posts = PaceMaker.Take();
            var log = new PerformanceLog
            {
                Utc = DateTime.UtcNow, Posts = posts.Item1, PostMilliseconds = posts.Item2,
                WaitingPosts = m_poster.GetWaitCount(), PostingThreads = m_poster.GetNumberOfPostingThreads(),
                SubtaskThreads = m_taskController.SubtaskThreads()
            };
            lock (m_performanceLog)
            {
                m_performanceLog.AddLast(log);
                if (m_performanceLog.Count > PerformanceLogSize)
                    m_performanceLog.RemoveFirst();
            }
        }
    }

    /// <summary>
    /// The Windows service (hosted here by mono-service).
    /// </summary>
    public class AgentService : ServiceBase
    {
        private readonly Program m_program = new Program();

        public AgentService()
        {
            ServiceName = "Management Console Agent";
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
