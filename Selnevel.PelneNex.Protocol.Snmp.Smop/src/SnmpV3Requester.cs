/*
 * Carries out SNMP version 3 get and set requests against one address over UDP. GetTemplate,
 * GetTemplateAsync and SetTemplate add bindings to the caller's PDU, then call commandUsing (or
 * its async twin) up to Retries + 1 times until one returns a GetResponse. Each attempt runs
 * MakeCommonParameters, which discovers the engine ID once and keeps it in the preferences, then
 * synchronizes boots and time. MakeEncryptedMessage turns the PDU into wire form with those
 * values, sendUnicast sends it and parses the reply, and MakeDecryptMessage decodes that reply. A
 * null from discovery, synchronization or sending moves on to the next attempt, and a
 * TimeoutException ends the call once every attempt has failed.
 */
using System;
using System.Text;
using System.Threading.Tasks;

using Selnevel.PelneNex.Protocol.Snmp.Message;
using Selnevel.PelneNex.Protocol.Snmp.Message.Factory;
using Selnevel.PelneNex.Protocol.Snmp.Message.Pdu;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;
using Selnevel.PelneNex.Protocol.Snmp.Message.Security;
using static Selnevel.PelneNex.Protocol.Snmp.Message.Constants;
using Selnevel.PelneNex.Protocol.Snmp.Common.Converter;
using Selnevel.PelneNex.Protocol.Snmp.Communication;
using System.Net;
using System.Net.Sockets;

namespace Selnevel.PelneNex.Protocol.Snmp.Smop
{
    /// <summary>
    /// Sends version 3 user-based security requests: discover the engine, sync boots and time, then
    /// encrypt, send and decrypt.
    /// </summary>
    public class SnmpV3Requester : SnmpRequester
    {
        private readonly SnmpV3Parameters m_snmpParameters;
        /// <summary>
        /// Holds the discovered engine ID across calls, so a preferences object shared with other
        /// requesters also shares that ID.
        /// </summary>
        private readonly SnmpV3Preferences m_snmpPreferences;

        public SnmpV3Requester(SnmpV3Parameters i_params,
            SnmpV3Preferences i_prefs)
        {
            // With no preferences given, a fresh object starts with no engine ID, so the first
            // request of this instance runs discovery.
            m_snmpPreferences = i_prefs ?? new SnmpV3Preferences();
            // Stored without a null check; Retries and Timeout are read from it on every request,
            // so a null here fails at the first request.
            m_snmpParameters = i_params;
        }

        protected override GetResponse GetTemplate(IPAddress i_target,
            AbstractPdu i_request, uint[][] i_oids)
        {
            // Bindings are added once, before the loop, because every attempt sends this same PDU
            // object again.
            foreach (uint[] oid in i_oids)
                i_request.AddVarBind(new Null(oid));
            // Retries 3 gives 4 attempts; each attempt repeats synchronization before sending.
            for (int i = 0; i <= m_snmpParameters.Retries; i++)
            {
                // Passes the same parameters object on each attempt; what changes between attempts
                // is the synchronized engine state that commandUsing fetches anew.
                var responsePdu = commandUsing(i_target, i_request,
                    m_snmpParameters);
                if (responsePdu != null)
                    return responsePdu;
            }

            // Thrown when no attempt gave a usable reply, including failed discovery or
            // synchronization.
            throw new System.TimeoutException("Socket Timeout Error!!");
        }

        protected override async Task<GetResponse> GetTemplateAsync(IPAddress i_target,
            AbstractPdu i_request, uint[][] i_oids)
        {
            // Discovery, synchronization and message building stay synchronous here; only the send
            // and receive are awaited.
            foreach (uint[] oid in i_oids)
                i_request.AddVarBind(new Null(oid));
            for (int i = 0; i <= m_snmpParameters.Retries; i++)
            {
                var responsePdu = await commandUsingAsync(i_target, i_request,
                    m_snmpParameters);
                if (responsePdu != null)
                    return responsePdu;
            }

            throw new System.TimeoutException("Socket Timeout Error!!");
        }

        /// <summary>
        /// Null when synchronization fails or nothing comes back, so the caller retries.
        /// </summary>
        private GetResponse commandUsing(IPAddress i_target, AbstractPdu i_request,
            SnmpV3Parameters i_param)
        {
            // Called on every attempt, so boots and time are fresh for each message rather than
            // reused from an earlier attempt.
            SnmpV3UsmCommonParameters param = MakeCommonParameters(i_target, i_param);
            if (param == null)
                return null;

            SnmpV3CommunicationFormatMessage encryptedMsg =
                MakeEncryptedMessage(i_request, i_param, param);

            // Nothing is sent when synchronization fails, since the method has already returned
            // null above.
            ISnmpMessage receivedMsg = sendUnicast(i_target, encryptedMsg);

            if (receivedMsg != null)
                return MakeDecryptMessage(i_param, receivedMsg);

            return null;
        }

        private async Task<GetResponse> commandUsingAsync(IPAddress i_target, AbstractPdu i_request,
            SnmpV3Parameters i_param)
        {
            SnmpV3UsmCommonParameters param = MakeCommonParameters(i_target, i_param);
            if (param == null)
                return null;

            SnmpV3CommunicationFormatMessage encryptedMsg =
                MakeEncryptedMessage(i_request, i_param, param);

            ISnmpMessage receivedMsg = await sendUnicastAsync(i_target, encryptedMsg);

            if (receivedMsg != null)
                return MakeDecryptMessage(i_param, receivedMsg);

            return null;
        }

        /// <summary>
        /// A reply flagged NoAuthNoPriv is decoded with an empty privacy password instead of the
        /// configured one.
        /// </summary>
        private static GetResponse MakeDecryptMessage(SnmpV3Parameters i_param, ISnmpMessage receivedMsg)
        {
            // The reply's flags, not the configured level, decide below whether the privacy
            // password is used.
            SnmpV3CommunicationFormatMessage receivedMsg2 = receivedMsg as SnmpV3CommunicationFormatMessage;

            var privacyPassword = i_param.PrivacyPassword;
            if (receivedMsg2.MsgFlags == MsgFlags.NoAuthNoPriv)
                privacyPassword = string.Empty;

            // The model is built from the security parameters carried in the reply, while the hash
            // and privacy algorithms and both passwords come from the configuration; the result is
            // null when the decoded PDU is not a GetResponse.
            return
                new SnmpV3UserBasedSecurityModel(receivedMsg2.SecurityParameters,
                    (SnmpV3UserBasedSecurityModel.AuthenticationHashAlgorithm)i_param.ToHashAlgorithm(),
                    Encoding.UTF8.GetBytes(i_param.AuthenticationPassword),
                    (SnmpV3UserBasedSecurityModel.PrivacyAlgorithm)i_param.ToPrivacyAlgorithm(),
                    Encoding.UTF8.GetBytes(privacyPassword)).ConvertFormat(receivedMsg2).Pdu
                    as GetResponse;
        }

        /// <summary>
        /// Builds the plain message and converts it to the wire form using the synchronized engine
        /// ID, boots and time.
        /// </summary>
        private static SnmpV3CommunicationFormatMessage MakeEncryptedMessage(AbstractPdu i_request, SnmpV3Parameters i_param, SnmpV3UsmCommonParameters param)
        {
            // This model is built from the synchronized engine ID, boots and time, and its
            // SecurityParameters are placed into the message header below.
            SnmpV3UserBasedSecurityModel sec =
                new SnmpV3UserBasedSecurityModel(param.EngineId,
                    param.EngineBoots,
                    param.EngineTime,
                    Encoding.UTF8.GetBytes(i_param.UserName),
                    (SnmpV3UserBasedSecurityModel.AuthenticationHashAlgorithm)i_param.ToHashAlgorithm(),
                    Encoding.UTF8.GetBytes(i_param.AuthenticationPassword),
                    (SnmpV3UserBasedSecurityModel.PrivacyAlgorithm)i_param.ToPrivacyAlgorithm(),
                    Encoding.UTF8.GetBytes(i_param.PrivacyPassword));
            SnmpV3PlainFormatMessage requestMsg =
                new SnmpV3PlainFormatMessage((int)SnmpV3Usm.CreateMsgId(BitConverter.ToInt32(param.EngineId, 0)), 
                    484,
                    (MsgFlags)i_param.SecurityLV,
                    SecurityModel.UserbaseSecurityModel, 
                    sec.SecurityParameters,
                    param.EngineId, 
                    Encoding.UTF8.GetBytes(i_param.ContextName ?? string.Empty));
            requestMsg.RegisterPdu(i_request);
            // The same model that wrote SecurityParameters into the header performs the
            // conversion, so both use one set of engine values.
            return sec.ConvertFormat(requestMsg) as SnmpV3CommunicationFormatMessage;
        }

        /// <summary>
        /// Returns null when discovery or synchronization fails; on success param holds the engine
        /// values used for the message.
        /// </summary>
        private SnmpV3UsmCommonParameters MakeCommonParameters(IPAddress i_target, SnmpV3Parameters i_param)
        {
            // This value is replaced by the out result of each call below; when an engine ID is
            // already stored, discovery is skipped and only synchronization fills it.
            SnmpV3UsmCommonParameters param = new SnmpV3UsmCommonParameters();
            // Discovery runs only when no engine ID is stored; after that the stored ID is reused
            // for every request.
            if (m_snmpPreferences.EngineID == null)
            {
                if (!SnmpV3Usm.EngineIdDiscovery_Unicast(i_target, i_param.Timeout, 0, out param))
                    return null;
                // Stored as soon as discovery succeeds, even if synchronization then fails, so
                // later attempts skip discovery.
                m_snmpPreferences.EngineID = param.EngineId;
            }

            // A new instance is built on each attempt from the current user, algorithms, passwords
            // and context name.
            SnmpV3Usm snmp = new SnmpV3Usm(0, i_param.MsgFlag,
                Encoding.UTF8.GetBytes(i_param.UserName),
                i_param.ToHashAlgorithm(),
                Encoding.UTF8.GetBytes(i_param.AuthenticationPassword),
                i_param.ToPrivacyAlgorithm(),
                Encoding.UTF8.GetBytes(i_param.PrivacyPassword),
                Encoding.UTF8.GetBytes(i_param.ContextName ?? string.Empty));
            // Synchronization always uses the stored engine ID, and its out value overwrites what
            // discovery returned, so the boots and time used come from this step.
            if (!snmp.Synchronization_SetParam(i_target, m_snmpPreferences.EngineID,
                i_param.Timeout, 0, out param))
            {
                return null;
            }

            return param;
        }

        /// <summary>
        /// Same send as in the version 1 requester: port 161, and any failure or empty reply yields
        /// null.
        /// </summary>
        protected ISnmpMessage sendUnicast(IPAddress i_target,
            ISnmpMessage i_message)
        {
            ISnmpMessage received = null;
            try
            {
                // Timeout comes from the parameters; the exception handler below turns a timeout,
                // a socket error or a packet the factory cannot parse into null.
                byte[] receivedData = new Unicast().SendMessage(0, Snmp.Constants.SNMP_PORT, i_target,
                    i_message.ToByteArray(), m_snmpParameters.Timeout, 0);
                // An empty reply is treated the same as no reply.
                if (receivedData != null && receivedData.Length > 0)
                {
                    SnmpMessageFactory factory = new SnmpMessageFactory();
                    received = factory.Create(receivedData);
                }
            }
            catch (Exception)
            {

            }

            return received;
        }

        protected async Task<ISnmpMessage> sendUnicastAsync(IPAddress i_target,
            ISnmpMessage i_message)
        {
            ISnmpMessage received = null;
            try
            {
                // Same handling as sendUnicast, with the send and wait awaited instead of
                // blocking.
                byte[] receivedData = await new Unicast().SendMessageAsync(0, Snmp.Constants.SNMP_PORT, i_target,
                    i_message.ToByteArray(), m_snmpParameters.Timeout, 0);
                if (receivedData != null && receivedData.Length > 0)
                {
                    SnmpMessageFactory factory = new SnmpMessageFactory();
                    received = factory.Create(receivedData);
                }
            }
            catch (Exception)
            {

            }

            return received;
        }

        /// <summary>
        /// Same retry loop as GetTemplate, sending the set bindings.
        /// </summary>
        protected override GetResponse SetTemplate(IPAddress i_target,
            AbstractPdu io_request, uint[][] i_oids, int[] i_types, byte[][] i_data)
        {
            // Values, types and OIDs are added once, before the loop, for the same reason as in
            // GetTemplate.
            addVarBind(io_request, i_oids, i_types, i_data);

            for (int i = 0; i <= m_snmpParameters.Retries; i++)
            {
                var responsePdu = commandUsing(i_target, io_request,
                    m_snmpParameters);
                if (responsePdu != null)
                    return responsePdu;
            }

            // Reached after Retries + 1 attempts, for example four when Retries is 3, have each
            // returned null.
            throw new System.TimeoutException("Socket Timeout Error!!");
        }
    }
}
