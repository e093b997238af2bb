// Stands in for the printer's SDS service directory (UDDI version 2 inquiry API over SOAP 1.1, at
// /active/sds.actv). An HttpListener on 127.0.0.1 answers find_service with the published services
// whose name matches the request and get_serviceDetail with the access point of each requested key.
namespace Stubs.AbmDevice
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Security;
    using System.Text;
    using System.Xml;

    public sealed class SdsDeviceService : LoopbackSoapService
    {
        private const string NS_UDDI = "urn:uddi-org:api_v2";
        private const string NS_SOAP = "http://schemas.xmlsoap.org/soap/envelope/";

        /// <summary>
        /// Published services: key, name and access point URL.
        /// </summary>
        private readonly List<Tuple<string, string, string>> m_services;

        /// <param name="i_services">Service name to access point URL of the services the device publishes.</param>
        /// <param name="i_port">Port to answer on; the agent's SDS client asks port 80.</param>
        /// <param name="i_host">The loopback address to answer on.</param>
        public SdsDeviceService(IDictionary<string, string> i_services, int i_port = 0, string i_host = "127.0.0.1") : base(i_port, i_host, "active/sds.actv/")
        {
            m_services = i_services.Select(s => Tuple.Create("uuid:" + Guid.NewGuid(), s.Key, s.Value)).ToList();
        }

        protected override void Handle(HttpListenerContext ctx)
        {
            SendXml(ctx, "<s:Envelope xmlns:s=\"" + NS_SOAP + "\"><s:Body>" + Answer(ctx.Request.InputStream) + "</s:Body></s:Envelope>");
        }

        private string Answer(Stream i_request)
        {
            var env = new XmlDocument();
            env.Load(i_request);
            var nsm = new XmlNamespaceManager(env.NameTable);
            nsm.AddNamespace("s", NS_SOAP);
            nsm.AddNamespace("u", NS_UDDI);
            var op = (XmlElement)env.SelectSingleNode("/s:Envelope/s:Body/u:*", nsm);
            if (op == null)
            {
                throw new ArgumentException("No UDDI request in the body.");
            }

            var sb = new StringBuilder();
            if (op.LocalName == "find_service")
            {
                var names = op.SelectNodes("u:name", nsm).Cast<XmlNode>().Select(n => n.InnerText).ToList();
                int maxRows = op.HasAttribute("maxRows") ? int.Parse(op.GetAttribute("maxRows")) : int.MaxValue;
                sb.Append("<serviceList generic=\"2.0\" xmlns=\"" + NS_UDDI + "\"><serviceInfos>");
                foreach (var s in m_services.Where(s => names.Count == 0 || names.Contains(s.Item2)).Take(maxRows))
                {
                    sb.AppendFormat("<serviceInfo serviceKey=\"{0}\"><name>{1}</name></serviceInfo>", s.Item1, SecurityElement.Escape(s.Item2));
                }
                return sb.Append("</serviceInfos></serviceList>").ToString();
            }
            if (op.LocalName == "get_serviceDetail")
            {
                sb.Append("<serviceDetail generic=\"2.0\" xmlns=\"" + NS_UDDI + "\">");
                foreach (XmlNode key in op.SelectNodes("u:serviceKey", nsm))
                {
                    var s = m_services.FirstOrDefault(x => x.Item1 == key.InnerText);
                    if (s == null)
                    {
                        throw new ArgumentException("E_invalidKeyPassed: " + key.InnerText);
                    }
                    sb.AppendFormat("<businessService serviceKey=\"{0}\"><name>{1}</name><bindingTemplates><bindingTemplate serviceKey=\"{0}\">"
                        + "<accessPoint URLType=\"{2}\">{3}</accessPoint></bindingTemplate></bindingTemplates></businessService>",
                        s.Item1, SecurityElement.Escape(s.Item2), new Uri(s.Item3).Scheme, SecurityElement.Escape(s.Item3));
                }
                return sb.Append("</serviceDetail>").ToString();
            }
            throw new ArgumentException("Unsupported request " + op.LocalName + ".");
        }
    }
}
