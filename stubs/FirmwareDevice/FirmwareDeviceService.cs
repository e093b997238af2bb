// Stand-in for a printer's firmware update client (a real printer is not rebuilt): on 127.0.0.1 at a free port (or as given) it
// answers the SOAP 1.1 updateRequest of Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Agent's FirmwareUpdater (app setting CdsDeviceUrl = <Url>active/cds). With the
// L-CDS URL it got (the Agent's relay) it posts its firmware (postVersionInfo), asks its delivery (getDeliveryInfo) and
// answers the result code and delivery id; then it confirms the reservation, asks the download info, downloads the
// files and posts download end, update start and update end with the versions it downloaded.
namespace Stubs.FirmwareDevice
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;
    using System.Xml.Linq;
    using Stubs.AbmDevice;

    public class FirmwareDeviceService : LoopbackSoapService
    {
        private static readonly XNamespace NS = "http://www.selnevel.com/ns/active/cds/";
        private static readonly XNamespace SOAP = "http://schemas.xmlsoap.org/soap/envelope/";

        public string SerialNumber { get; }

        /// <summary>The MAIN firmware version the device runs.</summary>
        public string Version { get; private set; }

        /// <summary>The update after the answer to the update request (null before one).</summary>
        public Task Update { get; private set; }

        public FirmwareDeviceService(string i_serialNumber, string i_version, int i_port = 0, string i_host = "127.0.0.1") : base(i_port, i_host, "active/cds/")
        {
            SerialNumber = i_serialNumber;
            Version = i_version;
        }

        protected override void Handle(HttpListenerContext ctx)
        {
            var request = XDocument.Load(ctx.Request.InputStream).Descendants(NS + "updateRequest").Single();
            string cds = (string)request.Element(NS + "cdsUrl");
            var reply = Call(cds, "postVersionInfo", new XElement(NS + "versionInfoRequest", new XElement(NS + "areaCode", "JP"), Components()));
            long deliveryId = 0;
            if (Code(reply) >= 0)
            {
                reply = Call(cds, "getDeliveryInfo");
                deliveryId = (long?)reply.Descendants(NS + "deliveryId").FirstOrDefault() ?? 0;
            }
            if (deliveryId != 0)
                Update = Task.Run(() => Run(cds, deliveryId));
            SendXml(ctx, new XElement(SOAP + "Envelope", new XElement(SOAP + "Body", new XElement(NS + "updateRequestResponse",
                new XElement(NS + "resultCode", Code(reply)), new XElement(NS + "deliveryId", deliveryId)))).ToString());
        }

        private void Run(string i_cds, long i_deliveryId)
        {
            Call(i_cds, "confirmReservation", new XElement(NS + "deliveryId", i_deliveryId));
            var download = Call(i_cds, "getFirmDownloadInfo", new XElement(NS + "firmDownloadInfoRequest", new XElement(NS + "deliveryId", i_deliveryId), Components()));
            int result = 0;
            using (var web = new WebClient())
            {
                foreach (var url in download.Descendants(NS + "fileUrl"))
                {
                    try { web.DownloadData((string)url); }
                    catch (WebException) { result = unchecked((int)0x82005000); }
                }
            }
            Call(i_cds, "postDownloadEnd", new XElement(NS + "downloadEndRequest", new XElement(NS + "deliveryId", i_deliveryId), Result(result)));
            if (result != 0)
                return;
            Call(i_cds, "postUpdateStart", new XElement(NS + "deliveryId", i_deliveryId));
            Version = (string)download.Descendants(NS + "firmComponentInfo").First(c => (string)c.Element(NS + "firmType") == "MAIN").Element(NS + "firmVersion");
            Call(i_cds, "postUpdateEnd", new XElement(NS + "updateEndRequest", new XElement(NS + "deliveryId", i_deliveryId), Result(0), Components()));
        }

        private XElement Components()
        {
            return new XElement(NS + "currentFirmComponentList", new XElement(NS + "firmComponentType",
                new XElement(NS + "firmType", "MAIN"), new XElement(NS + "firmVersion", Version)));
        }

        private static XElement Result(int i_code)
        {
            return new XElement(NS + "result", new XElement(NS + "resultCode", i_code));
        }

        private static int Code(XDocument i_reply)
        {
            return (int)i_reply.Descendants(NS + "resultCode").First();
        }

        /// <summary>One operation of the CDS service (SOAP 1.1) with the serial number and the parts given.</summary>
        private XDocument Call(string i_url, string i_operation, params XElement[] i_parts)
        {
            using (var web = new WebClient())
            {
                web.Headers["Content-Type"] = "text/xml; charset=utf-8";
                web.Headers["SOAPAction"] = "\"" + NS.NamespaceName + i_operation + "\"";
                var body = new XElement(SOAP + "Envelope", new XElement(SOAP + "Body",
                    new XElement(NS + i_operation, new XElement(NS + "serialNumber", SerialNumber), i_parts)));
                return XDocument.Parse(web.UploadString(i_url, body.ToString()));
            }
        }
    }
}
