/*
 * Sends SNMP get, get-next, walk and set requests to one device address through the SmopRequest
 * library, and builds the credential parameter sets those requests use. When it needs to,
 * Requester probes sysObjectID with every candidate parameter set and keeps the set that answered,
 * along with a vendor number taken from the returned OID. It then queues operations into one
 * pending request, which a GetResponse call sends and discards. SnmpParams turns stored credential
 * records or JSON into version 3 and version 1 parameter objects. PrivateMibSettings loads
 * per-vendor OID lists from task configuration, keyed by integer vendor numbers.
 */
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Selnevel.PelneNex.Protocol.Snmp.Smop;

namespace Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Snmp
{
    public class Requester
    {
        public IPAddress Target { get; set; }

        /// <summary>
        /// Candidates handed to the probe; this class never alters the collection.
        /// </summary>
        private readonly ICollection<SnmpParameters> m_snmpParams;

        /// <summary>
        /// Null until a probe succeeds; while it stays null, every GetSnmpParam call probes again.
        /// </summary>
        private SnmpParameters m_snmpParam = null;

        private static readonly RequestOid SysObjectID =
            new RequestOid("sysObjectID", "1.3.6.1.2.1.1.2.0");

        /// <summary>
        /// Pending request built by the Add methods; null means nothing is queued, and GetResponse
        /// resets it to null after every send.
        /// </summary>
        private SmopRequest m_request = null;
        /// <summary>
        /// Stays 0 until a probe succeeds, and is also 0 when the sysObjectID value does not parse.
        /// </summary>
        private int m_vendorId;
        private const string TableName = "table";

        public Requester(IPAddress target, ICollection<SnmpParameters> snmpParams)
        {
            Target = target;
            m_snmpParams = snmpParams;
        }

        /// <summary>
        /// Copies the array into a list so both constructors store a collection.
        /// </summary>
        public Requester(IPAddress target, params SnmpParameters[] snmpParams) :
            this(target, snmpParams.ToList()) { }

        /// <summary>
        /// Probes the target once with all candidate parameters and caches the parameters and
        /// vendor number the result reports; blocks the calling thread until the library task
        /// finishes.
        /// </summary>
        public SnmpParameters GetSnmpParam()
        {
            if (m_snmpParam == null)
            {
                try
                {
                    var request = new SmopRequest() { Gets = { SysObjectID } };
                    var task = request.GetAllResponseAsync(Target, m_snmpParams, null);
                    // Waiting on the task wraps failures in AggregateException, which is why the
                    // catch clauses test InnerException.
                    task.Wait();
                    var result = task.Result;
                    // If either part is missing, nothing is cached and the method returns null.
                    if (result.Parameters != null && result.Response != null)
                    {
                        m_snmpParam = result.Parameters;
                        m_vendorId = PickoutVendorID(result.Response);
                    }
                }
                catch (AggregateException e) when (e.InnerException is TimeoutException)
                {
                    // Only a timeout is escalated; any other aggregate failure is swallowed and
                    // the method returns null.
                    throw new DeviceCommunicationException(DeviceCommunicationException.REASON.Timeout);
                }
                catch (AggregateException)
                {
                }
            }
            return m_snmpParam;
        }

        /// <summary>
        /// Takes the component right after the fixed prefix, e.g. "1.3.6.1.4.1.11.2.3" splits into
        /// parts whose index 6 is "11", so the result is 11.
        /// </summary>
        private int PickoutVendorID(SmopResponse response)
        {
            var samp = response.GetOid(SysObjectID.Name)?.GetValueAsString();
            if (samp == null || !samp.StartsWith("1.3.6.1.4.1."))
                return 0;

            var spSampVal = samp.Split('.');
            // The prefix check guarantees at least seven parts, so index 6 exists; for exactly
            // "1.3.6.1.4.1." that part is empty and the result is 0.
            if (string.IsNullOrWhiteSpace(spSampVal[6]))
                return 0;

            int vendorId;
            if (!int.TryParse(spSampVal[6], out vendorId))
                return 0;

            return vendorId;
        }

        /// <summary>
        /// Runs the probe on first use, so a failed probe yields 0.
        /// </summary>
        public int GetVendorId()
        {
            if (m_snmpParam == null)
                GetSnmpParam();
            return m_vendorId;
        }

        /// <summary>
        /// Reuses the pending request, so several Add calls before one GetResponse are sent
        /// together.
        /// </summary>
        void CreateRequest()
        {
            if (m_request == null)
                m_request = new SmopRequest();
        }

        public void AddGets(params RequestOid[] oids)
        {
            CreateRequest();
            foreach (var oid in oids)
                m_request.Gets.Add(oid);
        }

        /// <summary>
        /// Each call adds a separate one-OID walk entry to Nexts under the given name.
        /// </summary>
        public void AddNext(string name, RequestOid oid)
        {
            CreateRequest();
            var next = new RequestWalk(name);
            next.Oids.Add(oid);
            m_request.Nexts.Add(next);
        }

        /// <summary>
        /// Gathers all OIDs into a single walk under one name; with no OIDs the walk is added
        /// empty.
        /// </summary>
        public void AddWalks(string name, params RequestOid[] oids)
        {
            CreateRequest();
            var walk = oids.Aggregate(new RequestWalk(name),
                          (acc, oid) => { acc.Oids.Add(oid); return acc; });
            m_request.Walks.Add(walk);
        }

        public void AddSets(params RequestOid[] oids)
        {
            CreateRequest();
            foreach (var oid in oids)
                m_request.Sets.Add(oid);
        }

        /// <summary>
        /// Shares the pending request, so anything queued earlier is sent in the same exchange;
        /// returns null when no response comes back.
        /// </summary>
        public ResponseWalk GetTable(params RequestOid[] oids)
        {
            AddWalks(TableName, oids);
            return GetResponse()?.GetWalk(TableName);
        }

        /// <summary>
        /// Returns null without contacting the device when nothing is queued.
        /// </summary>
        public SmopResponse GetResponse(IDictionary<string, string> map)
        {
            if (m_request == null)
                return null;
            try
            {
                // GetSnmpParam runs first and may probe; its DeviceCommunicationException is not
                // caught by the clauses below and propagates, though finally still runs.
                return m_request.GetAllResponseAsync(Target, GetSnmpParam(), map).Result;
            }
            catch (AggregateException e) when (e.InnerException is TimeoutException)
            {
                // The inner timeout is replaced by a new TimeoutException with no message, unlike
                // the probe's DeviceCommunicationException.
                throw new TimeoutException();
            }
            catch (AggregateException)
            {
                return null;
            }
            finally
            {
                // Clearing in finally keeps a failed or timed-out batch from being resent with the
                // next one.
                m_request = null;
            }
        }

        public SmopResponse GetResponse()
        {
            return GetResponse(null);
        }

        public SmopResponse GetResponse(string json, IDictionary<string, string> map)
        {
            // Replaces whatever was queued with the parsed request, so earlier Add calls are
            // discarded.
            m_request = SmopRequest.Parse(json);
            return GetResponse(map);
        }

        /// <summary>
        /// Queue-and-send helpers; each sends everything pending, not just these OIDs.
        /// </summary>
        public SmopResponse Gets(params RequestOid[] oids)
        {
            AddGets(oids);
            return GetResponse();
        }

        public SmopResponse Sets(params RequestOid[] oids)
        {
            AddSets(oids);
            return GetResponse();
        }

        public SmopResponse Next(string name, RequestOid oid)
        {
            AddNext(name, oid);
            return GetResponse();
        }

        /// <summary>
        /// Reads the OID first and writes only when a response came back, its status is not
        /// NoSuchName and it holds exactly one get; otherwise it returns null without writing. Both
        /// requests use the name "nkz".
        /// </summary>
        public SmopResponse SetOneIfExist(string oid, string type, Object val)
        {
            var responseExist = Gets(new RequestOid("nkz", oid));
            if (responseExist != null && responseExist.Status != SmopResponse.ErrorStatus.NoSuchName && responseExist.Gets.Count == 1)
            {
                return Sets(new RequestOid("nkz", oid, type, val));
            }
            return null;
        }
    }
    /// <summary>
    /// OID lists for one vendor; a property absent from the JSON stays null after Newtonsoft
    /// deserialization.
    /// </summary>
    public class PrivateMibSetting
    {
        public ICollection<RequestOid> SerialNumber { get; set; }
        public ICollection<RequestOid> ProductName { get; set; }
    }

    public class PrivateMibSettings
    {
        private static NLog.Logger s_logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Keyed by integer vendor numbers parsed from the configuration keys.
        /// </summary>
        private readonly Dictionary<int, PrivateMibSetting> m_privateMibs;

        public PrivateMibSettings()
        {
            m_privateMibs = new Dictionary<int, PrivateMibSetting>();
            try
            {
                // The configuration is double-encoded: the returned text deserializes to a string,
                // which is itself a JSON object mapping vendor keys to PrivateMibSetting JSON.
                var taskInfos = JsonConvert.DeserializeObject<string>(
                    RouterAPIFacade.GetTaskConfig(Guid.Empty, "PrinterDiscovery", "PrivateMibSettings"));
                foreach (var entry in JsonConvert.DeserializeObject<Dictionary<string, string>>(taskInfos))
                {
                    // int.Parse throws on a non-numeric key, and Add throws on a duplicate such as
                    // "7" and "07"; either is caught below, keeping only the entries added before
                    // it.
                    m_privateMibs.Add(int.Parse(entry.Key), JsonConvert.DeserializeObject<PrivateMibSetting>(entry.Value));
                }
            }
            catch (Exception e)
            {
                // Only the message is logged; the object stays usable with a partial or empty map.
                s_logger.Warn("failed to retrieve private mib settings: {0}", e.Message);
            }
            s_logger.Info(string.Format("loaded private mib settings count = {0}.", m_privateMibs.Count));
        }

        public PrivateMibSetting this[int vendorId]
        {
            get
            {
                // Returns null for an unknown vendor instead of throwing KeyNotFoundException.
                return m_privateMibs.Keys.Contains(vendorId) ? m_privateMibs[vendorId] : null;
            }
        }

        public int Count
        {
            get
            {
                return m_privateMibs?.Count ?? 0;
            }
        }
    }

    public static class SnmpParams
    {
        private static NLog.Logger s_logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Fetches stored read/write defaults for both versions; version 3 entries come first in
        /// the array.
        /// </summary>
        public static SnmpParameters[] GetDefaultSnmpParameters(int i_timeout, int i_retries)
        {
            s_logger.Info("Get device's SNMPv1/v3 default read/write credentials");
            ICollection<SnmpV3CredentialDto> v3 = RouterAPIFacade.GetDeviceDefaultCredential<SnmpV3CredentialDto>("snmpv3", DeviceAuthInfoDto.AccessPrivilege.ReadWrite);
            ICollection<SnmpV1CredentialDto> v1 = RouterAPIFacade.GetDeviceDefaultCredential<SnmpV1CredentialDto>("snmpv1", DeviceAuthInfoDto.AccessPrivilege.ReadWrite);
            return CreateSnmpParamsList(v3, v1, i_timeout, i_retries);
        }
        public static SnmpParameters[] GetDefaultSnmpV1Parameters(DeviceAuthInfoDto.AccessPrivilege priv, int i_timeout, int i_retries)
        {
            s_logger.Info(string.Format("Get device's SNMPv1 default {0} credentials", priv));
            ICollection<SnmpV1CredentialDto> v1 = RouterAPIFacade.GetDeviceDefaultCredential<SnmpV1CredentialDto>("snmpv1", priv);
            return CreateSnmpParamsList(null, v1, i_timeout, i_retries);
        }
        public static SnmpParameters[] GetDefaultSnmpV3Parameters(DeviceAuthInfoDto.AccessPrivilege priv, int i_timeout, int i_retries)
        {
            s_logger.Info(string.Format("Get device's SNMPv3 default {0} credentials", priv));
            ICollection<SnmpV3CredentialDto> v3 = RouterAPIFacade.GetDeviceDefaultCredential<SnmpV3CredentialDto>("snmpv3", priv);
            return CreateSnmpParamsList(v3, null, i_timeout, i_retries);
        }
        /// <summary>
        /// A null collection is skipped, so both null gives an empty array; version 3 entries
        /// always precede version 1.
        /// </summary>
        public static SnmpParameters[] CreateSnmpParamsList(ICollection<SnmpV3CredentialDto> i_v3s, ICollection<SnmpV1CredentialDto> i_v1s, int i_timeout, int i_retries)
        {
            var snmpList = new List<SnmpParameters>();
            if (i_v3s != null)
            {
                snmpList.AddRange(CreateSnmpV3ParamsList(i_v3s, i_timeout, i_retries));
            }
            if (i_v1s != null)
            {
                snmpList.AddRange(CreateSnmpV1ParamsList(i_v1s, i_timeout, i_retries));
            }
            return snmpList.ToArray();
        }

        private static ICollection<SnmpV3Parameters> CreateSnmpV3ParamsList(ICollection<SnmpV3CredentialDto> i_credentials, int i_timeout, int i_retries)
        {
            return i_credentials.Aggregate(new List<SnmpV3Parameters>(),
                                           (acc, cred) => { acc.Add(CreateSnmpParamsFromCredential(cred, i_timeout, i_retries)); return acc; });
        }
        private static ICollection<SnmpV1Parameters> CreateSnmpV1ParamsList(ICollection<SnmpV1CredentialDto> i_credentials, int i_timeout, int i_retries)
        {
            return i_credentials.Aggregate(new List<SnmpV1Parameters>(),
                                           (acc, cred) => { acc.Add(CreateSnmpParamsFromCredential(cred, i_timeout, i_retries)); return acc; });
        }

        internal static SnmpV3Parameters CreateSnmpParamsFromCredential(SnmpV3CredentialDto credential, int i_timeout, int i_retries)
        {
            // The timeout is multiplied by 1000, e.g. 5 becomes 5000; retries pass through
            // unchanged.
            SnmpV3Parameters param = new SnmpV3Parameters() { Timeout = i_timeout * 1000, Retries = i_retries };
            param.SetUserName(credential.Username);
            param.SetContextName(credential.Context);
            param.SetAuthenticationHashAlgorithm(credential.AuthProtocol);
            // A password is set only when the algorithm getter returns non-null after the setter
            // ran; the privacy pair follows the same rule.
            if (param.GetAuthenticationHashAlgorithmString() != null)
                param.SetAuthenticalPassword(credential.AuthPassword);
            param.SetPrivacyAlgorithm(credential.PrivProtocol);
            if (param.GetPrivacyAlgorithmString() != null)
                param.SetPrivacyPassword(credential.PrivPassword);
            return param;
        }
        internal static SnmpV1Parameters CreateSnmpParamsFromCredential(SnmpV1CredentialDto credential, int i_timeout, int i_retries)
        {
            SnmpV1Parameters param = new SnmpV1Parameters() { Timeout = i_timeout * 1000, Retries = i_retries };
            // The whole Community value goes to the parameter object in one call.
            param.AddCommunityNames(credential.Community);
            return param;
        }

        /// <summary>
        /// Builds at most one parameter set per version from raw JSON; blank or whitespace strings
        /// are skipped, so both blank gives an empty list. Unlike CreateSnmpParamsFromCredential,
        /// both passwords are set whatever the algorithms are.
        /// </summary>
        public static ICollection<SnmpParameters> CreateSnmpParameters(string v3cred, string v1cred, int i_timeout, int i_retries)
        {
            var parameters = new List<SnmpParameters>();
            if (!string.IsNullOrWhiteSpace(v3cred))
            {
                var credential = JsonConvert.DeserializeObject<SnmpV3CredentialDto>(v3cred);
                var param = new SnmpV3Parameters() { Timeout = i_timeout * 1000, Retries = i_retries };
                param.SetUserName(credential.Username);
                param.SetContextName(credential.Context);
                param.SetAuthenticationHashAlgorithm(credential.AuthProtocol);
                param.SetAuthenticalPassword(credential.AuthPassword);
                param.SetPrivacyAlgorithm(credential.PrivProtocol);
                param.SetPrivacyPassword(credential.PrivPassword);
                parameters.Add(param);
            }
            if (!string.IsNullOrWhiteSpace(v1cred))
            {
                var credential = JsonConvert.DeserializeObject<SnmpV1CredentialDto>(v1cred);
                var param = new SnmpV1Parameters() { Timeout = i_timeout * 1000, Retries = i_retries };
                param.AddCommunityNames(credential.Community);
                parameters.Add(param);
            }
            return parameters;
        }

        /// <summary>
        /// Protocol must equal "snmpv1" or "snmpv3" exactly, and AuthData is deserialized as that
        /// credential type; any other protocol returns null.
        /// </summary>
        public static SnmpParameters CreateSnmpParameters(DeviceAuthInfoDto credentialDto, int i_timeout, int i_retries)
        {
            switch (credentialDto.Protocol)
            {
                case "snmpv1":
                    return CreateSnmpParamsFromCredential(JsonConvert.DeserializeObject<SnmpV1CredentialDto>(credentialDto.AuthData), i_timeout, i_retries);

                case "snmpv3":
                    return CreateSnmpParamsFromCredential(JsonConvert.DeserializeObject<SnmpV3CredentialDto>(credentialDto.AuthData), i_timeout, i_retries);
                default:
                    return null;
            }
        }
    }
}
