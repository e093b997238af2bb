using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.Commons.Util;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using NLog;
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Xml;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Agent
{
    /// <summary>
    /// Asks a device to update its firmware from the L-CDS: the Agent's relay when it runs one, else the Manager's.
    /// The request is a SOAP 1.1 "updateRequest" to the device's CDS client (app setting "CdsDeviceUrl", by default
    /// http://{0}/active/cds) with the L-CDS URL and, over HTTPS with certificate distribution, the certificate
    /// the device trusts it by. The device asks the L-CDS for its delivery and answers the result code and the
    /// delivery id; it then downloads and updates on its own.
    /// </summary>
    public class FirmwareUpdater
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();
        private const string CDS_NS = "http://www.selnevel.com/ns/active/cds/";
        private const string SOAP_NS = "http://schemas.xmlsoap.org/soap/envelope/";

        private readonly string[] m_lcdsAddrs;
        private readonly bool m_isHttps;
        private readonly bool m_distributeCert;
        private readonly bool m_downgradeToHttp;
        private readonly byte[] m_deviceCertificate;
        private readonly CommSettingsDTO m_commSettings;

        /// <param name="i_lcdsAddrs">The Manager's L-CDS addresses (http, https).</param>
        /// <param name="i_lcdsProxyAddrs">The Agent's relay addresses (http, https), null entries when it runs none.</param>
        public FirmwareUpdater(string[] i_lcdsAddrs, string[] i_lcdsProxyAddrs, bool i_isHttps, bool i_distributeCert,
                               bool i_downgradeToHttp, byte[] i_deviceCertificate, CommSettingsDTO i_commSettings)
        {
            m_lcdsAddrs = i_lcdsProxyAddrs?[0] != null ? i_lcdsProxyAddrs : i_lcdsAddrs;
            m_isHttps = i_isHttps;
            m_distributeCert = i_distributeCert;
            m_downgradeToHttp = i_downgradeToHttp;
            m_deviceCertificate = i_deviceCertificate;
            m_commSettings = i_commSettings;
        }

        /// <summary>
        /// Sends the device the update request. Returns the delivery id the device got; 0 when no delivery started,
        /// and then i_callback gets the result and whether it is an error (an update that is unnecessary is none).
        /// </summary>
        public long UpdateRequest(Guid i_deviceId, Action<SubtaskResultDTO, bool> i_callback)
        {
            var result = new SubtaskResultDTO();
            try
            {
                var device = RouterAPIFacade.GetDevice(i_deviceId);
                long deliveryId;
                try
                {
                    deliveryId = Request(device.GetAddress(), m_lcdsAddrs[m_isHttps ? 1 : 0], m_isHttps && m_distributeCert ? m_deviceCertificate : null);
                }
                catch (UpdaterException ex) when (m_isHttps && m_downgradeToHttp)
                {
                    s_logger.Warn(ex, "update request over https failed for {0}: http is used.", i_deviceId);
                    deliveryId = Request(device.GetAddress(), m_lcdsAddrs[0], null);
                }
                if (deliveryId == 0)
                {
                    result.AddDetail(new FirmwareUpdateResultDto { Succeeded = true, Message = DfuSubtaskResultError.UpdateUnneccessaryStr });
                    i_callback(result, false);
                }
                return deliveryId;
            }
            catch (UpdaterException ex)
            {
                s_logger.Warn(ex, "update request failed for {0}: {1}", i_deviceId, ex.ErrorCode);
                result.AddCommonError(SubtaskErrorStatus.ValidError, ex.ExceptionErrorStr ?? DfuSubtaskResultError.UnexpectedErrorStr);
            }
            catch (Exception ex)
            {
                s_logger.Warn(ex, "update request failed for {0}.", i_deviceId);
                result.AddCommonError(SubtaskErrorStatus.DeviceCommunicationError, SubtaskErrorStr.DeviceConnectionErrorStr);
            }
            i_callback(result, true);
            return 0;
        }

        /// <summary>
        /// One updateRequest; a result code whose first hex digit is not 0 is thrown as UpdaterException.
        /// </summary>
        private long Request(IPAddress i_address, string i_lcdsAddr, byte[] i_certificate)
        {
            var url = string.Format(ConfigurationManager.AppSettings["CdsDeviceUrl"] ?? "http://{0}/active/cds", Util.ToUrlHost(i_address));
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.Timeout = m_commSettings.Timeout * 1000;
            request.ContentType = "text/xml; charset=utf-8";
            request.Headers["SOAPAction"] = "\"" + CDS_NS + "updateRequest\"";
            var body = new StringWriter();
            using (var writer = XmlWriter.Create(body, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("s", "Envelope", SOAP_NS);
                writer.WriteStartElement("s", "Body", SOAP_NS);
                writer.WriteStartElement("updateRequest", CDS_NS);
                writer.WriteElementString("cdsUrl", CDS_NS, i_lcdsAddr + "/basic/");
                if (i_certificate != null)
                {
                    writer.WriteElementString("certificate", CDS_NS, Convert.ToBase64String(i_certificate));
                }
                writer.WriteEndDocument();
            }
            using (var stream = request.GetRequestStream())
            {
                var bytes = System.Text.Encoding.UTF8.GetBytes(body.ToString());
                stream.Write(bytes, 0, bytes.Length);
            }

            var reply = new XmlDocument();
            using (var response = request.GetResponse())
            using (var stream = response.GetResponseStream())
            {
                reply.Load(stream);
            }
            var ns = new XmlNamespaceManager(reply.NameTable);
            ns.AddNamespace("s", SOAP_NS);
            ns.AddNamespace("c", CDS_NS);
            var answer = reply.SelectSingleNode("/s:Envelope/s:Body/c:updateRequestResponse", ns);
            int resultCode = XmlConvert.ToInt32(answer.SelectSingleNode("c:resultCode", ns).InnerText);
            if (resultCode.ToString("x8")[0] != '0')
            {
                throw new UpdaterException("update request refused by the device", resultCode);
            }
            return XmlConvert.ToInt64(answer.SelectSingleNode("c:deliveryId", ns).InnerText);
        }
    }
}
