using System;
using System.Net.Http;
using System.Web.Http;
using NLog;

namespace Selnevel.BRIDEMEX.MC.SelfHostHTTPServer
{
    public sealed class Server : IDisposable
    {
        public const string KeyConfig = "Agent.SelfHostHTTPServer.ServerConfiguration";
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        private System.Web.Http.SelfHost.HttpSelfHostServer m_server;
        private readonly ServerConfiguration m_config;

        public Server(ServerConfiguration config)
        {
            m_config = config;
        }

        public Server()
        {
            m_config = null;
        }

        /// <summary>
        /// This needs the constructor that takes a configuration, and throws otherwise.
        /// </summary>
        public void Start(string i_addr)
        {
            if (m_config == null)
            {
                throw new InvalidOperationException("ServerConfigurtion not set.");
            }
            var config = new AgentHttpSelfHostConfiguration(i_addr);
            config.MapHttpAttributeRoutes();
            config.Routes.MapHttpRoute(
                name: m_config.RouteName,
                routeTemplate: "{controller}/{action}/{id}",
                defaults: new { id = System.Web.Http.RouteParameter.Optional }
                );

            // Handlers are added in list order, and Web API runs them in that order; a
            // configuration left without handlers adds none.
            foreach (var handler in m_config.MessageHandlers ?? new DelegatingHandler[0])
            {
                s_logger.Info("add handler to selfhost https server: {0}", handler.GetType().FullName);
                config.MessageHandlers.Add(handler);
            }
            // add handle error attribute to filters
            config.Filters.Add(new AgentWebApiHandleErrorAttribute());
            // store ServerConfiguration so that controllers can retrieve it from the request
            config.Properties[KeyConfig] = m_config;

            s_logger.Info("selfhost https server started at {0}", i_addr);
            m_server = new System.Web.Http.SelfHost.HttpSelfHostServer(config);
            // Blocks until the listener is open, and an open failure surfaces from Wait.
            Open();
            NoContentTypeMessageEncoder.Install(m_server);
        }

        public void Start(string i_addr, Func<System.Web.Http.SelfHost.HttpSelfHostConfiguration, System.Web.Http.SelfHost.HttpSelfHostConfiguration> i_register)
        {
            System.Web.Http.SelfHost.HttpSelfHostConfiguration config = new AgentHttpSelfHostConfiguration(i_addr);
            // The configuration returned by the callback, not necessarily the one passed in, is
            // the one hosted.
            config = i_register(config);

            s_logger.Info("selfhost https server started at {0}", i_addr);
            m_server = new System.Web.Http.SelfHost.HttpSelfHostServer(config);
            Open();
        }

        /// <summary>
        /// Mono's channel listener can return no accept result when its first accept has already
        /// completed (the accepted channel is opened and served all the same); the open task then
        /// faults with a NullReferenceException, which is no failure to open.
        /// </summary>
        private void Open()
        {
            try
            {
                m_server.OpenAsync().Wait();
            }
            catch (AggregateException ex) when (ex.InnerException is NullReferenceException)
            {
                s_logger.Debug(ex, "the listener's first accept completed at once.");
            }
        }

        /// <summary>
        /// Start must have run first, or m_server is null here.
        /// </summary>
        public void Stop()
        {
            // The task is polled instead of awaited so that Stop returns even when the close
            // hangs. It waits at most about nine one-second sleeps, and retry reaches 10 only when
            // the close never completed.
            var task = m_server.CloseAsync();

            int retry = 0;
            while (++retry < 10)
            {
                if (task.IsCompleted)
                {
                    break;
                }
                s_logger.Debug("HttpSelfHostServer.CloseAsync() not yet completed.");
                System.Threading.Thread.Sleep(1000); // wait
            }
            s_logger.Debug("HttpSelfHostServer.CloseAsync(){0} completed.", retry == 10 ? " not" : "");
            // The server is disposed whether or not the close completed. Nulling it lets Dispose
            // skip it and lets Start build a new one.
            m_server.Dispose();
            // recreate instance to make sure it can be called start again
            m_server = null;
        }

        private bool m_disposedValue = false;        // 重複する呼び出しを検出するには

        // IDisposable
        private void Dispose(bool disposing)
        {
            if (!m_disposedValue)
            {
                if (disposing)
                {
                    if (m_server != null)
                    {
                        m_server.Dispose();
                    }
                }

                m_disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Application level (static) function to retrieve ServerConfiguration from request.
        /// This function should be called from controller attribute like...
        /// <![CDATA[
        ///	var dispSizes = SelfHostHTTPServer.Server.GetServerConfigFromRequest(base.Request).DispSizes;
        ///	ViewBag.DispSize = (from x in dispSizes select x as object).ToList();
        /// ]]>
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public static Selnevel.BRIDEMEX.MC.SelfHostHTTPServer.ServerConfiguration GetServerConfigFromRequest(System.Net.Http.HttpRequestMessage request)
        {
            object m_config;
            // Returns null when KeyConfig is absent or holds another type.
            request.GetRequestContext().Configuration.Properties.TryGetValue(KeyConfig, out m_config);
            return m_config as ServerConfiguration;
        }
    }
}
