/*
 * Defines a base attribute whose payload is a CpcaList16 of id/value pairs, each a
 * CpcaStructIdUlong. Data returns the list itself, so the protocol layer and the Count, indexer
 * and Add members all work on the same m_data instance, and ToDictionary copies the pairs into a
 * map keyed by counter id.
 */
using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Data;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Agent.CounterReader
{
    public abstract class CpcaAbsAttIdUlongList16 : CpcaAttribute
    {
        /// <summary>
        /// Created once per attribute and never replaced; it is built with element type
        /// CpcaStructIdUlong, which the indexer's cast relies on.
        /// </summary>
        private readonly CpcaList16 m_data = new CpcaList16(typeof(CpcaStructIdUlong));

        protected CpcaAbsAttIdUlongList16()
        {
        }

        public override CpcaObject Data
        {
            get
            {
                return m_data;
            }
        }

        public int Count
        {
            get
            {
                return m_data.Count;
            }
        }

        public CpcaStructIdUlong this[int i_index]
        {
            get
            {
                return (CpcaStructIdUlong)m_data[i_index];
            }
            set
            {
                m_data[i_index] = value;
            }
        }

        public void Add(CpcaStructIdUlong i_addData)
        {
            m_data.Add(i_addData);
        }

        /// <summary>
        /// Wraps a raw id and value in a new pair, so Add(5, 120) appends a pair with CounterId 5
        /// and CounterValue 120.
        /// </summary>
        public void Add(uint i_id, uint i_value)
        {
            CpcaStructIdUlong newData = new CpcaStructIdUlong();
            newData.CounterId = i_id;
            newData.CounterValue = i_value;
            m_data.Add(newData);
        }

        /// <summary>
        /// Walks the list in index order and returns an empty dictionary for an empty list;
        /// Dictionary.Add throws ArgumentException if two pairs share a CounterId.
        /// </summary>
        public IDictionary<uint, uint> ToDictionary()
        {
            Dictionary<uint, uint> dict = new Dictionary<uint, uint>();
            for (int i = 0; i < this.Count; i++)
            {
                dict.Add(this[i].CounterId, this[i].CounterValue);
            }
            return dict;
        }
    }
}
