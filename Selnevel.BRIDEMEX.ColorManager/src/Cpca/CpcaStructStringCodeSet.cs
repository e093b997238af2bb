/*
 * Shared base for the Code-plus-string structures. It names the members Code and String and leaves
 * the actual member objects to subclasses, throwing from Objects. Code is exposed as the first
 * member's unsigned short value. A static handler table registers codeSetDecodeHandler under Code,
 * so the base structure can run it once that member has been decoded.
 */
using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Data;
using System;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.ColorManager.Cpca {
    /// <summary>
    /// CPCA数据规范(7.4.3) Id:Z2
    /// attribute1[Id=Z2]: C2
    /// attribute2: C7 
    /// CPCA数据规范(7.4.3) Id:Z3
    /// attribute1[Id=Z3]: C2
    /// attribute2: C8
    /// </summary>
    public partial class CpcaStructStringCodeSet:CpcaStructure {
        /// <summary>
        /// Protected, so only subclasses that provide a real Objects list can be created.
        /// </summary>
        protected CpcaStructStringCodeSet() {}
        public ushort Code {
            // The cast holds only while subclasses put a CpcaUnsignedShort at the Code position.
            get { return ((CpcaUnsignedShort)this[CODE]).Value; }
            set { ((CpcaUnsignedShort)this[CODE]).Value = value; }
        }

        public const string CODE = "Code";
        public const string STRING = "String";
        private static readonly string[] m_names = new String[] { CODE,STRING };
        protected override IList<string> Names {
            get { return m_names; }
        }
        protected override IList<CpcaObject> Objects
        {
            // Throws so that a subclass must override; this base never supplies members itself.
            get { throw new InvalidOperationException(); }
        }
        /// <summary>
        /// Called once by the static initializer of m_handlers; the resulting table is shared by
        /// every instance and subclass.
        /// </summary>
        private static Dictionary<string,MemberDecodedHandler> InitHandlers()
        {
            return new Dictionary<string, MemberDecodedHandler> { { CODE ,codeSetDecodeHandler} };
        }
        private static Dictionary<string,MemberDecodedHandler> m_handlers = InitHandlers();
        protected override IDictionary<string, MemberDecodedHandler> DecodeHandlers {
            get { return m_handlers; }
        }
    }
}
