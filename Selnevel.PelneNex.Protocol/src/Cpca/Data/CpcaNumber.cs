using System.Collections.Generic;

namespace Selnevel.PelneNex.Protocol.Cpca.Data
{
    /// <summary>
    /// One-byte signed integer.
    /// </summary>
    public class CpcaByte : CpcaObject
    {
        public sbyte Value { get; set; }

        public override void Encode(List<byte> o_buffer) { PutUInt(o_buffer, (byte)Value, 1); }

        public override int Decode(byte[] i_buffer, int i_start)
        {
            Value = (sbyte)i_buffer[i_start];
            return i_start + 1;
        }
    }

    /// <summary>
    /// One-byte unsigned integer; as a truth value 1 is true and 2 is false.
    /// </summary>
    public class CpcaUnsignedByte : CpcaObject
    {
        public const byte TRUE = 1;
        public const byte FALSE = 2;

        public CpcaUnsignedByte() { }

        public CpcaUnsignedByte(byte i_value) { Value = i_value; }

        public byte Value { get; set; }

        public bool IsTrue
        {
            get { return Value == TRUE; }
            set { Value = value ? TRUE : FALSE; }
        }

        public override void Encode(List<byte> o_buffer) { PutUInt(o_buffer, Value, 1); }

        public override int Decode(byte[] i_buffer, int i_start)
        {
            Value = i_buffer[i_start];
            return i_start + 1;
        }
    }

    /// <summary>
    /// Two-byte signed integer.
    /// </summary>
    public class CpcaShort : CpcaObject
    {
        public short Value { get; set; }

        public override void Encode(List<byte> o_buffer) { PutUInt(o_buffer, (ushort)Value, 2); }

        public override int Decode(byte[] i_buffer, int i_start)
        {
            Value = (short)GetUInt(i_buffer, i_start, 2);
            return i_start + 2;
        }
    }

    /// <summary>
    /// Two-byte unsigned integer.
    /// </summary>
    public class CpcaUnsignedShort : CpcaObject
    {
        public CpcaUnsignedShort() { }

        public CpcaUnsignedShort(ushort i_value) { Value = i_value; }

        public ushort Value { get; set; }

        public override void Encode(List<byte> o_buffer) { PutUInt(o_buffer, Value, 2); }

        public override int Decode(byte[] i_buffer, int i_start)
        {
            Value = (ushort)GetUInt(i_buffer, i_start, 2);
            return i_start + 2;
        }
    }

    /// <summary>
    /// Four-byte signed integer.
    /// </summary>
    public class CpcaLong : CpcaObject
    {
        public CpcaLong() { }

        public CpcaLong(int i_value) { Value = i_value; }

        public int Value { get; set; }

        public override void Encode(List<byte> o_buffer) { PutUInt(o_buffer, (uint)Value, 4); }

        public override int Decode(byte[] i_buffer, int i_start)
        {
            Value = (int)GetUInt(i_buffer, i_start, 4);
            return i_start + 4;
        }
    }

    /// <summary>
    /// Four-byte unsigned integer.
    /// </summary>
    public class CpcaUnsignedLong : CpcaObject
    {
        public uint Value { get; set; }

        public override void Encode(List<byte> o_buffer) { PutUInt(o_buffer, Value, 4); }

        public override int Decode(byte[] i_buffer, int i_start)
        {
            Value = GetUInt(i_buffer, i_start, 4);
            return i_start + 4;
        }
    }

    /// <summary>
    /// Raw bytes of the fixed length given at construction.
    /// </summary>
    public class CpcaAny : CpcaObject
    {
        public CpcaAny(byte[] i_value) { Value = i_value; }

        public byte[] Value { get; set; }

        public int Length { get { return Value.Length; } }

        public byte this[int i_index]
        {
            get { return Value[i_index]; }
            set { Value[i_index] = value; }
        }

        public override void Encode(List<byte> o_buffer) { o_buffer.AddRange(Value); }

        public override int Decode(byte[] i_buffer, int i_start)
        {
            System.Array.Copy(i_buffer, i_start, Value, 0, Value.Length);
            return i_start + Value.Length;
        }
    }

    /// <summary>
    /// Raw bytes preceded by their count.
    /// </summary>
    public abstract class CpcaField : CpcaObject
    {
        public byte[] Value { get; set; } = new byte[0];

        protected abstract int CountSize { get; }

        public override void Encode(List<byte> o_buffer)
        {
            PutUInt(o_buffer, (uint)Value.Length, CountSize);
            o_buffer.AddRange(Value);
        }

        public override int Decode(byte[] i_buffer, int i_start)
        {
            int count = (int)GetUInt(i_buffer, i_start, CountSize);
            i_start += CountSize;
            Value = new byte[count];
            System.Array.Copy(i_buffer, i_start, Value, 0, count);
            return i_start + count;
        }
    }

    /// <summary>
    /// Raw bytes with a one-byte count.
    /// </summary>
    public class CpcaField8 : CpcaField
    {
        protected override int CountSize { get { return 1; } }
    }
}
