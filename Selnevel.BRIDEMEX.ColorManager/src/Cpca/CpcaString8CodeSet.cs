using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Data;
using System;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.ColorManager.Cpca {
    /// <summary>
    /// CPCA数据规范(7.4.3) Id:Z2
    /// attribute1[Id=Z2]: C2
    /// attribute2: C7 
    /// </summary>
    public class CpcaString8CodeSet:CpcaStructStringCodeSet{

        /// <summary>
        /// C2 Code
        /// C7 String
        /// </summary>
        private readonly CpcaObject[] m_objects = new CpcaObject[] { new CpcaUnsignedShort(),
                    new CpcaString8() };

        /// <summary>
        /// The order must follow the base Names, with Code as an unsigned short and then the
        /// string. The base Objects throws, so this override is required.
        /// </summary>
        protected override IList<CpcaObject> Objects {
            get { return m_objects; }
        }
    }

    /// <summary>
    /// CPCA数据规范(7.4.3) Id:Z3
    /// attribute1[Id=Z3]: C2
    /// attribute2: C8
    /// </summary>
    public class CpcaString16CodeSet:CpcaStructStringCodeSet {
        /// <summary>
        /// C2 Code
        /// C8 String
        /// </summary>
        private readonly CpcaObject[] m_objects = new CpcaObject[] { new CpcaUnsignedShort(),
                    new CpcaString16() };

        /// <summary>
        /// The layout matches CpcaString8CodeSet, except that the string member is a CpcaString16.
        /// </summary>
        protected override IList<CpcaObject> Objects {
            get { return m_objects; }
        }
    }
}
