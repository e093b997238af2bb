/*
 * Builds the import request XML for one address book in ABK form. An ImportRequestSerialize set up
 * for NADA_XPT with 200 one-touch slots produces the entries from each tag's Abk name. The entries
 * are wrapped in an importExportRequest root that ends with an XML comment naming the book.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA.Libraries;
using System.Text;
using System.Web;
using System.Xml.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Agent.Commons.XmlSerialize
{
    /// <summary>
    /// Class for ABK data serialize to xml.
    /// </summary>
    public class AbkSerialize
    {
        /// <summary>
        /// Reused by every Serialize call, but it clears its uuid-to-index map at the start of each
        /// SerializeAddressbook call.
        /// </summary>
        private readonly ImportRequestSerialize importRequest;

        /// <summary>
        /// abk namespace.
        /// </summary>
        private readonly XNamespace xNamespace = XNamespace.Get("http://www.selnevel.com/ns/active/ImportAddressBook");

        private readonly XNamespace xsi = XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance");

        /// <summary>
        /// One-touch entries are numbered from 1 and other sets from 201; with UseDstNumber the
        /// latter become 201, 202, … in order.
        /// </summary>
        private readonly int MaxCountOfOneTouch = 200;

        public AbkSerialize()
        {
            this.importRequest = new ImportRequestSerialize(this.MaxCountOfOneTouch, DevicePlatform.NADA_XPT);
        }

        /// <summary>
        /// Serialize method.
        /// </summary>
        /// <param name="addressBook">address book</param>
        /// <param name="abkType">address book type</param>
        /// <returns>xml element of address book</returns>
        public XElement Serialize(AddressBookIntermediateFileDto addressBook, SetType abkType)
        {
            var element = this.importRequest.SerializeAddressbook(addressBook, abkType, (AbmTagAttribute tag) => tag.Abk);
            return new XElement(this.xNamespace + "importExportRequest",
                            new XAttribute(XNamespace.Xmlns + "dsml", "urn:oasis:names:tc:DSML:2:0:core"),
                            new XAttribute(XNamespace.Xmlns + "xsi", this.xsi),
                            new XAttribute(this.xsi + "schemaLocation", XNamespace.Get("http://www.selnevel.com/ns/active/ImportAddressBook AddressBook.xsd")),
                            new XElement(this.xNamespace + "importRequest", element),
                            new XComment(this.GetComment(addressBook.AddressBookName, (int)abkType)));
        }

        public string GetComment(string abkName, int index)
        {
            // Only ten slots exist, so a SetType of 10 or more yields an empty comment.
            if (index >= 10)
            {
                return string.Empty;
            }

            var sb = new StringBuilder();

            for (int i = 0; i < 10; i++)
            {
                if (i == index)
                {
                    // HtmlEncode turns a name like "A&B" into "A&amp;B", so the comment text still
                    // parses as elements.
                    sb.Append("<SubAddressBookName>" + HttpUtility.HtmlEncode(abkName) + "</SubAddressBookName>");
                }
                else
                {
                    sb.Append("<SubAddressBookName> </SubAddressBookName>");
                }
            }

            return sb.ToString();
        }
    }
}
