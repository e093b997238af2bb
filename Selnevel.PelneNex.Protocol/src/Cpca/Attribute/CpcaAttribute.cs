using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.PelneNex.Protocol.Cpca.Data;

namespace Selnevel.PelneNex.Protocol.Cpca.Attribute
{
    /// <summary>
    /// An attribute of a printer object: its ID and its value, encoded as the value alone.
    /// </summary>
    public abstract class CpcaAttribute : CpcaObject
    {
        public abstract ushort AttributeId { get; }

        public abstract CpcaObject Data { get; }

        public override void Encode(List<byte> o_buffer) { Data.Encode(o_buffer); }

        public override int Decode(byte[] i_buffer, int i_start) { return Data.Decode(i_buffer, i_start); }
    }

    /// <summary>
    /// Attribute holding a string with a one-byte count.
    /// </summary>
    public abstract class CpcaAbsAttString8 : CpcaAttribute
    {
        private readonly CpcaString8 m_data = new CpcaString8();

        public override CpcaObject Data { get { return m_data; } }

        public string Value
        {
            get { return m_data.Value; }
            set { m_data.Value = value; }
        }
    }

    /// <summary>
    /// Creates attributes from their IDs.
    /// </summary>
    public static class CpcaAttributeFactory
    {
        /// <summary>
        /// Pairs each ID with the type at the same position.
        /// </summary>
        public static IDictionary<ushort, Type> CreateAttributeFactoryDictionary(ushort[] i_ids, Type[] i_types)
        {
            return i_ids.Zip(i_types, (id, type) => new { id, type }).ToDictionary(p => p.id, p => p.type);
        }

        public static CpcaAttribute Create(IDictionary<ushort, Type> i_map, ushort i_id)
        {
            Type type;
            if (!i_map.TryGetValue(i_id, out type))
            {
                throw new NotSupportedException("CPCA attribute " + i_id + " is not mapped.");
            }
            return (CpcaAttribute)Activator.CreateInstance(type);
        }
    }

    /// <summary>
    /// IDs and codes of the protocol.
    /// </summary>
    public static class CpcaID
    {
        public const ushort Attr00178_ResourceCharacteristic = 178;
        public const ushort Attr00287_ResoruceGroupName = 287;
        public const ushort Attr12502_IccProfileName = 12502;
        public const ushort Attr12503_IccProfileManufacturerName = 12503;
        public const ushort Attr12504_IccProfileVersionNumber = 12504;
        public const ushort Attr12505_IccProfileClass = 12505;
        public const ushort Attr12506_IccProfileColorSpaceOfData = 12506;
        public const ushort Attr12507_IccProfileUse = 12507;
        public const ushort Attr12508_IccProfileInnerFileName = 12508;
        public const ushort Attr12511_IccProfileCopyright = 12511;

        public enum StatusCode : ushort
        {
            NULL = 0,
            OK = 1,
            READ_ONLY = 6,
        }

        public enum AuthenticationType : byte
        {
            USER_ID = 1,
            USER_NAME = 2,
            USER_NAME_GET_TOKEN = 3,
        }

        public enum PdlFileFormat : byte
        {
            PCL = 1,
            PostScript = 2,
        }
    }
}

namespace Selnevel.PelneNex.Protocol.Cpca.Attribute
{
    /// <summary>
    /// Attribute listing two-byte IDs with their support, with a two-byte count.
    /// </summary>
    public abstract class CpcaAbsAttUnsignedShortSupportList16 : CpcaAbsAttList16
    {
        protected CpcaAbsAttUnsignedShortSupportList16() : base(typeof(CpcaStructUnsignedShortSupport)) { }
    }

    /// <summary>
    /// Attribute listing one-byte IDs with their support, with a one-byte count.
    /// </summary>
    public abstract class CpcaAbsAttUnsignedByteSupportList8 : CpcaAbsAttList8
    {
        protected CpcaAbsAttUnsignedByteSupportList8() : base(typeof(CpcaStructUnsignedByteSupport)) { }
    }
}

namespace Selnevel.PelneNex.Protocol.Cpca.Attribute
{
    /// <summary>
    /// Attribute 169: the attributes a resource supports.
    /// </summary>
    public class CpcaAtt00169_ResourceAttributesSupported : CpcaAbsAttUnsignedShortSupportList16
    {
        public const ushort ID = 169;

        public override ushort AttributeId { get { return ID; } }
    }
}
