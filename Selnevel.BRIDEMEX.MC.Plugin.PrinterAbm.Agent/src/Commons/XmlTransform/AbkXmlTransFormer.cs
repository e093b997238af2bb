using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Agent.Commons.XmlTransform
{
    /// <summary>
    /// Transfer ABK format XML to ABK format data.
    /// </summary>
    public class AbkXmlTransFormer : IXmlTransformer
    {
        private const string fileType = "abk";

        private readonly XNamespace xNamespace = XNamespace.Get("http://www.selnevel.com/ns/active/ImportAddressBook");

        /// <summary>
        /// get the target file type
        /// </summary>
        /// <returns>target file type</returns>
        public string GetTargetType()
        {
            return fileType;
        }

        /// <summary>
        /// Transfered ABK Xml Format to ABK.
        /// </summary>
        /// <param name="data">xml data</param>
        /// <param name="charset">charset type</param>
        /// <returns>byte array of ABK file</returns>
        public byte[] TransFormToTargetType(byte[] data, string charset)
        {
            StringBuilder sb = new StringBuilder();
            // Only top-level comments of the document are read. AbkSerialize writes its sub
            // address book names as one such comment after the root element.
            var xmlData = XDocument.Load(new System.IO.MemoryStream(data));
            var xcomments = xmlData.Nodes().OfType<XComment>().ToList();
            var indexIdAddress = GetSubAddressBookName(xcomments);

            // These four header lines are always written, even when the XML has no import request,
            // so an empty input still yields a valid header.
            sb.AppendLine("# Selnevel AddressBook version: 1");
            sb.AppendLine("# CharSet: " + charset);
            sb.AppendLine("# SubAddressBookName: " + indexIdAddress);
            sb.AppendLine("# DB Version: 0x010a");

            var importRequest = xmlData.Element(this.xNamespace + "importExportRequest");
            if (importRequest == null)
            {
                return Encoding.UTF8.GetBytes(sb.ToString());
            }

            // If importRequest is missing under the root, Element returns null and Elements
            // throws. Only the root element is checked.
            foreach (var entryElement in importRequest.Element(this.xNamespace + "importRequest").Elements(this.xNamespace + "entry"))
            {
                sb.AppendLine();
                // For example dn="uuid=5" becomes "uuid: 5". Every "=" in the value is replaced,
                // not only the first.
                sb.AppendLine(entryElement.Attribute("dn").Value.Replace("=", ": "));

                var resultPairs = this.GetEntryElements(entryElement);
                // Computed once per entry from the whole pair list, because the person objectclass
                // line is rewritten with a type decided by other attributes.
                var addrType = GetAddrType(resultPairs);

                foreach (var pair in resultPairs)
                {
                    // Only the person objectclass is replaced with the address type. When no type
                    // matches, the line is written as "objectclass: " with an empty value.
                    if ((pair.Key == "objectclass") && (pair.Value == "person"))
                    {
                        sb.AppendLine(pair.Key + ": " + addrType);
                    }
                    else
                    {
                        sb.AppendLine(pair.Key + ": " + pair.Value);
                    }
                }
            }

            return Encoding.UTF8.GetBytes(sb.ToString());
        }

        /// <summary>
        /// Get comments of ABK, the comments include AddressBookName
        /// </summary>
        /// <param name="comments">xml data</param>
        /// <returns>the IndexId of the address</returns>
        public string GetSubAddressBookName(List<XComment> comments)
        {
            // Zero or several comments give no name. AbkSerialize writes exactly one comment.
            if (comments == null || comments.Count != 1)
            {
                return string.Empty;
            }

            try
            {
                // The comment holds sibling elements with no single root, so they are wrapped in a
                // root before parsing. Malformed content falls into the catch and yields an empty
                // name.
                var commonRoot = XDocument.Parse("<root>" + comments[0].Value + "</root>").Element("root");
                foreach (var element in commonRoot.Elements())
                {
                    // The first non-empty element wins. Placeholder slots hold a single space,
                    // which is not empty, so the slot order matters.
                    if (!string.IsNullOrEmpty(element.Value))
                    {
                        return element.Value;
                    }
                }
            }
            catch
            {
                return string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// Get addrType from dictionary
        /// </summary>
        /// <param name="resultPairs">dictionary of the xml</param>
        /// <returns>addrType of xml</returns>
        private string GetAddrType(IEnumerable<KeyValuePair<string, string>> resultPairs)
        {
            var addrType = string.Empty;

            // Checked in this order, so an entry with a mail address is treated as email even when
            // it also has fax attributes.
            if (this.IsemailFaxAddress(resultPairs))
            {
                addrType = "email";
            }
            else if (this.Isg3FaxAddress(resultPairs))
            {
                addrType = "g3fax";
            }
            else if (this.IsurlFaxAddress(resultPairs))
            {
                addrType = "ipfax";
            }

            return addrType;
        }

        /// <summary>
        /// Check IfG3FaxAddress
        /// </summary>
        /// <param name="pairs">dictionary of the xml</param>
        /// <returns>true if is g3fax address</returns>
        private bool Isg3FaxAddress(IEnumerable<KeyValuePair<string, string>> pairs)
        {
            if (pairs.Any(pair => pair.Key == "faxprotocol"))
            {
                // A fax protocol with no uriflag counts as G3. If uriflag is present, only "false"
                // counts.
                return pairs.Any(pair => pair.Key == "uriflag") ? pairs.Any(pair => pair.Key == "uriflag" && pair.Value == "false") : true;
            }

            return false;
        }

        /// <summary>
        /// Check IfUrlFaxAddress
        /// </summary>
        /// <param name="pairs">dictionary of the xml</param>
        /// <returns>true if is IP fax address</returns>
        private bool IsurlFaxAddress(IEnumerable<KeyValuePair<string, string>> pairs)
        {
            if (pairs.Any(pair => pair.Key == "faxprotocol"))
            {
                return pairs.Any(pair => pair.Key == "uriflag" && pair.Value == "true");
            }

            return false;
        }

        /// <summary>
        /// Check IfEmailAddress
        /// </summary>
        /// <param name="pairs">dictionary of the xml</param>
        /// <returns>true if is email address</returns>
        private bool IsemailFaxAddress(IEnumerable<KeyValuePair<string, string>> pairs)
        {
            return pairs.Any(pair => pair.Key == "mailaddress");
        }

        /// <summary>
        /// Get Elements from xml node.
        /// </summary>
        /// <param name="element">xml entry</param>
        /// <returns>pair related to the entry node</returns>
        private IEnumerable<KeyValuePair<string, string>> GetEntryElements(XElement element)
        {
            var attrElements = element.Elements(this.xNamespace + "attr");
            foreach (var attrElement in attrElements)
            {
                var attrelementName = attrElement.Attribute("name").Value;
                // The indexId attribute is emitted under the key dn, which gives the "dn:
                // <number>" line in the ABK text.
                attrelementName = attrelementName == "indexId" ? "dn" : attrelementName;
                foreach (var valueElement in attrElement.Elements(this.xNamespace + "value"))
                {
                    yield return new KeyValuePair<string, string>(attrelementName, valueElement.Value);
                }

                // An extra extensibleobject line follows every objectclass attribute, after all of
                // its values.
                if (attrelementName == "objectclass")
                {
                    yield return new KeyValuePair<string, string>("objectclass", "extensibleobject");
                }
            }
        }
    }
}
