using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.DBModel;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model;
using System;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterAbm.Models
{
    /// <summary>
    /// Table of the groups in one address book; columns depend on the book type.
    /// </summary>
    public class AddressGroupsTableSettings : TableSettings<AddressGroup, AddressGroupEntity>
    {
        public AddressGroupsTableSettings(string language, Guid addrBookId, AddrBookType bookType, bool useDstNumber)
            : base(language, "abm")
        {
            // A null result from GetGroups becomes an empty list, so the table renders with no
            // rows instead of failing.
            DataFrom<PrinterAbmProvider>(
                (query, provider) => provider.GetGroups(addrBookId, query) ?? new List<AddressGroup>());

            // Visibility rules: DstNumber shows for one-touch books, and for normal books only when
            // useDstNumber is set; ButtonName shows only for one-touch books. Both get a LIKE filter
            // only for one-touch books, so a normal book never filters on them. Name is always shown
            // and filterable. AddressCounts has no Query, so it is neither sortable nor
            // filterable.
            Table(
                Column((AddressGroup AddressGroup) => AddressGroup.DstNumber, X("addressbook.common.dstNumber"), true, bookType == AddrBookType.OneTouch || (bookType == AddrBookType.Normal && useDstNumber), null,
                    "dstNumber",
                    Query((AddressGroupEntity AddressGroupEntity) => AddressGroupEntity.DstNumber, true, bookType == AddrBookType.OneTouch ? Filter(FilterSettings.FilterType.String) : null), null, true),// caption:DstNumber
                Column((AddressGroup AddressGroup) => AddressGroup.ButtonName, X("address.commom.buttonName"), true, bookType == AddrBookType.OneTouch, null,
                    "buttonName",
                    Query((AddressGroupEntity AddressGroupEntity) => AddressGroupEntity.ButtonName, true, bookType == AddrBookType.OneTouch ? Filter(FilterSettings.FilterType.String) : null), null, true),// caption:ButtonName
                Column((AddressGroup AddressGroup) => AddressGroup.Name, X("address.group.name"), true, true, null,
                    "groupName",
                    Query((AddressGroupEntity AddressGroupEntity) => AddressGroupEntity.Name, true, Filter(FilterSettings.FilterType.String)), null, true), // caption:Name
                Column((AddressGroup AddressGroup) => AddressGroup.AddressCounts, X("addressbook.common.addressBookCount"), false, true, null,
                    "addressCounts", null, null, true) // caption: AddressCounts
            );
        }
    }
}
