using System;
using System.Collections.Generic;
using System.Net;
using Selnevel.PelneNex.Protocol.Cpca.Packet;

namespace Selnevel.PelneNex.Protocol.Cpca.Operation
{
    /// <summary>
    /// An operation whose answer may come in parts: a reply with status 29 asks the client to
    /// request the rest.
    /// </summary>
    public abstract class CpcaAbsOpContinuable : CpcaPacket
    {
        public const ushort STATUS_CONTINUE = 29;

        /// <summary>
        /// Sets this request up to ask for what comes after the given reply.
        /// </summary>
        protected abstract void ContinueFrom(CpcaAbsOpContinuable i_response);

        /// <summary>
        /// Sends this request over UDP, then the continuation requests, and returns every reply
        /// in order; throws TimeoutException when a reply is missing.
        /// </summary>
        public IList<CpcaAbsOpContinuable> GetUdpResponses(IDictionary<ushort, Type> i_operationMap, IPAddress i_address)
        {
            var responses = new List<CpcaAbsOpContinuable>();
            while (true)
            {
                var response = GetUdpResponse(i_operationMap, i_address) as CpcaAbsOpContinuable;
                if (response == null)
                {
                    throw new TimeoutException("No CPCA reply from " + i_address);
                }
                responses.Add(response);
                if (response.StatusCode != STATUS_CONTINUE)
                {
                    return responses;
                }
                ContinueFrom(response);
            }
        }
    }
}
