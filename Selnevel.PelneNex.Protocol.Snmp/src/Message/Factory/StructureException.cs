/*
 * Thrown by the factories when decoded TLV nodes have an unexpected type.
 */
using System;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Factory
{
    [Serializable]
    public class StructureException : Exception
    {
        public StructureException()
        {
        }
    }
}
