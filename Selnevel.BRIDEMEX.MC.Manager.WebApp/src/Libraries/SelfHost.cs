/*
 * Hosts the manager's Web API and the CDS SOAP service in-process on up to four ports. Start first
 * registers anonymous GET paths and Cache-Control rules in WebApiAuthMessageHandler's static
 * tables. It then starts one Web API Server for each nonzero HTTP/HTTPS port, each set up by
 * Register. After that it starts two WCF ServiceHosts for each nonzero WCF port: a basic SOAP
 * endpoint under /ws/basic/ and a custom-binding one under /ws/secure/. Every host binds to the
 * address from SiteHelper, and Stop closes whichever hosts were created.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Web.Http;
using System.Web.Http.Filters;
using System.Web.Http.SelfHost;
using Selnevel.BRIDEMEX.MC.CdsService;
using Selnevel.BRIDEMEX.MC.CdsService.ServiceModel;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.SelfHostHTTPServer;
using LCdsService = Selnevel.BRIDEMEX.MC.CdsService.LCdsService;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries
{
    /// <summary>
    /// Class sets up a self hosting API
    /// </summary>
    public class SelfHost
    {
        /// <summary>
        /// Ports passed to the constructor; a value of 0 disables that scheme, so no server is
        /// created for it.
        /// </summary>
        private readonly int m_httpPort;
        private readonly int m_httpsPort;
        private readonly int m_wcfHttpPort;
        private readonly int m_wcfHttpsPort;

        /// <summary>
        /// Cache lifetime in seconds for cacheable responses: 300 gives a max-age of five minutes.
        /// </summary>
        private const int MaxCacheAge = 300;
        /// <summary>
        /// XML namespace given to both the basic and the custom SOAP binding.
        /// </summary>
        private const string CdsNamespece = "http://www.selnevel.com/ns/active/cds/";
        private static NLog.Logger s_logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Stays null when its port is 0; Stop relies on the null-conditional calls to skip it.
        /// </summary>
        private Server m_httpServer;
        private Server m_httpsServer;

        /// <summary>
        /// One basic and one secure host per scheme, all null until StartWcfServers creates them
        /// for a nonzero port.
        /// </summary>
        private ServiceHost m_WcfHttpBasicServer = null;
        private ServiceHost m_WcfHttpsBasicServer = null;
        private ServiceHost m_WcfHttpSecureServer = null;
        private ServiceHost m_WcfHttpsSecureServer = null;

        /// <summary>
        /// Creates a selfhost
        /// </summary>
        /// <param name="httpPort">port for http</param>
        /// <param name="httpsPort">port for https</param>
        public SelfHost(int httpPort, int httpsPort, int wcfHttpPort, int wcfHttpsPort)
        {
            m_httpPort = httpPort;
            m_httpsPort = httpsPort;

            m_wcfHttpPort = wcfHttpPort;
            m_wcfHttpsPort = wcfHttpsPort;
        }

        /// <summary>
        /// Starts both HTTP(s) server to serving API and UI
        /// </summary>
        public void Start()
        {
            // Web API servers start before WCF, so an exception while starting them leaves the WCF
            // hosts unstarted.
            StartHttpServers(m_httpPort, m_httpsPort);
            StartWcfServers(m_wcfHttpPort, m_wcfHttpsPort);
        }

        /// <summary>
        /// Stops HTTP(s) server
        /// </summary>
        public void Stop()
        {
            s_logger.Trace("enter.");
            // One try covers every shutdown, so an exception from any call skips the remaining
            // ones and is only logged at Trace level, not rethrown.
            try
            {
                m_httpServer?.Stop();
                s_logger.Trace("http server stopped.");

                m_httpsServer?.Stop();
                s_logger.Trace("https server stopped.");

                m_WcfHttpBasicServer?.Close();
                m_WcfHttpSecureServer?.Close();
                s_logger.Trace("wcf http server stopped.");
                
                m_WcfHttpsBasicServer?.Close();
                m_WcfHttpsSecureServer?.Close();
                s_logger.Trace("wcf https server stopped.");
            }
            catch (Exception ex)
            {
                s_logger.Trace(ex, ex.StackTrace);
            }

            s_logger.Trace("leave.");
        }

        private void StartHttpServers(int httpPort, int httpsPort)
        {
            // create Anonymous Paths
            WebApiAuthMessageHandler.AddAnonymous("/style/", new List<HttpMethod>() {HttpMethod.Get});
            WebApiAuthMessageHandler.AddAnonymous("/script/app/", new List<HttpMethod>() {HttpMethod.Get});
            WebApiAuthMessageHandler.AddAnonymous("/script/lib/", new List<HttpMethod>() {HttpMethod.Get});

            // create Cache control Headers
            WebApiAuthMessageHandler.AddCacheControl(@"/api/v\d+/(?!tables)",
                new CacheControlHeaderValue()
                {
                    NoCache = true,
                    NoStore = true,
                    MustRevalidate = true,
                });

            // This tables path is excluded from caching even though it also matches the broader
            // /tables/ pattern below; how overlapping patterns are resolved is up to
            // WebApiAuthMessageHandler.
            WebApiAuthMessageHandler.AddCacheControl(@"/api/v\d+/tables/DeviceWithAlertDescription/settings/",
                new CacheControlHeaderValue()
                {
                    NoCache = true,
                    NoStore = true,
                    MustRevalidate = true,
                });

            // Table data may be cached privately by the browser for MaxCacheAge, 300 seconds.
            WebApiAuthMessageHandler.AddCacheControl(@"/api/v\d+/tables/",
                new CacheControlHeaderValue()
                {
                    Private = true,
                    MaxAge = TimeSpan.FromSeconds(MaxCacheAge),
                });

            // Static styles and scripts are public-cacheable for the same 300 seconds.
            WebApiAuthMessageHandler.AddCacheControl(@"/style/",
                new CacheControlHeaderValue()
                {
                    Public=true,
                    MaxAge = TimeSpan.FromSeconds(MaxCacheAge),
                });
            
            WebApiAuthMessageHandler.AddCacheControl(@"/script/app/",
                new CacheControlHeaderValue()
                {
                    Public = true,
                    MaxAge = TimeSpan.FromSeconds(MaxCacheAge),
                });

            WebApiAuthMessageHandler.AddCacheControl(@"/script/lib/",
                new CacheControlHeaderValue()
                {
                    Public = true,
                    MaxAge = TimeSpan.FromSeconds(MaxCacheAge),
                });

            string host = GetSiteAddress();
            if (httpPort != 0)
            {
                m_httpServer = StartHttpServer("http://" + host + ":" + httpPort);
            }
            if (httpsPort != 0)
            {
                m_httpsServer = StartHttpServer("https://" + host + ":" + httpsPort);
            }
        }

        /// <summary>
        /// Returns the HTTP(s) server addresses, first IP version 4
        /// </summary>
        /// <returns>addresses</returns>
        public static string GetSiteAddress()
        {
            return SiteHelper.GetSiteAddress();
        }

        private Server StartHttpServer(string url)
        {
            s_logger.Info("starting http server: " + url);
            var server = new Server();
            // Register is handed to the server as the configuration callback rather than called
            // here.
            server.Start(url, Register);
            return server;
        }

        /// <summary>
        /// Attribute routes are mapped before the catch-all, so any path not claimed by an
        /// attribute route falls through to Home.Index. Every request passes through
        /// WebApiAuthMessageHandler, and exceptions from controllers go to
        /// McWebApiHandleErrorAttribute.
        /// </summary>
        private static HttpSelfHostConfiguration Register(HttpSelfHostConfiguration config)
        {
            //attribute routing
            config.MapHttpAttributeRoutes();

            //Catch All route
            config.Routes.MapHttpRoute("CatchAll", "{*any}", new { controller = "Home", action = "Index" });

            // HTTP Messages

            config.MessageHandlers.Add(new WebApiAuthMessageHandler());

            // Exception Filters

            config.Filters.Add(new McWebApiHandleErrorAttribute());
            return config;
        }

        private void StartWcfServers(int httpPort, int httpsPort)
        {
            string host = GetSiteAddress();

            if (httpPort != 0)
            {
                m_WcfHttpBasicServer = StartWcfBasicServer(string.Format("http://{0}:{1}/ws/basic/", host, httpPort));
                m_WcfHttpSecureServer = StartWcfSecureServer(string.Format("http://{0}:{1}/ws/secure/", host, httpPort));
            }

            if (httpsPort != 0)
            {
                m_WcfHttpsBasicServer = StartWcfBasicServer(string.Format("https://{0}:{1}/ws/basic/", host, httpsPort));
                m_WcfHttpsSecureServer = StartWcfSecureServer(string.Format("https://{0}:{1}/ws/secure/", host, httpsPort));
            }
        }

        private ServiceHost StartWcfBasicServer(string url)
        {
            s_logger.Info("starting wcf server: " + url);
            var serviceUri = new Uri(url);
            // LCdsService is the implementation; the endpoint added below exposes it through the
            // CdsServiceSoap contract.
            ServiceHost host = new ServiceHost(typeof (LCdsService), serviceUri);
            host.Description.Name = "CdsServiceSoap";

            // Metadata over GET is enabled only for the scheme the host actually listens on.
            ServiceMetadataBehavior behavior = new ServiceMetadataBehavior
            {
                HttpGetEnabled = serviceUri.Scheme == "http",
                HttpsGetEnabled = serviceUri.Scheme == "https",
            };
            SetPolicyVersion15(behavior);
            host.Description.Behaviors.Add(behavior);

            Binding binding;
            // Any scheme other than "http" gets the HTTPS binding.
            if (serviceUri.Scheme == "http")
            {
                binding = new BasicHttpBinding();
            }
            else
            {
                binding = new BasicHttpsBinding();
            }
            binding.Name = "CdsServiceSoap";
            binding.Namespace = CdsNamespece;
            // The endpoint address equals the base address, so the service answers at the
            // /ws/basic/ URL itself.
            ServiceEndpoint ep = host.AddServiceEndpoint(typeof(CdsServiceSoap), binding, url);
            ep.Name = "CdsServiceSoap";
            ep.EndpointBehaviors.Add(new CdsSoapEndpointBehavior());

            // Open can throw, for example if the port is already in use. Nothing catches that
            // here, so it propagates out of Start.
            // Mono's Open leaves an ambient transaction on this thread; the start's later database work
            // would enlist in it, so the thread's own one is put back.
            var ambient = System.Transactions.Transaction.Current;
            host.Open();
            System.Transactions.Transaction.Current = ambient;
            return host;
        }

        /// <summary>
        /// Mono's MetadataExporter has no PolicyVersion setter (MissingMethodException when the setter's caller is
        /// compiled); there the exporter keeps its own policy version.
        /// </summary>
        private static void SetPolicyVersion15(ServiceMetadataBehavior i_behavior)
        {
            try
            {
                SetPolicyVersion(i_behavior, PolicyVersion.Policy15);
            }
            catch (MissingMethodException ex)
            {
                // The missing setter is only logged at Info; start-up continues with the
                // exporter's own policy version.
                s_logger.Info(ex.Message);
            }
        }

        /// <summary>
        /// NoInlining keeps the setter call in its own method. A MissingMethodException raised when
        /// this method is compiled then surfaces at its call inside SetPolicyVersion15's try,
        /// rather than when SetPolicyVersion15 itself is compiled.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void SetPolicyVersion(ServiceMetadataBehavior i_behavior, PolicyVersion i_version)
        {
            i_behavior.MetadataExporter.PolicyVersion = i_version;
        }

        private ServiceHost StartWcfSecureServer(string url)
        {
            s_logger.Info("starting wcf server: " + url);
            var serviceUri = new Uri(url);
            ServiceHost host = new ServiceHost(typeof (LCdsService), serviceUri);
            host.Description.Name = "CdsServiceSoap12";
            ServiceMetadataBehavior behavior = new ServiceMetadataBehavior
            {
                HttpGetEnabled = serviceUri.Scheme == "http",
                HttpsGetEnabled = serviceUri.Scheme == "https",
            };
            SetPolicyVersion15(behavior);
            host.Description.Behaviors.Add(behavior);

            // The first argument selects transport security from the URL scheme, true only for
            // https; the other two flags are fixed.
            CustomHttpBinding binding = new CustomHttpBinding(serviceUri.Scheme == "https", true, false);
            binding.Name = "CdsServiceSoap12";
            binding.Namespace = CdsNamespece;
            // Same contract and implementation as the basic host, but exposed under the
            // CdsServiceSoap12 names with the custom binding.
            ServiceEndpoint ep = host.AddServiceEndpoint(typeof(CdsServiceSoap), binding, url);
            ep.Name = "CdsServiceSoap12";
            ep.EndpointBehaviors.Add(new CdsSoapEndpointBehavior());

            // Mono's Open leaves an ambient transaction on this thread; the start's later database work
            // would enlist in it, so the thread's own one is put back.
            var ambient = System.Transactions.Transaction.Current;
            host.Open();
            System.Transactions.Transaction.Current = ambient;
            return host;
        }
    }
}
