/*
 * Bundles an SmopResponse with an SnmpParameters instance so that one value can carry both. The
 * constructor stores its two arguments as given, with no copying or null checks, and both
 * properties stay settable afterwards.
 */
using System.Net.Sockets;

using Selnevel.PelneNex.Protocol.Snmp.Message;
using Selnevel.PelneNex.Protocol.Snmp.Message.Factory;
using Selnevel.PelneNex.Protocol.Snmp.Message.Pdu;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;
using Selnevel.PelneNex.Protocol.Snmp.Message.Security;
using static Selnevel.PelneNex.Protocol.Snmp.Message.Constants;
using Selnevel.PelneNex.Protocol.Snmp.Common.Converter;
using Selnevel.PelneNex.Protocol.Snmp.Communication;

namespace Selnevel.PelneNex.Protocol.Snmp.Smop
{
    public class ResponseWithParams
    {
        public SmopResponse Response { get; set; }
        public SnmpParameters Parameters { get; set; }

        public ResponseWithParams(SmopResponse response,
            SnmpParameters parameters)
        {
            Response = response;
            Parameters = parameters;
        }
    }
}
