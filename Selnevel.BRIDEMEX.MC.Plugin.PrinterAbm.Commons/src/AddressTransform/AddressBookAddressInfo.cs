/*
 * Holds an address book's address entries and its groups, and turns each group's member numbers
 * into address UUIDs. Groups are added one by one, then GetAddressGroups matches each group's
 * Member values against the Dn of the given addresses and writes the matching UUIDs into that
 * group's AddressIds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Commons.AddressTransform
{
    public class AddressBookAddressInfo
    {
        public AddressBookAddressInfo()
        {
            AddressInfoList = new List<AddressInfo>();
        }
        public List<AddressInfo> AddressInfoList { get; set; }

        private readonly List<GroupInfo> addressGroups = new List<GroupInfo>();

        public void AddAddressGroup(GroupInfo groupInfo)
        {
            addressGroups.Add(groupInfo);
        }

        public IEnumerable<GroupInfo> GetAddressGroups(IEnumerable<AddressInfo> addressInfoList)
        {
            return addressGroups.Select(g => SetAddressIds(g, addressInfoList)).ToList();
        }

        private GroupInfo SetAddressIds(GroupInfo groupInfo, IEnumerable<AddressInfo> addressInfoList)
        {
            var dns = addressInfoList.Select(addr => addr.Dn);
            // Members with no matching Dn are dropped, and a Dn present twice in the address list
            // resolves to the first match. For example, Member {3, 7} with only Dn 3 present
            // yields one UUID. The group object itself is updated and returned.
            var addrs = groupInfo.Member.Where(m => dns.Contains(m)).Select(m => addressInfoList.FirstOrDefault(addr => addr.Dn == m)).Where(addr => addr != null);
            groupInfo.AddressIds = addrs?.Select(a => a.UUid).ToList();
            return groupInfo;
        }
    }
}
