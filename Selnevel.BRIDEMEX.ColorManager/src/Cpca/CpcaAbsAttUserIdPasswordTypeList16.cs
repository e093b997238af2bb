/*
 * Wraps a CpcaList16 of CpcaStructUserIdPasswordType records as an attribute value. Entries are
 * appended through Add and read or replaced by index, and Data hands out that same list object to
 * the protocol layer.
 */
using System;
using System.Collections.Generic;

using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Operation;
using Selnevel.PelneNex.Protocol.Cpca.Packet;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.BRIDEMEX.ColorManager.Cpca
{
    public abstract class CpcaAbsAttUserIdPasswordTypeList16 : CpcaAttribute
    {
        /// <summary>
        /// Created once per instance and never reassigned, so the object Data returns is the one
        /// that Add and the indexer change.
        /// </summary>
        readonly private CpcaList16 m_data = new CpcaList16( typeof( CpcaStructUserIdPasswordType ) );

        public void Add( CpcaStructUserIdPasswordType i_addData )
        {
            m_data.Add(i_addData);
        }

        /// <summary>
        /// Builds a fresh record and appends it through the other Add. For example, Add(7, 1234, 1)
        /// appends UserId 7, Password 1234, UserType 1.
        /// </summary>
        public void Add(UInt32 i_id, UInt32 i_password, Byte i_type)
        {
            CpcaStructUserIdPasswordType v_newData = new CpcaStructUserIdPasswordType();
            v_newData.UserId = i_id;
            v_newData.Password = i_password;
            v_newData.UserType = i_type;
            this.Add(v_newData);
        }

        // Value Accessor
        public override CpcaObject Data
        {
            get { return m_data; }
        }

        // Value List Accessor
        public int Count { get { return m_data.Count; } }

        public CpcaStructUserIdPasswordType this[int i_index]
        {
            get
            {
                // The 'as' cast yields null if the stored element is not a
                // CpcaStructUserIdPasswordType.
                return m_data[i_index] as CpcaStructUserIdPasswordType;
            }
            set
            {
                m_data[i_index] = value;
            }
        }
    }
}
