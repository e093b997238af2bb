/*
 * Merges several address books into one NCA import request. Books are ordered by the set type
 * looked up for their AddressBookId. Each book is serialized with NCA tag names through an
 * ImportRequestSerialize holding 19 one-touch slots. Every entry then gets a subdbid attribute,
 * loses its dn attribute, and goes into one importExportRequest root.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA.Libraries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Agent.Commons.XmlSerialize
{
    /// <summary>
    /// Class for NCA serialize
    /// </summary>
    public class NcaSerialize
    {
        private readonly ImportRequestSerialize importRequest;

        /// <summary>
        /// abk namespace.
        /// </summary>
        private readonly XNamespace xNamespace = "http://www.selnevel.com/ns/active/ImportAddressBook";

        private readonly XNamespace xsi = XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance");

        private readonly XNamespace wsdl = XNamespace.Get("http://schemas.xmlsoap.org/wsdl/");

        /// <summary>
        /// Non-one-touch entries start at 20; with UseDstNumber, a DstNumber of 5 in such a book
        /// becomes 24, while one-touch entries keep theirs.
        /// </summary>
        private readonly int MaxCountOfOneTouch = 19;

        public NcaSerialize()
        {
            this.importRequest = new ImportRequestSerialize(this.MaxCountOfOneTouch, DevicePlatform.NCA);
        }

        /// <summary>
        /// Serialize method.
        /// </summary>
        /// <param name="targetDatas">address books</param>
        /// <param name="getAddrType">addrook and addrType relation</param>
        /// <returns>xml element of the address book</returns>
        public XElement Serialize(IEnumerable<AddressBookIntermediateFileDto> targetDatas, Dictionary<Guid, int> getAddrType)
        {
            // getAddrType must hold every book's AddressBookId, or the lookup throws
            // KeyNotFoundException; the query is lazy, so the root element's construction clears
            // and fills each book's uuid map in turn.
            var element = targetDatas
                .OrderBy(abk => getAddrType[abk.AddressBookId])
                .SelectMany(
                    abk => this.importRequest.SerializeAddressbook(abk, (SetType)getAddrType[abk.AddressBookId], (AbmTagAttribute tag) => tag.Nca))
                .Select(entry =>
                {
                    entry.Add(new XElement(this.xNamespace + "attr", new XAttribute("name", "subdbid"), new XElement(this.xNamespace + "value", "1")));
                    entry.Attribute("dn")?.Remove();
                    return entry;
                });

            return new XElement(this.xNamespace + "importExportRequest",
                            new XAttribute(XNamespace.Xmlns + "wsdl", this.wsdl),
                            new XAttribute(XNamespace.Xmlns + "xsi", this.xsi),
                            new XElement(this.xNamespace + "importRequest", element));
        }
    }
}
