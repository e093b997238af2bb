/*
 * Serves firmware-distribution data by forwarding each call to one DbAccessor and converting
 * between database entities and service models with ModelConverter. Read methods call an accessor
 * query, sometimes narrow it with Where or a Query object, and map each row to a model. Write
 * methods turn models into entities with the two-argument ModelToEntity, which is given the
 * accessor. They then pass the entities to an accessor add, update or delete call and convert the
 * returned entity back. The LocalLoad and LocalSave methods use a separate set of accessor calls
 * and convert without the accessor. Callers can group several writes with BeginTransaction, while
 * RemoveUnlinkedFiles and the file-registration overloads also touch node storage and the local
 * disk.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using Selnevel.BRIDEMEX.MC.CdsService.DbModel;
using Selnevel.BRIDEMEX.MC.CdsService.Model;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.FileUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Storage;
using Selnevel.BRIDEMEX.MC.Node.Storage.Model;

namespace Selnevel.BRIDEMEX.MC.CdsService.Provider
{
    /// <summary>
    /// A thin adapter over DbAccessor: it holds no data of its own beyond the accessor, so each
    /// method's result depends entirely on the accessor call it forwards to and on ModelConverter.
    /// </summary>
    public class CdsServiceProvider : ProviderDisposable
    {
        /// <summary>
        /// Assigned once in the constructor and never replaced, so every method of one provider
        /// instance works through the same accessor object.
        /// </summary>
        private readonly DbAccessor db;

        #region FirmUpdateLog

        /// <summary>
        /// Filtering, paging and sorting from i_query run on the accessor's result before
        /// conversion, and a null query is passed through to ExecuteQuery.
        /// </summary>
        public IEnumerable<FirmUpdateLog> GetFirmUpdateLogs(NodeProvider ndProvider, Guid groupId, Query i_query = null, ICollection<Filter> deviceFilters = null)
        {
            // AsQueryable lets ExecuteQuery accept the accessor's result whether it is a database
            // query or an in-memory list; in the latter case filtering, sorting and paging run in
            // memory. Because conversion comes after ExecuteQuery, any field named in i_query must
            // be a property of the accessor's row type, not of FirmUpdateLog.
            return db.GetFirmUpdateLogs(ndProvider, groupId, deviceFilters).AsQueryable()
                .ExecuteQuery(i_query)
                .Select(f => ModelConverter.UpdateLogConvert(f));
        }

        public IEnumerable<FirmUpdateLog> GetDeviceFirmUpdateLogs(NodeProvider ndProvider, Guid DeviceId, Query i_query = null)
        {
            // Same pipeline as GetFirmUpdateLogs but scoped to one device by DeviceId, with no
            // device filters; a null i_query is handed to ExecuteQuery in the same way.
            return db.GetDeviceFirmUpdateLogs(ndProvider, DeviceId).AsQueryable()
                .ExecuteQuery(i_query)
                .Select(f => ModelConverter.UpdateLogConvert(f));
        }

        public IEnumerable<FirmUpdateLogDetail> GetFirmUpdateLogDetail(NodeProvider ndProvider, long deliveryId, Query i_query = null)
        {
            // Same pipeline again, keyed by deliveryId, but each row is converted with
            // UpdateLogDetailConvert, so the query fields refer to the detail row type.
            return db.GetFirmUpdateLogDetails(ndProvider, deliveryId).AsQueryable()
                .ExecuteQuery(i_query)
                .Select(f => ModelConverter.UpdateLogDetailConvert(f));
        }

        #endregion FirmUpdateLog

        #region BaseSet [Old]

        public IEnumerable<BaseSetInfo> GetBaseSetInfos(Query query)
        {
            // The query runs on the base sets together with their firm group, and conversion
            // happens afterwards.
            var query_result = db.GetBaseSetsWithFirmGroup().ExecuteQuery(query);

            // Conversion comes after ExecuteQuery, so any paging counts rows of the joined set,
            // and only the rows that survive the query are converted.
            return query_result.Select(ModelConverter.ConvertToModel);
        }

        /// <summary>
        /// ベースセット情報の取得
        /// </summary>
        public IEnumerable<BaseSetInfo> GetBaseSetInfos()
        {
            // Unlike the filtered overloads below, this one hands the whole accessor result to the
            // sequence overload of ConvertToModel instead of converting element by element.
            return ModelConverter.ConvertToModel(db.GetBaseSetInfos());
        }

        /// <summary>
        /// ベースセット情報の取得
        /// </summary>
        public IEnumerable<BaseSetInfo> GetBaseSetInfos(string deviceProductCode)
        {
            // Exact equality on DeviceProductCode; rows for other products are dropped before any
            // conversion happens.
            return db.GetBaseSetInfos()
                .Where(e => e.DeviceProductCode == deviceProductCode)
                .Select(ModelConverter.ConvertToModel);
        }

        /// <summary>
        /// ベースセット情報の取得
        /// </summary>
        public IEnumerable<BaseSetInfo> GetBaseSetInfos(BaseStatus status)
        {
            // The base set's Status is compared as a byte, so the enum is cast to byte; a
            // BaseStatus value outside the byte range would be truncated by the cast before
            // comparison.
            return ModelConverter.ConvertToModel(
                db.GetBaseSetInfos()
                .Where(e => e.BaseSet.Status == (byte)status));
        }

        /// <summary>
        /// ベースセット情報の取得
        /// </summary>
        public IEnumerable<BaseSetInfo> GetBaseSetInfos(string deviceProductCode, BaseStatus status)
        {
            // Both the product code and the status must match; this combines the two single-filter
            // overloads above in one Where.
            return db.GetBaseSetInfos()
                .Where(e => e.DeviceProductCode == deviceProductCode && e.BaseSet.Status == (byte)status)
                .Select(ModelConverter.ConvertToModel);
        }

        /// <summary>
        /// If several rows share both the id and the product code, FirstOrDefault takes the first
        /// one in the accessor's order.
        /// </summary>
        public BaseSetInfo GetBaseSetInfo(long baseSetId, string deviceProductCode)
        {
            // Returns whatever ConvertToModel makes of null when no row matches both the id and
            // the product code.
            return ModelConverter.ConvertToModel(db.GetBaseSetInfos().FirstOrDefault(e => e.BaseSetId == baseSetId && e.DeviceProductCode == deviceProductCode));
        }

        #endregion BaseSet [Old]

        #region DeviceProducts

        public IEnumerable<DeviceProduct> LocalLoadDeviceProducts()
        {
            // The one-argument EntityToModel is used as a method group, so each row is converted
            // as the caller enumerates the result.
            return db.LocalLoadDeviceProducts().Select(ModelConverter.EntityToModel);
        }

        public void LocalSaveDeviceProducts(IEnumerable<DeviceProduct> i_models)
        {
            // Local saves use the one-argument ModelToEntity, which is not given the accessor,
            // unlike SetDeviceProducts; the models are converted lazily as the accessor reads
            // them.
            db.LocalSaveDeviceProducts(i_models.Select(ModelConverter.ModelToEntity));
        }

        public IEnumerable<DeviceProduct> GetDeviceProducts()
        {
            // Returns every product, each converted one at a time when the sequence is enumerated.
            return db.GetDeviceProducts().Select((DeviceProductEntity e) =>
            {
                return ModelConverter.EntityToModel(e);
            });
        }

        /// <summary>
        /// Duplicate codes are removed before the query. A null from the accessor is passed through
        /// as null rather than converted to an empty sequence.
        /// </summary>
        public IEnumerable<DeviceProduct> GetDeviceProducts(params string[] productCodes)
        {
            // Passing no codes gives an empty array, and what that returns depends on the
            // accessor.
            IEnumerable<DeviceProductEntity> entities = db.GetDeviceProducts(productCodes.Distinct().ToArray());
            // Reaching this check means the codes were already deduplicated; a null array passed
            // explicitly as productCodes would have thrown in Distinct before the accessor was
            // reached.
            if (entities == null) return null;
            return entities.Select((DeviceProductEntity e) =>
            {
                return ModelConverter.EntityToModel(e);
            });
        }

        public DeviceProduct GetDeviceProduct(string code)
        {
            DeviceProductEntity entity = db.GetDeviceProduct(code);
            // There is no null check here: an unknown code yields whatever EntityToModel returns
            // for the accessor's result.
            return ModelConverter.EntityToModel(entity);
        }

        public DeviceProduct GetDeviceProductInBand(string band)
        {
            DeviceProductEntity entity = db.GetDeviceProductInBand(band);
            // Looks the product up by band instead of by code; the missing-row case is handled the
            // same way as GetDeviceProduct.
            return ModelConverter.EntityToModel(entity);
        }

        public DeviceProduct SetDeviceProduct(DeviceProduct model)
        {
            // The entity returned by AddOrUpdateDeviceProduct, not the freshly converted one, is
            // what gets converted back. The caller therefore sees the values as the accessor
            // returned them after the write.
            DeviceProductEntity entity = ModelConverter.ModelToEntity(model, db);
            entity = db.AddOrUpdateDeviceProduct(entity);
            return ModelConverter.EntityToModel(entity);
        }

        public void SetDeviceProducts(IEnumerable<DeviceProduct> models)
        {
            // The conversion is deferred, so each model is converted only as the accessor
            // enumerates the entities.
            IEnumerable<DeviceProductEntity> entities = models.Select(m => ModelConverter.ModelToEntity(m, db));
            // If the accessor enumerates the sequence more than once, each model is converted once
            // per pass, because the Select is not cached.
            db.AddOrUpdateDeviceProducts(entities);
        }

        /// <summary>
        /// Duplicate codes are removed before the delete.
        /// </summary>
        public void DeleteDeviceProducts(params string[] productCodes)
        {
            // Deduplicating first means a code listed twice is sent only once; a null array passed
            // explicitly would throw in Distinct before the delete.
            db.DeleteDeviceProducts(productCodes.Distinct().ToArray());
        }

        #endregion DeviceProducts

        #region DeviceProductBaseSet

        public IEnumerable<DeviceProductBaseSet> LocalLoadDeviceProductBaseSets()
        {
            // Same lazy, one-argument conversion as the other LocalLoad methods.
            return db.LocalLoadDeviceProductBaseSets().Select(ModelConverter.EntityToModel);
        }

        public void LocalSaveDeviceProductBaseSets(IEnumerable<DeviceProductBaseSet> i_models)
        {
            // Converted without the accessor, like every LocalSave method in this provider.
            db.LocalSaveDeviceProductBaseSets(i_models.Select(ModelConverter.ModelToEntity));
        }

        public IEnumerable<DeviceProductBaseSet> GetDeviceProductBaseSets()
        {
            // Returns every pairing of product and base set known to the accessor.
            return db.GetDeviceProductBaseSets().Select(ModelConverter.EntityToModel);
        }

        public IEnumerable<DeviceProductBaseSet> GetDeviceProductBaseSets(string deviceProductCode)
        {
            // The overload is chosen by argument type: a string selects by product code, while a
            // long selects by base set id.
            return db.GetDeviceProductBaseSets(deviceProductCode).Select(ModelConverter.EntityToModel);
        }

        public IEnumerable<DeviceProductBaseSet> GetDeviceProductBaseSets(long baseSetId)
        {
            // Selects the pairings of one base set; the product-code overload above is the string
            // counterpart.
            return db.GetDeviceProductBaseSets(baseSetId).Select(ModelConverter.EntityToModel);
        }

        /// <summary>
        /// 有効ベースセットの機種情報を取得する
        /// </summary>
        public IEnumerable<DeviceProductBaseSet> GetDeviceProductBaseSets(IEnumerable<long> excludeBaseSetIds)
        {
            // The id list is passed through unchanged, and the exclusion itself is done by the
            // accessor.
            return db.GetDeviceProductBaseSets(excludeBaseSetIds).Select(ModelConverter.EntityToModel);
        }

        public DeviceProductBaseSet SetDeviceProductBaseSet(DeviceProductBaseSet model)
        {
            DeviceProductBaseSetEntity entity = ModelConverter.ModelToEntity(model, db);
            // Unlike most single Set methods here, this calls AddDeviceProductBaseSet rather than
            // an AddOrUpdate call, and the returned entity is converted back.
            entity = db.AddDeviceProductBaseSet(entity);
            return ModelConverter.EntityToModel(entity);
        }

        public void SetDeviceProductBaseSets(IEnumerable<DeviceProductBaseSet> models)
        {
            IEnumerable<DeviceProductBaseSetEntity> entities = models.Select(m => ModelConverter.ModelToEntity(m, db));
            // Bulk counterpart of SetDeviceProductBaseSet, also going to an Add call; conversion
            // with the accessor is deferred until the accessor enumerates.
            db.AddDeviceProductBaseSets(entities);
        }

        public void DeleteDeviceProductBaseSet(long baseSetId)
        {
            // Keyed only by baseSetId; the product code plays no part in choosing what to delete.
            db.DeleteDeviceProductBaseSet(baseSetId);
        }

        #endregion DeviceProductBaseSet

        #region FirmComponentFirmFile

        /// <summary>
        /// ファームファイルコンポーネントファイル情報の取得
        /// </summary>
        public IEnumerable<FirmComponentFileInfo> GetFirmComponentFileInfos()
        {
            // Converted with ConvertToModel, the same converter family used for base set and
            // delivery status info, rather than EntityToModel.
            return db.GetFirmComponentFileInfos().Select(ModelConverter.ConvertToModel);
        }

        /// <summary>
        /// ファームファイルコンポーネントファイル情報の取得
        /// </summary>
        public IEnumerable<FirmComponentFileInfo> GetFirmComponentFileInfos(IEnumerable<long> setIds)
        {
            // setIds is enumerated once for each row checked, so a lazy sequence should be
            // materialized before it is passed in.
            return db.GetFirmComponentFileInfos().Where(e => setIds.Contains(e.SetId)).Select(ModelConverter.ConvertToModel);
        }

        public IEnumerable<FirmComponentFirmFile> LocalLoadFirmComponentFirmFiles(IEnumerable<long> setIds)
        {
            // Here the set-id filter is handed to the accessor, whereas GetFirmComponentFileInfos
            // filters in this class after fetching all rows.
            return db.LocalLoadFirmComponentFirmFiles(setIds).Select(ModelConverter.EntityToModel);
        }

        public void LocalSaveFirmComponentFirmFiles(IEnumerable<FirmComponentFirmFile> i_models)
        {
            // Converted without the accessor, like the other LocalSave methods.
            db.LocalSaveFirmComponentFirmFiles(i_models.Select(ModelConverter.ModelToEntity));
        }

        public IEnumerable<FirmComponentFirmFile> GetFirmComponentFirmFiles()
        {
            return db.GetFirmComponentFirmFiles().Select(e => ModelConverter.EntityToModel(e));
        }

        public IEnumerable<FirmComponentFirmFile> GetFirmComponentFirmFiles(IEnumerable<long> setIds)
        {
            // Filtering by setIds is left to the accessor; the result is converted lazily.
            return db.GetFirmComponentFirmFiles(setIds).Select(e => ModelConverter.EntityToModel(e));
        }

        public FirmComponentFirmFile SetFirmComponentFirmFile(FirmComponentFirmFile model)
        {
            // Convert, store through SetFirmComponentFirmFile, then convert the returned entity
            // back, all in one expression.
            return ModelConverter.EntityToModel(db.SetFirmComponentFirmFile(ModelConverter.ModelToEntity(model, db)));
        }

        public void AddFirmComponentFirmFiles(IEnumerable<FirmComponentFirmFile> models)
        {
            // The Select is deferred, so each model is converted only when the accessor enumerates
            // the sequence.
            db.AddFirmComponentFirmFiles(models.Select(m => ModelConverter.ModelToEntity(m, db)));
        }

        public void DeleteFirmComponentFirmFiles(IEnumerable<long> setIds)
        {
            db.DeleteFirmComponentFirmFiles(setIds);
        }

        #endregion FirmComponentFirmFile

        #region FirmDelivery

        public IEnumerable<FirmDelivery> GetFirmDeliveries()
        {
            // Returns every delivery row, converted one at a time on enumeration.
            return db.GetFirmDeliveries().Select(e => ModelConverter.EntityToModel(e));
        }

        public FirmDelivery GetFirmDelivery(long id)
        {
            FirmDeliveryEntity entity = db.GetFirmDelivery(id);
            // An unknown id yields whatever EntityToModel returns for the accessor's result.
            return ModelConverter.EntityToModel(entity);
        }

        public FirmDelivery SetFirmDelivery(FirmDelivery model)
        {
            FirmDeliveryEntity entity = ModelConverter.ModelToEntity(model, db);
            // The entity returned from AddOrUpdateFirmDelivery is converted back, so the caller
            // gets the stored state rather than its own input.
            entity = db.AddOrUpdateFirmDelivery(entity);
            return ModelConverter.EntityToModel(entity);
        }

        public void DeleteFirmDelivery(long id)
        {
            // Removes one delivery by id; the bulk overload below takes a sequence of ids.
            db.DeleteFirmDelivery(id);
        }

        public void DeleteFirmDeliveries(IEnumerable<long> ids)
        {
            // The ids are passed through as given, so a lazy sequence is enumerated by the
            // accessor.
            db.DeleteFirmDeliveries(ids);
        }

        public IEnumerable<FirmDeliveryBase> GetFirmDeliveryBases()
        {
            // Returns every base record; the lambda does the same as the method-group form used
            // elsewhere.
            return db.GetFirmDeliveryBases().Select((FirmDeliveryBaseEntity e) =>
            {
                return ModelConverter.EntityToModel(e);
            });
        }

        /// <summary>
        /// ファーム配信情報の取得
        /// </summary>
        public IEnumerable<FirmDeliveryBase> GetFirmDeliveryBases(IEnumerable<long> ids)
        {
            // Selects base records by delivery id.
            return db.GetFirmDeliveryBases(ids).Select(e => ModelConverter.EntityToModel(e));
        }

        public IEnumerable<FirmDeliveryBase> GetFirmDeliveryBases(long baseSetId, IEnumerable<DeliveryStatus> statuses)
        {
            // Selects by a single base set id and a set of statuses; a row must match both.
            return db.GetFirmDeliveryBases(baseSetId, statuses).Select(e => ModelConverter.EntityToModel(e));
        }

        public IEnumerable<FirmDeliveryBase> GetFirmDeliveryBases(IEnumerable<long> ids, IEnumerable<DeliveryStatus> statuses)
        {
            // Selects by delivery ids and statuses. The base-set-id variant cannot share this
            // name, because it would have the same parameter types, so it is named
            // GetFirmDeliveryBasesForBaseSet.
            return db.GetFirmDeliveryBases(ids, statuses).Select(e => ModelConverter.EntityToModel(e));
        }

        public IEnumerable<FirmDeliveryBase> GetFirmDeliveryBases(IEnumerable<string> serials)
        {
            // Selects base records by device serial numbers.
            return db.GetFirmDeliveryBases(serials).Select(e => ModelConverter.EntityToModel(e));
        }

        public IEnumerable<FirmDeliveryBase> GetFirmDeliveryBases(string serial, IEnumerable<DeliveryStatus> statuses)
        {
            // Single serial combined with a set of statuses.
            return db.GetFirmDeliveryBases(serial, statuses).Select(e => ModelConverter.EntityToModel(e));
        }

        public IEnumerable<FirmDeliveryBase> GetFirmDeliveryBasesForBaseSet(IEnumerable<long> baseSetIds, IEnumerable<DeliveryStatus> statuses)
        {
            // Same parameter types as the ids-and-statuses overload, but the ids are base set ids;
            // the distinct name is what tells the two apart.
            return db.GetFirmDeliveryBasesForBaseSet(baseSetIds, statuses).Select(e => ModelConverter.EntityToModel(e));
        }

        public FirmDeliveryBase GetFirmDeliveryBase(long id)
        {
            FirmDeliveryBaseEntity entity = db.GetFirmDeliveryBase(id);
            // Single base record by delivery id; a missing id is handled the same way as in the
            // other single lookups.
            return ModelConverter.EntityToModel(entity);
        }

        public FirmDeliveryBase SetFirmDeliveryBase(FirmDeliveryBase model)
        {
            FirmDeliveryBaseEntity entity = ModelConverter.ModelToEntity(model, db);
            // Converted with the accessor, stored through AddOrUpdateFirmDeliveryBase, and the
            // returned entity is converted back.
            entity = db.AddOrUpdateFirmDeliveryBase(entity);
            return ModelConverter.EntityToModel(entity);
        }

        /// <summary>
        /// ファーム配信情報の削除
        /// </summary>
        public void DeleteFirmDeliveryBase(long id)
        {
            // Removes one base record by id; the bulk overload below takes a sequence.
            db.DeleteFirmDeliveryBase(id);
        }

        public void DeleteFirmDeliveryBases(IEnumerable<long> ids)
        {
            // Also used by PurgeFirmDeliveryBases, which passes it a deferred query of ids.
            db.DeleteFirmDeliveryBases(ids);
        }

        /// <summary>
        /// Keeps the newest limit base records by DeliveryTime and deletes the rest. With 120
        /// records and a limit of 100, the 20 oldest are removed. Records with equal DeliveryTime
        /// have no defined order, so which of them survive at the cut is not fixed. A limit of 0 or
        /// less removes every record.
        /// </summary>
        public void PurgeFirmDeliveryBases(int limit)
        {
            // The ids stay a deferred query, so they are evaluated inside DeleteFirmDeliveryBases
            // rather than here.
            var purge = db.GetFirmDeliveryBases().OrderByDescending(x => x.DeliveryTime).Skip(limit).Select(x => x.DeliveryId);
            // A limit at or above the number of rows leaves purge empty: with 50 rows and a limit
            // of 100, nothing is deleted.
            db.DeleteFirmDeliveryBases(purge);
        }

        /// <summary>
        /// Marks deliveries whose status is in statuses and whose start time is at or before
        /// threshold as Timeout, recording statusCode. The start time is the delivery's
        /// DeliveryStartTime when a delivery row exists and has one, otherwise the base record's
        /// DeliveryTime. For example, with threshold 10:00, a start of 09:59 times out and a start
        /// of 10:01 does not.
        /// </summary>
        public void SetTimeoutFirmDeliveryBases(IEnumerable<DeliveryStatus> statuses, DateTime threshold, uint statusCode)
        {
            Func<long, bool> deliveryTime = id =>
            {
                // The ?. operator turns a missing delivery row into a null start time, and
                // GetValueOrDefault is reached only when that time is not null.
                DateTime? startTime = db.GetFirmDelivery(id)?.DeliveryStartTime;
                // GetFirmDeliveryBase is assumed to return a row here, since the id was just read
                // from that same table.
                return ((startTime != null) ? startTime.GetValueOrDefault() : db.GetFirmDeliveryBase(id).DeliveryTime) <= threshold;
            };

            // ToList ends the database query before the per-id predicate runs, because that
            // predicate calls back into db and cannot be translated to SQL. The predicate then
            // issues up to two lookups per candidate id.
            var timeout = db.GetFirmDeliveryBases().Where(x => statuses.Contains((DeliveryStatus)x.Status)).Select(x => x.DeliveryId).ToList().Where(deliveryTime);
            // timeout is still lazy: the per-id predicate and its lookups run only as
            // UpdateFirmDeliveryBases enumerates the ids. The ids are passed together with
            // statusCode and DeliveryStatus.Error.
            db.UpdateFirmDeliveryBases(timeout, statusCode, DeliveryStatus.Error);
        }

        #endregion FirmDelivery

        #region FirmDeliveryComponent

        public IEnumerable<FirmDeliveryComponent> GetFirmDeliveryComponents()
        {
            // Returns every component row of every delivery.
            return db.GetFirmDeliveryComponents().Select(e => ModelConverter.EntityToModel(e));
        }

        public IEnumerable<FirmDeliveryComponent> GetFirmDeliveryComponents(long id)
        {
            // Selects the components of one delivery by id.
            return db.GetFirmDeliveryComponents(id).Select(e => ModelConverter.EntityToModel(e));
        }

        public IEnumerable<FirmDeliveryComponent> GetFirmDeliveryComponents(long id, bool downloadable)
        {
            // Narrows the components of one delivery by the downloadable flag, which the accessor
            // applies.
            return db.GetFirmDeliveryComponents(id, downloadable).Select(e => ModelConverter.EntityToModel(e));
        }

        public IEnumerable<FirmDeliveryComponent> GetFirmDeliveryComponents(long id, string type)
        {
            // Narrows the components of one delivery by a type string.
            return db.GetFirmDeliveryComponents(id, type).Select(e => ModelConverter.EntityToModel(e));
        }

        public FirmDeliveryComponent SetFirmDeliveryComponent(FirmDeliveryComponent model)
        {
            FirmDeliveryComponentEntity entity = ModelConverter.ModelToEntity(model, db);
            entity = db.AddOrUpdateFirmDeliveryComponent(entity);
            // The returned entity, not the input, is converted back.
            return ModelConverter.EntityToModel(entity);
        }

        public void AddFirmDeliveryComponents(IEnumerable<FirmDeliveryComponent> entities)
        {
            // Deferred conversion with the accessor, as in the other bulk add methods.
            db.AddFirmDeliveryComponents(entities.Select(m => ModelConverter.ModelToEntity(m, db)));
        }

        public void DeleteFirmDeliveryComponents(long id)
        {
            // Single-id delete; the overload below takes several ids.
            db.DeleteFirmDeliveryComponents(id);
        }

        public void DeleteFirmDeliveryComponents(IEnumerable<long> ids)
        {
            // Bulk form of the delete above; the ids are passed through as given.
            db.DeleteFirmDeliveryComponents(ids);
        }

        #endregion FirmDeliveryComponent

        #region FirmDeliveryStatus

        /// <summary>
        /// ファーム配信状態情報の取得
        /// </summary>
        public IEnumerable<FirmDeliveryStatusInfo> GetFirmDeliveryStatusInfos()
        {
            // Converted with ConvertToModel; each filtered overload below starts from this same
            // accessor query.
            return db.GetFirmDeliveryStatusInfos().Select(ModelConverter.ConvertToModel);
        }

        /// <summary>
        /// ファーム配信状態情報の取得
        /// </summary>
        public IEnumerable<FirmDeliveryStatusInfo> GetFirmDeliveryStatusInfos(long deliveryId)
        {
            // Filters on DeliveryId of the status row.
            return db.GetFirmDeliveryStatusInfos().Where(e => e.DeliveryId == deliveryId).Select(ModelConverter.ConvertToModel);
        }

        public IEnumerable<FirmDeliveryStatusInfo> GetFirmDeliveryStatusInfos(string serial)
        {
            // The serial is read through the FirmDeliveryBase navigation, so it is the serial
            // stored on the base record.
            return db.GetFirmDeliveryStatusInfos().Where(e => e.FirmDeliveryBase.SerialNumber == serial).Select(ModelConverter.ConvertToModel);
        }

        public IEnumerable<FirmDeliveryStatusInfo> GetFirmDeliveryStatusInfos(DeliveryStatus status)
        {
            // Here the status is compared as an int, whereas the base set status above is compared
            // as a byte.
            return db.GetFirmDeliveryStatusInfos().Where(e => e.FirmDeliveryBase.Status == (int)status).Select(ModelConverter.ConvertToModel);
        }

        /// <summary>
        /// ファーム配信状態情報の取得
        /// </summary>
        public IEnumerable<FirmDeliveryStatusInfo> GetFirmDeliveryStatusInfos(DateTime from, DateTime? to = null)
        {
            // Both bounds are inclusive. When to is null, only the lower bound applies.
            return ((to == null) ? db.GetFirmDeliveryStatusInfos().Where(e => from <= e.FirmDeliveryBase.DeliveryTime) :
                    db.GetFirmDeliveryStatusInfos().Where(e => from <= e.FirmDeliveryBase.DeliveryTime && e.FirmDeliveryBase.DeliveryTime <= to))
                    .Select(ModelConverter.ConvertToModel);
        }

        /// <summary>
        /// ファーム配信状態情報の取得
        /// </summary>
        public IEnumerable<FirmDeliveryStatusInfo> GetFirmDeliveryStatusInfos(string serial, DeliveryStatus status)
        {
            // Serial and status must both match on the base record.
            return db.GetFirmDeliveryStatusInfos().Where(e => e.FirmDeliveryBase.SerialNumber == serial && e.FirmDeliveryBase.Status == (int)status).Select(ModelConverter.ConvertToModel);
        }

        /// <summary>
        /// ファーム配信状態情報の取得
        /// </summary>
        public IEnumerable<FirmDeliveryStatusInfo> GetFirmDeliveryStatusInfos(string serial, DateTime from, DateTime? to = null)
        {
            // The serial filter is applied after the date filter, on the same query.
            return ((to == null) ? db.GetFirmDeliveryStatusInfos().Where(e => from <= e.FirmDeliveryBase.DeliveryTime) :
                db.GetFirmDeliveryStatusInfos().Where(e => from <= e.FirmDeliveryBase.DeliveryTime && e.FirmDeliveryBase.DeliveryTime <= to))
                .Where(e => e.FirmDeliveryBase.SerialNumber == serial)
                .Select(ModelConverter.ConvertToModel);
        }

        /// <summary>
        /// ファーム配信状態情報の取得
        /// </summary>
        public IEnumerable<FirmDeliveryStatusInfo> GetFirmDeliveryStatusInfos(DeliveryStatus status, DateTime from, DateTime? to = null)
        {
            // With from 08:00 and to 12:00, a delivery at exactly 12:00 is kept and one at 12:01
            // is dropped; the status filter then narrows that range.
            return ((to == null) ? db.GetFirmDeliveryStatusInfos().Where(e => from <= e.FirmDeliveryBase.DeliveryTime) :
                db.GetFirmDeliveryStatusInfos().Where(e => from <= e.FirmDeliveryBase.DeliveryTime && e.FirmDeliveryBase.DeliveryTime <= to))
                .Where(e => e.FirmDeliveryBase.Status == (int)status)
                .Select(ModelConverter.ConvertToModel);
        }

        /// <summary>
        /// ファーム配信状態情報の取得
        /// </summary>
        public IEnumerable<FirmDeliveryStatusInfo> GetFirmDeliveryStatusInfos(string serial, DeliveryStatus status, DateTime from, DateTime? to = null)
        {
            // Combines the date range with both serial and status; all conditions must hold for a
            // row to be kept.
            return ((to == null) ? db.GetFirmDeliveryStatusInfos().Where(e => from <= e.FirmDeliveryBase.DeliveryTime) :
                db.GetFirmDeliveryStatusInfos().Where(e => from <= e.FirmDeliveryBase.DeliveryTime && e.FirmDeliveryBase.DeliveryTime <= to))
                .Where(e => e.FirmDeliveryBase.SerialNumber == serial && e.FirmDeliveryBase.Status == (int)status)
                .Select(ModelConverter.ConvertToModel);
        }

        #endregion FirmDeliveryStatus

        #region FirmFamilyKind

        public IEnumerable<FirmFamilyKind> LocalLoadFirmFamilyKinds(IEnumerable<long> setIds)
        {
            // Local load filtered by set ids and converted lazily.
            return db.LocalLoadFirmFamilyKinds(setIds).Select(ModelConverter.EntityToModel);
        }

        public void LocalSaveFirmFamilyKinds(IEnumerable<FirmFamilyKind> i_models)
        {
            // Converted without the accessor.
            db.LocalSaveFirmFamilyKinds(i_models.Select(ModelConverter.ModelToEntity));
        }

        public IEnumerable<FirmFamilyKind> GetFirmFamilyKinds()
        {
            // Returns every family-kind row.
            return db.GetFirmFamilyKinds().Select(e => ModelConverter.EntityToModel(e));
        }

        public FirmFamilyKind GetFirmFamilyKind(long baseSetId)
        {
            FirmFamilyKindEntity entity = db.GetFirmFamilyKind(baseSetId);
            // Looked up by base set id.
            return ModelConverter.EntityToModel(entity);
        }

        public FirmFamilyKind SetFirmFamilyKind(FirmFamilyKind model)
        {
            FirmFamilyKindEntity entity = ModelConverter.ModelToEntity(model, db);
            entity = db.AddOrUpdateFirmFamilyKind(entity);
            // The accessor's returned entity is converted back for the caller.
            return ModelConverter.EntityToModel(entity);
        }

        public void DeleteFirmFamilyKind(long baseSetId)
        {
            // Keyed by baseSetId, like the lookup above.
            db.DeleteFirmFamilyKind(baseSetId);
        }

        #endregion FirmFamilyKind

        #region SelectedAdditionalSet

        public IEnumerable<SelectedAdditionalSet> GetSelectedAdditionalSets()
        {
            // Returns every selected additional set row.
            return db.GetSelectedAdditionalSets().Select(e => ModelConverter.EntityToModel(e));
        }

        public IEnumerable<SelectedAdditionalSet> GetSelectedAdditionalSets(long id)
        {
            // Selects the rows for one id, passed straight to the accessor.
            return db.GetSelectedAdditionalSets(id).Select(e => ModelConverter.EntityToModel(e));
        }

        /// <summary>
        /// Copies FirmInfo and FirmLabel from the additional set at the time of selection, so later
        /// edits to that set do not change existing selections. Returns null without adding
        /// anything when the additional set id does not exist.
        /// </summary>
        public SelectedAdditionalSet AddSelectedAdditionalSet(long deliveryId, long additionalSetId)
        {
            // Looking up the additional set first is what lets FirmInfo and FirmLabel be copied
            // into the new selection.
            AdditionalSetEntity entity = db.GetAdditionalSet(additionalSetId);
            // With no matching additional set the method stops here, so nothing is written and the
            // caller gets null.
            if (entity == null) return null;
            // The model is built here, so only these four fields are set and every other
            // SelectedAdditionalSet field keeps its default before conversion with the accessor.
            return ModelConverter.EntityToModel(db.AddSelectedAdditionalSet(ModelConverter.ModelToEntity(new SelectedAdditionalSet()
            {
                DeliveryId = deliveryId,
                AdditionalSetId = entity.AdditionalSetId,
                FirmInfo = entity.FirmInfo,
                FirmLabel = entity.FirmLabel
            }, db)));
        }

        public SelectedAdditionalSet AddSelectedAdditionalSet(SelectedAdditionalSet model)
        {
            // Stores the caller's model as given, without the additional-set lookup that the
            // id-based overload performs.
            return ModelConverter.EntityToModel(db.AddSelectedAdditionalSet(ModelConverter.ModelToEntity(model, db)));
        }

        /// <summary>
        /// Ids that do not match an additional set are skipped silently. Each id is added through
        /// its own call, so a duplicate id is added twice.
        /// </summary>
        public void AddSelectedAdditionalSets(long deliveryId, IEnumerable<long> additionalSetIds)
        {
            // Each id costs one lookup and one add, so n ids issue up to 2n accessor calls and no
            // result is collected.
            foreach (long id in additionalSetIds)
            {
                AddSelectedAdditionalSet(deliveryId, id);
            }
        }

        public void AddSelectedAdditionalSets(IEnumerable<SelectedAdditionalSet> models)
        {
            // The bulk path adds the models as given, without checking that their additional sets
            // exist.
            db.AddSelectedAdditionalSets(models.Select(m => ModelConverter.ModelToEntity(m, db)));
        }

        public void DeleteSelectedAdditionalSets(long id)
        {
            // Single-id delete of selections.
            db.DeleteSelectedAdditionalSets(id);
        }

        public void DeleteSelectedAdditionalSets(IEnumerable<long> ids)
        {
            // Bulk form of the delete above, with the ids passed through.
            db.DeleteSelectedAdditionalSets(ids);
        }

        #endregion SelectedAdditionalSet

        #region UpdateRule

        public IEnumerable<UpdateRule> LocalLoadUpdateRules(IEnumerable<long> baseSetIds)
        {
            // Local load filtered by base set ids.
            return db.LocalLoadUpdateRules(baseSetIds).Select(ModelConverter.EntityToModel);
        }

        public void LocalSaveUpdateRules(IEnumerable<UpdateRule> i_models)
        {
            // Converted without the accessor.
            db.LocalSaveUpdateRules(i_models.Select(ModelConverter.ModelToEntity));
        }

        public IEnumerable<UpdateRule> GetUpdateRules()
        {
            // Returns every update rule.
            return db.GetUpdateRules().Select(e => ModelConverter.EntityToModel(e));
        }

        public UpdateRule GetUpdateRule(Guid ruleId)
        {
            UpdateRuleEntity entity = db.GetUpdateRule(ruleId);
            // Rules are looked up by a Guid id rather than a numeric key.
            return ModelConverter.EntityToModel(entity);
        }

        public UpdateRule SetUpdateRule(UpdateRule model)
        {
            UpdateRuleEntity entity = ModelConverter.ModelToEntity(model, db);
            entity = db.AddOrUpdateUpdateRule(entity);
            // The accessor's returned entity is converted back.
            return ModelConverter.EntityToModel(entity);
        }

        public void SetUpdateRules(IEnumerable<UpdateRule> models)
        {
            IEnumerable<UpdateRuleEntity> entities = models.Select(m => ModelConverter.ModelToEntity(m, db));
            // Deferred conversion with the accessor, consumed by AddOrUpdateUpdateRules.
            db.AddOrUpdateUpdateRules(entities);
        }

        public void DeleteUpdateRule(Guid ruleId)
        {
            // Deletes one rule by its Guid.
            db.DeleteUpdateRule(ruleId);
        }

        public void DeleteUpdateRules(IEnumerable<long> baseSetIds)
        {
            // The bulk delete is keyed by base set ids, not by rule ids, unlike DeleteUpdateRule.
            db.DeleteUpdateRules(baseSetIds);
        }

        #endregion UpdateRule

        #region UpdateWay

        public IEnumerable<UpdateWay> GetUpdateWays()
        {
            // Returns every update way.
            return db.GetUpdateWays().Select(e => ModelConverter.EntityToModel(e));
        }

        public IEnumerable<UpdateWay> GetUpdateWays(long id)
        {
            // Selects the update ways for one id.
            return db.GetUpdateWays(id).Select(e => ModelConverter.EntityToModel(e));
        }

        public UpdateWay GetUpdateWay(long deliveryId, int updateId)
        {
            // Single lookup by the pair of deliveryId and updateId; both must match.
            UpdateWayEntity entity = db.GetUpdateWay(deliveryId, updateId);
            return ModelConverter.EntityToModel(entity);
        }

        public UpdateWay AddUpdateWay(UpdateWay model)
        {
            // An add-only call; there is no AddOrUpdate counterpart for update ways in this
            // provider.
            return ModelConverter.EntityToModel(db.AddUpdateWay(ModelConverter.ModelToEntity(model, db)));
        }

        public void AddUpdateWays(IEnumerable<UpdateWay> models)
        {
            // Deferred conversion with the accessor.
            db.AddUpdateWays(models.Select(m => ModelConverter.ModelToEntity(m, db)));
        }

        public void DeleteUpdateWays(long id)
        {
            // Single-id delete.
            db.DeleteUpdateWays(id);
        }

        public void DeleteUpdateWays(IEnumerable<long> ids)
        {
            // Bulk form, ids passed through.
            db.DeleteUpdateWays(ids);
        }

        #endregion UpdateWay

        #region RuleFileTable

        public IEnumerable<RuleFile> LocalLoadRuleFiles(IEnumerable<long> baseSetIds)
        {
            // Local load filtered by base set ids.
            return db.LocalLoadRuleFiles(baseSetIds).Select(ModelConverter.EntityToModel);
        }

        public void LocalSaveRuleFiles(IEnumerable<RuleFile> i_models)
        {
            // Converted without the accessor.
            db.LocalSaveRuleFiles(i_models.Select(ModelConverter.ModelToEntity));
        }

        public IEnumerable<RuleFile> GetRuleFiles()
        {
            // Returns every rule file.
            return db.GetRuleFiles().Select(e => ModelConverter.EntityToModel(e));
        }

        public RuleFile GetRuleFile(long baseSetId)
        {
            RuleFileEntity entity = db.GetRuleFile(baseSetId);
            // Rule files are looked up by base set id.
            return ModelConverter.EntityToModel(entity);
        }

        public RuleFile SetRuleFile(RuleFile model)
        {
            RuleFileEntity entity = ModelConverter.ModelToEntity(model, db);
            entity = db.AddOrUpdateRuleFile(entity);
            // The accessor's returned entity is converted back.
            return ModelConverter.EntityToModel(entity);
        }

        public void SetRuleFiles(IEnumerable<RuleFile> models)
        {
            IEnumerable<RuleFileEntity> entities = models.Select(m => ModelConverter.ModelToEntity(m, db));
            // Deferred conversion with the accessor, consumed by AddOrUpdateRuleFiles.
            db.AddOrUpdateRuleFiles(entities);
        }

        public void DeleteRuleFile(long baseSetId)
        {
            // Single delete keyed by base set id.
            db.DeleteRuleFile(baseSetId);
        }

        public void DeleteRuleFiles(IEnumerable<long> baseSetIds)
        {
            // Bulk delete, also keyed by base set ids.
            db.DeleteRuleFiles(baseSetIds);
        }

        #endregion RuleFileTable

        #region ComparisonFirmTypeOption

        public IEnumerable<ComparisonFirmTypeOption> LocalLoadComparisonFirmTypeOptions()
        {
            // ToList forces the conversion to happen here, unlike the other LocalLoad methods,
            // which return deferred sequences.
            return db.LocalLoadComparisonFirmTypeOptions().Select(ModelConverter.EntityToModel).ToList();
        }

        public void LocalSaveComparisonFirmTypeOptions(IEnumerable<ComparisonFirmTypeOption> i_models)
        {
            // Converted without the accessor.
            db.LocalSaveComparisonFirmTypeOptions(i_models.Select(ModelConverter.ModelToEntity));
        }

        public IEnumerable<ComparisonFirmTypeOption> GetComparisonFirmTypeOptions()
        {
            // Returns every comparison option.
            return db.GetComparisonFirmTypeOptions().Select(e => ModelConverter.EntityToModel(e));
        }

        public IEnumerable<ComparisonFirmTypeOption> GetComparisonFirmTypeOptions(string code)
        {
            // Selects by code alone.
            return db.GetComparisonFirmTypeOptions(code).Select(e => ModelConverter.EntityToModel(e));
        }

        public IEnumerable<ComparisonFirmTypeOption> GetComparisonFirmTypeOptions(string code, ComparisionFirmTypeKind kind)
        {
            // Selects by code and kind together.
            return db.GetComparisonFirmTypeOptions(code, kind).Select(e => ModelConverter.EntityToModel(e));
        }

        public ComparisonFirmTypeOption GetComparisonFirmTypeOption(string code, string type, ComparisionFirmTypeKind kind)
        {
            // Single lookup needs all three keys: code, type and kind.
            ComparisonFirmTypeOptionEntity entity = db.GetComparisonFirmTypeOption(code, type, kind);
            return ModelConverter.EntityToModel(entity);
        }

        public ComparisonFirmTypeOption SetComparisonFirmTypeOption(ComparisonFirmTypeOption model)
        {
            ComparisonFirmTypeOptionEntity entity = ModelConverter.ModelToEntity(model, db);
            entity = db.AddOrUpdateComparisonFirmTypeOption(entity);
            // The accessor's returned entity is converted back.
            return ModelConverter.EntityToModel(entity);
        }

        public void SetComparisonFirmTypeOptions(IEnumerable<ComparisonFirmTypeOption> models)
        {
            IEnumerable<ComparisonFirmTypeOptionEntity> entities = models.Select(m => ModelConverter.ModelToEntity(m, db));
            // Deferred conversion with the accessor.
            db.AddOrUpdateComparisonFirmTypeOptions(entities);
        }

        public void DeleteComparisonFirmTypeOptions(string code)
        {
            // Deletes every option for one code.
            db.DeleteComparisonFirmTypeOptions(code);
        }

        public void DeleteComparisonFirmTypeOptions(IEnumerable<string> codes)
        {
            // Bulk form over several codes.
            db.DeleteComparisonFirmTypeOptions(codes);
        }

        public void DeleteComparisonFirmTypeOptions(string code, ComparisionFirmTypeKind kind)
        {
            // Narrower delete: only the options with both this code and this kind.
            db.DeleteComparisonFirmTypeOptions(code, kind);
        }

        #endregion ComparisonFirmTypeOption

        #region FirmCompopnent

        public IEnumerable<FirmComponent> LocalLoadFirmComponents(IEnumerable<long> setIds)
        {
            // Local load filtered by set ids.
            return db.LocalLoadFirmComponents(setIds).Select(ModelConverter.EntityToModel);
        }

        public void LocalSaveFirmComponents(IEnumerable<FirmComponent> i_models)
        {
            // Converted without the accessor.
            db.LocalSaveFirmComponents(i_models.Select(ModelConverter.ModelToEntity));
        }

        public IEnumerable<FirmComponent> GetFirmComponents()
        {
            // Returns every component.
            return db.GetFirmComponents().Select(e => ModelConverter.EntityToModel(e));
        }

        public IEnumerable<FirmComponent> GetFirmComponents(IEnumerable<long> setIds)
        {
            // Filtering by set ids is left to the accessor.
            return db.GetFirmComponents(setIds).Select(e => ModelConverter.EntityToModel(e));
        }

        public FirmComponent SetFirmComponent(FirmComponent model)
        {
            // Convert, store through SetFirmComponent, then convert the returned entity back.
            return ModelConverter.EntityToModel(db.SetFirmComponent(ModelConverter.ModelToEntity(model, db)));
        }

        public void AddFirmComponents(IEnumerable<FirmComponent> models)
        {
            // Deferred conversion with the accessor.
            db.AddFirmComponents(models.Select(m => ModelConverter.ModelToEntity(m, db)));
        }

        public void DeleteFirmComponents(IEnumerable<long> setIds)
        {
            // Deletes by set ids.
            db.DeleteFirmComponents(setIds);
        }

        #endregion FirmCompopnent

        #region CompatibilityInfo

        public IEnumerable<CompatibilityInfo> LocalLoadCompatibilityInfos(IEnumerable<long> baseSetIds)
        {
            // Local load filtered by base set ids.
            return db.LocalLoadCompatibilityInfos(baseSetIds).Select(ModelConverter.EntityToModel);
        }

        public void LocalSaveCompatibilityInfos(IEnumerable<CompatibilityInfo> i_models)
        {
            // Converted without the accessor.
            db.LocalSaveCompatibilityInfos(i_models.Select(ModelConverter.ModelToEntity));
        }

        public IEnumerable<CompatibilityInfo> GetCompatibilityInfos()
        {
            // Returns every compatibility row.
            return db.GetCompatibilityInfos().Select(e => ModelConverter.EntityToModel(e));
        }

        public IEnumerable<CompatibilityInfo> GetCompatibilityInfos(IEnumerable<long> baseSetIds)
        {
            // Filtered by base set ids in the accessor.
            return db.GetCompatibilityInfos(baseSetIds).Select(e => ModelConverter.EntityToModel(e));
        }

        public CompatibilityInfo GetCompatibilityInfo(long baseSetId, CompatibilityId id)
        {
            // The CompatibilityId enum is cast to int for the accessor, so the pair of base set id
            // and numeric id forms the lookup key.
            return ModelConverter.EntityToModel(db.GetCompatibilityInfo(baseSetId, (int)id));
        }

        public CompatibilityInfo SetCompatibilityInfo(CompatibilityInfo model)
        {
            // Stored through AddOrUpdateCompatibilityInfo and converted back in one expression.
            return ModelConverter.EntityToModel(db.AddOrUpdateCompatibilityInfo(ModelConverter.ModelToEntity(model, db)));
        }

        public void SetCompatibilityInfos(IEnumerable<CompatibilityInfo> models)
        {
            // Deferred conversion with the accessor.
            db.AddOrUpdateCompatibilityInfos(models.Select(m => ModelConverter.ModelToEntity(m, db)));
        }

        public void DeleteCompatibilityInfos(long baseSetId)
        {
            // Deletes all compatibility rows of one base set, as chosen by the accessor.
            db.DeleteCompatibilityInfos(baseSetId);
        }

        #endregion CompatibilityInfo

        #region BaseSet

        public IEnumerable<BaseSet> LocalLoadBaseSets(IEnumerable<long> baseSetIds)
        {
            // Local load filtered by base set ids.
            return db.LocalLoadBaseSets(baseSetIds).Select(ModelConverter.EntityToModel);
        }

        public void LocalSaveBaseSets(IEnumerable<BaseSet> i_models)
        {
            // Converted without the accessor.
            db.LocalSaveBaseSets(i_models.Select(ModelConverter.ModelToEntity));
        }

        public IEnumerable<BaseSet> GetBaseSets()
        {
            // Returns every base set.
            return db.GetBaseSets().Select(e => ModelConverter.EntityToModel(e));
        }

        public IEnumerable<BaseSet> GetBaseSets(Guid firmGroupId)
        {
            // Selects the base sets of one firm group.
            return db.GetBaseSets(firmGroupId).Select(e => ModelConverter.EntityToModel(e));
        }

        public IEnumerable<BaseSet> GetBaseSets(IEnumerable<long> baseSetIds)
        {
            // Selects base sets by id list.
            return db.GetBaseSets(baseSetIds).Select(e => ModelConverter.EntityToModel(e));
        }

        public IEnumerable<long> GetBaseSetIds()
        {
            // Ids are returned as the accessor gives them, with no conversion.
            return db.GetBaseSetIds();
        }

        public BaseSet GetBaseSet(long id)
        {
            BaseSetEntity entity = db.GetBaseSet(id);
            // Single base set by id.
            return ModelConverter.EntityToModel(entity);
        }

        public BaseSet SetBaseSet(BaseSet model)
        {
            BaseSetEntity entity = ModelConverter.ModelToEntity(model, db);
            entity = db.AddOrUpdateBaseSet(entity);
            // The accessor's returned entity is converted back.
            return ModelConverter.EntityToModel(entity);
        }

        public void UpdateBaseSetsStatus(IEnumerable<long> ids, BaseStatus status)
        {
            // The enum is passed as is, leaving any conversion to the stored form to the accessor.
            db.UpdateBaseSetsStatus(ids, status);
        }

        public void DeleteBaseSet(long id)
        {
            // Single delete by id.
            db.DeleteBaseSet(id);
        }

        #endregion BaseSet

        #region AdditionalSet

        public IEnumerable<AdditionalSet> LocalLoadAdditionalSets(IEnumerable<long> baseSetIds)
        {
            // Local load filtered by base set ids.
            return db.LocalLoadAdditionalSets(baseSetIds).Select(ModelConverter.EntityToModel);
        }

        public void LocalSaveAdditionalSets(IEnumerable<AdditionalSet> i_models)
        {
            // Converted without the accessor.
            db.LocalSaveAdditionalSets(i_models.Select(ModelConverter.ModelToEntity));
        }

        public IEnumerable<AdditionalSet> GetAdditionalSets()
        {
            // Returns every additional set.
            return db.GetAdditionalSets().Select(e => ModelConverter.EntityToModel(e));
        }

        public IEnumerable<AdditionalSet> GetAdditionalSets(long baseSetId)
        {
            // Selects the additional sets of one base set.
            return db.GetAdditionalSets(baseSetId).Select(e => ModelConverter.EntityToModel(e));
        }

        public IEnumerable<long> GetAdditionalSetIds()
        {
            // Ids only, no conversion.
            return db.GetAdditionalSetIds();
        }

        public AdditionalSet GetAdditionalSet(long id)
        {
            AdditionalSetEntity entity = db.GetAdditionalSet(id);
            // Single additional set by id; AddSelectedAdditionalSet uses the accessor's form of
            // this lookup.
            return ModelConverter.EntityToModel(entity);
        }

        public AdditionalSet SetAdditionalSet(AdditionalSet model)
        {
            AdditionalSetEntity entity = ModelConverter.ModelToEntity(model, db);
            entity = db.AddOrUpdateAdditionalSet(entity);
            // The accessor's returned entity is converted back.
            return ModelConverter.EntityToModel(entity);
        }

        public void SetAdditionalSets(IEnumerable<AdditionalSet> models)
        {
            IEnumerable<AdditionalSetEntity> entities = models.Select(m => ModelConverter.ModelToEntity(m, db));
            // Deferred conversion with the accessor.
            db.AddOrUpdateAdditionalSets(entities);
        }

        public void DeleteAdditionalSet(long id)
        {
            // Deletes one additional set by its own id, while DeleteAdditionalSets below works by
            // base set.
            db.DeleteAdditionalSet(id);
        }

        public void DeleteAdditionalSets(long baseSetId)
        {
            // Removes every additional set that belongs to the given base set.
            db.DeleteAddtionalSets(baseSetId);
        }

        #endregion AdditionalSet

        /// <summary>
        /// The base class receives the accessor and exposes it only as DbAccessor, so it is cast
        /// back to reach the specific methods. If the cast fails, db becomes null.
        /// </summary>
        public CdsServiceProvider() : base(new DbAccessor())
        {
            db = DbAccessor as DbAccessor;
        }

        /// <summary>
        /// Every write in this provider goes through the same accessor, so they all join the
        /// returned transaction until it is committed or disposed.
        /// </summary>
        public DbContextTransaction BeginTransaction()
        {
            // The transaction object belongs to the caller, who must commit or dispose it.
            return db.BeginTransaction();
        }

        /// <summary>
        /// Removes the local data for the given base sets, sets and groups in a single accessor
        /// call.
        /// </summary>
        public void LocalDelete(IEnumerable<long> baseSetIds, IEnumerable<long> setIds, IEnumerable<Guid> groupIds)
        {
            // All three id sequences go to the accessor together; how it treats an empty sequence
            // is left to it.
            db.LocalDelete(baseSetIds, setIds, groupIds);
        }

        #region CurrentFirmWare

        public IEnumerable<CurrentFirmComponent> GetCurrentFirmComponents()
        {
            // Returns every current-component row.
            return db.GetCurrentFirmComponents().Select(e => ModelConverter.EntityToModel(e));
        }

        public IEnumerable<CurrentFirmComponent> GetCurrentFirmComponents(string serial)
        {
            // Selects by one serial.
            return db.GetCurrentFirmComponents(serial).Select(e => ModelConverter.EntityToModel(e));
        }

        public IEnumerable<CurrentFirmComponent> GetCurrentFirmComponents(IEnumerable<string> serials)
        {
            // Selects by several serials.
            return db.GetCurrentFirmComponents(serials).Select(e => ModelConverter.EntityToModel(e));
        }

        public IEnumerable<CurrentFirmComponent> GetCurrentFirmComponentsWithSerialStarts(string serial)
        {
            // The serial string is handed to the accessor's SerialStarts query as given.
            return db.GetCurrentFirmComponentsWithSerialStarts(serial).Select(e => ModelConverter.EntityToModel(e));
        }

        public CurrentFirmComponent SetCurrentFirmComponent(CurrentFirmComponent model)
        {
            CurrentFirmComponentEntity entity = ModelConverter.ModelToEntity(model, db);
            entity = db.AddOrUpdateCurrentFirmComponent(entity);
            // The accessor's returned entity is converted back.
            return ModelConverter.EntityToModel(entity);
        }

        public void SetCurrentFirmComponents(IEnumerable<CurrentFirmComponent> models)
        {
            IEnumerable<CurrentFirmComponentEntity> entities = models.Select(m => ModelConverter.ModelToEntity(m, db));
            // Deferred conversion with the accessor.
            db.AddOrUpdateCurrentFirmComponents(entities);
        }

        public CurrentFirmComponent GetCurrentFirmComponent(string serial, string type)
        {
            CurrentFirmComponentEntity entity = db.GetCurrentFirmComponent(serial, type);
            // Single lookup by serial and type.
            return ModelConverter.EntityToModel(entity);
        }

        /// <summary>
        /// Passing no serials leaves an empty array, and what that deletes depends on the accessor.
        /// </summary>
        public void DeleteCurrentFirmComponent(params string[] serials)
        {
            // Unlike the product deletes, the serials are not deduplicated before they reach the
            // accessor.
            db.DeleteCurrentFirmComponents(serials);
        }

        #endregion CurrentFirmWare

        #region FirmFile

        public IEnumerable<FirmFile> LocalLoadFirmFiles(IEnumerable<Guid> groupIds)
        {
            // Local load filtered by group ids.
            return db.LocalLoadFirmFiles(groupIds).Select(ModelConverter.EntityToModel);
        }

        public void LocalSaveFirmFiles(IEnumerable<FirmFile> i_models)
        {
            // Converted without the accessor.
            db.LocalSaveFirmFiles(i_models.Select(ModelConverter.ModelToEntity));
        }

        public IEnumerable<FirmFile> GetFirmFiles()
        {
            // Returns every firm file row.
            return db.GetFirmFiles().Select(e => ModelConverter.EntityToModel(e));
        }

        public IEnumerable<FirmFile> GetFirmFiles(Guid groupId)
        {
            // Selects the files of one group.
            return db.GetFirmFiles(groupId).Select(e => ModelConverter.EntityToModel(e));
        }

        public FirmFile GetFirmFile(Guid id)
        {
            FirmFileEntity entity = db.GetFirmFile(id);
            // Single file by its id.
            return ModelConverter.EntityToModel(entity);
        }

        public FirmFile GetFirmFile(Guid groupId, string path)
        {
            FirmFileEntity entity = db.GetFirmFile(groupId, path);
            // Lookup by group and stored path; the path must match the FilePath saved at
            // registration.
            return ModelConverter.EntityToModel(entity);
        }

        public FirmFile SetFirmFile(FirmFile firmFile)
        {
            FirmFileEntity entity = ModelConverter.ModelToEntity(firmFile, db);
            entity = db.AddOrUpdateFirmFile(entity);
            // The accessor's returned entity is converted back.
            return ModelConverter.EntityToModel(entity);
        }

        /// <summary>
        /// Registers a file under baseDir/path with a new random id. FilePath stores only the
        /// relative path, while size and SHA-1 are read from the disk copy. The file must exist,
        /// otherwise FileNotFoundException is thrown before anything is written.
        /// </summary>
        public FirmFile SetFirmFile(Guid groupId, string path, string baseDir)
        {
            // If path is rooted, Path.Combine returns path alone and baseDir is ignored, while
            // FilePath still stores path as given.
            var file = Path.Combine(baseDir, path);
            // File.Exists also returns false for a directory or a path that cannot be accessed, so
            // those cases throw here too.
            if (!File.Exists(file)) throw new FileNotFoundException(file);

            // FileSize is the length in bytes at the moment of registration, and the hash is
            // computed from the same disk copy.
            var firmFile = new FirmFile()
            {
                FirmFileId = Guid.NewGuid(),
                FirmGroupId = groupId,
                FilePath = path,
                FileSize = new FileInfo(file).Length,
                FileHashCode = Hash.ComputeSHA1Hash(file)
            };
            // Because the id is new on every call, registering the same path twice passes two
            // different ids to AddOrUpdateFirmFile.
            return SetFirmFile(firmFile);
        }

        public void SetFirmFiles(IEnumerable<FirmFile> files)
        {
            // Bulk counterpart that takes models as given, with no disk check or hashing.
            db.AddOrUpdateFirmFiles(files.Select(f => ModelConverter.ModelToEntity(f, db)));
        }

        /// <summary>
        /// Stops at the first missing file, and the paths already registered stay registered unless
        /// the caller's transaction is rolled back.
        /// </summary>
        public void AddFirmFiles(Guid groupId, IEnumerable<string> paths, string baseDir)
        {
            // Each path goes through the full check, size read, hash and write, one after another.
            foreach (var path in paths)
            {
                SetFirmFile(groupId, path, baseDir);
            }
        }

        public void DeleteFirmFile(Guid id)
        {
            // Deletes the row for one file id.
            db.DeleteFirmFile(id);
        }

        public void DeleteFirmFiles(Guid groupId)
        {
            // Deletes the rows of one whole group.
            db.DeleteFirmFiles(groupId);
        }

        #endregion FirmFile

        /// <summary>
        /// Deletes every stored file under the public Firm/ prefix whose logical path is not the
        /// FilePath of some firm file row. Matching is an exact, case-sensitive string comparison,
        /// so a row whose path differs only in separators or case does not protect its file.
        /// </summary>
        public void RemoveUnlinkedFiles()
        {
            // DB上のファーム格納先ファイル一覧を取得
            var dbFiles = new HashSet<string>(db.GetFirmFiles().Select((FirmFileEntity e) => e.FilePath));

            // Node上のファーム格納先ファイル一覧を取得
            IEnumerable<string> nodeFiles;
            // The storage provider is disposed as soon as the listing has been taken.
            using (var provider = new StorageProvider())
            {
                // The listing is materialized with ToList inside the using block, because Except
                // is lazy and would otherwise be enumerated after the provider is disposed.
                nodeFiles = provider.GetFiles("^public\\/Firm\\/").Select((StorageFile e) => e.LogicalPath).Except(dbFiles).ToList();
            }

            // DB上のファーム格納先ファイルのないファイルを削除
            var storageManager = new StorageManager();
            // Deletion happens one file at a time with no transaction against the database. A firm
            // file row added after the dbFiles snapshot was taken does not protect its file, and
            // an exception stops the loop, leaving the remaining files in place.
            foreach (var nodeFile in nodeFiles)
            {
                // Each file is deleted by its logical path, the same string that was compared
                // against the database paths.
                storageManager.Delete(nodeFile);
            }
        }

        #region FirmGroup

        public IEnumerable<FirmGroup> LocalLoadFirmGroups(IEnumerable<Guid> groupIds)
        {
            // Local load filtered by group ids.
            return db.LocalLoadFirmGroups(groupIds).Select(ModelConverter.EntityToModel);
        }

        public void LocalSaveFirmGroups(IEnumerable<FirmGroup> i_models)
        {
            // Converted without the accessor.
            db.LocalSaveFirmGroups(i_models.Select(ModelConverter.ModelToEntity));
        }

        public IEnumerable<FirmGroup> GetFirmGroups()
        {
            // Returns every firm group.
            return db.GetFirmGroups().Select((FirmGroupEntity g) =>
            {
                return ModelConverter.EntityToModel(g);
            });
        }

        public IEnumerable<FirmGroup> GetFirmGroups(string name)
        {
            // The name filter is applied by the accessor.
            return db.GetFirmGroups(name).Select((FirmGroupEntity g) =>
            {
                return ModelConverter.EntityToModel(g);
            });
        }

        public FirmGroup GetFirmGroup(Guid id)
        {
            FirmGroupEntity entity = db.GetFirmGroup(id);
            // Single group by id.
            return ModelConverter.EntityToModel(entity);
        }

        public FirmGroup SetFirmGroup(FirmGroup group)
        {
            // Converted with the accessor, stored, and the returned entity converted back.
            var entity = db.AddOrUpdateFirmGroup(ModelConverter.ModelToEntity(group, db));
            return ModelConverter.EntityToModel(entity);
        }

        /// <summary>
        /// ファームグループの削除フラグを設定する（再構成用）
        /// </summary>
        public void ChangeFirmGroupFileExists(IEnumerable<Guid> ids, bool exists)
        {
            // The accessor sets the flag for every listed id to the same value.
            db.ChangeFirmGroupFileExists(ids, exists);
        }

        /// <summary>
        /// ファームグループの削除フラグを設定する（再構成用）
        /// </summary>
        public void ChangeFirmGroupFileExists(IEnumerable<FirmGroup> groups, bool exists)
        {
            // Only the group ids are used, and the other model fields are ignored.
            db.ChangeFirmGroupFileExists(groups.Select(g => g.FirmGroupId), exists);
        }

        /// <summary>
        /// ファームグループおよびそれに従属するコンポーネント、対応情報、アップデート方法の削除
        /// </summary>
        public void DeleteFirmGroups(params Guid[] ids)
        {
            // The ids are passed through without deduplication.
            db.DeleteFirmGroups(ids);
        }

        /// <summary>
        /// ファームグループおよびそれに従属するコンポーネント、対応情報、アップデート方法の削除
        /// （仮想グループ削除用・トランザクションがない状態で呼び出す事）
        /// </summary>
        public void DeleteFirmGroupsNoTransaction(params Guid[] ids)
        {
            // Same ids as DeleteFirmGroups; the only difference here is which accessor method
            // receives them.
            db.DeleteFirmGroupsNoTransaction(ids);
        }

        #endregion FirmGroup
    }
}
