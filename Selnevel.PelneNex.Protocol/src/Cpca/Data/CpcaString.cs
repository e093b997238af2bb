using System.Collections.Generic;
using System.Text;

namespace Selnevel.PelneNex.Protocol.Cpca.Data
{
    /// <summary>
    /// Text preceded by its byte count; ASCII unless another encoding is given.
    /// </summary>
    public abstract class CpcaString : CpcaObject
    {
        private readonly Encoding m_encoding;

        protected CpcaString(Encoding i_encoding) { m_encoding = i_encoding; }

        public string Value { get; set; } = string.Empty;

        protected abstract int CountSize { get; }

        public override void Encode(List<byte> o_buffer)
        {
            byte[] bytes = m_encoding.GetBytes(Value ?? string.Empty);
            PutUInt(o_buffer, (uint)bytes.Length, CountSize);
            o_buffer.AddRange(bytes);
        }

        public override int Decode(byte[] i_buffer, int i_start)
        {
            int count = (int)GetUInt(i_buffer, i_start, CountSize);
            Value = m_encoding.GetString(i_buffer, i_start + CountSize, count);
            return i_start + CountSize + count;
        }
    }

    /// <summary>
    /// String with a one-byte count.
    /// </summary>
    public class CpcaString8 : CpcaString
    {
        public CpcaString8() : base(Encoding.ASCII) { }

        public CpcaString8(Encoding i_encoding) : base(i_encoding) { }

        protected override int CountSize { get { return 1; } }
    }

    /// <summary>
    /// String with a two-byte count.
    /// </summary>
    public class CpcaString16 : CpcaString
    {
        public CpcaString16() : base(Encoding.ASCII) { }

        public CpcaString16(Encoding i_encoding) : base(i_encoding) { }

        protected override int CountSize { get { return 2; } }
    }

    /// <summary>
    /// Text in exactly Length bytes, padded with zero bytes; the padding is dropped on decode.
    /// </summary>
    public class CpcaFixedLengthString : CpcaObject
    {
        public CpcaFixedLengthString(int i_length) { Length = i_length; }

        public int Length { get; private set; }

        public Encoding Encoder { get; set; } = Encoding.ASCII;

        public string Value { get; set; } = string.Empty;

        public override void Encode(List<byte> o_buffer)
        {
            byte[] bytes = new byte[Length];
            byte[] text = Encoder.GetBytes(Value ?? string.Empty);
            System.Array.Copy(text, bytes, System.Math.Min(text.Length, Length));
            o_buffer.AddRange(bytes);
        }

        public override int Decode(byte[] i_buffer, int i_start)
        {
            Value = Encoder.GetString(i_buffer, i_start, Length).TrimEnd('\0');
            return i_start + Length;
        }
    }
}
