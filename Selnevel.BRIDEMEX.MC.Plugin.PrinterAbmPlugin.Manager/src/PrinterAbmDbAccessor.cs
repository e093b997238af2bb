using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.DBModel;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model;
using NLog;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager
{
    /// <summary>
    /// Database access of the address-book plugin (PRN_ABM_* tables), used by PrinterAbmProvider.
    /// </summary>
    public class PrinterAbmDbAccessor : DbDisposable<PrinterAbmDbContext>
    {
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        #region Address
        public IQueryable<AddressEntity> GetAddresses()
        {
            return this.db.Addresses;
        }

        public AddressEntity GetAddress(Guid addrId)
        {
            return this.db.Addresses.Find(addrId);
        }

        public AddressEntity AddOrUpdateAddress(AddressEntity entity)
        {
            return this.AddOrUpdateEntity(entity, () => this.db.Addresses.AsNoTracking().FirstOrDefault(a => a.AddressId == entity.AddressId));
        }

        /// <summary>
        /// Saves each address; an address that fails is reported in the result and the rest go on.
        /// updateResult is called after each address with the result so far.
        /// </summary>
        public void AddOrUpdateAddresses(List<AddressBase> addresses, Action<AddressImportResult> updateResult, string lang)
        {
            AddOrUpdateAbkAddresses(addresses, updateResult, lang, ResultType.AddressList);
        }

        /// <summary>
        /// As AddOrUpdateAddresses, for the addresses of an imported address book; returns the ids saved.
        /// </summary>
        public List<Guid> AddOrUpdateAbkAddresses(List<AddressBase> addresses, Action<AddressImportResult> updateResult, string lang)
        {
            return AddOrUpdateAbkAddresses(addresses, updateResult, lang, ResultType.AddressBook);
        }

        private List<Guid> AddOrUpdateAbkAddresses(List<AddressBase> addresses, Action<AddressImportResult> updateResult, string lang, ResultType type)
        {
            var ids = new List<Guid>();
            var result = new AddressImportResult(addresses.Count, type);
            foreach (var address in addresses)
            {
                result.Row++;
                try
                {
                    if (address.AddressId == Guid.Empty) address.AddressId = Guid.NewGuid();
                    ids.Add(AddOrUpdateAddress(address.MapToAddressEntity(this)).AddressId);
                }
                catch (Exception ex)
                {
                    s_logger.Warn(ex, "address {0} not saved", address?.Name);
                    foreach (var entry in this.db.ChangeTracker.Entries().Where(e => e.State != EntityState.Unchanged).ToList())
                        entry.State = EntityState.Detached;
                    result.ErrorCount++;
                    // A row the importer could not read comes as null: it is named by its row number.
                    result.AddErrorMessage(address == null ? new ImportError(result.Row.ToString(), L10N.X("abm", "address.import.result.unreadable", lang))
                        : new ImportError(address.Name, (ex.InnerException ?? ex).Message));
                }
                updateResult?.Invoke(result);
            }
            return ids;
        }

        public AddressEntity DeleteAddress(Guid addrId)
        {
            var entity = GetAddress(addrId);
            if (entity != null)
            {
                this.db.AddressBookAddresses.RemoveRange(this.db.AddressBookAddresses.Where(x => x.AddressId == addrId));
                this.db.AddressGroupAddresses.RemoveRange(this.db.AddressGroupAddresses.Where(x => x.AddressId == addrId));
                this.db.Addresses.Remove(entity);
                this.db.SaveChanges();
            }
            return entity;
        }

        public void DeleteAddresses(ICollection<Guid> addrIds)
        {
            foreach (var id in addrIds) DeleteAddress(id);
        }

        public IDictionary<string, int> GetAddressUsage()
        {
            return this.db.Addresses.GroupBy(a => a.AddressType).Select(g => new { g.Key, Count = g.Count() }).ToDictionary(x => x.Key, x => x.Count);
        }
        #endregion

        #region Address book
        public IQueryable<AddressBookEntity> GetAddressBooksForTable()
        {
            return this.db.AddressBooks.Include(x => x.Groups).Include(x => x.Addresses);
        }

        /// <summary>
        /// The books that fit the slot setType (OneTouch takes one-touch books, the others normal books),
        /// and the books already chosen.
        /// </summary>
        public IQueryable<AddressBookEntity> GetAddressBooksForTable(AddressBookSetBook.SetType setType, ICollection<Guid> selectedIds)
        {
            var type = (int)(setType == AddressBookSetBook.SetType.OneTouch ? AddrBookType.OneTouch : AddrBookType.Normal);
            var ids = selectedIds ?? new List<Guid>();
            return GetAddressBooksForTable().Where(x => x.Type == type || ids.Contains(x.BookId));
        }

        public AddressBookEntity GetAddressBook(Guid bookId)
        {
            return this.db.AddressBooks.Include(x => x.Groups.Select(g => g.Addresses)).Include(x => x.Addresses).FirstOrDefault(x => x.BookId == bookId);
        }

        public AddressBookEntity AddOrUpdateAddressBook(AddressBookEntity entity)
        {
            var groups = entity.Groups ?? new List<AddressGroupEntity>();
            var addresses = entity.Addresses ?? new List<AddressBookAddressEntity>();
            entity.Groups = null;
            entity.Addresses = null;
            var existing = this.db.AddressBooks.Find(entity.BookId);
            if (existing == null)
            {
                this.db.AddressBooks.Add(entity);
                existing = entity;
            }
            else
            {
                this.db.Entry(existing).CurrentValues.SetValues(entity);
                this.db.AddressBookAddresses.RemoveRange(this.db.AddressBookAddresses.Where(x => x.BookId == entity.BookId));
                var groupIds = this.db.Groups.Where(g => g.BookId == entity.BookId).Select(g => g.GroupId).ToList();
                this.db.AddressGroupAddresses.RemoveRange(this.db.AddressGroupAddresses.Where(x => groupIds.Contains(x.GroupId)));
                this.db.Groups.RemoveRange(this.db.Groups.Where(g => g.BookId == entity.BookId));
            }
            this.db.SaveChanges();
            foreach (var addr in addresses) { addr.BookId = entity.BookId; this.db.AddressBookAddresses.Add(addr); }
            foreach (var group in groups) { group.BookId = entity.BookId; this.db.Groups.Add(group); }
            this.db.SaveChanges();
            return GetAddressBook(entity.BookId);
        }

        public AddressBookEntity DeleteAddressBook(Guid bookId)
        {
            var entity = GetAddressBook(bookId);
            if (entity != null)
            {
                foreach (var group in entity.Groups.ToList()) this.db.AddressGroupAddresses.RemoveRange(group.Addresses);
                this.db.Groups.RemoveRange(entity.Groups);
                this.db.AddressBookAddresses.RemoveRange(entity.Addresses);
                this.db.AddressBookSetBooks.RemoveRange(this.db.AddressBookSetBooks.Where(x => x.BookId == bookId));
                this.db.AddressBooks.Remove(entity);
                this.db.SaveChanges();
                s_logger.Info("delete address book {0}({1})", entity.Name, bookId);
            }
            return entity;
        }

        public IDictionary<string, int> GetAddressBookUsage()
        {
            return this.db.AddressBooks.GroupBy(b => b.Type).Select(g => new { g.Key, Count = g.Count() }).AsEnumerable()
                .ToDictionary(x => ((AddrBookType)x.Key).ToString(), x => x.Count);
        }
        #endregion

        #region Address book address
        public IQueryable<AddressBookAddressEntity> GetAddressBookAddrs()
        {
            return this.db.AddressBookAddresses;
        }

        public AddressBookAddressEntity GetAddressBookAddr(Guid bookId, Guid addrId)
        {
            return this.db.AddressBookAddresses.Find(bookId, addrId);
        }

        public AddressBookAddressEntity UpdateAddressBookAddress(AddressBookAddressEntity entity)
        {
            return this.AddOrUpdateEntity(entity, () => this.db.AddressBookAddresses.AsNoTracking().FirstOrDefault(x => x.BookId == entity.BookId && x.AddressId == entity.AddressId));
        }

        public void DeleteAddressBookAddress(Guid bookId, Guid addrId)
        {
            BatchDeleteAddressBookAddress(bookId, new[] { addrId });
        }

        public void BatchDeleteAddressBookAddress(Guid bookId, ICollection<Guid> addrIds)
        {
            this.db.AddressBookAddresses.RemoveRange(this.db.AddressBookAddresses.Where(x => x.BookId == bookId && addrIds.Contains(x.AddressId)));
            this.db.SaveChanges();
        }
        #endregion

        #region Address group
        public IQueryable<AddressGroupEntity> GetGroups()
        {
            return this.db.Groups;
        }

        public AddressGroupEntity GetGroup(Guid groupId)
        {
            return this.db.Groups.Include(x => x.Addresses).FirstOrDefault(x => x.GroupId == groupId);
        }

        public AddressGroupEntity AddOrUpdateAddressGroup(AddressGroupEntity entity)
        {
            var addresses = entity.Addresses ?? new List<AddressGroupAddressEntity>();
            entity.Addresses = null;
            this.db.AddressGroupAddresses.RemoveRange(this.db.AddressGroupAddresses.Where(x => x.GroupId == entity.GroupId));
            this.AddOrUpdateEntity(entity, () => this.db.Groups.AsNoTracking().FirstOrDefault(x => x.GroupId == entity.GroupId));
            this.db.AddressGroupAddresses.AddRange(addresses);
            this.db.SaveChanges();
            return entity;
        }

        public AddressGroupEntity DeleteGroup(Guid groupId)
        {
            var entity = GetGroup(groupId);
            if (entity != null)
            {
                this.db.AddressGroupAddresses.RemoveRange(entity.Addresses);
                this.db.Groups.Remove(entity);
                this.db.SaveChanges();
            }
            return entity;
        }
        #endregion

        #region Address book set
        public IQueryable<AddressBookSetEntity> GetAddressBookSets()
        {
            return this.db.AddressBookSets;
        }

        public AddressBookSetEntity GetAddressBookSet(Guid setId)
        {
            return this.db.AddressBookSets.Include(x => x.AddressBookSetBooks).Include(x => x.DeviceAddressBookSets).Include(x => x.DeviceGroupAddressBookSets)
                .FirstOrDefault(x => x.AddressBookSetId == setId);
        }

        public AddressBookSetEntity GetAddressBooksByAddrSet(Guid setId)
        {
            return this.db.AddressBookSets.Include(x => x.AddressBookSetBooks).FirstOrDefault(x => x.AddressBookSetId == setId);
        }

        public IEnumerable<Guid> GetAddressBookSetsHasAddressBook(Guid bookId)
        {
            return this.db.AddressBookSetBooks.Where(x => x.BookId == bookId).Select(x => x.AddressBookSetId).Distinct().ToList();
        }

        /// <summary>
        /// Saves the set with its books, devices and device groups; a device or group belongs to one set,
        /// so its link to another set is replaced.
        /// </summary>
        public AddressBookSetEntity AddOrUpdateAddressBookSet(AddressBookSetEntity entity)
        {
            var books = entity.AddressBookSetBooks ?? new List<AddressBookSetBookEntity>();
            var devices = entity.DeviceAddressBookSets ?? new List<DeviceAddressBookSetEntity>();
            var groups = entity.DeviceGroupAddressBookSets ?? new List<DeviceGroupAddressBookSetEntity>();
            entity.AddressBookSetBooks = null;
            entity.DeviceAddressBookSets = null;
            entity.DeviceGroupAddressBookSets = null;
            var id = entity.AddressBookSetId;
            var devIds = devices.Select(d => d.DeviceId).ToList();
            var groupIds = groups.Select(g => g.DeviceGroupId).ToList();
            this.db.AddressBookSetBooks.RemoveRange(this.db.AddressBookSetBooks.Where(x => x.AddressBookSetId == id));
            this.db.DeviceAddressBooks.RemoveRange(this.db.DeviceAddressBooks.Where(x => x.AddressBookSetId == id || devIds.Contains(x.DeviceId)));
            this.db.DeviceGroupAddressBookSets.RemoveRange(this.db.DeviceGroupAddressBookSets.Where(x => x.AddressBookSetId == id || groupIds.Contains(x.DeviceGroupId)));
            this.AddOrUpdateEntity(entity, () => this.db.AddressBookSets.AsNoTracking().FirstOrDefault(x => x.AddressBookSetId == id));
            this.db.AddressBookSetBooks.AddRange(books);
            this.db.DeviceAddressBooks.AddRange(devices);
            this.db.DeviceGroupAddressBookSets.AddRange(groups);
            this.db.SaveChanges();
            return entity;
        }

        public AddressBookSetEntity DeleteAddressBookSet(Guid setId)
        {
            var entity = GetAddressBookSet(setId);
            if (entity != null)
            {
                this.db.AddressBookSetBooks.RemoveRange(entity.AddressBookSetBooks);
                this.db.DeviceAddressBooks.RemoveRange(entity.DeviceAddressBookSets);
                this.db.DeviceGroupAddressBookSets.RemoveRange(entity.DeviceGroupAddressBookSets);
                this.db.AddressBookSets.Remove(entity);
                this.db.SaveChanges();
            }
            return entity;
        }

        public IQueryable<DeviceAddressBookSetEntity> GetDeviceAddressBookSetEntities()
        {
            return this.db.DeviceAddressBooks;
        }

        public IQueryable<DeviceGroupAddressBookSetEntity> GetDeviceGroupAddressBookSetEntities()
        {
            return this.db.DeviceGroupAddressBookSets;
        }

        public IQueryable<DeviceBaseEntity> GetDevices()
        {
            return this.db.SYS_Devices;
        }
        #endregion
    }
}
