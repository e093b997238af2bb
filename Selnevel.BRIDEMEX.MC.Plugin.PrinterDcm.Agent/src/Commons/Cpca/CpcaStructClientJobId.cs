/*
 * Describes a client job identifier as two named fields: an application ID held as a nested UUID
 * structure, and a fixed 48-byte opaque job block. Typed properties read and write them through
 * the base class's name-keyed indexer.
 */
using System;
using System.Collections.Generic;
using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Data;
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.Commons.Cpca
{
    public class CpcaStructClientJobId : CpcaStructure
    {
        public const string APP_ID = "AppId";

        public const string JOB_INFO = "JobInfo";

        /// <summary>
        /// Per-instance field objects, so each identifier keeps its own values; their order matches
        /// m_names, which is static and shared by all instances.
        /// </summary>
        private readonly CpcaObject[] m_objects = new CpcaObject[] {
            new CpcaStructUuid(),
            new CpcaAny(new byte[48])
        };

        private static readonly string[] m_names = new string[]{
            "AppId",
            "JobInfo"
        };

        public CpcaStructUuid AppId
        {
            get
            {
                return (CpcaStructUuid)base["AppId"];
            }
            set
            {
                base["AppId"] = value;
            }
        }

        public byte[] JobInfo
        {
            get
            {
                return ((CpcaAny)base["JobInfo"]).Value;
            }
            set
            {
                // The block keeps its fixed length: longer input is cut off and shorter input is
                // zero-padded, so a 10-byte value fills bytes 0–9 and the second loop zeroes bytes
                // 10–47.
                int length = ((CpcaAny)base["JobInfo"]).Length;
                int count = Math.Min(length, value.Length);
                int i = 0;
                for ( ; i < count; i++)
                {
                    ((CpcaAny)base["JobInfo"])[i] = value[i];
                }
                for ( ; i < length; i++)
                {
                    ((CpcaAny)base["JobInfo"])[i] = 0;
                }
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
