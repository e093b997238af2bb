using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA.Libraries;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Agent.Commons.XmlSerialize
{
    /// <summary>
    /// Serialize address book to xml file.
    /// </summary>
    public class ImportRequestSerialize
    {
        private readonly XNamespace xNamespace = XNamespace.Get("http://www.selnevel.com/ns/active/ImportAddressBook");

        private int indexId = 1;

        /// <summary>
        /// Maps each address or group id to the number written in its place. It is cleared for
        /// every address book, so member references resolve only within the same book.
        /// </summary>
        private readonly Dictionary<String, int> UUidToIndexId = new Dictionary<String, int>();

        public ImportRequestSerialize(int maxCountOfOneTouch, DevicePlatform devicePlatform)
        {
            this.MaxCountOfOneTouch = maxCountOfOneTouch;
            this.Platform = devicePlatform;
        }

        /// <summary>
        /// Gets the MaxCountOfOneTouch.
        /// </summary>
        public int MaxCountOfOneTouch { get; }

        /// <summary>
        /// Gets the Platform.
        /// </summary>
        private DevicePlatform Platform { get; }

        /// <summary>
        /// serialize the address book to xml.
        /// </summary>
        /// <param name="abk">address book</param>
        /// <param name="abkType">address book type</param>
        /// <param name="selector">convert the AbmTagAttribute to string</param>
        /// <returns>return xml element of the address book</returns>
        public IEnumerable<XElement> SerializeAddressbook(AddressBookIntermediateFileDto abk, SetType abkType, Func<AbmTagAttribute, string> selector)
        {
            // The returned sequences are lazy. The map is filled while they are enumerated, so
            // each result must be enumerated before the next call clears it.
            this.UUidToIndexId.Clear();
            if (abk.UseDstNumber)
            {
                int initId = this.GetInitIndexId(abkType);
                // Groups are concatenated after addresses. ReplaceUUid runs per entry, so a member
                // that refers to an entry not yet numbered throws KeyNotFoundException.
                return abk.Addresses.Select(addr =>
                {
                    var element = addr.SerializeToXmlEntry(selector, this.xNamespace);
                    return this.AddUUidToEntry(element, addr.AddressId.ToString(), this.GetAcutalDstNumber(addr.DstNumber, abkType, ref initId));
                })
                .Concat(abk.Groups.Select(grp =>
                {
                    var element = grp.SerializeToXmlEntry(selector, this.xNamespace);
                    return this.AddUUidToEntry(element, grp.GroupId.ToString(), this.GetAcutalDstNumber(grp.DstNumber, abkType, ref initId));
                }))
                .Select(this.ReplaceUUid);
            }

            // The shared counter is reset here. The number is taken from it in enumeration order,
            // not from DstNumber.
            this.indexId = this.GetInitIndexId(abkType);
            return abk.Addresses.Select(addr =>
            {
                var element = addr.SerializeToXmlEntry(selector, this.xNamespace);
                return this.AddUUidToEntry(element, addr.AddressId.ToString());
            })
            .Concat(abk.Groups.Select(grp =>
            {
                var element = grp.SerializeToXmlEntry(selector, this.xNamespace);
                return this.AddUUidToEntry(element, grp.GroupId.ToString());
            }))
            .Select(this.ReplaceUUid);
        }

        /// <summary>
        /// get actual dstnumber of the current address book.
        /// </summary>
        /// <param name="dstNumber">address dstnumber.</param>
        /// <param name="abkType">address type</param>
        /// <param name="initId">indexid</param>
        /// <returns>actual dstnumber</returns>
        private int GetAcutalDstNumber(int dstNumber, SetType abkType, ref int initId)
        {
            switch (this.Platform)
            {
                case DevicePlatform.NADA_XPT:
                    if (abkType == SetType.OneTouch)
                    {
                        return dstNumber;
                    }

                    // For Ss, the number is the position in the book. For example, with a maximum
                    // of 200 the first entry becomes 201.
                    return initId++;
                case DevicePlatform.NCA:
                case DevicePlatform.NEXUS:
                    if (abkType == SetType.OneTouch)
                    {
                        return dstNumber;
                    }

                    // Non one-touch books are shifted past the one-touch range. For example,
                    // DstNumber 3 with a maximum of 19 becomes 22.
                    return dstNumber + this.MaxCountOfOneTouch;
                default:
                    return dstNumber;
            }
        }

        /// <summary>
        /// get init indexId of the current address book.
        /// </summary>
        /// <param name="abkType">address type</param>
        /// <returns>init indexid</returns>
        private int GetInitIndexId(SetType abkType)
        {
            int index = 1;
            if (abkType == SetType.OneTouch)
            {
                index = 1;
            }
            else
            {
                index = this.MaxCountOfOneTouch + 1;
            }

            return index;
        }

        /// <summary>
        /// Add uuid in front of the entry element.
        /// </summary>
        /// <param name="entry">Xml element of the address book</param>
        /// <param name="uuid">id of the address book</param>
        /// <returns>xml element of the address book</returns>
        private XElement AddUUidToEntry(XElement entry, string uuid)
        {
            // Add throws on a duplicate id within one book.
            this.UUidToIndexId.Add(uuid, this.indexId++);
            entry.Add(new XAttribute("dn", "uuid=" + uuid));
            entry.Add(new XElement(this.xNamespace + "attr", new XAttribute("name", "indexId"), new XElement(this.xNamespace + "value", uuid)));
            return entry;
        }

        /// <summary>
        /// Add uuid in front of the entry element.
        /// </summary>
        /// <param name="entry">Xml element of the address book</param>
        /// <param name="uuid">id of the address book</param>
        /// <param name="dstNumber">the DstNumber of the address book</param>
        /// <returns>xml element of the address book</returns>
        private XElement AddUUidToEntry(XElement entry, string uuid, int dstNumber)
        {
            this.UUidToIndexId.Add(uuid, dstNumber);
            entry.Add(new XAttribute("dn", "uuid=" + uuid));
            entry.Add(new XElement(this.xNamespace + "attr", new XAttribute("name", "indexId"), new XElement(this.xNamespace + "value", uuid)));
            return entry;
        }

        private XElement ReplaceUUid(XElement entry)
        {
            foreach (var xElement in entry.Descendants(this.xNamespace + "attr")
                                          .Where(element => element.Attribute("name")?.Value == "member" || element.Attribute("name")?.Value == "indexId")
                                          .SelectMany(element => element.Descendants()))
            {
                // Both member references and this entry's own indexId are replaced by their mapped
                // numbers.
                xElement.Value = this.UUidToIndexId[xElement.Value].ToString();
            }

            return entry;
        }
    }
}
