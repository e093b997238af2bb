/*
 * Builds a master object from a raw data package in three steps: the bytes are decrypted with the
 * given password when encrypted, the DCM XML text is extracted from the tgz archive, and that text
 * is decrypted again through DcmXml to get the element list. Create is the only way to build an
 * instance, and it returns null instead of throwing on any failure. Create leaves Commands unset.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData.Decrypt;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData;
using System;
using System.Collections.Generic;
using System.IO;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.DscMonitor
{
    /// <summary>
    /// マスタを表すクラスです。
    /// </summary>
    public class DscMaster
    {
        public Guid DcmId { get; set; }
        public string Password { get; set; }
        public long CommandCategory { get; set; }
        public ICollection<string> Commands { get; set; }
        public ICollection<DcmXmlElement> XmlElements { get; set; }

        /// <summary>
        /// Private so that every instance comes from Create and holds successfully decrypted
        /// elements.
        /// </summary>
        private DscMaster(Guid id, string password, long category)
        {
            DcmId = id;
            Password = password;
            CommandCategory = category;
        }

        public static DscMaster Create(Guid id, string password, long category, byte[] data)
        {
            // Empty or null input is rejected before any stream or decryption work.
            if (data == null || data.Length == 0)
            {
                return null;
            }

            // The same password is used for the package decryption and for the XML decryption
            // below.
            var ret = new DscMaster(id, password, category);
            DcmXml dcmxml = new DcmXml(password);
            string content = null;
            try
            {
                using (MemoryStream msin = new MemoryStream(data))
                {
                    using (Stream msxml = DcmDataProcessor.DecryptIfCrypted(msin, password))
                    {
                        content = TgzFile.ExtractDcmXmlFile(msxml);
                    }
                }
            }
            catch
            {
                return null;
            }

            if (dcmxml.DecryptDcmXmlString(content) != DcmXml.Result.Success)
            {
                return null;
            }

            ret.XmlElements = dcmxml.GetAllElements();
            return ret;
        }
    }
}
