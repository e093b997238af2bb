/*
 * Two-member record pairing a one-byte object id with a support byte, each held as a
 * CpcaUnsignedByte and addressed by the names Id and Support. The base CpcaStructObjectSupport
 * reaches the support flags through CpcaSupport, so the bit meanings in the header apply to that
 * byte. A new instance starts with Support set to 1.
 */
using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Data;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.ColorManager.Cpca {
    ///
    /// 数据结构：
    /// [id][isSupport]
    /// support bit0:GetAttributeSupport
    ///         bit1:SetAttributeSupport
    ///         bit2:TestSetAttributeSupport
    ///         bit3:GetNewAttributeValueIncaseEmptyAttribute if bit0 is true
    ///
    /// C8: 1
    public class CpcaStructUnsignedByteSupport : CpcaStructObjectSupport {
        public const string OBJECT_ID = "Id";
        public const string SUPPORT = "Support";

        public byte Id {
            get { return ((CpcaUnsignedByte)this[OBJECT_ID]).Value; }
            set { ((CpcaUnsignedByte)this[OBJECT_ID]).Value = value; }
        }

        /// <summary>
        /// The cast holds because m_objects puts a CpcaUnsignedByte at the Support position.
        /// </summary>
        protected override CpcaUnsignedByte CpcaSupport {
            get { return (CpcaUnsignedByte)this[SUPPORT]; }
        }

        /// <summary>
        /// Support starts at 1, which has only bit0 set, so a new entry reports get support but not
        /// set or test-set support.
        /// </summary>
        private readonly CpcaObject[] m_objects = new CpcaObject[] { new CpcaUnsignedByte(), 
                                                                     new CpcaUnsignedByte((byte)1) };

        /// <summary>
        /// Static and shared by all instances; the order must match m_objects.
        /// </summary>
        private static readonly string[] m_names = new string[]{ OBJECT_ID, SUPPORT };

        protected override IList<string> Names {
            get { return m_names; }
        }

        protected override IList<CpcaObject> Objects {
            get { return m_objects; }
        }
    }
}
