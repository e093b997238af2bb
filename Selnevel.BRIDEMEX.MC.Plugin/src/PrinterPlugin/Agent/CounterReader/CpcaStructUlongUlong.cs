/*
 * Describes a CPCA structure made of two unsigned long fields. The base CpcaStructure takes the
 * field names from Names and the field objects from Objects. ULong1 and ULong2 look up their field
 * by name through the base indexer and cast it to CpcaUnsignedLong to read or write its Value.
 */
using System.Collections.Generic;
using Selnevel.PelneNex.Protocol.Cpca.Data;
using Selnevel.PelneNex.Protocol.Cpca;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Agent.CounterReader
{
    public class CpcaStructUlongUlong : CpcaStructure
    {
        public const string ULONG_1 = "Ulong1";

        public const string ULONG_2 = "Ulong2";

        /// <summary>
        /// An instance field, so every structure keeps its own two values; they are listed in the
        /// same order as m_names.
        /// </summary>
        private readonly CpcaObject[] m_objects = new CpcaObject[]
        {
            new CpcaUnsignedLong(),
            new CpcaUnsignedLong()
        };

        /// <summary>
        /// Static and shared by all instances because the names never change; these constants are
        /// also the keys the properties pass to the indexer.
        /// </summary>
        private static readonly string[] m_names = new string[]
        {
            ULONG_1,
            ULONG_2
        };

        /// <summary>
        /// The CPCA unsigned long is exposed as a 32-bit uint here, not as a C# ulong.
        /// </summary>
        public uint ULong1
        {
            get
            {
                return ((CpcaUnsignedLong)this[ULONG_1]).Value;
            }
            set
            {
                ((CpcaUnsignedLong)this[ULONG_1]).Value = value;
            }
        }

        public uint ULong2
        {
            get
            {
                return ((CpcaUnsignedLong)this[ULONG_2]).Value;
            }
            set
            {
                ((CpcaUnsignedLong)this[ULONG_2]).Value = value;
            }
        }

        protected override IList<string> Names
        {
            get
            {
                return m_names;
            }
        }

        protected override IList<CpcaObject> Objects
        {
            get
            {
                return m_objects;
            }
        }
    }
}
