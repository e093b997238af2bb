/*
 * Sends address book files to a device and fetches them back over two SOAP-with-attachments
 * service proxies, one for import and one for export. The constructor picks the two endpoints from
 * the supplied list, checks the credentials for the chosen auth type and builds both proxies.
 * Every later call runs inside an OperationContextScope on the matching proxy's channel. The
 * import calls return a job number that GetState queries on the same import proxy. ChangeToken
 * rebuilds both proxies with a new WLS token, while Dispose closes them and sets them to null, so
 * calls made after Dispose find no proxy.
 */
namespace Selnevel.BRIDEMEX.Protocol.Config.Abm
{
    using System;
    using System.Collections.Generic;
    using System.IdentityModel.Tokens;
    using NLog;
    using Proxy.Export;
    using Proxy.Import;
    using Data;
    using Common.Data;
    using Swa;

    /// <summary>
    /// ABM Access layer
    /// </summary>
    public class AbmClient : IDisposable
    {
        /// <summary>
        /// Logger
        /// </summary>
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Content ID (Address Book)
        /// </summary>
        private const string CNTENTID_ABMATCH = "addressBookAttachment";

        /// <summary>
        /// Content ID format (Address Book)
        /// </summary>
        private const string CNTENTID_FORMAT = @"cid:{0}={1}@127.0.0.1";
        
        /// <summary>
        /// Endpoint for Import services
        /// </summary>
        private readonly EndPointInfo m_importEndPointInfo;

        /// <summary>
        /// Endpoint for Export services
        /// </summary>
        private readonly EndPointInfo m_exportEndPointInfo;

        /// <summary>
        /// WS Access information.
        /// </summary>
        private readonly WsAccessInfo m_wsAccessInfo;

        /// <summary>
        /// Gets or sets the Authentication information for Device
        /// </summary>
        private AuthInfo AuthInfo { get; set; }

        /// <summary>
        /// Gets or sets the Device ID
        /// </summary>
        private string DeviceId { get; set; }

        /// <summary>
        /// Gets or sets a cloned Import Address Book service proxy. 
        /// </summary>
        private ImportAddressBookPortClient ImportService { get; set; }
        
        /// <summary>
        /// Gets or sets a cloned Export Address Book service proxy. 
        /// </summary>
        private ExportAddressBookPortClient ExportService { get; set; }

        /// <summary>
        /// Every check runs before any proxy is built, so a constructor that throws leaves nothing
        /// open to close; i_deviceId only tags log lines and is passed to the factory.
        /// </summary>
        public AbmClient(List<EndPointInfo> i_endPointList, WsAccessInfo i_wsAccessInfo,
            AuthInfo i_authInfo, string i_deviceId = null)
        {
            if (i_endPointList == null) throw new ArgumentNullException("i_endPointList");
            // An empty list is rejected here with its own message rather than falling through to
            // the service lookups below.
            if (i_endPointList.Count == 0) throw new ArgumentException("i_endPointList is empty.");

            // Find returns the first match, so with duplicate service types the earlier entry
            // wins; a list lacking either the import or the export entry is rejected even if the
            // caller only needs one service.
            m_importEndPointInfo = i_endPointList.Find(p => p.ServiceType == ServiceType.ImportAddressBookService)
                ?? throw new ArgumentException("i_endPointList(ImportAddressBookService) not exists.");

            m_exportEndPointInfo = i_endPointList.Find(p => p.ServiceType == ServiceType.ExportAddressBookService)
                ?? throw new ArgumentException("i_endPointList(ExportAddressBookService) not exists.");

            // A null device ID becomes the empty string, so log prefixes read "[]" instead of
            // failing.
            DeviceId = i_deviceId ?? "";
            m_wsAccessInfo = i_wsAccessInfo;
            // A null WsAccessInfo is not an error: one default instance is created and that same
            // instance feeds both proxies, here and in ChangeToken.
            if (m_wsAccessInfo == null)
            {
                s_logger.Debug("[" + DeviceId + "] WsAccessInfo is null. Set default value.");
                m_wsAccessInfo = new WsAccessInfo();
            }
            AuthInfo = i_authInfo ?? throw new ArgumentNullException("i_authInfo");
            // Only WLS and Basic get their credential fields checked; any other AuthType reaches
            // the factory unchecked.
            if (i_authInfo.Type == AuthType.WLS)
            {
                if (i_authInfo.Token == null) throw new ArgumentNullException("i_authInfo.Token");
            }

            if (i_authInfo.Type == AuthType.Basic)
            {
                if (i_authInfo.UserName == null) throw new ArgumentNullException("i_authInfo.UserName");
                if (i_authInfo.Password == null) throw new ArgumentNullException("i_authInfo.Password");
            }

            // Both proxies get the same access info, auth info and device ID and differ only in
            // URL and contract type.
            ImportService = SwaClientFactory.CreateClient<ImportAddressBookPortClient, ImportAddressBookPort>(
                m_importEndPointInfo.Url, m_wsAccessInfo, i_authInfo, DeviceId);

            ExportService = SwaClientFactory.CreateClient<ExportAddressBookPortClient, ExportAddressBookPort>(
                m_exportEndPointInfo.Url, m_wsAccessInfo, i_authInfo, DeviceId);
        }

        /// <summary>
        /// Change Token after client is Created.
        /// </summary>
        /// <param name="i_token"></param>
        public void ChangeToken(SecurityToken i_token)
        {
            // For non-WLS auth the call is a logged no-op, and i_token is not checked for null on
            // this path.
            if (AuthInfo.Type != AuthType.WLS)
            {
                s_logger.Debug(string.Format(
                    "[{0}] AuthType is not WLS. AuthType=[{1}]", DeviceId, AuthInfo.Type));
                return;
            }

            // The token is written into the AuthInfo held since construction, so the proxies
            // rebuilt below are created from the updated credentials.
            AuthInfo.Token = i_token ?? throw new ArgumentNullException("i_token");

            // The existing proxies are closed first; a proxy already cleared by Dispose is
            // skipped, and new proxies are created in either case.
            if (this.ImportService != null)
            {
                this.ImportService.Close();
            }
            if (this.ExportService != null)
            {
                this.ExportService.Close();
            }

            this.ImportService = SwaClientFactory.CreateClient<ImportAddressBookPortClient, ImportAddressBookPort>(
                m_importEndPointInfo.Url, m_wsAccessInfo, AuthInfo, DeviceId);
            this.ExportService = SwaClientFactory.CreateClient<ExportAddressBookPortClient, ExportAddressBookPort>(
                m_exportEndPointInfo.Url, m_wsAccessInfo, AuthInfo, DeviceId);
        }

        /// <summary>
        /// Gets Service Version.
        /// </summary>
        /// <returns>Service Version.</returns>
        public long GetServiceVersion()
        {
            // The scope makes OperationContext.Current refer to this channel's context for the
            // duration of the call and is disposed before the method returns.
            using (new System.ServiceModel.OperationContextScope(ImportService.InnerChannel))
            {
                return ImportService.getServiceVersion();
            }
        }

        /// <summary>
        /// overwrite Address only
        /// </summary>
        /// <param name="i_importData">Import data</param>
        /// <returns>Import Job Number</returns>
        public ushort OverwriteAddressOnly(AbmData i_importData)
        {
            // Rejects a null or empty file and a missing target database before any channel work
            // starts.
            if (i_importData == null) throw new ArgumentNullException("i_importData");
            if (i_importData.AddressBookFileData == null) throw new ArgumentNullException("i_importData.AddressBookFileData");
            if (i_importData.AddressBookFileData.Length == 0) throw new ArgumentException("i_importData.AddressBookFileData is empty.");
            if (!i_importData.TargetDbType.HasValue) throw new ArgumentNullException("i_importData.TargetDbType");

            // Outgoing message properties set inside this scope apply to the call made on this
            // channel within it: the attachment bytes, the content-ID key name and a fresh GUID as
            // its value.
            using (new System.ServiceModel.OperationContextScope(ImportService.InnerChannel))
            {
                // A new GUID on each call gives each attachment a distinct content ID.
                string uuid = Guid.NewGuid().ToString();
                // Example: with GUID g the href reads cid:addressBookAttachment=g followed by the
                // fixed host suffix; the same key and GUID are also handed to the channel through
                // the two properties below.
                string requestHref = string.Format(CNTENTID_FORMAT, CNTENTID_ABMATCH, uuid);
                System.ServiceModel.OperationContext.Current.OutgoingMessageProperties["swa_encoder_soap_attachment"] =
                    i_importData.AddressBookFileData;

                System.ServiceModel.OperationContext.Current.OutgoingMessageProperties["swa_mime_part_content_id_key_name"] =
                    CNTENTID_ABMATCH;

                System.ServiceModel.OperationContext.Current.OutgoingMessageProperties["swa_mime_part_content_id_value_prefix"] =
                    uuid;

                // Both Specified flags are forced true, so the XML serializer always writes
                // targetDatabase and WCP; Wcp is sent as given even if the caller left it at its
                // default value.
                Proxy.Import.overwriteAddressOnly param = new Proxy.Import.overwriteAddressOnly()
                {
                    addressBookFile = new Proxy.Import.addressBookFile()
                    {
                        href = requestHref,
                        targetDatabase = i_importData.TargetDbType.Value,
                        targetDatabaseSpecified = true,
                        WCP = i_importData.Wcp,
                        WCPSpecified = true,
                    },

                    addressBookFileData = i_importData.AddressBookFileData,
                };

                // The device's job number is returned to the caller, who passes it to GetState to
                // follow the import.
                return ImportService.overwriteAddressOnly(param);
            }
        }

        /// <summary>
        /// append Address only
        /// </summary>
        /// <param name="i_importData">Import data</param>
        /// <returns>Import Job Number</returns>
        public ushort AppendAddressOnly(AbmData i_importData)
        {
            // Same preconditions as OverwriteAddressOnly.
            if (i_importData == null) throw new ArgumentNullException("i_importData");
            if (i_importData.AddressBookFileData == null) throw new ArgumentNullException("i_importData.AddressBookFileData");
            if (i_importData.AddressBookFileData.Length == 0) throw new ArgumentException("i_importData.AddressBookFileData is empty.");
            if (!i_importData.TargetDbType.HasValue) throw new ArgumentNullException("i_importData.TargetDbType");

            using (new System.ServiceModel.OperationContextScope(ImportService.InnerChannel))
            {
                string uuid = Guid.NewGuid().ToString();
                string requestHref = string.Format(CNTENTID_FORMAT, CNTENTID_ABMATCH, uuid);
                System.ServiceModel.OperationContext.Current.OutgoingMessageProperties["swa_encoder_soap_attachment"] =
                    i_importData.AddressBookFileData;

                System.ServiceModel.OperationContext.Current.OutgoingMessageProperties["swa_mime_part_content_id_key_name"] =
                    CNTENTID_ABMATCH;

                System.ServiceModel.OperationContext.Current.OutgoingMessageProperties["swa_mime_part_content_id_value_prefix"] =
                    uuid;

                // Unlike the overwrite request, this body carries only the file description and
                // its href; the file bytes are handed over only through the attachment property
                // set above.
                Proxy.Import.appendAddressOnly param = new Proxy.Import.appendAddressOnly()
                {
                    addressBookFile = new Proxy.Import.addressBookFile()
                    {
                        href = requestHref,
                        targetDatabase = i_importData.TargetDbType.Value,
                        targetDatabaseSpecified = true,
                        WCP = i_importData.Wcp,
                        WCPSpecified = true,
                    },
                };

                // Returns the job number that GetState accepts.
                return ImportService.appendAddressOnly(param);
            }
        }


        /// <summary>
        /// 指定したジョブの状態を取得します。
        /// </summary>
        /// <param name="i_jobNumber">ジョブ番号</param>
        /// <returns>ジョブの状態</returns>
        public StateType GetState(ushort i_jobNumber)
        {
            // Job state is read through the import proxy, which matches the job numbers returned
            // by the two import methods.
            using (new System.ServiceModel.OperationContextScope(ImportService.InnerChannel))
            {
                return ImportService.getState(i_jobNumber);
            }
        }



        /// <summary>
        /// Get Address Book file from device
        /// </summary>
        /// <param name="i_targetDbType">Export target</param>
        /// <param name="o_exportedData">Exported Address Book File Data</param>
        public void ExportAddressOnly(TargetDatabaseType i_targetDbType, out AbmData o_exportedData)
        {
            // An out parameter must be assigned on every path; it stays null until the response
            // has been mapped.
            o_exportedData = null;

            Proxy.Export.exportAddressOnlyResponse ret;
            // The scope closes as soon as the reply arrives, because mapping the response needs no
            // channel.
            using (new System.ServiceModel.OperationContextScope(ExportService.InnerChannel))
            {
                ret = ExportService.exportAddressOnly(i_targetDbType);
            }

            // TargetDbType is null when the reply's targetDatabaseSpecified flag is false; Wcp is
            // copied whether or not WCPSpecified is set.
            o_exportedData = new AbmData(){AddressBookFileData = ret.addressBookFileData,
                TargetDbType = ret.addressBookFile.targetDatabaseSpecified ? (TargetDatabaseType?)ret.addressBookFile.targetDatabase : null,
                Wcp = ret.addressBookFile.WCP};
        }


        /// <summary>
        /// Dispose method
        /// </summary>
        public void Dispose()
        {
            // The public Dispose always takes the disposing path.
            Dispose(true);
        }
        /// <summary>
        /// Dispose method
        /// </summary>
        /// <param name="disposing">disposing flag</param>
        protected virtual void Dispose(bool disposing)
        {
            // If Close throws, for example on a faulted channel, Abort shuts the channel down
            // without the graceful close; setting the field to null makes a repeated Dispose do
            // nothing.
            if (disposing && ImportService != null)
            {
                try
                {
                    ImportService.Close();
                }
                catch (Exception)
                {
                    ImportService.Abort();
                }
                ImportService = null;
            }

            // Handled separately after the import proxy, with the same Close-then-Abort rule.
            if (disposing && ExportService != null)
            {
                try
                {
                    ExportService.Close();
                }
                catch (Exception)
                {
                    ExportService.Abort();
                }
                ExportService = null;
            }
        }
    }
}
