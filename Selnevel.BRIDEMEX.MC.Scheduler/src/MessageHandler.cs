/*
 * Adds identity, timestamp, authorization and site headers to each outgoing request using the
 * Agent, then forwards it to the wrapped inner handler.
 */
using Selnevel.BRIDEMEX.MC.Manager;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Selnevel.BRIDEMEX.MC.Scheduler
{
    internal class MessageHandler : DelegatingHandler
    {
        private const string CCARequestHeader = "X-Selnevel-CCAID";
        private const string CCARequestDateHeader = "X-Selnevel-Date";
        private const string CCARequestHostUrl = "X-Selnevel-ManagerUrl";
        private readonly Agent m_agent;

        public MessageHandler(Agent agent, HttpClientHandler innerHandler) : base(innerHandler)
        {
            m_agent = agent;
        }
        /// <summary>
        /// Uses a new HttpClientHandler as the inner transport.
        /// </summary>
        public MessageHandler(Agent agent) : this(agent, new HttpClientHandler())
        {

        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.Headers.Add(CCARequestHeader, m_agent.AgentId.ToString());
            // Current UTC time in RFC 1123 form, from the "R" format specifier.
            request.Headers.Add(CCARequestDateHeader, DateTime.UtcNow.ToString("R"));
            // The agent id and date headers are added first, so both are already in the collection
            // passed here. The manager URL header added below is not yet present.
            request.Headers.Add("Authorization", m_agent.MakeAuthHeaderValue(request.Method, request.Headers));
            request.Headers.Add(CCARequestHostUrl, SiteHelper.GetSiteUrl());

            return await base.SendAsync(request, cancellationToken);
        }
    }
}
