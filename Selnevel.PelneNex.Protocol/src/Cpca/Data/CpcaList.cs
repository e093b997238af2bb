using System;
using System.Collections.Generic;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;

namespace Selnevel.PelneNex.Protocol.Cpca.Data
{
    /// <summary>
    /// Elements of one type preceded by their count; decoding creates new elements of that type.
    /// </summary>
    public abstract class CpcaValiableLengthList : CpcaObject
    {
        private readonly Type m_type;
        private readonly List<CpcaObject> m_items = new List<CpcaObject>();

        protected CpcaValiableLengthList(Type i_type) { m_type = i_type; }

        protected abstract int CountSize { get; }

        public int Count { get { return m_items.Count; } }

        public CpcaObject this[int i_index]
        {
            get { return m_items[i_index]; }
            set { m_items[i_index] = value; }
        }

        public void Add(CpcaObject i_item) { m_items.Add(i_item); }

        public override void Encode(List<byte> o_buffer)
        {
            PutUInt(o_buffer, (uint)m_items.Count, CountSize);
            m_items.ForEach(item => item.Encode(o_buffer));
        }

        public override int Decode(byte[] i_buffer, int i_start)
        {
            int count = (int)GetUInt(i_buffer, i_start, CountSize);
            i_start += CountSize;
            m_items.Clear();
            for (int i = 0; i < count; i++)
            {
                var item = (CpcaObject)Activator.CreateInstance(m_type);
                i_start = item.Decode(i_buffer, i_start);
                m_items.Add(item);
            }
            return i_start;
        }
    }

    /// <summary>
    /// List with a one-byte count.
    /// </summary>
    public class CpcaList8 : CpcaValiableLengthList
    {
        public CpcaList8(Type i_type) : base(i_type) { }

        protected override int CountSize { get { return 1; } }
    }

    /// <summary>
    /// List with a two-byte count.
    /// </summary>
    public class CpcaList16 : CpcaValiableLengthList
    {
        public CpcaList16(Type i_type) : base(i_type) { }

        protected override int CountSize { get { return 2; } }
    }

    /// <summary>
    /// A set number of elements of one type, without a count on the wire.
    /// </summary>
    public class CpcaFixedLengthList : CpcaObject
    {
        private readonly CpcaObject[] m_items;

        public CpcaFixedLengthList(Type i_type, int i_length)
        {
            m_items = new CpcaObject[i_length];
            for (int i = 0; i < i_length; i++)
            {
                m_items[i] = (CpcaObject)Activator.CreateInstance(i_type);
            }
        }

        public int Count { get { return m_items.Length; } }

        public CpcaObject this[int i_index]
        {
            get { return m_items[i_index]; }
            set { m_items[i_index] = value; }
        }

        public override void Encode(List<byte> o_buffer)
        {
            Array.ForEach(m_items, item => item.Encode(o_buffer));
        }

        public override int Decode(byte[] i_buffer, int i_start)
        {
            Array.ForEach(m_items, item => i_start = item.Decode(i_buffer, i_start));
            return i_start;
        }
    }

    /// <summary>
    /// Attribute whose value is a list; the subclasses choose the width of the count.
    /// </summary>
    public abstract class CpcaAbsAttValiableLengthList : CpcaAttribute
    {
        private readonly CpcaValiableLengthList m_data;

        protected CpcaAbsAttValiableLengthList(CpcaValiableLengthList i_data) { m_data = i_data; }

        public override CpcaObject Data { get { return m_data; } }

        public int Count { get { return m_data.Count; } }

        public CpcaObject this[int i_index]
        {
            get { return m_data[i_index]; }
            set { m_data[i_index] = value; }
        }

        public void Add(CpcaObject i_item) { m_data.Add(i_item); }
    }

    public abstract class CpcaAbsAttList8 : CpcaAbsAttValiableLengthList
    {
        protected CpcaAbsAttList8(Type i_type) : base(new CpcaList8(i_type)) { }
    }

    public abstract class CpcaAbsAttList16 : CpcaAbsAttValiableLengthList
    {
        protected CpcaAbsAttList16(Type i_type) : base(new CpcaList16(i_type)) { }
    }
}
