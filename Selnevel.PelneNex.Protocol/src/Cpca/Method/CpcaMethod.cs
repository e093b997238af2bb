using System.Collections.Generic;

namespace Selnevel.PelneNex.Protocol.Cpca.Method
{
    /// <summary>
    /// A method of a printer object: its ID and its argument, encoded as the argument alone.
    /// </summary>
    public abstract class CpcaMethod : CpcaObject
    {
        public abstract ushort MethodId { get; }

        public abstract CpcaObject Data { get; }

        public override void Encode(List<byte> o_buffer) { Data.Encode(o_buffer); }

        public override int Decode(byte[] i_buffer, int i_start) { return Data.Decode(i_buffer, i_start); }
    }
}
