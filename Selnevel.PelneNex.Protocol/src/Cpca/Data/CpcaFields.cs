using System.Collections.Generic;
using System.Linq;

namespace Selnevel.PelneNex.Protocol.Cpca.Data
{
    /// <summary>
    /// Unnamed values laid out in order: the data of an operation.
    /// </summary>
    internal class CpcaFields : CpcaStructure
    {
        private readonly CpcaObject[] m_objects;
        private readonly string[] m_names;

        public CpcaFields(params CpcaObject[] i_objects)
        {
            m_objects = i_objects;
            m_names = i_objects.Select((o, i) => i.ToString()).ToArray();
        }

        protected override IList<string> Names { get { return m_names; } }

        protected override IList<CpcaObject> Objects { get { return m_objects; } }
    }
}
