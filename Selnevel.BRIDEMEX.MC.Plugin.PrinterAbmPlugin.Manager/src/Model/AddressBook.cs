/*
 * Models an address book holding addresses and groups, mapped to and from AddressBookEntity,
 * together with helpers for capacity and destination numbers. Capacity depends on the book type:
 * 1600 for Normal, 200 for OneTouch and 0 for any other value. Destination numbers in use are
 * gathered from both addresses and groups. GetUnassignedDstNums returns the free numbers from 1 to
 * capacity. QueryAddressBook carries a query together with the ids of the selected books.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.DBModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model
{
    public class AddressBook
    {
        public AddressBook()
        {
            BookId = Guid.NewGuid();

            // Initialize with empty list for easy updating/add in-line editing
            Groups = new List<AddressGroup>();
            Addresses = new List<AddressBookAddress>();
        }

        public AddressBook(AddressBookEntity i_entity)
        {
            BookId = i_entity.BookId;
            Name = i_entity.Name;
            // Enum.ToObject does not validate the value. An integer outside AddrBookType passes
            // through and later gets capacity 0.
            Type = (AddrBookType)Enum.ToObject(typeof(AddrBookType), i_entity.Type);

            // Null entity collections become empty lists, so Count and Select work on them later.
            Groups = i_entity.Groups == null
                ? new List<AddressGroup>()
                : i_entity.Groups.Select(group => new AddressGroup(group)).ToList();

            Addresses = i_entity.Addresses == null
                ? new List<AddressBookAddress>()
                : i_entity.Addresses.Select(addr => new AddressBookAddress(addr)).ToList();

            UseDstNumber = i_entity.UseDstNumber;
        }

        #region Public Properties

        [JsonProperty("bookId")]
        public Guid BookId { get; set; }

        [JsonProperty("name")]
        public String Name { get; set; }

        [JsonProperty("type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public AddrBookType Type { get; set; }

        [JsonProperty("useDstNumber")]
        public bool UseDstNumber { get; set; }

        [JsonProperty("groups")]
        public ICollection<AddressGroup> Groups { get; set; }

        [JsonProperty("addresses")]
        public ICollection<AddressBookAddress> Addresses { get; set; }

        /// <summary>
        /// Null lists count as zero. For example, 3 addresses and 2 groups give 5.
        /// </summary>
        [JsonProperty("addressCounts")]
        public int AddressCounts
        {
            get
            {
                var addrCount = Addresses == null ? 0 : Addresses.Count;
                var addrGrpCount = Groups == null ? 0 : Groups.Count;
                return addrCount + addrGrpCount;
            }
        }

        #endregion
    }

    public static class AddressBookExtension
    {
        public static AddressBookEntity ModelToEntity(this AddressBook addrBook)
        {
            if (addrBook == null) { return null; }
            // Groups and Addresses must be non-null here because Select is called on them
            // directly.
            var entity = new AddressBookEntity
            {
                BookId = addrBook.BookId,
                Name = addrBook.Name,
                Type = (int)addrBook.Type,
                UseDstNumber = addrBook.UseDstNumber,
                Groups = addrBook.Groups.Select(group => group.ModelToEntity()).ToList(),
                Addresses = addrBook.Addresses.Select(addr => addr.ModelToEntity()).ToList()
            };
            return entity;
        }

        private static NLog.Logger s_logger = NLog.LogManager.GetCurrentClassLogger();

        public static bool CheckAddrNumInAddrBook(this AddressBook addrBook)
        {
            if (addrBook == null) { return false; }
            // Addresses and groups share one limit. A Normal book with 1599 addresses and 1 group
            // passes, and one with 1601 entries fails. An undefined type fails as soon as it has
            // any entry.
            return addrBook.Addresses.Count + addrBook.Groups.Count <= addrBook.GetMaxNumAddrInAddrBook();
        }

        public static int GetMaxNumAddrInAddrBook(this AddressBook addrBook)
        {
            if (addrBook == null) { return 0; }

            switch (addrBook.Type)
            {
                case AddrBookType.Normal: return 1600;
                case AddrBookType.OneTouch: return 200;

                default:
                    return 0;
            }
        }

        public static IEnumerable<int> GetAssignedDstNums(this AddressBook addrBook)
        {
            // The query is deferred. The Any checks below and the final Concat each enumerate it
            // again.
            IEnumerable<int> nums = from addrBookAddr in addrBook.Addresses
                                    select addrBookAddr.DstNumber;

            IEnumerable<int> groupNums = from @group in addrBook.Groups
                                         select @group.DstNumber;

            int maxNumAddrInBook = addrBook.GetMaxNumAddrInAddrBook();

            // Numbers above the maximum are only logged and are still returned.
            // GetUnassignedDstNums drops them later.
            if (nums.Any(n => n > maxNumAddrInBook))
            {
                s_logger.Warn("{0} contains address which DstNum exceeds max: {1}", addrBook.Name, maxNumAddrInBook);
            }

            if (groupNums.Any(n => n > maxNumAddrInBook))
            {
                s_logger.Warn("{0} contains group which DstNum exceeds max: {1}", addrBook.Name, maxNumAddrInBook);
            }

            return nums.Concat(groupNums);
        }

        public static IEnumerable<int> GetUnassignedDstNums(this AddressBook addrBook, IEnumerable<int> dstNumList = null)
        {
            var capacity = addrBook.GetMaxNumAddrInAddrBook();

            // A caller-supplied list replaces the book's own numbers. Otherwise the numbers are
            // materialized once with ToList.
            return GetUnassignedDstNums(dstNumList ?? addrBook.GetAssignedDstNums().ToList(), capacity);
        }

        /// <summary>
        /// Marks each used number in the range 1 to capacity and then yields the unmarked ones in
        /// ascending order. For capacity 5 and nums {2, 4, 7}, 7 is ignored and the result is 1, 3,
        /// 5. A number of 0 marks index 0, which is never reported.
        /// </summary>
        public static IEnumerable<int> GetUnassignedDstNums(IEnumerable<int> nums, int capacity)
        {
            // Used Boolean Array for better performance
            var numsUsed = new byte[capacity + 1]; // index from 1
            Array.Clear(numsUsed, 0, capacity + 1);

            var allNums = nums.Where(num => num <= capacity);

            foreach (int num in allNums)
            {
                numsUsed[num] = 1;
            }

            // index from 1
            for (var i = 1; i < numsUsed.Length; i++)
            {
                if (numsUsed[i] == 0)
                {
                    yield return i;
                }
            }
        }
    }

    /// <summary>
    /// Request payload pairing a query with the ids of the address books chosen for it.
    /// </summary>
    public class QueryAddressBook
    {
        [JsonProperty("query")]
        public Query AddressBookQuery { get; set; }

        [JsonProperty("selectedAddressBookIds")]
        public ICollection<Guid> SelectedAddressBookIds { get; set; }
    }
}
