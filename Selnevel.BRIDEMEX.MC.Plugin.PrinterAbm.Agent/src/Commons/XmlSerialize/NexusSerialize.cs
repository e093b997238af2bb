/*
 * Builds the Nexus address-book import XML. Books are ordered by the type that getAddrType gives
 * them, and each is numbered and serialized by a shared ImportRequestSerialize set for the Nexus
 * platform. The dn attribute is then dropped from every entry. Every attr value is passed through
 * two code pages chosen from the display language and region.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA.Libraries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Agent.Commons.XmlSerialize
{
    /// <summary>
    /// Class of NexusSerialize
    /// </summary>
    public class NexusSerialize
    {
        private readonly ImportRequestSerialize importRequest;

        /// <summary>
        /// abk namespace.
        /// </summary>
        private readonly XNamespace xNamespace = "http://www.selnevel.com/ns/active/ImportAddressBook";

        /// <summary>
        /// Handed to ImportRequestSerialize; books without DstNumber numbering that are not
        /// one-touch start counting at 201.
        /// </summary>
        private readonly int MaxCountOfOneTouch = 200;

        public NexusSerialize()
        {
            this.importRequest = new ImportRequestSerialize(this.MaxCountOfOneTouch, DevicePlatform.NEXUS);
        }

        /// <summary>
        /// Serialize method.
        /// </summary>
        /// <param name="targetDatas">address books</param>
        /// <param name="getAddrType">addrook and addrType relation</param>
        /// <returns>xml element of the address book</returns>
        public XElement Serialize(IEnumerable<AddressBookIntermediateFileDto> targetDatas, Dictionary<Guid, int> getAddrType, string dispLang, string dispLangRegion)
        {
            // The import encoding depends on language and region, but the export encoding depends
            // on language only, so the two differ for ko and for zh with region tw or cn. For
            // example, ko gives ks_c_5601-1987 here and windows-1252 for export.
            var enc = this.GetImportEncoding(dispLang, dispLangRegion);
            var exportEnc = this.GetExportEncoding(dispLang);

            // With Er2i, non one-touch numbers are DstNumber plus 200. Ordering by type keeps
            // one-touch entries first.
            var element = targetDatas
                .OrderBy(abk => getAddrType[abk.AddressBookId])
                .SelectMany(abk => this.importRequest.SerializeAddressbook(abk, (SetType)getAddrType[abk.AddressBookId], (AbmTagAttribute tag) => tag.Nexus))
                .Select(entry =>
                {
                    // Numbering is already finished inside SerializeAddressbook, so removing dn
                    // leaves the indexId and member numbers as they are.
                    entry.Attribute("dn")?.Remove();
                    return entry;
                })
                .Select(
                    entry =>
                    {
                        // Re-encodes every descendant of an attr, including the already numeric
                        // indexId and member values.
                        foreach (var xElement in entry.Descendants(this.xNamespace + "attr").SelectMany(element => element.Descendants()))
                        {
                            // A character the import code page cannot encode does not come back as
                            // itself; ASCII digits and letters come back unchanged.
                            xElement.Value = this.TransferEncoding(enc, exportEnc, xElement.Value);
                        }

                        return entry;
                    });

            // The XElement constructor enumerates the lazy chain at once, so every book is
            // serialized, stripped and re-encoded before Serialize returns. One book is enumerated
            // fully before the next SerializeAddressbook call clears the id map.
            return new XElement(this.xNamespace + "importExportRequest",
                                   new XElement(this.xNamespace + "importRequest", element));
        }

        /// <summary>
        /// Chinese without region tw or cn, and any unlisted language, fall back to windows-1252.
        /// </summary>
        private Encoding GetImportEncoding(string lang, string region)
        {
            // Codes are matched exactly and are case-sensitive, so values such as "JA" or "ja-jp"
            // fall through to windows-1252.
            switch (lang)
            {
                case "sl":
                case "cs":
                case "ro":
                case "sk":
                case "hr":
                case "pl":
                case "hu":
                    return Encoding.GetEncoding("windows-1250");
                case "ru":
                case "bg":
                    return Encoding.GetEncoding("windows-1251");
                case "el":
                    return Encoding.GetEncoding("windows-1253");
                case "tr":
                    return Encoding.GetEncoding("windows-1254");
                case "et":
                case "lv":
                case "lt":
                    return Encoding.GetEncoding("windows-1257");
                case "ko":
                    return Encoding.GetEncoding("ks_c_5601-1987");
                case "ja":
                    return Encoding.GetEncoding("shift_jis");
                case "zh":
                    // The region is read only for zh.
                    switch (region)
                    {
                        case "tw":
                            return Encoding.GetEncoding("big5");
                        case "cn":
                            return Encoding.GetEncoding("GB18030");
                    }

                    break;
                default:
                    break;
            }

            return Encoding.GetEncoding("windows-1252");
        }

        /// <summary>
        /// Korean and Chinese have no case here and map to windows-1252.
        /// </summary>
        private Encoding GetExportEncoding(string lang)
        {
            // Uses the same cases as GetImportEncoding except ko and zh.
            switch (lang)
            {
                case "sl":
                case "cs":
                case "ro":
                case "sk":
                case "hr":
                case "pl":
                case "hu":
                    return Encoding.GetEncoding("windows-1250");
                case "ru":
                case "bg":
                    return Encoding.GetEncoding("windows-1251");
                case "el":
                    return Encoding.GetEncoding("windows-1253");
                case "tr":
                    return Encoding.GetEncoding("windows-1254");
                case "et":
                case "lv":
                case "lt":
                    return Encoding.GetEncoding("windows-1257");
                case "ja":
                    return Encoding.GetEncoding("shift_jis");
                default:
                    break;
            }

            return Encoding.GetEncoding("windows-1252");
        }

        private string TransferEncoding(Encoding importEncoding, Encoding exportEncoding, string srcStr)
        {
            // Null and empty values are returned untouched, so empty value elements stay empty.
            if (string.IsNullOrEmpty(srcStr))
            {
                return srcStr;
            }

            // The text is encoded with the import code page and the bytes are decoded with the
            // export one; for Korean and Chinese they pass on as windows-1252 characters.
            Byte[] importBytes = importEncoding.GetBytes(srcStr);
            // The bytes from the import code page are read as the export code page. For ja both
            // are shift_jis, so Japanese text round-trips unchanged. For zh with region cn,
            // GB18030 bytes are read as windows-1252.
            Byte[] unicodeBytes = Encoding.Convert(exportEncoding, Encoding.Unicode, importBytes);
            // The UTF-16 to UTF-8 step and the decode below keep the characters as they are. The
            // result equals the import bytes read through the export code page.
            Byte[] utf8Bytes = Encoding.Convert(Encoding.Unicode, Encoding.UTF8, unicodeBytes);

            return Encoding.UTF8.GetString(utf8Bytes);
        }
    }
}
