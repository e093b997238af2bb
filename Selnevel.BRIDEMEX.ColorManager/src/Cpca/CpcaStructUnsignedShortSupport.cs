/*
 * Same layout as the byte-id support record, but the id is a two-byte CpcaUnsignedShort while the
 * support flags stay a single CpcaUnsignedByte. Both members are addressed by name through the
 * base indexer, and the base CpcaStructObjectSupport reads the flags through CpcaSupport. A new
 * instance starts with Support set to 1.
 */
using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Data;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.ColorManager.Cpca {
    /// <summary>
    /// 数据结构：
    /// [id(C2)][support(C8)]
    /// </summary>
    public class CpcaStructUnsignedShortSupport:CpcaStructObjectSupport {
        public const string OBJECT_ID = "Id";
        public const string SUPPORT = "Support";

        public ushort Id {
            // The cast holds because m_objects puts a CpcaUnsignedShort at the Id position.
            get { return ((CpcaUnsignedShort)this[OBJECT_ID]).Value; }
            set { ((CpcaUnsignedShort)this[OBJECT_ID]).Value = value; }
        }

        protected override CpcaUnsignedByte CpcaSupport {
            get { return (CpcaUnsignedByte)this[SUPPORT]; }
        }

        /// <summary>
        /// Support starts at 1, the same default as in the byte-id record.
        /// </summary>
        private readonly CpcaObject[] m_objects = new CpcaObject[] {new CpcaUnsignedShort(),
                                                                    new CpcaUnsignedByte((byte)1)};

        /// <summary>
        /// Static and shared by all instances; the order must match m_objects.
        /// </summary>
        private static readonly string[] m_names = new string[] { OBJECT_ID, SUPPORT };

        protected override IList<string> Names {
            get { return m_names; }
        }

        protected override IList<CpcaObject> Objects
        {
            get { return m_objects; }
        }
    }
}
