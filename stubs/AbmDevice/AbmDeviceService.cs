// Stands in for the printer's address-book web services (ImportAddressBook and ExportAddressBook,
// SOAP 1.1, at /active/ImportAddressBook and /active/ExportAddressBook). An HttpListener on
// 127.0.0.1 reads each request, plain text/xml or SOAP with Attachments (multipart/related), and
// answers it from the address books it holds: an import stores the file under its target database
// and code page and opens a job whose state getState reports; an export sends the stored file back
// as an attachment (SwA).
namespace Stubs.AbmDevice
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Xml;

    public sealed class AbmDeviceService : LoopbackSoapService
    {
        private const string NS_IMPORT = "http://www.selnevel.com/ns/active/ImportAddressBook";
        private const string NS_EXPORT = "http://www.selnevel.com/ns/active/ExportAddressBook";
        private const string NS_SOAP = "http://schemas.xmlsoap.org/soap/envelope/";
        private const long SERVICE_VERSION = 1;

        private readonly object m_lock = new object();

        /// <summary>
        /// Address books by target database: code page and file.
        /// </summary>
        private readonly Dictionary<string, Tuple<string, byte[]>> m_books = new Dictionary<string, Tuple<string, byte[]>>();

        /// <summary>
        /// Import job states; job number n is entry n - 1.
        /// </summary>
        private readonly List<string> m_jobs = new List<string>();

        /// <param name="i_port">The port the device serves on (80, where Selnevel.BRIDEMEX.Protocol.Config.Swa's SwaClientFactory sends plain HTTP), or 0 for a free one.</param>
        /// <param name="i_host">The loopback address the device serves on.</param>
        public AbmDeviceService(int i_port = 0, string i_host = "127.0.0.1") : base(i_port, i_host, "active/ImportAddressBook/", "active/ExportAddressBook/")
        {
        }

        /// <summary>
        /// The address books held, by target database (e.g. AddressBook01): code page and file.
        /// </summary>
        public IDictionary<string, Tuple<string, byte[]>> Books => m_books;

        protected override void Handle(HttpListenerContext ctx)
        {
            byte[] body;
            using (var ms = new MemoryStream())
            {
                ctx.Request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }

            bool swa = ctx.Request.ContentType.StartsWith("multipart/related", StringComparison.OrdinalIgnoreCase);
            List<Tuple<string, byte[]>> parts = swa ? SplitParts(ctx.Request.ContentType, body)
                                                    : new List<Tuple<string, byte[]>> { Tuple.Create("", body) };

            var env = new XmlDocument();
            env.Load(new MemoryStream(parts[0].Item2));
            var nsm = new XmlNamespaceManager(env.NameTable);
            nsm.AddNamespace("s", NS_SOAP);
            nsm.AddNamespace("i", NS_IMPORT);
            nsm.AddNamespace("e", NS_EXPORT);
            var op = env.SelectSingleNode("/s:Envelope/s:Body/*", nsm) as XmlElement;
            if (op == null)
            {
                SendXml(ctx, Fault("s:Client", "No request in the body."));
                return;
            }

            string opName = op.LocalName;
            if (op.NamespaceURI == NS_IMPORT && (opName == "overwriteAddressOnly" || opName == "appendAddressOnly"))
            {
                var file = (XmlElement)op.SelectSingleNode("i:addressBookFile", nsm);
                string db = file.GetAttribute("targetDatabase");
                string wcp = file.GetAttribute("WCP");
                // The file comes as the attachment the href names, or else in the body.
                string cid = file.GetAttribute("href").Replace("cid:", "");
                byte[] data = parts.Skip(1).Where(p => p.Item1.Contains(cid)).Select(p => p.Item2).FirstOrDefault();
                XmlNode inline = op.SelectSingleNode("i:addressBookFileData", nsm);
                if (data == null && inline != null)
                {
                    data = Convert.FromBase64String(inline.InnerText);
                }

                int jobNumber;
                lock (m_lock)
                {
                    if (data != null && db != "")
                    {
                        Tuple<string, byte[]> old;
                        if (opName == "appendAddressOnly" && m_books.TryGetValue(db, out old))
                        {
                            data = old.Item2.Concat(data).ToArray();
                        }
                        m_books[db] = Tuple.Create(wcp, data);
                    }
                    m_jobs.Add(data != null && db != "" ? "C00" : "C02");
                    jobNumber = m_jobs.Count;
                }
                SendXml(ctx, Reply(NS_IMPORT, opName + "Response", "<jobNumber>" + jobNumber + "</jobNumber>"));
            }
            else if (op.NamespaceURI == NS_IMPORT && opName == "getState")
            {
                int jobNumber = int.Parse(op.SelectSingleNode("i:jobNumber", nsm).InnerText);
                string state;
                lock (m_lock)
                {
                    state = (jobNumber >= 1 && jobNumber <= m_jobs.Count) ? m_jobs[jobNumber - 1] : null;
                }
                SendXml(ctx, state == null ? Fault("s:Client", "Unknown job " + jobNumber + ".")
                                           : Reply(NS_IMPORT, "getStateResponse", "<state>" + state + "</state>"));
            }
            else if (op.NamespaceURI == NS_IMPORT && opName == "getServiceVersion")
            {
                SendXml(ctx, Reply(NS_IMPORT, "getServiceVersionResponse", "<serviceVersion>" + SERVICE_VERSION + "</serviceVersion>"));
            }
            else if (op.NamespaceURI == NS_EXPORT && opName == "exportAddressOnly")
            {
                string db = op.SelectSingleNode("e:targetDatabase", nsm).InnerText;
                Tuple<string, byte[]> book;
                lock (m_lock)
                {
                    m_books.TryGetValue(db, out book);
                }
                if (book == null)
                {
                    SendXml(ctx, Fault("s:Client", "No address book in " + db + "."));
                    return;
                }
                string cid = "addressBookAttachment=" + Guid.NewGuid() + "@127.0.0.1";
                string file = string.Format("<addressBookFile href=\"cid:{0}\" targetDatabase=\"{1}\" WCP=\"{2}\" />", cid, db, book.Item1);
                string reply = Reply(NS_EXPORT, "exportAddressOnlyResponse", file);
                SendSwa(ctx, reply, Tuple.Create(cid, book.Item2));
            }
            else
            {
                SendXml(ctx, Fault("s:Client", "Unknown operation " + op.Name + "."));
            }
        }

        private static string Reply(string i_ns, string i_name, string i_content)
        {
            return "<s:Envelope xmlns:s=\"" + NS_SOAP + "\"><s:Body><" + i_name + " xmlns=\"" + i_ns + "\">"
                + i_content + "</" + i_name + "></s:Body></s:Envelope>";
        }

        /// <summary>
        /// Sends the envelope and the attachment (Content-ID, data) as multipart/related (SwA).
        /// </summary>
        private static void SendSwa(HttpListenerContext ctx, string i_envelope, Tuple<string, byte[]> i_attachment)
        {
            string boundary = "___STANDIN_MIME_" + Guid.NewGuid().ToString("N") + "___";
            var ms = new MemoryStream();
            Action<string> text = s => { byte[] b = Encoding.ASCII.GetBytes(s); ms.Write(b, 0, b.Length); };
            byte[] soap = Encoding.UTF8.GetBytes(i_envelope);
            text("--" + boundary + "\r\nContent-Type: text/xml; charset=UTF-8\r\nContent-Transfer-Encoding: binary\r\nContent-ID: <soap@127.0.0.1>\r\n\r\n");
            ms.Write(soap, 0, soap.Length);
            text("\r\n--" + boundary + "\r\nContent-Type: application/octet-stream\r\nContent-Transfer-Encoding: binary\r\nContent-ID: <" + i_attachment.Item1 + ">\r\n\r\n");
            ms.Write(i_attachment.Item2, 0, i_attachment.Item2.Length);
            text("\r\n--" + boundary + "--");
            byte[] output = ms.ToArray();
            ctx.Response.ContentType = "Multipart/Related; boundary=\"" + boundary + "\"; start=\"<soap@127.0.0.1>\"; type=\"text/xml\"";
            ctx.Response.ContentLength64 = output.Length;
            ctx.Response.OutputStream.Write(output, 0, output.Length);
        }

        /// <summary>
        /// Splits a multipart/related body into (part headers, part body); the SOAP part comes first.
        /// </summary>
        private static List<Tuple<string, byte[]>> SplitParts(string i_contentType, byte[] i_body)
        {
            string boundary = i_contentType.Split(';').Select(p => p.Trim())
                .First(p => p.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase)).Substring(9).Trim('"');
            // Latin-1 maps every byte to one char, so offsets in the string are offsets in the body.
            string all = Encoding.GetEncoding("ISO-8859-1").GetString(i_body);
            var parts = new List<Tuple<string, byte[]>>();
            foreach (string chunk in all.Split(new[] { "--" + boundary }, StringSplitOptions.None).Skip(1))
            {
                if (chunk.StartsWith("--"))
                {
                    break;
                }
                int split = chunk.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                string content = chunk.Substring(split + 4);
                if (content.EndsWith("\r\n"))
                {
                    content = content.Substring(0, content.Length - 2);
                }
                parts.Add(Tuple.Create(chunk.Substring(0, split), Encoding.GetEncoding("ISO-8859-1").GetBytes(content)));
            }
            return parts;
        }
    }
}
