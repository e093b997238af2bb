/*
 * Exposes addresses, address books, groups and address book sets stored through one
 * PrinterAbmDbAccessor, and the links between sets and devices. Most readers build an accessor
 * query, filter it, apply an optional Query through ExecuteQuery, and then either return the
 * entities or switch to memory with AsEnumerable and wrap each row in a model type. Writes turn
 * models into entities, pass them to the accessor, and wrap what comes back. The device lookups
 * split large id lists into chunks and open a fresh provider, with its own accessor, for each
 * chunk.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.DBModel;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager
{
    [SuppressMessage("ReSharper", "ArrangeThisQualifier")]
    [SuppressMessage("ReSharper", "UnusedParameter.Global")]
    [SuppressMessage("ReSharper", "RedundantArgumentDefaultValue")]
    public class PrinterAbmProvider : ProviderDisposable
    {
        /// <summary>
        /// Holds the same accessor object that was handed to the base constructor, typed as
        /// PrinterAbmDbAccessor so the plugin-specific queries can be reached.
        /// </summary>
        private readonly PrinterAbmDbAccessor db;
        /// <summary>
        /// Largest number of ids put into one query's Contains filter by the chunked device
        /// lookups.
        /// </summary>
        private const int ChunkSize = 3000;

        public PrinterAbmProvider() : base(new PrinterAbmDbAccessor())
        {
            // The as cast yields the accessor created in the constructor call above, because that
            // is the object the base class receives.
            db = DbAccessor as PrinterAbmDbAccessor;
        }

        #region Address

        public IEnumerable<AddressBase> GetAddresses()
        {
            // AsEnumerable moves execution into memory before mapping, so MapToAddressBase is not
            // translated into the database query.
            return db.GetAddresses().AsEnumerable().Select(x => x.MapToAddressBase());
        }

        public IEnumerable<AddressEntity> GetAddressEntities()
        {
            return db.GetAddresses().AsEnumerable();
        }

        public IEnumerable<AddressEntity> GetAddressEntities(AddrType addrType)
        {
            // With no AsEnumerable, the result is still a composable query, and the type filter
            // runs in the database when enumerated; the type is matched by the enum member's name
            // as text.
            return db.GetAddresses().Where(addr => addr.AddressType == addrType.ToString());
        }

        public IEnumerable<AddressEntity> GetAddressEntities(AddrType addrType, Query i_query)
        {
            // The type filter is applied first, so i_query only sees addresses of that type.
            return db.GetAddresses().Where(addr => addr.AddressType == addrType.ToString()).ExecuteQuery(i_query);
        }

        public IEnumerable<AddressBase> GetAddresses(AddrType addrType, Query i_query = null)
        {
            return db.GetAddresses().Where(addr => addr.AddressType == addrType.ToString()).ExecuteQuery(i_query).AsEnumerable().Select(x => x.MapToAddressBase());
        }

        public IEnumerable<Guid> GetAddressIds(AddrType addrType, Query i_query = null)
        {
            // Projecting to AddressId before AsEnumerable means only the ids are read from each
            // row.
            return db.GetAddresses().Where(addr => addr.AddressType == addrType.ToString()).ExecuteQuery(i_query).Select(entity => entity.AddressId).AsEnumerable();
        }

        public IEnumerable<Guid> GetAddressIdsDidntIncludeInAbk(AddrType addrType, Guid addrBookId, Query i_query = null)
        {
            // ids is not run here; it stays a deferred query and becomes a subquery of the
            // statement below.
            var ids = db.GetAddressBookAddrs().Where(addrBookAddr => addrBookAddr.BookId == addrBookId).Select(addr => addr.AddressId);
            // Gives ids of the given type that have no row in this book; i_query is applied after
            // both filters.
            return db.GetAddresses().Where(addr => addr.AddressType == addrType.ToString()).Where(addr => !ids.Contains(addr.AddressId)).ExecuteQuery(i_query).Select(entity => entity.AddressId).AsEnumerable();
        }

        public IEnumerable<Guid> GetAddressIdsIncludedInAbk(Guid addrBookId, Query i_query = null)
        {
            // i_query works on the book-address link rows, before they are reduced to address ids.
            return db.GetAddressBookAddrs().Where(addrBookAddr => addrBookAddr.BookId == addrBookId).ExecuteQuery(i_query).Select(addrBookAddr => addrBookAddr.AddressId).AsEnumerable();
        }

        public AddressBase GetAddress(Guid i_addrId)
        {
            var entity = db.GetAddress(i_addrId);

            // An unknown id yields null rather than an exception.
            return entity != null ? entity.MapToAddressBase() : null;
        }

        public AddressBase AddOrUpdateAddress(AddressBase i_addr)
        {
            // A null address is returned as null without reaching the database.
            if (i_addr == null) return null;

            var entity = i_addr.MapToAddressEntity(db);
            // The caller gets the mapped result of the accessor's save, not the object passed in.
            return db.AddOrUpdateAddress(entity).MapToAddressBase();
        }

        public void AddOrUpdateAddresses(List<AddressBase> addresses, Action<AddressImportResult> updateResult, string lang = null)
        {
            // The per-address outcome is reported through updateResult, and lang is passed on
            // unchanged.
            db.AddOrUpdateAddresses(addresses, updateResult, lang);
        }

        public List<Guid> AddOrUpdateAbkAddresses(List<AddressBase> addresses, Action<AddressImportResult> updateResult, string lang = null)
        {
            return db.AddOrUpdateAbkAddresses(addresses, updateResult, lang);
        }

        public AddressBase DeleteAddress(Guid i_addrId)
        {
            // Guid.Empty returns null without a database call.
            if (i_addrId == Guid.Empty) return null;

            return db.DeleteAddress(i_addrId).MapToAddressBase();
        }

        public void DeleteAddresses(IEnumerable<Guid> addrIds)
        {
            // Empty ids are dropped, and the list is materialized so the accessor gets a fixed
            // collection.
            db.DeleteAddresses(addrIds.Where(x => x != Guid.Empty).ToList());
        }
        #endregion


        #region Address Book
        public IEnumerable<AddressBook> GetAddressBooks(Query i_query = null)
        {
            // Each book entity is wrapped in an AddressBook model after the query has run.
            return db.GetAddressBooksForTable().ExecuteQuery(i_query).AsEnumerable().Select(entity => new AddressBook(entity));
        }

        public IEnumerable<AddressBookEntity> GetAddressBooksForTable(Query i_query = null)
        {
            return db.GetAddressBooksForTable().ExecuteQuery(i_query).AsEnumerable();
        }

        public IEnumerable<AddressBookEntity> GetAddressBooksForTable(AddressBookSetBook.SetType setType, QueryAddressBook queryAddressBook)
        {
            // The set type and the selected book ids narrow the books before AddressBookQuery is
            // applied.
            return db.GetAddressBooksForTable(setType, queryAddressBook.SelectedAddressBookIds).ExecuteQuery(queryAddressBook.AddressBookQuery).AsEnumerable();
        }

        public AddressBook GetAddressBook(Guid addressBookId)
        {
            var addressBook = db.GetAddressBook(addressBookId);
            return addressBook == null ? null : new AddressBook(addressBook);
        }

        public AddressBook SaveAddressBook(AddressBook addressBook)
        {
            // The returned model is built from the entity the accessor gives back after saving.
            return new AddressBook(db.AddOrUpdateAddressBook(addressBook.ModelToEntity()));
        }

        public AddressBook DeleteAddressBook(Guid addressBookId)
        {
            var addressBook = db.DeleteAddressBook(addressBookId);
            return addressBook == null ? null : new AddressBook(addressBook);
        }

        public IEnumerable<AddressBookAddressEntity> GetAddressBookAddrs()
        {
            return db.GetAddressBookAddrs().AsEnumerable();
        }

        public AddressBookAddress GetAddressBookAddr(Guid bookId, Guid addrId)
        {
            var entity = db.GetAddressBookAddr(bookId, addrId);

            return entity != null ? new AddressBookAddress(entity) : null;
        }

        public AddressBookAddress UpdateAddressBookAddress(AddressBookAddress i_addressBookAddress)
        {
            if (i_addressBookAddress == null) return null;

            var entity = i_addressBookAddress.ModelToEntity();
            // The returned model is built from the entity the accessor returns after the update.
            return new AddressBookAddress(db.UpdateAddressBookAddress(entity));
        }

        public void DeleteAddressBookAddress(Guid bookId, Guid addrId)
        {
            db.DeleteAddressBookAddress(bookId, addrId);
        }

        public void BatchDeleteAddressBookAddress(Guid bookId, ICollection<Guid> addrIds)
        {
            db.BatchDeleteAddressBookAddress(bookId, addrIds);
        }

        public IEnumerable<AddressBookAddressEntity> GetExistAddressEntitiesInAddressBook(Guid addrBookId, Query i_query = null)
        {
            // Include loads each link's Address in the same query, so the caller can read it
            // without further loads.
            return db.GetAddressBookAddrs().Include(addrBookAddr => addrBookAddr.Address).Where(addrBookAddr => addrBookAddr.BookId == addrBookId).ExecuteQuery(i_query).AsEnumerable();
        }

        public IEnumerable<AddressInAddressBook> GetExistAddressesInAddressBook(Guid addrBookId, Query i_query = null)
        {
            return db.GetAddressBookAddrs().Include(addrBookAddr => addrBookAddr.Address).Where(addrBookAddr => addrBookAddr.BookId == addrBookId).ExecuteQuery(i_query).AsEnumerable().Select(addrBookAddr => new AddressInAddressBook(addrBookAddr));
        }

        public AddressInAddressBook GetAddressInAddressBook(Guid addrBookId, Guid addrId, Query i_query = null)
        {
            // The match on addrId happens in memory after i_query has run. For example, if i_query
            // keeps only the first 20 rows of the book and the address is row 50, the result is
            // null even though the link exists.
            return db.GetAddressBookAddrs().Include(addrBookAddr => addrBookAddr.Address).Where(addrBookAddr => addrBookAddr.BookId == addrBookId).ExecuteQuery(i_query).AsEnumerable().Select(addrBookAddr => new AddressInAddressBook(addrBookAddr)).FirstOrDefault(addrInAddrBook => addrInAddrBook.Address.AddressId == addrId);
        }

        public IEnumerable<AddressBase> GetNotExistAddressesInAddressBook(AddrType addrType, Guid addrBookId, Query i_query = null)
        {
            var ids = db.GetAddressBookAddrs().Where(addrBookAddr => addrBookAddr.BookId == addrBookId).Select(addr => addr.AddressId);
            // Same selection as GetAddressIdsDidntIncludeInAbk, but whole rows are returned,
            // mapped to AddressBase.
            return db.GetAddresses().Where(addr => addr.AddressType == addrType.ToString()).Where(addr => !ids.Contains(addr.AddressId)).ExecuteQuery(i_query).AsEnumerable()
                .Select(x => x.MapToAddressBase());
        }

        public IEnumerable<AddressEntity> GetNotExistAddressEntitiesInAddressBook(AddrType addrType, Guid addrBookId, Query i_query = null)
        {
            var ids = db.GetAddressBookAddrs()
                .Where(addrBookAddr => addrBookAddr.BookId == addrBookId)
                .Select(addr => addr.AddressId);
            // Unlike GetNotExistAddressesInAddressBook, this returns the query result without
            // mapping.
            return db.GetAddresses()
                .Where(addr => addr.AddressType == addrType.ToString())
                .Where(addr => !ids.Contains(addr.AddressId))
                .ExecuteQuery(i_query);
        }

        public IEnumerable<Guid> GetAddressBookSetsHasAddressBook(Guid bookId)
        {
            return db.GetAddressBookSetsHasAddressBook(bookId);
        }

        

        public IEnumerable<AddressGroup> GetGroups(Guid bookId, Query i_query = null)
        {
            // The Include calls for Addresses and AddressBook load both with each group, before
            // the AddressGroup models are built.
            return db.GetGroups().Include(x => x.Addresses).Include(x => x.AddressBook).Where(group => group.BookId == bookId).ExecuteQuery(i_query).AsEnumerable().Select(x => new AddressGroup(x));
        }

        public AddressGroup GetGroup(Guid groupId)
        {
            var entity = db.GetGroup(groupId);
            return entity == null ? null : new AddressGroup(entity);
        }

        public void AddOrUpdateGroup(AddressGroup i_group)
        {
            var entity = i_group.ModelToEntity();
            db.AddOrUpdateAddressGroup(entity);
        }

        public AddressGroup DeleteAddressGroup(Guid i_groupId)
        {
            if (i_groupId == Guid.Empty) return null;

            var entity = db.DeleteGroup(i_groupId);

            return entity == null ? null : new AddressGroup(entity);
        }

        public IEnumerable<AddressBookSetEntity> GetAddressBookSetEntities()
        {
            return db.GetAddressBookSets()
                .Include(x => x.AddressBookSetBooks)
                .Include(x => x.DeviceGroupAddressBookSets)
                .Include(x => x.DeviceAddressBookSets)
                .AsEnumerable();
        }
        public IEnumerable<AddressBookSet> GetAddressBookSets(Query i_query = null)
        {
            // Loads each set with its book links, group links and device links, including each
            // linked device.
            return db.GetAddressBookSets()
                .Include(x => x.AddressBookSetBooks)
                .Include(x => x.DeviceGroupAddressBookSets)
                .Include(x => x.DeviceAddressBookSets.Select(set => set.Device))
                .ExecuteQuery(i_query)
                .AsEnumerable()
                .Select(x => {
                    // Keeps only links whose device is in the Managed state, replacing the
                    // collection on the loaded entity; a null collection stays null.
                    x.DeviceAddressBookSets = x.DeviceAddressBookSets?.Where(dev => dev.Device.State == (int)DeviceBase.DeviceState.Managed).ToList();
                    return x;
                })
                .Select(x => new AddressBookSet(x));

        }

        public IEnumerable<AddressBookSetSummary> GetAddressBookSummaries(string lang,Query query = null)
        {
            // Sets are materialized first; each book count then comes from a separate
            // GetAddressBook lookup, so there is one database read per book in each summary.
            var addressBookSetSummaries = GetAddressBookSets(query).ToList()
                .Select(x => new AddressBookSetSummary(x, book => GetAddressBook(book.AddressBookId).AddressCounts)).ToList();
            // Every summary gets the same localized text, looked up once for lang.
            var l10nResourceDeviceRelation = L10N.X("abm", "addressbook-sets.component.device-relation.detail",lang);
            addressBookSetSummaries.ForEach(x => x.RelatedDevice = l10nResourceDeviceRelation);

            return addressBookSetSummaries;
        }

        public AddressBookSet GetAddressBookSet(Guid addressBookSetId)
        {
            var entity = db.GetAddressBookSet(addressBookSetId);
            return entity == null ? null : new AddressBookSet(entity);
        }

        public AddressBookSet AddOrUpdateAddressBookSet(AddressBookSet i_addressBookSet)
        {
            var entity = i_addressBookSet.ModelToEntity();
            return new AddressBookSet(db.AddOrUpdateAddressBookSet(entity));
        }

        public AddressBookSet DeleteAddressBookSet(Guid i_addressBookSetId)
        {
            var entity = db.DeleteAddressBookSet(i_addressBookSetId);

            return entity == null ? null : new AddressBookSet(entity);
        }

        public IEnumerable<AddressBookSetBook> GetAddressBooksBySetId(Guid id)
        {
            var addressBookSet = db.GetAddressBooksByAddrSet(id);
            // A missing set gives null, not an empty sequence.
            if (addressBookSet == null) return null;
            var books = addressBookSet.AddressBookSetBooks;
            // Books come back ordered by their Type.
            return books == null ? null : books.OrderBy(e => e.Type).Select(book => new AddressBookSetBook(book));
        }

        public ICollection<NodeIdWithSet> GetDevicesAddressBookSets(ICollection<Guid> devIds)
        {
            var devIdWithSet = new HashSet<NodeIdWithSet>();
            // All set names are read once into a lookup by id. Each device link must refer to a
            // set in this lookup, or the indexer throws KeyNotFoundException.
            var setDict = db.GetAddressBookSets().ToDictionary(s => s.AddressBookSetId, s => s.Name);
            // Ids are split by SliceIntoChunk with ChunkSize, so no single query carries the whole
            // list in its Contains filter.
            foreach (var idsInChunk in devIds.SliceIntoChunk(ChunkSize))
            {
                var idsInChunkHash = new HashSet<Guid>(idsInChunk);
                // Each chunk runs on a new provider and accessor, which the using block disposes
                // before the next chunk starts.
                using (var provider = new PrinterAbmProvider())
                {
                    // The HashSet removes duplicate ids within a chunk before the filter is built.
                    foreach (var dev in provider.db.GetDeviceAddressBookSetEntities().Where(dev=> idsInChunkHash.Contains(dev.DeviceId)).AsEnumerable())
                    {
                        devIdWithSet.Add(new NodeIdWithSet()
                        {
                            Id = dev.DeviceId,
                            SetId = dev.AddressBookSetId,
                            SetName = setDict[dev.AddressBookSetId]
                        });
                    }
                }
            }

            return devIdWithSet;
        }

        public ICollection<NodeIdWithSet> GetDeviceGroupAddressBookSet(ICollection<Guid> groupIds)
        {
            var dict = db.GetAddressBookSets().ToDictionary(s => s.AddressBookSetId, s => s.Name);
            // Unlike the device lookup, every group id goes into one query without chunking; the
            // set names are resolved from the lookup built just above.
            return db.GetDeviceGroupAddressBookSetEntities().Where(group => groupIds.Contains(group.DeviceGroupId)).AsEnumerable().Select(entity => new NodeIdWithSet()
            {
                Id = entity.DeviceGroupId,
                SetId = entity.AddressBookSetId,
                SetName = dict[entity.AddressBookSetId]
            }).ToList();
        }
        #endregion

        public int CountManaged(IEnumerable<Guid> deviceIds)
        {
            var ret = 0;
            // Counts are summed chunk by chunk. For ids {A, A, B} in one chunk, both managed, the
            // HashSet reduces them to {A, B} and adds 2.
            foreach (var idsInChunk in deviceIds.SliceIntoChunk(ChunkSize))
            {
                var hash = new HashSet<Guid>(idsInChunk);
                using (var provider = new PrinterAbmProvider())
                {
                    // Only devices in the Managed state are counted, and each chunk uses its own
                    // provider.
                    ret += provider.db.GetDevices().Where(d => d.State == (int)DeviceBase.DeviceState.Managed && hash.Contains(d.DeviceId)).AsEnumerable().Count();
                }
            }
            return ret;
        }

        public IDictionary<string, IDictionary<string, int>> GetUsage()
        {
            // The usage maps from the accessor are grouped under two fixed keys, "addresses" and
            // "books".
            return new Dictionary<string, IDictionary<string, int>>
            {
                { "addresses", db.GetAddressUsage() },
                { "books", db.GetAddressBookUsage() },
            };
        }
    }

    
}
