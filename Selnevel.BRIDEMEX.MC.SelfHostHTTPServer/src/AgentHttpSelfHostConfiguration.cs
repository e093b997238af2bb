using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Web.Http.SelfHost;
using System.Web.Http.SelfHost.Channels;

namespace Selnevel.BRIDEMEX.MC.SelfHostHTTPServer
{
    public class AgentHttpSelfHostConfiguration : HttpSelfHostConfiguration
    {
        const long DefaultMaxRxLength = 100663296;
        const string KeyMaxRxLength = "httpMaxRxLength";

        // Mono's WCF holds a pool thread for each pending receive: the default (100 per CPU) starves
        // the thread pool, and the service's own async calls (e.g. to the Manager) wait for threads.
        // Four, whatever the CPUs: a request that waits on the other service (a notification, a
        // subtask result the Manager hooks) holds one until that service answers, so a single one
        // (half of two CPUs) leaves the Manager and the Agent waiting on each other, and more hold
        // more of a small pool.
        public AgentHttpSelfHostConfiguration(string baseAddress)
            : base(baseAddress)
        {
            MaxReceivedMessageSize = GetMaxRxLength(DefaultMaxRxLength);
            MaxConcurrentRequests = 4;
        }

        public AgentHttpSelfHostConfiguration(System.Uri baseAddress)
            : base(baseAddress)
        {
            MaxReceivedMessageSize = GetMaxRxLength(DefaultMaxRxLength);
            MaxConcurrentRequests = 4;
        }

        protected override BindingParameterCollection OnConfigureBinding(HttpBinding httpBinding)
        {
            if (this.BaseAddress.Scheme == "https")
            {
                httpBinding.Security.Mode = HttpBindingSecurityMode.Transport;
                httpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;
            }
            return base.OnConfigureBinding(httpBinding);
        }

        private static long GetMaxRxLength(long _default)
        {
            string value = ConfigurationManager.AppSettings[KeyMaxRxLength];
            Int64 rx_length;
            if (!string.IsNullOrWhiteSpace(value) && Int64.TryParse(value, out rx_length)) return rx_length;
            return _default;
        }
    }
}
