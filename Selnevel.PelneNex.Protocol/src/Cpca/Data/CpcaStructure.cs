using System.Collections.Generic;

namespace Selnevel.PelneNex.Protocol.Cpca.Data
{
    /// <summary>
    /// Named members laid out one after another in the order of Names; Objects holds the member
    /// at the same position.
    /// </summary>
    public abstract class CpcaStructure : CpcaObject
    {
        /// <summary>
        /// Called once the named member is decoded, before the members after it.
        /// </summary>
        public delegate void MemberDecodedHandler(CpcaStructure i_structure, CpcaObject i_member);

        protected abstract IList<string> Names { get; }

        protected abstract IList<CpcaObject> Objects { get; }

        protected virtual IDictionary<string, MemberDecodedHandler> DecodeHandlers { get { return null; } }

        public CpcaObject this[string i_name]
        {
            get { return Objects[Names.IndexOf(i_name)]; }
            set { Objects[Names.IndexOf(i_name)] = value; }
        }

        public override void Encode(List<byte> o_buffer)
        {
            foreach (CpcaObject member in Objects)
            {
                member.Encode(o_buffer);
            }
        }

        public override int Decode(byte[] i_buffer, int i_start)
        {
            IList<CpcaObject> objects = Objects;
            for (int i = 0; i < objects.Count; i++)
            {
                i_start = objects[i].Decode(i_buffer, i_start);
                MemberDecodedHandler handler;
                if (DecodeHandlers != null && DecodeHandlers.TryGetValue(Names[i], out handler))
                {
                    handler(this, objects[i]);
                }
            }
            return i_start;
        }
    }
}
