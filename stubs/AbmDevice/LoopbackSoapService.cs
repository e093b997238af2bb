// HTTP side shared by the printer SOAP stand-ins (AbmDeviceService, SdsDeviceService, DisDeviceService,
// FirmwareDeviceService): an HttpListener on a loopback address (127.0.0.1 unless given) at a free port
// or the one given, for the service's own paths, that hands each request to the service's Handle. On one
// port the services of one printer share the listening socket, each answering under its paths.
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
        /// <param name="i_host">The loopback address it serves on.</param>
        /// <param name="i_paths">The paths under the base URL that the service answers (e.g. "dsl/").</param>
        protected LoopbackSoapService(int i_port, string i_host, params string[] i_paths)
        {
            int port = i_port;
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Parse(i_host), 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = "http://" + i_host + ":" + port + "/";
            foreach (string path in i_paths)
            {
                m_listener.Prefixes.Add(Url + path);
            }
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
