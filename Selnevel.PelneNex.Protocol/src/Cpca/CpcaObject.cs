using System.Collections.Generic;

namespace Selnevel.PelneNex.Protocol.Cpca
{
    /// <summary>
    /// A CPCA value as it travels on the wire. Integers are big-endian; Decode returns the
    /// position just after the value.
    /// </summary>
    public abstract class CpcaObject
    {
        public abstract void Encode(List<byte> o_buffer);

        public abstract int Decode(byte[] i_buffer, int i_start);

        public byte[] ToBytes()
        {
            var buffer = new List<byte>();
            Encode(buffer);
            return buffer.ToArray();
        }

        internal static void PutUInt(List<byte> o_buffer, uint i_value, int i_size)
        {
            for (int shift = (i_size - 1) * 8; shift >= 0; shift -= 8)
            {
                o_buffer.Add((byte)(i_value >> shift));
            }
        }

        internal static uint GetUInt(byte[] i_buffer, int i_start, int i_size)
        {
            uint value = 0;
            for (int i = 0; i < i_size; i++)
            {
                value = (value << 8) | i_buffer[i_start + i];
            }
            return value;
        }
    }
}
