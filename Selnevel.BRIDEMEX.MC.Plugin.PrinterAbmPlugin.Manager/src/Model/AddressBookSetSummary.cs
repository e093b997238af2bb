/*
 * Builds a display summary of an address book set. It counts books, addresses in total, addresses
 * outside OneTouch books, related devices and related device groups. Address counts come from a
 * counter function that the caller supplies for each book. The device count comes from
 * PrinterAbmProvider. The RelatedDevice setter formats a caller template using the counts computed
 * in the constructor.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.DBModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model
{
    public class AddressBookSetSummary
    {
        private String _relatedDeviceStr;

        public AddressBookSetSummary(AddressBookSet addressBookSet, Func<AddressBookSetBook, int> addressCounter)
        {
            AddressBookSetId = addressBookSet.AddressBookSetId;
            Name = addressBookSet.Name;
            AddressBookCount = addressBookSet.AddressBookSetBooks?.Count ?? 0;
            // Applies the counter to each book and sums the results. A null book collection gives
            // 0.
            AddressCount = addressBookSet.AddressBookSetBooks?.Select(addressCounter).Sum() ?? 0;
            // Leaves out OneTouch books. For example, a Normal book counted at 10 and a OneTouch
            // book counted at 5 give AddressCount 15 and 10 here.
            AddressCountInNormalAddressBook = addressBookSet.AddressBookSetBooks?.Where(x => x.Type != AddressBookSetBook.SetType.OneTouch).Select(addressCounter).Sum() ?? 0;
            RelatedDeviceCount = GetManagedDeviceCount(addressBookSet.DeviceAddressBookSets);
            RelatedDeviceGroupCount = addressBookSet.DeviceGroupAddressBookSets?.Count ?? 0;
        }

        private int GetManagedDeviceCount(ICollection<DeviceAddressBookSet> sets)
        {
            // A null or empty collection returns 0 without opening a provider.
            if (sets == null || !sets.Any()) { return 0; }
            var ids = sets.Select(s => s.DeviceId).ToList();
            using (var providr = new PrinterAbmProvider())
            {
                // The result comes from the provider's CountManaged over the device ids, not from
                // the number of link rows.
                return providr.CountManaged(ids);
            }
        }

        #region Public Properties

        [JsonProperty("addressBookSetId")]
        public Guid AddressBookSetId { get; set; }

        [JsonProperty("name")]
        public String Name { get; set; }

        [JsonProperty("addressBookCount")]
        public int AddressBookCount { get; set; }

        [JsonProperty("addressCount")]
        public int AddressCount { get; set; }

        [JsonProperty("addressCountInNormalAddressBook")]
        public int AddressCountInNormalAddressBook { get; set; }

        [JsonProperty("relatedDevice")]
        public string RelatedDevice
        {
            get { return _relatedDeviceStr; }
            set
            {
                // The value is a composite format string: {0} receives the group count and {1} the
                // device count. "{0} groups, {1} devices" with 2 and 5 reads back as "2 groups, 5
                // devices". A null template throws.
                _relatedDeviceStr = string.Format(value, RelatedDeviceGroupCount, RelatedDeviceCount);
            }
        }

        [JsonIgnore]
        public int RelatedDeviceCount { get; private set; }

        [JsonIgnore]
        public int RelatedDeviceGroupCount { get; private set; }

        [JsonProperty("countRelations")]
        public int CountRelations { get { return RelatedDeviceCount + RelatedDeviceGroupCount; } }
        #endregion
    }
}
