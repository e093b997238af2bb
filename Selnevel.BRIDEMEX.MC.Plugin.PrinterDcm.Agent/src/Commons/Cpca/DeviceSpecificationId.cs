/*
 * Models a device specification identifier attribute numbered 1082, whose payload is a structure
 * of a UUID spec ID and a 16-bit version. The abstract attribute class owns one payload structure,
 * returns it as Data and forwards SpecID and Version to it. The concrete class adds the attribute
 * number and splits the version into two bytes. The UUID structure holds a 32-bit field, two
 * 16-bit fields and one 8-byte field. Like the other structures, it reaches them through name
 * strings passed to the base indexer.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.Commons.Cpca
{
    public class CpcaAtt01082_DeviceSpecificationId : CpcaAbsAttDeviceSpecificationId
    {
        public const ushort ID = 1082;

        public override ushort AttributeId
        {
            get
            {
                return 1082;
            }
        }

        /// <summary>
        /// BitConverter returns the two bytes in host order, so on a little-endian host index 1 is
        /// the high byte: Version 0x0102 gives major 1 and minor 2.
        /// </summary>
        public byte MajorVersion => System.BitConverter.GetBytes(base.Version)[1];

        public byte MinorVersion => System.BitConverter.GetBytes(base.Version)[0];
    }
}
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.Commons.Cpca
{
    using Selnevel.PelneNex.Protocol.Cpca;
    using Selnevel.PelneNex.Protocol.Cpca.Attribute;
    using Selnevel.PelneNex.Protocol.Cpca.Data;
    using System.Collections.Generic;
    public abstract class CpcaAbsAttDeviceSpecificationId : CpcaAttribute
    {
        /// <summary>
        /// Created once per attribute and never replaced, so Data, SpecID and Version all read and
        /// write the same structure.
        /// </summary>
        private readonly CpcaStructDeviceSpecificationId m_data = new CpcaStructDeviceSpecificationId();

        public override CpcaObject Data => m_data;

        public CpcaStructUuid SpecID
        {
            get
            {
                return m_data.SpecID;
            }
            set
            {
                m_data.SpecID = value;
            }
        }

        public ushort Version
        {
            get
            {
                return m_data.Version;
            }
            set
            {
                m_data.Version = value;
            }
        }
    }

    public class CpcaStructDeviceSpecificationId : CpcaStructure
    {
        public const string SPEC_ID = "SpecID";

        public const string VERSION = "Version";

        /// <summary>
        /// Field order matches m_names: SpecID is the UUID and Version is the unsigned short.
        /// </summary>
        private readonly CpcaObject[] m_objects = new CpcaObject[]
        {
            new CpcaStructUuid(),
            new CpcaUnsignedShort()
        };

        private static readonly string[] m_names = new string[]
        {
            "SpecID",
            "Version"
        };

        public CpcaStructUuid SpecID
        {
            get
            {
                return (CpcaStructUuid)base["SpecID"];
            }
            set
            {
                base["SpecID"] = value;
            }
        }

        /// <summary>
        /// The version lives in an unsigned short field object; the setter writes into that
        /// existing object rather than replacing it.
        /// </summary>
        public ushort Version
        {
            get
            {
                return ((CpcaUnsignedShort)base["Version"]).Value;
            }
            set
            {
                ((CpcaUnsignedShort)base["Version"]).Value = value;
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

    public class CpcaStructUuid : CpcaStructure
    {
        public const string DATA_1 = "Data1";

        public const string DATA_2 = "Data2";

        public const string DATA_3 = "Data3";

        public const string DATA_4 = "Data4";

        /// <summary>
        /// Each instance has its own four field objects; Data4 is fixed at 8 bytes.
        /// </summary>
        private readonly CpcaObject[] m_objects = new CpcaObject[] {
            new CpcaUnsignedLong(),
            new CpcaUnsignedShort(),
            new CpcaUnsignedShort(),
            new CpcaAny(new byte[8])
        };

        private static readonly string[] m_names = new string[]{
            "Data1",
            "Data2",
            "Data3",
            "Data4"
        };

        /// <summary>
        /// Read through an unsigned-long field object whose Value is a 32-bit uint.
        /// </summary>
        public uint Data1
        {
            get
            {
                return ((CpcaUnsignedLong)base["Data1"]).Value;
            }
            set
            {
                ((CpcaUnsignedLong)base["Data1"]).Value = value;
            }
        }

        public ushort Data2
        {
            get
            {
                return ((CpcaUnsignedShort)base["Data2"]).Value;
            }
            set
            {
                ((CpcaUnsignedShort)base["Data2"]).Value = value;
            }
        }

        public ushort Data3
        {
            get
            {
                return ((CpcaUnsignedShort)base["Data3"]).Value;
            }
            set
            {
                ((CpcaUnsignedShort)base["Data3"]).Value = value;
            }
        }

        public byte[] Data4
        {
            get
            {
                return ((CpcaAny)base["Data4"]).Value;
            }
            set
            {
                // Unlike the zero-padding JobInfo setter, Data4 must be replaced by exactly 8
                // bytes; any other length throws ArgumentException and leaves the field as it was.
                if (((CpcaAny)base["Data4"]).Length != value.Length)
                {
                    throw new System.ArgumentException();
                }
                ((CpcaAny)base["Data4"]).Value = value;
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
