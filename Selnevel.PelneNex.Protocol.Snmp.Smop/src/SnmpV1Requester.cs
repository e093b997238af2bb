/*
 * Sends SNMP version-1 requests to one target over unicast and returns the GetResponse PDU from
 * the reply. Gets and sets follow one pattern: the varbinds are added once, the preferred
 * community is tried first, and then each configured community is tried in order over repeated
 * passes. A community that gets a reply is written back into the shared preferences object, so the
 * next call starts with it. Send and parse failures count as no reply, and a TimeoutException is
 * thrown only after every attempt comes back empty.
 */
using System;
using System.Text;
using System.Threading.Tasks;

using Selnevel.PelneNex.Protocol.Snmp.Message;
using Selnevel.PelneNex.Protocol.Snmp.Message.Factory;
using Selnevel.PelneNex.Protocol.Snmp.Message.Pdu;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;
using static Selnevel.PelneNex.Protocol.Snmp.Message.Constants;
using Selnevel.PelneNex.Protocol.Snmp.Common.Converter;
using Selnevel.PelneNex.Protocol.Snmp.Communication;
using System.Net;
using System.Net.Sockets;

namespace Selnevel.PelneNex.Protocol.Snmp.Smop
{
    public class SnmpV1Requester : SnmpRequester
    {
        /// <summary>
        /// The parameters supply the community list, Retries and Timeout; the preferences are kept
        /// by reference and change whenever a community succeeds.
        /// </summary>
        private readonly SnmpV1Parameters m_snmpParameters;
        private readonly SnmpV1Preferences m_snmpPreferences;

        public SnmpV1Requester(SnmpV1Parameters i_params,
            SnmpV1Preferences i_prefs)
        {
            // A null preferences argument is replaced by a fresh object, so CommunityName starts
            // null and the first call goes straight to the community list.
            m_snmpPreferences = i_prefs ?? new SnmpV1Preferences();
            m_snmpParameters = i_params;
        }

        protected override GetResponse GetTemplate(IPAddress i_target,
            AbstractPdu i_request, uint[][] i_oids)
        {
            // Each OID becomes a varbind with a Null value. They are added before any send, so
            // every attempt reuses the same PDU.
            foreach (uint[] oid in i_oids)
                i_request.AddVarBind(new Null(oid));

            // The remembered community gets one attempt outside the retry loop; if no reply comes,
            // the full list is tried, and it may contain the same name again.
            if (m_snmpPreferences.CommunityName != null)
            {
                var responsePdu = getUsing(i_target, i_request,
                    m_snmpPreferences.CommunityName);
                if (responsePdu != null)
                    return responsePdu;
            }

            // Makes Retries + 1 passes over the whole list: with Retries 3 and two communities,
            // that is 4 × 2 = 8 sends after the preferred attempt. An empty list with no preferred
            // name sends nothing and throws at once.
            for (int i = 0; i <= m_snmpParameters.Retries; i++)
            {
                foreach (string community in m_snmpParameters.CommunityNames)
                {
                    var pdu = getUsing(i_target, i_request, community);
                    if (pdu != null)
                    {
                        m_snmpPreferences.CommunityName = community;
                        return pdu;
                    }
                }
            }

            throw new System.TimeoutException("Socket Timeout Error!!");
        }

        /// <summary>
        /// Async form of GetTemplate, with the same attempt order and the same write-back of the
        /// winning community.
        /// </summary>
        protected override async Task<GetResponse> GetTemplateAsync(IPAddress i_target,
            AbstractPdu i_request, uint[][] i_oids)
        {
            foreach (uint[] oid in i_oids)
                i_request.AddVarBind(new Null(oid));

            if (m_snmpPreferences.CommunityName != null)
            {
                var responsePdu = await getUsingAsync(i_target, i_request,
                    m_snmpPreferences.CommunityName);
                if (responsePdu != null)
                    return responsePdu;
            }

            for (int i = 0; i <= m_snmpParameters.Retries; i++)
            {
                foreach (string community in m_snmpParameters.CommunityNames)
                {
                    var pdu = await getUsingAsync(i_target, i_request, community);
                    if (pdu != null)
                    {
                        m_snmpPreferences.CommunityName = community;
                        return pdu;
                    }
                }
            }

            throw new System.TimeoutException("Socket Timeout Error!!");
        }

        private GetResponse getUsing(IPAddress i_target, AbstractPdu i_request,
            string i_community)
        {
            SnmpV1Message message = new SnmpV1Message(i_community, Encoding.UTF8);
            message.RegisterPdu(i_request);

            ISnmpMessage received = sendUnicast(i_target, message);
            // A reply whose PDU is not a GetResponse yields null, so it counts as a failed
            // attempt, the same as no reply.
            return received != null ? received.Pdu as GetResponse : null;
        }

        private async Task<GetResponse> getUsingAsync(IPAddress i_target, AbstractPdu i_request,
            string i_community)
        {
            SnmpV1Message message = new SnmpV1Message(i_community, Encoding.UTF8);
            message.RegisterPdu(i_request);

            var received = await sendUnicastAsync(i_target, message);
            return received != null ? received.Pdu as GetResponse : null;
        }

        protected ISnmpMessage sendUnicast(IPAddress i_target,
            ISnmpMessage i_message)
        {
            ISnmpMessage received = null;
            try
            {
                // Timeout from the parameters applies to each single send, so the worst-case total
                // wait grows with the number of attempts.
                byte[] receivedData = new Unicast().SendMessage(0, Snmp.Constants.SNMP_PORT, i_target,
                    i_message.ToByteArray(), m_snmpParameters.Timeout, 0);
                // A null or empty reply leaves received null. Any exception from sending or from
                // the factory is caught below with the same result.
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
        /// Uses the same attempt order as GetTemplate, with no async form; addVarBind fills
        /// io_request once from the oid, type and data arrays before any send.
        /// </summary>
        protected override GetResponse SetTemplate(IPAddress i_target,
            AbstractPdu io_request, uint[][] i_oids, int[] i_types, byte[][] i_data)
        {
            addVarBind(io_request, i_oids, i_types, i_data);

            if (m_snmpPreferences.CommunityName != null)
            {
                var responsePdu = setUsing(i_target, io_request,
                    m_snmpPreferences.CommunityName);
                if (responsePdu != null)
                    return responsePdu;
            }

            for (int i = 0; i <= m_snmpParameters.Retries; i++)
            {
                foreach (string community in m_snmpParameters.CommunityNames)
                {
                    var pdu = setUsing(i_target, io_request, community);
                    if (pdu != null)
                    {
                        m_snmpPreferences.CommunityName = community;
                        return pdu;
                    }
                }
            }

            throw new System.TimeoutException("Socket Timeout Error!!");
        }

        /// <summary>
        /// Identical to getUsing: a set reply is also read as a GetResponse PDU.
        /// </summary>
        private GetResponse setUsing(IPAddress i_target, AbstractPdu i_request,
            string i_community)
        {
            SnmpV1Message message = new SnmpV1Message(i_community, Encoding.UTF8);
            message.RegisterPdu(i_request);

            ISnmpMessage received = sendUnicast(i_target, message);
            return received != null ? received.Pdu as GetResponse : null;
        }
    }
}
