// Stand-in for a printer's WLS security token service (STS, /wls/STSServer.actv): answers WS-Trust
// RST/RSTR over SOAP 1.2 on 127.0.0.1 for SDL authentication (challenge, then MD5 response check)
// and issues a SAML 1.1 assertion for the user; its policy service (/wls/WLSPolicyService.actv, SOAP 1.1)
// names SDL as the login's authentication type. Used by the tests and stubs/Printer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Stubs.WlsDevice
{
    public sealed class WlsStsStandIn : IDisposable
    {
        private static readonly XNamespace Soap = "http://www.w3.org/2003/05/soap-envelope";
        private static readonly XNamespace Wsa = "http://schemas.xmlsoap.org/ws/2004/08/addressing";
        private static readonly XNamespace Wst = "http://schemas.xmlsoap.org/ws/2005/02/trust";
        private static readonly XNamespace Wls = "http://www.selnevel.com/ns/active/meap/login";
        private static readonly XNamespace Saml = "urn:oasis:names:tc:SAML:1.0:assertion";
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        private readonly HttpListener m_listener = new HttpListener();
        private readonly string m_user, m_password;
        private readonly Dictionary<string, Tuple<string, string>> m_challenges = new Dictionary<string, Tuple<string, string>>();

        public WlsStsStandIn(string user, string password, int port = 0, string host = "127.0.0.1")
        {
            m_user = user;
            m_password = password;
            var probe = new TcpListener(IPAddress.Parse(host), 0);
            probe.Start();
            Port = port != 0 ? port : ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            m_listener.Prefixes.Add("http://" + host + ":" + Port + "/wls/");
            m_listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port { get; }

        public string LastAssertionId { get; private set; }

        private void Serve()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = m_listener.GetContext(); } catch { return; }
                if (ctx.Request.Url.AbsolutePath.EndsWith("WLSPolicyService.actv"))
                {
                    Policy(ctx.Response);
                    continue;
                }
                XElement answer;
                try
                {
                    XElement body = XDocument.Load(ctx.Request.InputStream).Root.Element(Soap + "Body").Elements().First();
                    answer = body.Name == Wst + "RequestSecurityToken" ? Challenge(body) : Issue(body);
                }
                catch (Exception ex) { answer = Fault(ex.Message); } // e.g. a token cancel, which this STS does not keep
                byte[] bytes = Encoding.UTF8.GetBytes(new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap),
                    new XElement(Soap + "Header", new XElement(Wsa + "Action", Wst.NamespaceName + "/RSTR/Issue")),
                    new XElement(Soap + "Body", answer))).ToString(SaveOptions.DisableFormatting));
                ctx.Response.StatusCode = answer.Name == Soap + "Fault" ? 500 : 200;
                ctx.Response.ContentType = "application/soap+xml; charset=utf-8";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        // First RST: wls:AuthenticationData is Base64("SDLChallengeRequest" + user); answer with a challenge.
        private XElement Challenge(XElement rst)
        {
            string request = Encoding.UTF8.GetString(Convert.FromBase64String((string)rst.Element(Wls + "AuthenticationData")));
            if ((string)rst.Element(Wls + "AuthInfo")?.Element(Wls + "AuthType") != "SDL" || request != "SDLChallengeRequest" + m_user)
                return Fault("unknown user or auth type");
            byte[] challenge = Guid.NewGuid().ToByteArray();
            string context = "urn:sts:" + Guid.NewGuid();
            m_challenges[context] = Tuple.Create(m_user, Latin1.GetString(challenge));
            return new XElement(Wst + "RequestSecurityTokenResponse", new XAttribute("Context", context),
                new XElement(Wls + "AuthenticationData", Convert.ToBase64String(challenge)));
        }

        // RSTR from the client: the answer must be MD5hex(MD5hex(password) + challenge); then issue the assertion.
        private XElement Issue(XElement rstr)
        {
            Tuple<string, string> pending;
            if (!m_challenges.TryGetValue((string)rstr.Attribute("Context") ?? "", out pending))
                return Fault("unknown context");
            string answer = Latin1.GetString(Convert.FromBase64String((string)rstr.Element(Wls + "AuthenticationData")));
            if (answer != Md5Hex(Md5Hex(m_password) + pending.Item2))
                return Fault("authentication failed");
            DateTime now = DateTime.UtcNow;
            LastAssertionId = "_" + Guid.NewGuid().ToString("N");
            return new XElement(Wst + "RequestSecurityTokenResponse", new XAttribute("Context", (string)rstr.Attribute("Context")),
                new XElement(Wst + "RequestedSecurityToken",
                    new XElement(Saml + "Assertion", new XAttribute("MajorVersion", "1"), new XAttribute("MinorVersion", "1"),
                        new XAttribute("AssertionID", LastAssertionId), new XAttribute("Issuer", "WLS"),
                        new XAttribute("IssueInstant", now.ToString("yyyy-MM-ddTHH:mm:ssZ")),
                        new XElement(Saml + "Conditions", new XAttribute("NotBefore", now.ToString("yyyy-MM-ddTHH:mm:ssZ")),
                            new XAttribute("NotOnOrAfter", now.AddHours(1).ToString("yyyy-MM-ddTHH:mm:ssZ"))),
                        new XElement(Saml + "AuthenticationStatement",
                            new XAttribute("AuthenticationMethod", "urn:oasis:names:tc:SAML:1.0:am:password"),
                            new XAttribute("AuthenticationInstant", now.ToString("yyyy-MM-ddTHH:mm:ssZ")),
                            new XElement(Saml + "Subject", new XElement(Saml + "NameIdentifier", pending.Item1))))));
        }

        private static void Policy(HttpListenerResponse response)
        {
            XNamespace soap11 = "http://schemas.xmlsoap.org/soap/envelope/";
            XElement policy = new XElement("Policy", new XElement("All", new XElement("AuthInfo", new XElement("AuthType", "SDL"))));
            byte[] bytes = Encoding.UTF8.GetBytes(new XElement(soap11 + "Envelope", new XElement(soap11 + "Body",
                new XElement(Wls + "GetPolicyResponse", new XElement(Wls + "Policy",
                    new XElement(Wls + "LoginAppCustomPolicy", policy), new XElement(Wls + "WsSecurity11LoginAppPolicy", new XElement(policy)))))).ToString(SaveOptions.DisableFormatting));
            response.ContentType = "text/xml; charset=utf-8";
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private static XElement Fault(string reason)
        {
            return new XElement(Soap + "Fault",
                new XElement(Soap + "Code", new XElement(Soap + "Value", "s:Sender")),
                new XElement(Soap + "Reason", new XElement(Soap + "Text", new XAttribute(XNamespace.Xml + "lang", "en"), reason)));
        }

        private static string Md5Hex(string text)
        {
            using (MD5 md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Latin1.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        public void Dispose()
        {
            m_listener.Close();
        }
    }
}
