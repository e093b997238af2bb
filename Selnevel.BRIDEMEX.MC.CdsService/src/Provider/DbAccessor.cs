/*
 * Wraps one Entity Framework 6 context, inherited from DbDisposable as db, with query, save and
 * delete methods for the firmware-delivery tables: device products and their base-set links, base
 * and additional sets, firm components and files, firm groups, deliveries and their components,
 * update rules and ways, rule files, comparison options, compatibility infos and the current
 * firmware of each device. Most read methods return deferred queries, so the SQL runs only when
 * the caller enumerates, and the context must still be alive then. Delete and update methods
 * written out here block on SaveChangesAsync themselves. Separate calls therefore commit
 * separately unless the caller wraps them in the transaction from BeginTransaction. The
 * FirmUpdateLog methods join delivery rows from this database with devices read from a
 * NodeProvider, matching on serial number. LocalLoad and LocalSave pairs read rows untracked and
 * bulk-insert rows, and LocalDelete clears several tables in one save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLOG = NLog;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.CdsService.DbModel;
using Selnevel.BRIDEMEX.MC.CdsService.Model;
using Selnevel.BRIDEMEX.MC.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.CdsService.Provider
{
    internal class DbAccessor : DbDisposable<CdsServiceDbContext>
    {
        /// <summary>
        /// NLog logger for this class; only UpdateFirmDeliveryBases writes to it, once for each row
        /// it updates.
        /// </summary>
        private static NLOG.Logger s_logger = NLOG.LogManager.GetCurrentClassLogger();

        #region FirmUpdateLog

        /// <summary>
        /// Builds one log row for each pair of stored delivery base and device with the same serial
        /// number. Devices are limited to members of groupId, unless it is Guid.Empty, and to those
        /// passing deviceFilters. The device side is filtered in memory and the delivery side is
        /// loaded in full, so the cost grows with both the device count and the number of stored
        /// deliveries.
        /// </summary>
        public IQueryable<FirmUpdateLogEntity> GetFirmUpdateLogs(NodeProvider ndProvider, Guid groupId, ICollection<Filter> deviceFilters = null)
        {
            // Copies the provider's devices into a list. AsQueryable over a list makes the group
            // and filter predicates below run in memory as LINQ to Objects, not as SQL.
            var dbset = ndProvider.GetDevices(null).ToList().AsQueryable();
            // Guid.Empty means no group restriction. Any other id keeps only devices listed as
            // members of that group.
            if (groupId != Guid.Empty)
            {
                // The member ids are materialized once, so the Contains check below tests a list
                // instead of calling the provider again for each device.
                var members = ndProvider.GetGroupMembers(groupId, null).Select(g => g.DeviceId).ToList();
                dbset = dbset.Where(d => members.Contains(d.DeviceId));
            }
            // The AND expression built from deviceFilters is added to the in-memory device
            // sequence. Nothing is evaluated here; the predicates run only when the join below
            // enumerates the devices.
            dbset = dbset.Where(Filter.CreateAndExpression<DeviceBase>(deviceFilters));

            // GroupJoin runs in the database and pairs every delivery base with all of its
            // components, or with an empty group when it has none. ToList then loads every such
            // pair before the in-memory Join with devices on SerialNumber. The Join is inner: a
            // base whose serial matches no filtered device is dropped, and a serial shared by two
            // devices yields two rows. Example: bases for serials A, A and B, with one device A in
            // the filter, give two log rows.
            var items = db.CDS_FirmDeliveryBases.GroupJoin(db.CDS_FirmDeliveryComponents,
                                                           firmBase => firmBase.DeliveryId,
                                                           deliveryFirm => deliveryFirm.DeliveryId,
                                                           (firmBase, deliveryFirms) => new
                                                           {
                                                               firmBase = firmBase,
                                                               deliveryFirms = deliveryFirms
                                                           }).ToList()
                                                             .Join(dbset,
                                                             firmBaseNDeliveryFirms => firmBaseNDeliveryFirms.firmBase.SerialNumber,
                                                             device => device.SerialNumber,
                                                             (firmBaseNDeliveryFirms, device) => UpdateLogEntityConvert(firmBaseNDeliveryFirms.firmBase,
                                                                                                                        firmBaseNDeliveryFirms.deliveryFirms,
                                                                                                                        device)
                                                          );
            // items is a deferred Enumerable.Join over the loaded list. Each enumeration of the
            // returned queryable reruns the device filters and UpdateLogEntityConvert and creates
            // fresh entities, and any operator a caller adds also runs in memory.
            return items.AsQueryable();
        }

        /// <summary>
        /// Returns every delivery recorded for one device's serial number, each filled from a
        /// CONTENTS_LIST_VER component if one exists. Unlike GetFirmUpdateLogs, the whole query,
        /// projection included, runs in SQL, and DeviceId is the only device field set. DeviceId
        /// must resolve to a device, because its SerialNumber and DeviceId are read into the query.
        /// </summary>
        public IQueryable<FirmUpdateLogEntity> GetDeviceFirmUpdateLogs(NodeProvider ndProvider, Guid DeviceId)
        {
            var device = ndProvider.GetDevice(DeviceId);
            
            // The components are filtered to CONTENTS_LIST_VER before the GroupJoin, so the
            // FirstOrDefault calls in the projection can only read a component of that type.
            // ToList runs the query at once, before the method returns.
            var items = db.CDS_FirmDeliveryBases.Where(fb => fb.SerialNumber == device.SerialNumber).GroupJoin(db.CDS_FirmDeliveryComponents.Where(c => c.FirmType == "CONTENTS_LIST_VER"),
                                                          firmBase => firmBase.DeliveryId,
                                                          deliveryFirm => deliveryFirm.DeliveryId,
                                                          (firmBase, deliveryFirms) => new FirmUpdateLogEntity()
                                                          {
                                                              FirmVersionCur = deliveryFirms.FirstOrDefault().FirmVersionCur,
                                                              FirmVersionUpd = deliveryFirms.FirstOrDefault().FirmVersionUpd,
                                                              FirmType = deliveryFirms.FirstOrDefault().FirmType,
                                                              SetId = firmBase.BaseSetId,
                                                              Status = firmBase.Status,
                                                              DeliveryTime = firmBase.DeliveryTime,
                                                              SerialNumber = firmBase.SerialNumber,
                                                              ResultCode = firmBase.ResultCode,
                                                              DeviceId = device.DeviceId,
                                                              DeliveryId = firmBase.DeliveryId
                                                          }).ToList().AsQueryable();
            return items;
        }
        /// <summary>
        /// Lists the components of one delivery, except types starting with optlang. Each row is
        /// stamped with the delivery base's status, time and result code and with the id of the
        /// device whose serial matches that base. deliveryId is expected to name a stored base, and
        /// its serial a known device, because values are read from both objects while the query is
        /// built.
        /// </summary>
        public IQueryable<FirmUpdateLogDetailEntity> GetFirmUpdateLogDetails(NodeProvider ndProvider, long deliveryId)
        {
            // Find checks the entities this context already tracks before querying the database,
            // and returns null for an unknown id.
            var firmBase = GetFirmDeliveryBase(deliveryId);
            // Scans the provider's full device list for the first device with the delivery's
            // serial number.
            var device = ndProvider.GetDevices(null).FirstOrDefault(d => d.SerialNumber == firmBase.SerialNumber);
            // StartsWith becomes a SQL LIKE prefix match, so only the leading optlang prefix is
            // excluded. For example, optlang_en is dropped, while a type with optlang in the
            // middle of its name is kept.
            var items = db.CDS_FirmDeliveryComponents.Where(d => d.DeliveryId == deliveryId && !d.FirmType.StartsWith("optlang")).Select(fd => new FirmUpdateLogDetailEntity()
            {
                DeviceId = device.DeviceId,
                DeliveryId = firmBase.DeliveryId,
                FirmType = fd.FirmType,
                FirmVersionCur = fd.FirmVersionCur,
                FirmVersionUpd = fd.FirmVersionUpd,
                SetId = fd.SetId,
                Status = firmBase.Status,
                DeliveryTime = firmBase.DeliveryTime,
                SerialNumber = firmBase.SerialNumber,
                ResultCode = firmBase.ResultCode
            }).ToList().AsQueryable();
            return items;
        }

        /// <summary>
        /// Flattens one delivery base, its components and its matched device into a log row. The
        /// three firmware fields come from the first CONTENTS_LIST_VER component and stay null when
        /// the base has none. A null device yields null instead of a row.
        /// </summary>
        private static FirmUpdateLogEntity UpdateLogEntityConvert(FirmDeliveryBaseEntity firmBase, IEnumerable<FirmDeliveryComponentEntity> deliveryFirms, DeviceBase device)
        {
            var firm = deliveryFirms.FirstOrDefault(c => c.FirmType == "CONTENTS_LIST_VER");
            if (device != null)
            {
                var log = new FirmUpdateLogEntity();
                log.FirmVersionCur = firm?.FirmVersionCur;
                log.FirmVersionUpd = firm?.FirmVersionUpd;
                log.FirmType = firm?.FirmType;
                log.SetId = firmBase.BaseSetId;
                log.Status = firmBase.Status;
                log.DeliveryTime = firmBase.DeliveryTime;
                log.SerialNumber = firmBase.SerialNumber;
                log.ResultCode = firmBase.ResultCode;
                log.DeviceName = device.DeviceName;
                log.DeviceId = device.DeviceId;
                log.ProductName = device.ProductName;
                log.Manufacturer = device.Manufacturer;
                log.IPv4Address = device.IPv4Address;
                log.MacAddress = device.PhysicalAddress.ToString();
                log.DeliveryId = firmBase.DeliveryId;
                return log;
            }
            return null;
        }

        #endregion FirmUpdateLog


        #region CDS_DeviceProductBaseSet
        /// <summary>
        /// Returns a composable query with each row's BaseSet and that set's FirmGroup loaded
        /// eagerly. The Include strings are navigation paths and must match the property names
        /// exactly.
        /// </summary>
        public IQueryable<DeviceProductBaseSetEntity> GetBaseSetInfos()
        {
            return db.CDS_DeviceProductBaseSet.Include("BaseSet")
                                              .Include("BaseSet.FirmGroup");
        }
        #endregion CDS_BaseSet


        #region DeviceProducts

        /// <summary>
        /// AsNoTracking reads rows without attaching them to the context, so edits made to the
        /// results are not saved by a later SaveChanges on this context.
        /// </summary>
        public IEnumerable<DeviceProductEntity> LocalLoadDeviceProducts()
        {
            return db.CDS_DeviceProducts.AsNoTracking();
        }

        /// <summary>
        /// AddRange marks every entity as new, so the save inserts them all. An entity whose key
        /// already exists in the table makes the save fail, and Wait rethrows that failure wrapped
        /// in an AggregateException.
        /// </summary>
        public void LocalSaveDeviceProducts(IEnumerable<DeviceProductEntity> i_entities)
        {
            db.CDS_DeviceProducts.AddRange(i_entities);
            db.SaveChangesAsync().Wait();
        }

        /// <summary>
        /// Returns the DbSet itself. Each enumeration queries the table again, and the rows read
        /// this way are tracked by the context.
        /// </summary>
        public IEnumerable<DeviceProductEntity> GetDeviceProducts()
        {
            return db.CDS_DeviceProducts;
        }


        /// <summary>
        /// code is the primary key value; the result is null when no product has it.
        /// </summary>
        public DeviceProductEntity GetDeviceProduct(string code)
        {
            return db.CDS_DeviceProducts.Find(code);
        }


        /// <summary>
        /// Contains over the local array becomes a SQL IN list, so an empty productCodes matches no
        /// row.
        /// </summary>
        public IEnumerable<DeviceProductEntity> GetDeviceProducts(params string[] productCodes)
        {
            return db.CDS_DeviceProducts.Where(d => productCodes.Contains(d.DeviceProductCode));
        }


        /// <summary>
        /// Finds a product whose band range covers band, using string comparison in the database.
        /// The length check comes first because string order matches numeric order only for strings
        /// of equal length. With From 1000 and To 1999, band 1500 matches, while band 150 has
        /// length 3 and is skipped even though it sorts between them. There is no ordering, so when
        /// several ranges match, which one comes back is not fixed.
        /// </summary>
        public DeviceProductEntity GetDeviceProductInBand(string band)
        {
            return db.CDS_DeviceProducts.FirstOrDefault(d => (d.DataBandFrom.Length == band.Length)
                                                                     && (d.DataBandFrom.CompareTo(band) <= 0)
                                                                     && (d.DataBandTo.CompareTo(band) >= 0));
        }


        /// <summary>
        /// Hands the base-class helper the entity and a lookup of the stored row by the same key.
        /// Every AddOrUpdate, Set and Add method in this class follows this pattern with its own
        /// key fields; what happens to an existing row, and when the change is saved, is decided by
        /// that helper.
        /// </summary>
        public DeviceProductEntity AddOrUpdateDeviceProduct(DeviceProductEntity entity)
        {
            return AddOrUpdateEntity(entity, () => GetDeviceProduct(entity.DeviceProductCode));
        }


        public void AddOrUpdateDeviceProducts(IEnumerable<DeviceProductEntity> entities)
        {
            // The lookup is called with each entity in turn, so every element is matched against
            // the store by its own DeviceProductCode.
            AddOrUpdateEntities(entities, e => GetDeviceProduct(e.DeviceProductCode));
        }


        /// <summary>
        /// Removes the products with the given codes and saves even when none matched; when no
        /// codes are given, nothing is removed.
        /// </summary>
        public void DeleteDeviceProducts(params string[] productCodes)
        {
            db.CDS_DeviceProducts.RemoveRange(GetDeviceProducts(productCodes));
            db.SaveChangesAsync().Wait();
        }
        #endregion DeviceProducts


        #region DeviceProductBaseSets

        /// <summary>
        /// Untracked read of every link between a device product and a base set.
        /// </summary>
        public IEnumerable<DeviceProductBaseSetEntity> LocalLoadDeviceProductBaseSets()
        {
            return db.CDS_DeviceProductBaseSet.AsNoTracking();
        }

        /// <summary>
        /// Bulk insert. A BaseSetId and DeviceProductCode pair that is already stored makes the
        /// save fail.
        /// </summary>
        public void LocalSaveDeviceProductBaseSets(IEnumerable<DeviceProductBaseSetEntity> i_entities)
        {
            db.CDS_DeviceProductBaseSet.AddRange(i_entities);
            db.SaveChangesAsync().Wait();
        }

        public IEnumerable<DeviceProductBaseSetEntity> GetDeviceProductBaseSets()
        {
            return db.CDS_DeviceProductBaseSet;
        }


        public IEnumerable<DeviceProductBaseSetEntity> GetDeviceProductBaseSets(string deviceProductCode)
        {
            // Every base-set link of one product code.
            return db.CDS_DeviceProductBaseSet.Where(d => d.DeviceProductCode == deviceProductCode);
        }

        public IEnumerable<DeviceProductBaseSetEntity> GetDeviceProductBaseSets(long baseSetId)
        {
            // Every product link of one base set.
            return db.CDS_DeviceProductBaseSet.Where(d => d.BaseSetId == baseSetId);
        }


        /// <summary>
        /// The negated Contains becomes NOT IN, so an empty exclusion list returns every link.
        /// </summary>
        public IEnumerable<DeviceProductBaseSetEntity> GetDeviceProductBaseSets(IEnumerable<long> excludeBaseSetIds)
        {
            return db.CDS_DeviceProductBaseSet.Where(d => !excludeBaseSetIds.Contains(d.BaseSetId));
        }


        /// <summary>
        /// Find takes the key values in the entity's key order, here BaseSetId and then
        /// DeviceProductCode; the two arguments must keep that order.
        /// </summary>
        public DeviceProductBaseSetEntity GetDeviceProductBaseSet(long baseSetId, string deviceProductCode)
        {
            return db.CDS_DeviceProductBaseSet.Find(baseSetId, deviceProductCode);
        }


        public DeviceProductBaseSetEntity AddDeviceProductBaseSet(DeviceProductBaseSetEntity entity)
        {
            // Calls the base AddEntity helper explicitly. The lookup finds any stored row with the
            // same base set and product pair.
            return base.AddEntity<DeviceProductBaseSetEntity>(entity, () => GetDeviceProductBaseSet(entity.BaseSetId, entity.DeviceProductCode));
        }


        public void AddDeviceProductBaseSets(IEnumerable<DeviceProductBaseSetEntity> entities)
        {
            // Each element is looked up by its own base set and product pair before the helper
            // handles it.
            AddEntities(entities, e => GetDeviceProductBaseSet(e.BaseSetId, e.DeviceProductCode));
        }


        /// <summary>
        /// Removes every product link of one base set in a single save, which runs even when the
        /// base set had no links.
        /// </summary>
        public void DeleteDeviceProductBaseSet(long baseSetId)
        {
            db.CDS_DeviceProductBaseSet.RemoveRange(GetDeviceProductBaseSets(baseSetId));
            db.SaveChangesAsync().Wait();
        }

        #endregion DeviceProductBaseSets


        #region *CDS_DeviceProductBaseSet*

        #region FirmComponentFirmFiles

        /// <summary>
        /// Composable query over the links between components and files, with both ends loaded
        /// eagerly.
        /// </summary>
        public IQueryable<FirmComponentFirmFileEntity> GetFirmComponentFileInfos()
        {
            return db.CDS_FirmComponentFirmFile.Include("FirmComponent")
                                               .Include("FirmFile");
        }


        /// <summary>
        /// Untracked links limited to the given set ids through a SQL IN list.
        /// </summary>
        public IEnumerable<FirmComponentFirmFileEntity> LocalLoadFirmComponentFirmFiles(IEnumerable<long> setIds)
        {
            return db.CDS_FirmComponentFirmFile.AsNoTracking().Where(e => setIds.Contains(e.SetId));
        }

        public void LocalSaveFirmComponentFirmFiles(IEnumerable<FirmComponentFirmFileEntity> i_entities)
        {
            db.CDS_FirmComponentFirmFile.AddRange(i_entities);
            db.SaveChangesAsync().Wait();
        }

        public IEnumerable<FirmComponentFirmFileEntity> GetFirmComponentFirmFiles()
        {
            return db.CDS_FirmComponentFirmFile;
        }


        public IEnumerable<FirmComponentFirmFileEntity> GetFirmComponentFirmFiles(IEnumerable<long> setIds)
        {
            // Tracked links for any of the given set ids; the query stays deferred until it is
            // enumerated.
            return db.CDS_FirmComponentFirmFile.Where(f => setIds.Contains(f.SetId));
        }


        public FirmComponentFirmFileEntity GetFirmComponentFirmFile(Guid firmComponentId, Guid firmFileId)
        {
            // The key order is component id, then file id.
            return db.CDS_FirmComponentFirmFile.Find(firmComponentId, firmFileId);
        }


        public FirmComponentFirmFileEntity SetFirmComponentFirmFile(FirmComponentFirmFileEntity entity)
        {
            return AddOrUpdateEntity(entity, () => GetFirmComponentFirmFile(entity.FirmComponentId, entity.FirmFileId));
        }


        public void AddFirmComponentFirmFiles(IEnumerable<FirmComponentFirmFileEntity> entities)
        {
            AddEntities(entities, e => GetFirmComponentFirmFile(e.FirmComponentId, e.FirmFileId));
        }


        /// <summary>
        /// Any runs an EXISTS query first, so an empty match skips the save. RemoveRange then runs
        /// the query again to load the rows it marks as deleted.
        /// </summary>
        public void DeleteFirmComponentFirmFiles(IEnumerable<long> setIds)
        {
            var entities = GetFirmComponentFirmFiles(setIds);
            if (entities.Any())
            {
                db.CDS_FirmComponentFirmFile.RemoveRange(entities);
                db.SaveChangesAsync().Wait();
            }
        }

        #endregion FirmComponentFirmFiles


        #region FirmDelivery

        public IEnumerable<FirmDeliveryEntity> GetFirmDeliveries()
        {
            return db.CDS_FirmDeliveries;
        }


        public FirmDeliveryEntity GetFirmDelivery(long id)
        {
            // Key lookup by delivery id; the result is null when the id is not stored.
            return db.CDS_FirmDeliveries.Find(id);
        }


        public FirmDeliveryEntity AddOrUpdateFirmDelivery(FirmDeliveryEntity entity)
        {
            return AddOrUpdateEntity(entity, () => GetFirmDelivery(entity.DeliveryId));
        }


        /// <summary>
        /// An id with no row is a silent no-op. Otherwise the single row is removed and saved at
        /// once.
        /// </summary>
        public void DeleteFirmDelivery(long id)
        {
            var entity = GetFirmDelivery(id);
            if (entity != null)
            {
                db.CDS_FirmDeliveries.Remove(entity);
                db.SaveChangesAsync().Wait();
            }
        }


        /// <summary>
        /// Count issues a COUNT query and RemoveRange runs the filter again to load the rows, so
        /// this takes two round trips. When nothing matches, there is no save.
        /// </summary>
        public void DeleteFirmDeliveries(IEnumerable<long> ids)
        {
            var entities = db.CDS_FirmDeliveries.Where(d => ids.Contains(d.DeliveryId));
            if (entities.Count() != 0)
            {
                db.CDS_FirmDeliveries.RemoveRange(entities);
                db.SaveChangesAsync().Wait();
            }
        }

        #endregion FirmDelivery


        #region FirmDeliveryBase

        public IEnumerable<FirmDeliveryBaseEntity> GetFirmDeliveryBases()
        {
            return db.CDS_FirmDeliveryBases;
        }


        public IEnumerable<FirmDeliveryBaseEntity> GetFirmDeliveryBases(IEnumerable<long> ids)
        {
            // Delivery bases for any of the ids, through an IN list.
            return db.CDS_FirmDeliveryBases.Where(b => ids.Contains(b.DeliveryId));
        }


        /// <summary>
        /// The statuses are projected to int so that Contains compares them with the numeric Status
        /// column. For example, two statuses become an IN list of their two enum values. An empty
        /// statuses sequence matches nothing.
        /// </summary>
        public IEnumerable<FirmDeliveryBaseEntity> GetFirmDeliveryBases(long baseSetId, IEnumerable<DeliveryStatus> statuses)
        {
            var _statuses = statuses.Select(s => ((int)s));
            return db.CDS_FirmDeliveryBases.Where(b => (b.BaseSetId == baseSetId) && _statuses.Contains(b.Status));
        }


        public IEnumerable<FirmDeliveryBaseEntity> GetFirmDeliveryBases(IEnumerable<long> ids, IEnumerable<DeliveryStatus> statuses)
        {
            var _statuses = statuses.Select(s => ((int)s));
            return db.CDS_FirmDeliveryBases.Where(b => ids.Contains(b.DeliveryId)
                                               && _statuses.Contains(b.Status));
        }


        public IEnumerable<FirmDeliveryBaseEntity> GetFirmDeliveryBases(IEnumerable<string> serials)
        {
            // Delivery bases of any of the given serial numbers, whatever their status.
            return db.CDS_FirmDeliveryBases.Where(b => serials.Contains(b.SerialNumber));
        }


        public IEnumerable<FirmDeliveryBaseEntity> GetFirmDeliveryBases(string serial, IEnumerable<DeliveryStatus> statuses)
        {
            var _statuses = statuses.Select(s => ((int)s));
            // Same status handling as above, limited to one serial number.
            return db.CDS_FirmDeliveryBases.Where(b => (b.SerialNumber == serial)
                                               && _statuses.Contains(b.Status));
        }


        /// <summary>
        /// Same status handling again, over several base sets at once.
        /// </summary>
        public IEnumerable<FirmDeliveryBaseEntity> GetFirmDeliveryBasesForBaseSet(IEnumerable<long> baseSetIds, IEnumerable<DeliveryStatus> statuses)
        {
            var _statuses = statuses.Select(s => ((int)s));
            return db.CDS_FirmDeliveryBases.Where(b => baseSetIds.Contains(b.BaseSetId)
                                               && _statuses.Contains(b.Status));
        }


        public FirmDeliveryBaseEntity GetFirmDeliveryBase(long id)
        {
            return db.CDS_FirmDeliveryBases.Find(id);
        }


        public FirmDeliveryBaseEntity AddOrUpdateFirmDeliveryBase(FirmDeliveryBaseEntity entity)
        {
            // Delivery bases are keyed by DeliveryId, which is also the key the log methods use to
            // join components.
            return AddOrUpdateEntity(entity, () => GetFirmDeliveryBase(entity.DeliveryId));
        }


        /// <summary>
        /// Sets one result code and one status on every delivery base in ids and commits them all
        /// in a single save after the loop. Duplicates in ids are removed first, and ids with no
        /// row are ignored. resultCode is cast to int; in the default unchecked context, values
        /// above int.MaxValue wrap to negatives, so 0x80000000 becomes -2147483648.
        /// </summary>
        public void UpdateFirmDeliveryBases(IEnumerable<long> ids, uint resultCode, DeliveryStatus status)
        {
            var _ids = ids.Distinct();
            foreach (var b in db.CDS_FirmDeliveryBases.Where(b => _ids.Contains(b.DeliveryId)))
            {
                b.ResultCode = (int)resultCode;
                b.Status = (byte)status;
                // Marking the entry Modified makes the save write every column of the row, not
                // only the two that changed.
                db.Entry(b).State = System.Data.Entity.EntityState.Modified;
                // Logged for each row before the save, so these lines appear even if the save
                // later fails.
                s_logger.Info($"DeliveryTimeOut. DeliveryId:{b.DeliveryId}, SerialNumber:{b.SerialNumber}, DeliveryTime:{b.DeliveryTime}");
            }
            db.SaveChangesAsync().Wait();
        }


        public void DeleteFirmDeliveryBase(long id)
        {
            // A missing id is a no-op; otherwise the row is removed and saved at once.
            var entity = GetFirmDeliveryBase(id);
            if (entity != null)
            {
                db.CDS_FirmDeliveryBases.Remove(entity);
                db.SaveChangesAsync().Wait();
            }
        }


        public void DeleteFirmDeliveryBases(IEnumerable<long> ids)
        {
            // Count and RemoveRange each run the IN query; when nothing matches, there is no save.
            var entities = GetFirmDeliveryBases(ids);
            if (entities.Count() != 0)
            {
                db.CDS_FirmDeliveryBases.RemoveRange(entities);
                db.SaveChangesAsync().Wait();
            }
        }

        #endregion FirmDeliveryBase


        #region FirmDeliveryComponents

        public IEnumerable<FirmDeliveryComponentEntity> GetFirmDeliveryComponents()
        {
            return db.CDS_FirmDeliveryComponents;
        }


        public IEnumerable<FirmDeliveryComponentEntity> GetFirmDeliveryComponents(long id)
        {
            // Every component of one delivery, with no type filter.
            return db.CDS_FirmDeliveryComponents.Where(d => (d.DeliveryId == id));
        }

        public IEnumerable<FirmDeliveryComponentEntity> GetFirmDeliveryComponents(long id, bool downloadable)
        {
            // Components of one delivery, split by their download-target flag.
            return db.CDS_FirmDeliveryComponents.Where(d => (d.DeliveryId == id) && (d.IsDownloadTarget == downloadable));
        }


        public IEnumerable<FirmDeliveryComponentEntity> GetFirmDeliveryComponents(long id, string type)
        {
            // Components of one delivery with an exact firm type.
            return db.CDS_FirmDeliveryComponents.Where(d => (d.DeliveryId == id) && (d.FirmType == type));
        }


        internal FirmDeliveryComponentEntity GetFirmDeliveryComponent(long dId, string type, long aId)
        {
            // The composite key order is delivery id, firm type, set id.
            return db.CDS_FirmDeliveryComponents.Find(dId, type, aId);
        }


        public FirmDeliveryComponentEntity AddOrUpdateFirmDeliveryComponent(FirmDeliveryComponentEntity entity)
        {
            // A component is identified by delivery, type and set together, so the same type can
            // appear once for each set within one delivery.
            return AddOrUpdateEntity(entity, () => GetFirmDeliveryComponent(entity.DeliveryId, entity.FirmType, entity.SetId));
        }


        public void AddFirmDeliveryComponents(IEnumerable<FirmDeliveryComponentEntity> entities)
        {
            AddEntities(entities, e => GetFirmDeliveryComponent(e.DeliveryId, e.FirmType, e.SetId));
        }


        public void DeleteFirmDeliveryComponents(long id)
        {
            // Both public overloads pass a query factory to the shared private delete below.
            DeleteFirmDeliveryComponents(() => GetFirmDeliveryComponents(id));
        }


        public void DeleteFirmDeliveryComponents(IEnumerable<long> ids)
        {
            DeleteFirmDeliveryComponents(() => db.CDS_FirmDeliveryComponents.Where(e => ids.Contains(e.DeliveryId)));
        }


        /// <summary>
        /// getter is called once but returns a deferred query, so Count and RemoveRange each run it
        /// against the database. An empty result skips the save.
        /// </summary>
        private void DeleteFirmDeliveryComponents(Func<IEnumerable<FirmDeliveryComponentEntity>> getter)
        {
            var entities = getter();
            if (entities.Count() != 0)
            {
                db.CDS_FirmDeliveryComponents.RemoveRange(entities);
                db.SaveChangesAsync().Wait();
            }
        }


        /// <summary>
        /// Components of type FIRM-GROUP, each with its delivery base loaded eagerly, form the
        /// status listing.
        /// </summary>
        public IQueryable<FirmDeliveryComponentEntity> GetFirmDeliveryStatusInfos()
        {
            return db.CDS_FirmDeliveryComponents.Include("FirmDeliveryBase").Where(e => e.FirmType == "FIRM-GROUP");
        }

        #endregion FirmDeliveryComponents


        #region FirmFamilyKind

        public IEnumerable<FirmFamilyKindEntity> LocalLoadFirmFamilyKinds(IEnumerable<long> baseSetIds)
        {
            // Untracked family kinds for the given base sets.
            return db.CDS_FirmFamilyKinds.AsNoTracking().Where(e => baseSetIds.Contains(e.BaseSetId));
        }

        public void LocalSaveFirmFamilyKinds(IEnumerable<FirmFamilyKindEntity> i_entities)
        {
            // Bulk insert; a base set id that already has a family kind makes the save fail.
            db.CDS_FirmFamilyKinds.AddRange(i_entities);
            db.SaveChangesAsync().Wait();
        }

        public IEnumerable<FirmFamilyKindEntity> GetFirmFamilyKinds()
        {
            return db.CDS_FirmFamilyKinds;
        }


        public FirmFamilyKindEntity GetFirmFamilyKind(long baseSetId)
        {
            // The family kind is keyed by base set id alone, so each base set has at most one.
            return db.CDS_FirmFamilyKinds.Find(baseSetId);
        }


        public FirmFamilyKindEntity AddOrUpdateFirmFamilyKind(FirmFamilyKindEntity entity)
        {
            return AddOrUpdateEntity(entity, () => GetFirmFamilyKind(entity.BaseSetId));
        }


        /// <summary>
        /// A missing row is a no-op; otherwise it is removed and saved at once.
        /// </summary>
        public void DeleteFirmFamilyKind(long baseSetId)
        {
            var entity = GetFirmFamilyKind(baseSetId);
            if (entity != null)
            {
                db.CDS_FirmFamilyKinds.Remove(entity);
                db.SaveChangesAsync().Wait();
            }
        }

        #endregion FirmFamilyKinds


        #region SelectedAdditionalSets

        public IEnumerable<SelectedAdditionalSetEntity> GetSelectedAdditionalSets()
        {
            return db.CDS_SelectedAdditionalSets;
        }


        public IEnumerable<SelectedAdditionalSetEntity> GetSelectedAdditionalSets(long deliveryId)
        {
            // Every additional set selected for one delivery.
            return db.CDS_SelectedAdditionalSets.Where(s => (s.DeliveryId == deliveryId));
        }


        internal SelectedAdditionalSetEntity GetSelectedAdditionalSet(long deliveryId, long additionalSetId)
        {
            // The key order is delivery id, then additional set id.
            return db.CDS_SelectedAdditionalSets.Find(deliveryId, additionalSetId);
        }


        public SelectedAdditionalSetEntity AddSelectedAdditionalSet(SelectedAdditionalSetEntity entity)
        {
            return AddEntity(entity, () => GetSelectedAdditionalSet(entity.DeliveryId, entity.AdditionalSetId));
        }


        public void AddSelectedAdditionalSets(IEnumerable<SelectedAdditionalSetEntity> entities)
        {
            // Each selection is matched by its own delivery and additional set pair.
            AddEntities(entities, e => GetSelectedAdditionalSet(e.DeliveryId, e.AdditionalSetId));
        }


        public void DeleteSelectedAdditionalSets(long id)
        {
            // Both public overloads go through the shared count-then-remove helper below.
            DeleteSelectedAdditionalSets(() => GetSelectedAdditionalSets(id));
        }


        public void DeleteSelectedAdditionalSets(IEnumerable<long> ids)
        {
            DeleteSelectedAdditionalSets(() => db.CDS_SelectedAdditionalSets.Where(s => ids.Contains(s.DeliveryId)));
        }


        /// <summary>
        /// The getter's query runs twice, once for Count and once for RemoveRange; when nothing
        /// matches, there is no save.
        /// </summary>
        private void DeleteSelectedAdditionalSets(Func<IEnumerable<SelectedAdditionalSetEntity>> getter)
        {
            var entities = getter();
            if (entities.Count() != 0)
            {
                db.CDS_SelectedAdditionalSets.RemoveRange(entities);
                db.SaveChangesAsync().Wait();
            }
        }

        #endregion SelectedAdditionalSets


        #region UpdateRules

        public IEnumerable<UpdateRuleEntity> LocalLoadUpdateRules(IEnumerable<long> baseSetIds)
        {
            // Untracked rules for the given base sets.
            return db.CDS_UpdateRules.AsNoTracking().Where(e => baseSetIds.Contains(e.BaseSetId));
        }


        public void LocalSaveUpdateRules(IEnumerable<UpdateRuleEntity> i_entities)
        {
            db.CDS_UpdateRules.AddRange(i_entities);
            db.SaveChangesAsync().Wait();
        }

        public UpdateRuleEntity GetUpdateRule(Guid ruleId)
        {
            // Rules are keyed by RuleId; BaseSetId is used only as a filter column here.
            return db.CDS_UpdateRules.Find(ruleId);
        }


        public IEnumerable<UpdateRuleEntity> GetUpdateRules()
        {
            return db.CDS_UpdateRules;
        }


        public IEnumerable<UpdateRuleEntity> GetUpdateRules(long baseSetId)
        {
            // Every rule of one base set.
            return db.CDS_UpdateRules.Where(r => r.BaseSetId == baseSetId);
        }


        public UpdateRuleEntity AddOrUpdateUpdateRule(UpdateRuleEntity entity)
        {
            return AddOrUpdateEntity(entity, () => GetUpdateRule(entity.RuleId));
        }


        public void AddOrUpdateUpdateRules(IEnumerable<UpdateRuleEntity> entities)
        {
            // Each rule is matched by its own RuleId, so rules from different base sets are
            // handled in the same call.
            AddOrUpdateEntities(entities, e => GetUpdateRule(e.RuleId));
        }


        /// <summary>
        /// A missing rule is a no-op; otherwise it is removed and saved at once.
        /// </summary>
        public void DeleteUpdateRule(Guid ruleId)
        {
            var entity = GetUpdateRule(ruleId);
            if (entity != null)
            {
                db.CDS_UpdateRules.Remove(entity);
                db.SaveChangesAsync().Wait();
            }
        }


        /// <summary>
        /// An EXISTS check comes before loading, so no rules for the given base sets means no save.
        /// </summary>
        public void DeleteUpdateRules(IEnumerable<long> baseSetIds)
        {
            var entities = db.CDS_UpdateRules.Where(r => baseSetIds.Contains(r.BaseSetId));
            if (entities.Any())
            {
                db.CDS_UpdateRules.RemoveRange(entities);
                db.SaveChangesAsync().Wait();
            }
        }

        #endregion UpdateRules


        #region UpdateWays

        public IEnumerable<UpdateWayEntity> GetUpdateWays()
        {
            return db.CDS_UpdateWays;
        }


        public IEnumerable<UpdateWayEntity> GetUpdateWays(long id)
        {
            // Every update way of one delivery.
            return db.CDS_UpdateWays.Where(u => (u.DeliveryId == id));
        }


        public UpdateWayEntity GetUpdateWay(long deliveryId, int updateId)
        {
            // Ways are keyed by delivery id and update id.
            return db.CDS_UpdateWays.Find(deliveryId, updateId);
        }


        public UpdateWayEntity AddUpdateWay(UpdateWayEntity entity)
        {
            return AddEntity(entity, () => GetUpdateWay(entity.DeliveryId, entity.UpdateId));
        }


        public void AddUpdateWays(IEnumerable<UpdateWayEntity> entities)
        {
            // Each way is matched by its own delivery and update id pair.
            AddEntities(entities, e => GetUpdateWay(e.DeliveryId, e.UpdateId));
        }


        public void DeleteUpdateWays(long id)
        {
            // Both public overloads pass a query factory to the shared delete below.
            DeleteUpdateWays(() => GetUpdateWays(id));
        }


        public void DeleteUpdateWays(IEnumerable<long> ids)
        {
            DeleteUpdateWays(() => db.CDS_UpdateWays.Where(u => ids.Contains(u.DeliveryId)));
        }


        private void DeleteUpdateWays(Func<IEnumerable<UpdateWayEntity>> getter)
        {
            var entities = getter();
            if (entities != null)
            {
                db.CDS_UpdateWays.RemoveRange(entities);
                db.SaveChangesAsync().Wait();
            }
        }

        #endregion UpdateWays


        #region RuleFiles

        public IEnumerable<RuleFileEntity> LocalLoadRuleFiles(IEnumerable<long> baseSetIds)
        {
            // Untracked rule files for the given base sets.
            return db.CDS_RuleFiles.AsNoTracking().Where(e => baseSetIds.Contains(e.BaseSetId));
        }

        public void LocalSaveRuleFiles(IEnumerable<RuleFileEntity> i_entities)
        {
            db.CDS_RuleFiles.AddRange(i_entities);
            db.SaveChangesAsync().Wait();
        }

        public IEnumerable<RuleFileEntity> GetRuleFiles()
        {
            return db.CDS_RuleFiles;
        }


        public RuleFileEntity GetRuleFile(long baseSetId)
        {
            // One rule file per base set, keyed by base set id.
            return db.CDS_RuleFiles.Find(baseSetId);
        }


        public RuleFileEntity AddOrUpdateRuleFile(RuleFileEntity entity)
        {
            return AddOrUpdateEntity(entity, () => GetRuleFile(entity.BaseSetId));
        }


        public void AddOrUpdateRuleFiles(IEnumerable<RuleFileEntity> entities)
        {
            // Each file is matched by its own BaseSetId.
            AddOrUpdateEntities(entities, e => GetRuleFile(e.BaseSetId));
        }


        public void DeleteRuleFile(long baseSetId)
        {
            // A missing file is a no-op; otherwise it is removed and saved at once.
            var entity = GetRuleFile(baseSetId);
            if (entity != null)
            {
                db.CDS_RuleFiles.Remove(entity);
                db.SaveChangesAsync().Wait();
            }
        }


        /// <summary>
        /// Removes the rule files of any of the base sets; when none match, there is no save.
        /// </summary>
        public void DeleteRuleFiles(IEnumerable<long> baseSetIds)
        {
            var entities = db.CDS_RuleFiles.Where(r => baseSetIds.Contains(r.BaseSetId));
            if (entities.Count() != 0)
            {
                db.CDS_RuleFiles.RemoveRange(entities);
                db.SaveChangesAsync().Wait();
            }
        }

        #endregion RuleFiles


        #region ComparisonFirmTypeOptions

        /// <summary>
        /// Unlike the other LocalLoad methods, ToArray runs the query at once, so the result does
        /// not depend on the context staying open.
        /// </summary>
        public IEnumerable<ComparisonFirmTypeOptionEntity> LocalLoadComparisonFirmTypeOptions()
        {
            return db.CDS_ComparisonFirmTypeOptions.AsNoTracking().ToArray();
        }

        /// <summary>
        /// Replaces the whole content of the table. Every existing option is marked as deleted and
        /// the new ones are added, and both changes go to the database in one save, so a failed
        /// save leaves the old options in place.
        /// </summary>
        public void LocalSaveComparisonFirmTypeOptions(IEnumerable<ComparisonFirmTypeOptionEntity> i_entities)
        {
            db.CDS_ComparisonFirmTypeOptions.RemoveRange(db.CDS_ComparisonFirmTypeOptions);
            db.CDS_ComparisonFirmTypeOptions.AddRange(i_entities);
            db.SaveChangesAsync().Wait();
        }

        public IEnumerable<ComparisonFirmTypeOptionEntity> GetComparisonFirmTypeOptions()
        {
            return db.CDS_ComparisonFirmTypeOptions;
        }

        public IEnumerable<ComparisonFirmTypeOptionEntity> GetComparisonFirmTypeOptions(string code)
        {
            // Every option of one product code, of any kind.
            return db.CDS_ComparisonFirmTypeOptions.Where(o => o.DeviceProductCode == code);
        }

        /// <summary>
        /// kind is compared as its int value because FirmTypeKind is stored as a number.
        /// </summary>
        public IEnumerable<ComparisonFirmTypeOptionEntity> GetComparisonFirmTypeOptions(string code, ComparisionFirmTypeKind kind)
        {
            return db.CDS_ComparisonFirmTypeOptions.Where(o => (o.DeviceProductCode == code) && (o.FirmTypeKind == (int)kind));
        }

        public ComparisonFirmTypeOptionEntity GetComparisonFirmTypeOption(string code, string type, ComparisionFirmTypeKind kind)
        {
            // Find needs the key values in the entity's key order and key types, so kind is passed
            // as int after code and type.
            return db.CDS_ComparisonFirmTypeOptions.Find(code, type, (int)kind);
        }

        public ComparisonFirmTypeOptionEntity AddOrUpdateComparisonFirmTypeOption(ComparisonFirmTypeOptionEntity entity)
        {
            // The stored int kind is cast to the enum only to fit GetComparisonFirmTypeOption's
            // signature, which casts it back to int.
            return AddOrUpdateEntity(entity, () => GetComparisonFirmTypeOption(entity.DeviceProductCode, entity.FirmType, (ComparisionFirmTypeKind)entity.FirmTypeKind));
        }

        public void AddOrUpdateComparisonFirmTypeOptions(IEnumerable<ComparisonFirmTypeOptionEntity> entities)
        {
            AddOrUpdateEntities(entities, e => GetComparisonFirmTypeOption(e.DeviceProductCode, e.FirmType, (ComparisionFirmTypeKind)e.FirmTypeKind));
        }

        /// <summary>
        /// Each delete in this region counts first and saves only when something matched.
        /// </summary>
        public void DeleteComparisonFirmTypeOptions(string code)
        {
            var entities = GetComparisonFirmTypeOptions(code);
            if (entities.Count() != 0)
            {
                db.CDS_ComparisonFirmTypeOptions.RemoveRange(entities);
                db.SaveChangesAsync().Wait();
            }
        }

        /// <summary>
        /// Removes the options of any of the codes in one save.
        /// </summary>
        public void DeleteComparisonFirmTypeOptions(IEnumerable<string> codes)
        {
            var entities = db.CDS_ComparisonFirmTypeOptions.Where(o => codes.Contains(o.DeviceProductCode));
            if (entities.Count() != 0)
            {
                db.CDS_ComparisonFirmTypeOptions.RemoveRange(entities);
                db.SaveChangesAsync().Wait();
            }
        }

        /// <summary>
        /// Removes only the options of one code and one kind.
        /// </summary>
        public void DeleteComparisonFirmTypeOptions(string code, ComparisionFirmTypeKind kind)
        {
            var entities = db.CDS_ComparisonFirmTypeOptions.Where(o => (o.DeviceProductCode == code) && (o.FirmTypeKind == (int)kind));
            if (entities.Count() != 0)
            {
                db.CDS_ComparisonFirmTypeOptions.RemoveRange(entities);
                db.SaveChangesAsync().Wait();
            }
        }

        #endregion ComparisonFirmTypeOptions


        #region FirmComponents

        public IEnumerable<FirmComponentEntity> LocalLoadFirmComponents(IEnumerable<long> setIds)
        {
            // Untracked components for the given set ids.
            return db.CDS_FirmComponents.AsNoTracking().Where(e => setIds.Contains(e.SetId));
        }

        public void LocalSaveFirmComponents(IEnumerable<FirmComponentEntity> entities)
        {
            // Bulk insert of components; an existing FirmComponentId makes the save fail.
            db.CDS_FirmComponents.AddRange(entities);
            db.SaveChangesAsync().Wait();
        }

        public IEnumerable<FirmComponentEntity> GetFirmComponents()
        {
            return db.CDS_FirmComponents;
        }

        public IEnumerable<FirmComponentEntity> GetFirmComponents(IEnumerable<long> setIds)
        {
            // Components whose SetId is any of the given ids; base and additional set ids are both
            // used as SetId values in this class.
            return db.CDS_FirmComponents.Where(f => setIds.Contains(f.SetId));
        }

        public FirmComponentEntity GetFirmComponent(Guid id)
        {
            // Components are keyed by FirmComponentId alone.
            return db.CDS_FirmComponents.Find(id);
        }


        public FirmComponentEntity SetFirmComponent(FirmComponentEntity entity)
        {
            return AddOrUpdateEntity(entity, () => GetFirmComponent(entity.FirmComponentId));
        }


        public void AddFirmComponents(IEnumerable<FirmComponentEntity> entities)
        {
            // Each component is matched by its own FirmComponentId.
            AddEntities(entities, e => GetFirmComponent(e.FirmComponentId));
        }


        /// <summary>
        /// Removes the components of any of the given sets. DeleteBaseSet calls this twice, and
        /// each call saves on its own.
        /// </summary>
        public void DeleteFirmComponents(IEnumerable<long> setIds)
        {
            var entities = GetFirmComponents(setIds);
            if (entities.Any())
            {
                db.CDS_FirmComponents.RemoveRange(entities);
                db.SaveChangesAsync().Wait();
            }
        }

        #endregion FirmComponents


        #region CompatibilityInfos

        public IEnumerable<CompatibilityInfoEntity> LocalLoadCompatibilityInfos(IEnumerable<long> baseSetIds)
        {
            // Untracked compatibility infos for the given base sets.
            return db.CDS_CompatibilityInfos.AsNoTracking().Where(e => baseSetIds.Contains(e.BaseSetId));
        }

        public void LocalSaveCompatibilityInfos(IEnumerable<CompatibilityInfoEntity> i_entities)
        {
            db.CDS_CompatibilityInfos.AddRange(i_entities);
            db.SaveChangesAsync().Wait();
        }

        public IEnumerable<CompatibilityInfoEntity> GetCompatibilityInfos()
        {
            return db.CDS_CompatibilityInfos;
        }


        public IEnumerable<CompatibilityInfoEntity> GetCompatibilityInfos(IEnumerable<long> baseSetIds)
        {
            // Compatibility infos of any of the base sets, through an IN list.
            return db.CDS_CompatibilityInfos.Where(i => baseSetIds.Contains(i.BaseSetId));
        }


        public CompatibilityInfoEntity GetCompatibilityInfo(long baseSetId, int Id)
        {
            // The key order is base set id, then Id.
            return db.CDS_CompatibilityInfos.Find(baseSetId, Id);
        }


        public CompatibilityInfoEntity AddOrUpdateCompatibilityInfo(CompatibilityInfoEntity entity)
        {
            return AddOrUpdateEntity(entity, () => GetCompatibilityInfo(entity.BaseSetId, entity.Id));
        }


        public void AddOrUpdateCompatibilityInfos(IEnumerable<CompatibilityInfoEntity> entities)
        {
            // Each info is matched by its own base set and Id pair.
            AddOrUpdateEntities(entities, e => GetCompatibilityInfo(e.BaseSetId, e.Id));
        }


        /// <summary>
        /// Wraps the single id in an array so the set-based query can be reused; when nothing
        /// matches, there is no save.
        /// </summary>
        public void DeleteCompatibilityInfos(long baseSetId)
        {
            var entities = GetCompatibilityInfos(new[] { baseSetId });
            if (entities.Count() != 0)
            {
                db.CDS_CompatibilityInfos.RemoveRange(entities);
                db.SaveChangesAsync().Wait();
            }
        }

        #endregion CompatibilityInfos


        #region BaseSets

        public IEnumerable<BaseSetEntity> LocalLoadBaseSets(IEnumerable<long> baseSetIds)
        {
            // Untracked base sets for the given ids.
            return db.CDS_BaseSets.AsNoTracking().Where(e => baseSetIds.Contains(e.BaseSetId));
        }

        public void LocalSaveBaseSets(IEnumerable<BaseSetEntity> i_entities)
        {
            db.CDS_BaseSets.AddRange(i_entities);
            db.SaveChangesAsync().Wait();
        }

        public IEnumerable<BaseSetEntity> GetBaseSets()
        {
            return db.CDS_BaseSets;
        }


        public IQueryable<BaseSetEntity> GetBaseSetsWithFirmGroup()
        {
            // Composable query with each base set's FirmGroup loaded eagerly.
            return db.CDS_BaseSets.Include("FirmGroup");
        }

        public IEnumerable<BaseSetEntity> GetBaseSets(Guid firmGroupId)
        {
            // Every base set of one firm group; DeleteFirmGroupsWithFirmComponents runs this once
            // for each group.
            return db.CDS_BaseSets.Where(b => b.FirmGroupId == firmGroupId);
        }


        public IEnumerable<BaseSetEntity> GetBaseSets(IEnumerable<long> baseSetIds)
        {
            return db.CDS_BaseSets.Where(b => baseSetIds.Contains(b.BaseSetId));
        }

        public IEnumerable<long> GetBaseSetIds()
        {
            // Projects only the key column, so no entities are loaded or tracked.
            return db.CDS_BaseSets.Select(b => b.BaseSetId);
        }


        public BaseSetEntity GetBaseSet(long id)
        {
            return db.CDS_BaseSets.Find(id);
        }


        public BaseSetEntity AddOrUpdateBaseSet(BaseSetEntity entity)
        {
            // Base sets are keyed by BaseSetId alone.
            return AddOrUpdateEntity(entity, () => GetBaseSet(entity.BaseSetId));
        }


        /// <summary>
        /// Same pattern as UpdateFirmDeliveryBases: distinct ids, Modified state on each matched
        /// row, and one save. The status is stored as a byte.
        /// </summary>
        public void UpdateBaseSetsStatus(IEnumerable<long> ids, BaseStatus status)
        {
            var _ids = ids.Distinct();
            foreach (var b in db.CDS_BaseSets.Where(b => _ids.Contains(b.BaseSetId)))
            {
                b.Status = (byte)status;
                db.Entry(b).State = System.Data.Entity.EntityState.Modified;
            }
            db.SaveChangesAsync().Wait();
        }


        /// <summary>
        /// Removes a base set after the firm components of the set itself and of its additional
        /// sets. DeleteFirmComponents saves by itself, so the component deletes are committed
        /// before the base set is removed unless the caller wraps the call in BeginTransaction. An
        /// unknown id does nothing.
        /// </summary>
        public void DeleteBaseSet(long id)
        {
            var entity = GetBaseSet(id);
            if (entity != null)
            {
                DeleteFirmComponents(new[] { id });
                // asetIds stays a deferred query and is evaluated again by each use below.
                var asetIds = GetAdditionalSets(id).Select(a => a.AdditionalSetId);
                if (asetIds.Any())
                {
                    DeleteFirmComponents(asetIds);
                }

                db.CDS_BaseSets.Remove(entity);
                db.SaveChangesAsync().Wait();
            }
        }

        #endregion BaseSets


        #region AdditionalSets

        public IEnumerable<AdditionalSetEntity> LocalLoadAdditionalSets(IEnumerable<long> baseSetIds)
        {
            // Untracked additional sets belonging to the given base sets.
            return db.CDS_AdditionalSets.AsNoTracking().Where(e => baseSetIds.Contains(e.BaseSetId));
        }


        public void LocalSaveAdditionalSets(IEnumerable<AdditionalSetEntity> i_entities)
        {
            // Bulk insert; an existing AdditionalSetId makes the save fail.
            db.CDS_AdditionalSets.AddRange(i_entities);
            db.SaveChangesAsync().Wait();
        }

        public IEnumerable<AdditionalSetEntity> GetAdditionalSets()
        {
            return db.CDS_AdditionalSets;
        }


        public IEnumerable<AdditionalSetEntity> GetAdditionalSets(long baseSetId)
        {
            // Every additional set under one base set.
            return db.CDS_AdditionalSets.Where(a => a.BaseSetId == baseSetId);
        }

        public IEnumerable<long> GetAdditionalSetIds()
        {
            // Projects only the additional set ids, so no entities are loaded or tracked.
            return db.CDS_AdditionalSets.Select(a => a.AdditionalSetId);
        }


        public AdditionalSetEntity GetAdditionalSet(long id)
        {
            return db.CDS_AdditionalSets.Find(id);
        }


        public AdditionalSetEntity AddOrUpdateAdditionalSet(AdditionalSetEntity entity)
        {
            // Additional sets are keyed by AdditionalSetId alone.
            return AddOrUpdateEntity(entity, () => GetAdditionalSet(entity.AdditionalSetId));
        }


        public void AddOrUpdateAdditionalSets(IEnumerable<AdditionalSetEntity> entities)
        {
            AddOrUpdateEntities(entities, e => GetAdditionalSet(e.AdditionalSetId));
        }


        /// <summary>
        /// Removes one additional set and its firm components in a single save, so both are
        /// committed together or not at all.
        /// </summary>
        public void DeleteAdditionalSet(long id)
        {
            var entity = GetAdditionalSet(id);
            if (entity != null)
            {
                var firms = db.CDS_FirmComponents.Where(f => (f.SetId == id));
                if (firms.Any())
                {
                    db.CDS_FirmComponents.RemoveRange(firms);
                }

                db.CDS_AdditionalSets.Remove(entity);
                db.SaveChangesAsync().Wait();
            }
        }

        /// <summary>
        /// setId is matched both as a component's SetId and as the BaseSetId of additional sets;
        /// every row found is removed in one save.
        /// </summary>
        public void DeleteAddtionalSets(long setId)
        {
            if (GetAdditionalSets(setId) != null)
            {
                var firms = db.CDS_FirmComponents.Where(f => f.SetId == setId);
                if (firms.Any())
                    db.CDS_FirmComponents.RemoveRange(firms);
                db.CDS_AdditionalSets.RemoveRange(db.CDS_AdditionalSets.Where(a => a.BaseSetId == setId));
                db.SaveChangesAsync().Wait();
            }
        }
        #endregion AdditionalSets

        #endregion *CDS_BaseSet*

        #region Delete By Local Infos

        /// <summary>
        /// Opens a transaction on this context's connection. SaveChanges calls made through the
        /// same context while it is open run inside it, so several of the methods above can be
        /// committed or rolled back together. The caller owns the returned object and must Commit
        /// and Dispose it.
        /// </summary>
        public System.Data.Entity.DbContextTransaction BeginTransaction()
        {
            return db.Database.BeginTransaction();
        }

        /// <summary>
        /// Deletes, in one save, the rows tied to the given base set ids, set ids and firm group
        /// ids across seven tables, and clears CDS_DeviceProducts completely whatever ids are
        /// passed. Each RemoveRange loads the matching rows first. Nothing is written until the
        /// final save, so a failure there leaves every table unchanged.
        /// </summary>
        public void LocalDelete(IEnumerable<long> baseSetIds, IEnumerable<long> setIds, IEnumerable<Guid> groupIds)
        {
            // CDS_AdditionalSets
            db.CDS_AdditionalSets.RemoveRange(db.CDS_AdditionalSets.Where(e => baseSetIds.Contains(e.BaseSetId)));

            // CDS_CompatibilityInfos
            db.CDS_CompatibilityInfos.RemoveRange(db.CDS_CompatibilityInfos.Where(e => baseSetIds.Contains(e.BaseSetId)));

            // CDS_RuleFiles
            db.CDS_RuleFiles.RemoveRange(db.CDS_RuleFiles.Where(e => baseSetIds.Contains(e.BaseSetId)));

            // CDS_UpdateRules
            db.CDS_UpdateRules.RemoveRange(db.CDS_UpdateRules.Where(e => baseSetIds.Contains(e.BaseSetId)));

            // CDS_FirmFamilyKinds
            db.CDS_FirmFamilyKinds.RemoveRange(db.CDS_FirmFamilyKinds.Where(e => baseSetIds.Contains(e.BaseSetId)));

            // CDS_DeviceProducts
            db.CDS_DeviceProducts.RemoveRange(db.CDS_DeviceProducts);

            // CDS_FirmGroups
            db.CDS_FirmGroups.RemoveRange(db.CDS_FirmGroups.Where(e => groupIds.Contains(e.FirmGroupId)));

            //CDS_FirmComponents
            db.CDS_FirmComponents.RemoveRange(db.CDS_FirmComponents.Where(e => setIds.Contains(e.SetId)));

            db.SaveChangesAsync().Wait();
        }

        #endregion

        #region CurrentFirmComponents

        public IEnumerable<CurrentFirmComponentEntity> GetCurrentFirmComponents()
        {
            // Returns the whole table of current components, tracked by the context.
            return db.CDS_CurrentFirmComponents;
        }


        public IEnumerable<CurrentFirmComponentEntity> GetCurrentFirmComponents(string serial)
        {
            // Returns every component type for the serial, while the two overloads below keep only
            // FIRM-GROUP rows.
            return db.CDS_CurrentFirmComponents.Where(c => c.SerialNumber == serial);
        }


        /// <summary>
        /// FIRM-GROUP rows of any of the serials, through an IN list.
        /// </summary>
        public IEnumerable<CurrentFirmComponentEntity> GetCurrentFirmComponents(IEnumerable<string> serials)
        {
            return db.CDS_CurrentFirmComponents.Where(c => (c.FirmType == "FIRM-GROUP")
                                                      && serials.Contains(c.SerialNumber));
        }


        /// <summary>
        /// A null serial becomes the empty prefix, which matches every FIRM-GROUP row. The prefix
        /// AB matches serials AB123 and AB, but not XAB.
        /// </summary>
        public IEnumerable<CurrentFirmComponentEntity> GetCurrentFirmComponentsWithSerialStarts(string serial)
        {
            return db.CDS_CurrentFirmComponents.Where(c => (c.FirmType == "FIRM-GROUP")
                                                      && (c.SerialNumber.StartsWith(serial ?? "")));
        }


        public CurrentFirmComponentEntity GetCurrentFirmComponent(string serial, string type)
        {
            // Keyed by serial number and firm type, so each device holds one row for each firm
            // type.
            return db.CDS_CurrentFirmComponents.Find(serial, type);
        }


        public CurrentFirmComponentEntity AddOrUpdateCurrentFirmComponent(CurrentFirmComponentEntity entity)
        {
            return AddOrUpdateEntity(entity, () => GetCurrentFirmComponent(entity.SerialNumber, entity.FirmType));
        }


        public void AddOrUpdateCurrentFirmComponents(IEnumerable<CurrentFirmComponentEntity> entities)
        {
            // Each element is matched by its own serial and type pair, so several devices can be
            // written in one call.
            AddOrUpdateEntities(entities, e => GetCurrentFirmComponent(e.SerialNumber, e.FirmType));
        }


        /// <summary>
        /// Removes every current component of the given serials and saves even when nothing
        /// matched; Distinct only shortens the IN list.
        /// </summary>
        public void DeleteCurrentFirmComponents(params string[] serials)
        {
            var _serials = serials.Distinct();
            db.CDS_CurrentFirmComponents.RemoveRange(db.CDS_CurrentFirmComponents.Where(c => _serials.Contains(c.SerialNumber)));
            db.SaveChangesAsync().Wait();
        }

        #endregion CurrentFirmComponents


        #region *CDS_FirmFile*
        #region FirmFiles

        public IEnumerable<FirmFileEntity> LocalLoadFirmFiles(IEnumerable<Guid> groupIds)
        {
            // Untracked files of the given firm groups.
            return db.CDS_FirmFiles.AsNoTracking().Where(e => groupIds.Contains(e.FirmGroupId));
        }

        public void LocalSaveFirmFiles(IEnumerable<FirmFileEntity> i_entities)
        {
            // Bulk insert; an existing FirmFileId makes the save fail.
            db.CDS_FirmFiles.AddRange(i_entities);
            db.SaveChangesAsync().Wait();
        }

        public IEnumerable<FirmFileEntity> GetFirmFiles()
        {
            return db.CDS_FirmFiles;
        }

        public IEnumerable<FirmFileEntity> GetFirmFiles(Guid groupId)
        {
            // Every file of one firm group.
            return db.CDS_FirmFiles.Where(f => (f.FirmGroupId == groupId));
        }

        public FirmFileEntity GetFirmFile(Guid id)
        {
            // Files are keyed by FirmFileId alone.
            return db.CDS_FirmFiles.Find(id);
        }


        /// <summary>
        /// The path match is exact equality in SQL, so case sensitivity follows the column's
        /// collation. When duplicates exist, whichever row is found first is returned.
        /// </summary>
        public FirmFileEntity GetFirmFile(Guid groupId, string path)
        {
            return db.CDS_FirmFiles.FirstOrDefault(f => (f.FirmGroupId == groupId) && (f.FilePath == path));
        }


        public FirmFileEntity AddOrUpdateFirmFile(FirmFileEntity entity)
        {
            return AddOrUpdateEntity(entity, () => GetFirmFile(entity.FirmFileId));
        }


        public void AddOrUpdateFirmFiles(IEnumerable<FirmFileEntity> entities)
        {
            // Each file is matched by its own FirmFileId.
            AddOrUpdateEntities(entities, e => GetFirmFile(e.FirmFileId));
        }


        public void DeleteFirmFile(Guid id)
        {
            // A missing file is a no-op; otherwise it is removed and saved at once.
            var entity = GetFirmFile(id);
            if (entity != null)
            {
                db.CDS_FirmFiles.Remove(entity);
                db.SaveChangesAsync().Wait();
            }
        }


        /// <summary>
        /// Removes all files of a group and skips the save when the group has none.
        /// </summary>
        public void DeleteFirmFiles(Guid groupId)
        {
            var entities = GetFirmFiles(groupId);
            if (entities.Any())
            {
                db.CDS_FirmFiles.RemoveRange(entities);
                db.SaveChangesAsync().Wait();
            }
        }

        #endregion FirmFiles

        #endregion *CDS_FirmFile*
        #region *CDS_FirmGroup*

        #region FirmGroups

        public IEnumerable<FirmGroupEntity> LocalLoadFirmGroups(IEnumerable<Guid> groupIds)
        {
            // Untracked firm groups for the given ids.
            return db.CDS_FirmGroups.AsNoTracking().Where(e => groupIds.Contains(e.FirmGroupId));
        }

        public void LocalSaveFirmGroups(IEnumerable<FirmGroupEntity> i_entities)
        {
            // Bulk insert; an existing FirmGroupId makes the save fail.
            db.CDS_FirmGroups.AddRange(i_entities);
            db.SaveChangesAsync().Wait();
        }

        public IEnumerable<FirmGroupEntity> GetFirmGroups()
        {
            return db.CDS_FirmGroups;
        }


        public IEnumerable<FirmGroupEntity> GetFirmGroups(string name)
        {
            // Groups with exactly this name; the name is not a key, so several can match.
            return db.CDS_FirmGroups.Where(g => (g.FirmGroupName == name));
        }


        public FirmGroupEntity GetFirmGroup(Guid id)
        {
            return db.CDS_FirmGroups.Find(id);
        }


        public FirmGroupEntity AddOrUpdateFirmGroup(FirmGroupEntity entity)
        {
            // Looks up the existing group with Find by FirmGroupId directly.
            return AddOrUpdateEntity(entity, () => db.CDS_FirmGroups.Find(entity.FirmGroupId));
        }


        /// <summary>
        /// Sets FileExists on every listed group and saves once. A null list returns before any
        /// query, and ids without a row are ignored.
        /// </summary>
        public void ChangeFirmGroupFileExists(IEnumerable<Guid> ids, bool exists)
        {
            if (ids == null)
            {
                return;
            }

            foreach (var g in db.CDS_FirmGroups.Where(g => ids.Contains(g.FirmGroupId)))
            {
                g.FileExists = exists;
                // Modified marks every column as changed, so the whole group row is rewritten.
                db.Entry(g).State = System.Data.Entity.EntityState.Modified;
            }

            db.SaveChangesAsync().Wait();
        }

        /// <summary>
        /// Delegates to the shared cascade delete of groups and their firm components.
        /// </summary>
        public void DeleteFirmGroups(params Guid[] ids)
        {
            DeleteFirmGroupsWithFirmComponents(ids);
        }

        public void DeleteFirmGroupsNoTransaction(params Guid[] ids)
        {
            DeleteFirmGroupsWithFirmComponents(ids);
        }

        #endregion FirmGroups

        /// <summary>
        /// Deletes firm groups together with the firm components of their base sets and of those
        /// base sets' additional sets, all in one save. Example: a group G owning base sets 10 and
        /// 11, with additional set 100 under 10, removes the components with SetId 10, 11 or 100,
        /// then G itself.
        /// </summary>
        private void DeleteFirmGroupsWithFirmComponents(params Guid[] ids)
        {
            var _ids = ids.Distinct();
            // ToList loads the groups now, so the emptiness check and the per-group lookups below
            // work on one snapshot.
            var entities = GetFirmGroups().Where(g => _ids.Contains(g.FirmGroupId)).ToList();
            // When no group matches, nothing beyond this one query runs and nothing is saved.
            if (!entities.Any())
            {
                return; // Nothing to delete.
            }

            {
                // Runs one query per group for base set ids, then one per base set for additional
                // set ids. Both lists are materialized, so the SetId IN list is built from plain
                // values.
                var del = entities.SelectMany(g => GetBaseSets(g.FirmGroupId)).Select(b => b.BaseSetId).ToList();
                var _del = del.SelectMany(b => GetAdditionalSets(b)).Select(a => a.AdditionalSetId).ToList();
                del.AddRange(_del);
                var firms = GetFirmComponents(del);
                if (firms.Any())
                {
                    db.CDS_FirmComponents.RemoveRange(firms);
                }
            }

            // The groups are selected again by id instead of reusing entities; the context
            // resolves them to the same tracked objects, which are then marked as deleted.
            db.CDS_FirmGroups.RemoveRange(db.CDS_FirmGroups.Where(g => _ids.Contains(g.FirmGroupId)));

            // A single save commits the component deletes and the group deletes together.
            db.SaveChangesAsync().Wait();
        }

        #endregion *CDS_FirmGroup*
    }
}
