/*
 * Describes one address group keyed by DstNumber, whose Member list of Dn values is resolved into
 * AddressIds.
 */
using System;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Commons.AddressTransform
{
    public class GroupInfo
    {
        public GroupInfo(int dstNumber)
        {
            DstNumber = dstNumber;
        }

        public List<int> Member { get; set; } = new List<int>();
        public int DstNumber { get; set; }
        public string Name { get; set; }
        public string Furigana { get; set; }
        public string AccessCode { get; set; }
        public string ButtonName { get; set; }
        /// <summary>
        /// Replaced as a whole when AddressBookAddressInfo resolves members, so earlier entries are
        /// not kept.
        /// </summary>
        public List<Guid> AddressIds {get;set;} = new List<Guid>();
    }
}
