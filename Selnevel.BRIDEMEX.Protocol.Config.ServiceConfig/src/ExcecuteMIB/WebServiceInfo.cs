/*
 * Reads and writes web-service entries on a device over SNMP. Get picks an IPv4 or IPv6 walk by
 * the target's address family, walks three table columns and builds one object per returned row.
 * Set turns each object's state into an integer set request on the matching state column, indexed
 * by LastOid. It then hands the batch to the SNMPv1 or SNMPv3 routine according to the runtime
 * type of the parameters. The v1 routine tries communities in turn, and the v3 routine first
 * discovers and synchronizes with the engine; on success each writes what worked back into the
 * preferences, and on failure each throws.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Selnevel.PelneNex.Protocol.Snmp;
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using NLog;

namespace Selnevel.BRIDEMEX.Protocol.Config.ServiceConfig.ExcecuteMIB
{
    /// <summary>
    /// WebServiceInfo
    /// </summary>
    internal class WebServiceInfo
    {
        /// <summary>
        /// Data used by NLog
        /// </summary>
        private static NLog.Logger s_logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// SNMP Path (IPv4)
        /// </summary>
        private static readonly string SNMP_CAN_WEBSERVICE_INFO_STATE_OID_V4 = "1.3.6.1.4.1.1602.1.3.3.1.20.3.1.2";
        /// <summary>
        /// SNMP Path (IPv6)
        /// </summary>
        private static readonly string SNMP_CAN_WEBSERVICE_INFO_STATE_OID_V6 = "1.3.6.1.4.1.1602.1.3.3.1.20.5.1.2";
        /// <summary>
        /// SNMPv3USM maximum message size
        /// </summary>
        private static readonly int SNMPV3_MAX_MESSAGE_SIZE = 65507;

        // SNMP json
        private const string SMOP_JSON_IPV4 = "{" +
            "\"Gets\":[" +
            "  ]," +
            "\"Walks\":[" +
            "  {" +
            "  \"Name\":\"WebServiceInfo\"," +
            "  \"Oids\":[" +
            "    {\"Name\":\"canWebServiceInfoState\",\"Oid\":\"1.3.6.1.4.1.1602.1.3.3.1.20.3.1.2\"}," +
            "    {\"Name\":\"canWebServiceInfoName\",\"Oid\":\"1.3.6.1.4.1.1602.1.3.3.1.20.3.1.3\"}," +
            "    {\"Name\":\"canWebServiceInfoLocation\",\"Oid\":\"1.3.6.1.4.1.1602.1.3.3.1.20.3.1.4\"}," +
            "  ]" +
            "}" +
            "]" +
            "}";

        /// <summary>
        /// Same walk as the IPv4 string, but the columns sit under .20.5.1 instead of .20.3.1; the
        /// walk name must stay "WebServiceInfo" because Get looks it up by that name.
        /// </summary>
        private const string SMOP_JSON_IPV6 = "{" +
            "\"Gets\":[" +
            "  ]," +
            "\"Walks\":[" +
            "  {" +
            "  \"Name\":\"WebServiceInfo\"," +
            "  \"Oids\":[" +
            "    {\"Name\":\"canWebServiceInfoState\",\"Oid\":\"1.3.6.1.4.1.1602.1.3.3.1.20.5.1.2\"}," +
            "    {\"Name\":\"canWebServiceInfoName\",\"Oid\":\"1.3.6.1.4.1.1602.1.3.3.1.20.5.1.3\"}," +
            "    {\"Name\":\"canWebServiceInfoLocation\",\"Oid\":\"1.3.6.1.4.1.1602.1.3.3.1.20.5.1.4\"}," +
            "  ]" +
            "}" +
            "]" +
            "}";

        /// <summary>
        /// Filled by Get from the row's first OID; Set appends it to the state column OID to
        /// address the row, so it must come from a prior Get against the same device and address
        /// family.
        /// </summary>
        [DataMember]
        [XmlElement("LastOid")]
        public uint LastOid { get; set; }
        
        /// <summary>
        /// Filled by Get but never read by Set, so changing it has no effect on what is written.
        /// </summary>
        [DataMember]
        [XmlElement("LastSecondOid")]
        public uint LastSecondOid { get; set; }
        
        /// <summary>
        /// The only value Set writes back, sent as an SNMP INTEGER.
        /// </summary>
        [DataMember]
        [XmlElement("canWebServiceInfoState")]
        public int CanWebServiceInfoState { get; set; }
        
        /// <summary>
        /// Read by Get; Set only puts it in the debug log and does not send it.
        /// </summary>
        [DataMember]
        [XmlElement("canWebServiceInfoName")]
        public string CanWebServiceInfoName { get; set; }
        
        /// <summary>
        /// Read by Get only; Set never sends it.
        /// </summary>
        [DataMember]
        [XmlElement("canWebServiceInfoLocation")]
        public string CanWebServiceInfoLocation { get; set; }
        
        /// <summary>
        /// Acquire web service settings
        /// </summary>
        /// <param name="i_targetIp"></param>
        /// <param name="i_snmpParams"></param>
        /// <param name="io_snmpPrefs"></param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Intentional catch-all handler. (BRIDEMEX log)")]
        public static List<WebServiceInfo> Get(IPAddress i_targetIp, SnmpParameters i_snmpParams, SnmpPreferences io_snmpPrefs)
        {
            // Starts empty so the caller gets an empty list, not null, when the walk is missing.
            List<WebServiceInfo> ret = new List<WebServiceInfo>();// Return value

            // Get Snmp
            var request = SmopRequest.Parse(AddressFamily.InterNetwork == i_targetIp.AddressFamily ? SMOP_JSON_IPV4 : SMOP_JSON_IPV6);
            // Preferences are passed through to the request, which may use or update them.
            var response = request.GetAllResponse(i_targetIp, i_snmpParams, io_snmpPrefs, null);
            // The name must match the walk name in the JSON strings.
            var responseWalk = response.GetWalk("WebServiceInfo");

            // A missing walk leaves the list empty.
            if (responseWalk != null)
            {
                // Each element of Walk is one table row whose entries are picked out by the column
                // names in the JSON; the row index is taken from the first entry, so each row
                // needs at least one entry, and the casts expect the state to come back as int and
                // the name and location as strings.
                ret = responseWalk.Walk.Aggregate(ret, (acc, oids) =>
                {
                    acc.Add(new WebServiceInfo()
                    {
                        LastOid = ResponseOid.GetLastOid(oids[0].Oid),
                        LastSecondOid = ResponseOid.GetLastSecondOid(oids[0].Oid),
                        CanWebServiceInfoState = (int)ResponseWalk.Find(oids, "canWebServiceInfoState").GetValue(),
                        CanWebServiceInfoName = (String)ResponseWalk.Find(oids, "canWebServiceInfoName").GetValue(),
                        CanWebServiceInfoLocation = (String)ResponseWalk.Find(oids, "canWebServiceInfoLocation").GetValue()
                    });
                    // The same list is returned at each step, so Aggregate only appends here.
                    return acc;
                });
            }

            return ret;
        }

        /// <summary>
        /// SNMP Set
        /// </summary>
        /// <param name="i_wsInfoList"></param>
        /// <param name="i_targetIp"></param>
        /// <param name="i_deviceId"></param>
        /// <param name="i_snmpParams"></param>
        /// <param name="io_snmpPrefs"></param>
        public static void Set(List<WebServiceInfo> i_wsInfoList, IPAddress i_targetIp, string i_deviceId, SnmpParameters i_snmpParams, SnmpPreferences io_snmpPrefs)
        {
            // Any target that is not IPv4 uses the IPv6 column, which matches the walk choice in
            // Get.
            string webServiceInfoStateOid = (i_targetIp.AddressFamily == AddressFamily.InterNetwork) ? SNMP_CAN_WEBSERVICE_INFO_STATE_OID_V4 : SNMP_CAN_WEBSERVICE_INFO_STATE_OID_V6;
            // All rows go into one batch, so they are sent together in a single set request.
            List<SnmpSetRequest> requestOidList = new List<SnmpSetRequest>();

            foreach (var i in i_wsInfoList)
            {
                // The OID text is split on dots and parsed to uint components; with LastOid 1 the
                // IPv4 target is 1.3.6.1.4.1.1602.1.3.3.1.20.3.1.2.1, and the value is
                // CanWebServiceInfoState.
                requestOidList.Add(new SnmpSetRequest((webServiceInfoStateOid + "." + i.LastOid).Split('.').Select(uint.Parse).ToArray(), SnmpSetRequest.VarBindType.INTEGER, i.CanWebServiceInfoState));

                // Log output
                s_logger.Debug($"[{i_deviceId}] RequestOidList Oid=[{webServiceInfoStateOid}] LastOid=[{i.LastOid}] " +
                    $"CanWebServiceInfoName=[{i.CanWebServiceInfoName}] CanWebServiceInfoState=[{i.CanWebServiceInfoState}]");
            }

            // Log output.
            s_logger.Debug($"[{i_deviceId}] SnmpV1=[{i_snmpParams is SnmpV1Parameters}]");

            {
                // SNMPv1 parameters are tested first; the preferences are cast to the matching v1
                // type.
                var snmpV1Params = i_snmpParams as SnmpV1Parameters;
                if (snmpV1Params != null)
                {
                    // V1 SNMP Set.
                    SetSnmpV1(i_targetIp, i_deviceId, requestOidList, snmpV1Params, io_snmpPrefs as SnmpV1Preferences);
                    // Returning here keeps the v3 path from also running.
                    return;
                }
            }

            // If the parameters are neither v1 nor v3, nothing is sent and no error is raised.
            var snmpV3Params = i_snmpParams as SnmpV3Parameters;
            if (snmpV3Params != null)
            {
                // V3 SNMP Set.
                SetSnmpV3(i_targetIp, i_deviceId, requestOidList, snmpV3Params, io_snmpPrefs as SnmpV3Preferences);
            }
        }

        /// <summary>
        /// SNMP Set (SNMP V1)
        /// </summary>
        /// <param name="i_targetIp"></param>
        /// <param name="i_deviceId"></param>
        /// <param name="i_requestOidList"></param>
        /// <param name="i_snmpV1Params"></param>
        /// <param name="io_snmpV1Prefs"></param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Intentional catch-all handler. (BRIDEMEX log)")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Pass the instance to Preferences a caller. Releases when read SnmpPreferences.")]
        static void SetSnmpV1(IPAddress i_targetIp, string i_deviceId, List<SnmpSetRequest> i_requestOidList, SnmpV1Parameters i_snmpV1Params, SnmpV1Preferences io_snmpV1Prefs)
        {
            // Keeps the outcome of the last community tried; after the loop it decides which
            // exception is thrown.
            bool result = false;
            SnmpGetResponse snmpResponse = null;

            // Loop for the number of try times of community name.
            foreach (string communityName in i_snmpV1Params.Communities)
            {
                // Create SnmpV1.
                SnmpV1 snmpV1 = new SnmpV1(Encoding.UTF8, communityName);

                // Each community gets its own SnmpV1 instance and its own timeout and retry
                // budget.
                s_logger.Debug($"[{i_deviceId}] CommunityName=[{communityName}]");

                // Set SNMP
                result = snmpV1.SetRequest_Unicast(i_targetIp, i_requestOidList, i_snmpV1Params.Timeout, i_snmpV1Params.Retries, out snmpResponse);

                // To communicate succeeded when, store small Community name which communicated in SnmpPreference, and the item.
                if (result && snmpResponse != null && snmpResponse.ErrorStatus == Constants.SnmpErrorStatus.NoError)
                {
                    // Success needs three things: the call returned true, a response arrived, and
                    // its error status is NoError.
                    s_logger.Debug($"[{i_deviceId}] CommunityName=[{communityName}] setResult=[{result}] ErrorStatus=[{snmpResponse.ErrorStatus}]");

                    // Stores the community that worked so the caller can reuse it from the
                    // preferences.
                    io_snmpV1Prefs.CommunityName = communityName;
                    // Stops at the first community that succeeds, so later communities are never
                    // tried.
                    return;
                }

                // A failed attempt is only logged; the loop moves on to the next community.
                s_logger.Warn($"[{i_deviceId}] CommunityName=[{communityName}] setResult=[{result}] " +
                    (snmpResponse == null ? "response is null." : $"ErrorStatus=[{snmpResponse.ErrorStatus}]"));
            }

            // Only the last attempt counts: if community A times out and community B answers with
            // an error status, result is true and a WebException is thrown. If Communities is
            // empty, result stays false and a TimeoutException is thrown without any request being
            // sent.
            if (!result)
            {
                // SetRequest_Unicast() timeout.
                throw new TimeoutException("SetRequest_Unicast() failed.");
            }

            // Throw an exception when error status is detected.
            throw new WebException("SetRequest_Unicast() failed.");
        }

        /// <summary>
        /// SNMP Set (SNMPv3)
        /// </summary>
        /// <param name="i_targetIp"></param>
        /// <param name="i_deviceId"></param>
        /// <param name="i_requestOidList"></param>
        /// <param name="i_snmpV3Params"></param>
        /// <param name="io_snmpV3Prefs"></param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Intentional catch-all handler. (BRIDEMEX log)")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Pass the instance to Preferences a caller. Releases when read SnmpPreferences.")]
        static void SetSnmpV3(IPAddress i_targetIp, string i_deviceId, List<SnmpSetRequest> i_requestOidList, SnmpV3Parameters i_snmpV3Params, SnmpV3Preferences io_snmpV3Prefs)
        {
            // Set only when engine discovery and synchronization both succeed; the send step needs
            // it.
            SnmpV3UsmCommonParameters usmSynchronizationParam;

            // Null means either engine discovery or synchronization failed.
            var snmpV3Usm = CreateSnmpV3Instance(i_targetIp, i_snmpV3Params, i_deviceId, out usmSynchronizationParam);
            // Both failure kinds are reported as a timeout.
            if (snmpV3Usm == null)
            {
                // USM instance creation failed.(ex. EngineID Discover failed.)
                throw new TimeoutException("CreateSnmpV3Instance() failed.");
            }

            // Send SNMP.
            bool result;
            // The v3 path makes exactly one attempt with the whole batch; there is no loop over
            // credentials.
            SnmpGetResponse snmpResponse;
            // The synchronized parameters from CreateSnmpV3Instance carry the engine data that
            // this request must use.
            result = snmpV3Usm.SetRequest_Unicast_CheckReportOID(i_targetIp, usmSynchronizationParam,
                                                                    i_requestOidList,
                                                                    i_snmpV3Params.Timeout, i_snmpV3Params.Retries, out snmpResponse);

            // OK when there is no response error status of setting.
            if (result && snmpResponse != null && snmpResponse.ErrorStatus == Constants.SnmpErrorStatus.NoError)
            {
                // Success test is the same as in the v1 path.
                s_logger.Debug($"[{i_deviceId}] setResult=[{result}] ErrorStatus=[{snmpResponse.ErrorStatus}]");

                // Stores the engine ID from the synchronized parameters for the caller to reuse.
                io_snmpV3Prefs.EngineID = usmSynchronizationParam.EngineId;
                return;
            }

            // A returned false, a null response or a non-NoError status all end up here.
            s_logger.Warn(snmpResponse == null ? $"[{i_deviceId}] setResult=[{result}] response is null." : $"[{i_deviceId}] setResult=[{result}] ErrorStatus=[{snmpResponse.ErrorStatus}]");

            // Throw an exception when error status is detected.
            throw new WebException("SetRequest_Unicast() failed.");
        }

        /// <summary>
        /// Create SnmpV3Usm instance (only set request)
        /// </summary>
        /// <param name="i_targetIp">communication IpAddress</param>
        /// <param name="i_snmpV3Params">SNMP common settings</param>
        /// <param name="i_deviceId">DeviceId for logging</param>
        /// <param name="o_synchronizeParam">Synchronized parameter (input to SetRequest_Unicast)</param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Intentional catch-all handler. (BRIDEMEX log)")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "NOT IMPLEMENTED")]
        static SnmpV3Usm CreateSnmpV3Instance(IPAddress i_targetIp, SnmpV3Parameters i_snmpV3Params, string i_deviceId,
                                                out SnmpV3UsmCommonParameters o_synchronizeParam)
        {
            // Stays null unless discovery and synchronization both succeed.
            SnmpV3Usm retSnmpV3Usm = null;

            // Assigned first so the out value is null on every failure path.
            o_synchronizeParam = null;

            // Discovery_EngineID
            SnmpV3UsmCommonParameters tmpUsmSynchronizeParam;
            // Discovery gives the engine ID needed by the synchronization step below.
            if (SnmpV3Usm.EngineIdDiscovery_Unicast(i_targetIp, i_snmpV3Params.Timeout, i_snmpV3Params.Retries, out tmpUsmSynchronizeParam))
            {
                // NOHASH is replaced by MD5 and NOPRIV by AES128 before the cast to the library
                // enums, so the constructor always gets a concrete algorithm; null user name,
                // passwords and context name become empty byte arrays.
                retSnmpV3Usm = new SnmpV3Usm(SNMPV3_MAX_MESSAGE_SIZE, 
                                                i_snmpV3Params.MsgFlag, Encoding.UTF8.GetBytes(i_snmpV3Params.UserName ?? string.Empty), 
                                                (Constants.AuthenticationHashAlgorithm) ((i_snmpV3Params.HashAlgorithmInfo == SnmpV3Parameters.AuthenticationHashAlgorithm.NOHASH) ? SnmpV3Parameters.AuthenticationHashAlgorithm.MD5 : i_snmpV3Params.HashAlgorithmInfo), 
                                                Encoding.UTF8.GetBytes(i_snmpV3Params.AuthenticationPassword ?? string.Empty),
                                                (Constants.PrivacyAlgorithm) ((i_snmpV3Params.PrivacyAlgorithmInfo == SnmpV3Parameters.PrivacyAlgorithm.NOPRIV) ? SnmpV3Parameters.PrivacyAlgorithm.AES128 : i_snmpV3Params.PrivacyAlgorithmInfo), 
                                                Encoding.UTF8.GetBytes(i_snmpV3Params.PrivacyPassword ?? string.Empty),
                                                Encoding.UTF8.GetBytes(i_snmpV3Params.ContextName ?? string.Empty));

                // Synchronize di
                s_logger.Debug($"[{i_deviceId}] EngineId=[{String.Join("-", tmpUsmSynchronizeParam.EngineId)}]");
                // Synchronization uses the discovered engine ID and writes the parameters the set
                // request needs into the out value.
                if (retSnmpV3Usm.Synchronization_SetParam(i_targetIp,
                                                            tmpUsmSynchronizeParam.EngineId,
                                                            i_snmpV3Params.Timeout,
                                                            i_snmpV3Params.Retries,
                                                            out o_synchronizeParam))
                {
                    // OK
                }
                else
                {
                    // Synchronize Failed
                    retSnmpV3Usm = null; //Try again to SNMP setting

                    // The instance is dropped so the caller sees null and throws.
                    s_logger.Warn($"[{i_deviceId}] Synchronization_SetParam() failed. : Set SnmpV3Usm to null.");
                }
            }
            else
            {
                // The instance is not created, so null is returned.
                s_logger.Warn($"[{i_deviceId}] EngineId discovery failed.");
            }
            // Non-null only after discovery and synchronization both succeeded.
            return retSnmpV3Usm;
        }
    }
}
