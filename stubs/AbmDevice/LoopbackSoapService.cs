// HTTP side shared by the printer SOAP stand-ins in this folder (AbmDeviceService, SdsDeviceService):
// an HttpListener on 127.0.0.1 at a free port that hands each request to the service's Handle.
namespace Stubs.AbmDevice
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

    public abstract class LoopbackSoapService : IDisposable
    {
        private readonly HttpListener m_listener = new HttpListener();

        /// <summary>
        /// Base URL, e.g. http://127.0.0.1:port/
        /// </summary>
        public string Url { get; }

        /// <param name="i_port">The port a device serves on (e.g. 80 for SDS), or 0 for a free one.</param>
        protected LoopbackSoapService(int i_port = 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, i_port);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            m_listener.Prefixes.Add(Url);
            m_listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            m_listener.Close();
        }

        /// <summary>
        /// Answers one request; an exception is answered as a SOAP 1.1 Server fault.
        /// </summary>
        protected abstract void Handle(HttpListenerContext ctx);

        protected static string Fault(string i_code, string i_text)
        {
            return "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><s:Fault><faultcode>" + i_code
                + "</faultcode><faultstring>" + System.Security.SecurityElement.Escape(i_text) + "</faultstring></s:Fault></s:Body></s:Envelope>";
        }

        protected static void SendXml(HttpListenerContext ctx, string i_envelope)
        {
            byte[] output = System.Text.Encoding.UTF8.GetBytes(i_envelope);
            ctx.Response.StatusCode = i_envelope.Contains("<s:Fault>") ? 500 : 200;
            ctx.Response.ContentType = "text/xml; charset=UTF-8";
            ctx.Response.ContentLength64 = output.Length;
            ctx.Response.OutputStream.Write(output, 0, output.Length);
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = m_listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                using (ctx.Response)
                {
                    try
                    {
                        Handle(ctx);
                    }
                    catch (Exception e)
                    {
                        SendXml(ctx, Fault("s:Server", e.Message));
                    }
                }
            }
        }
    }
}
