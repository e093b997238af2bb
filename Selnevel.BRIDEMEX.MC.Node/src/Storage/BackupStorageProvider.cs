using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Node.Storage
{
    /// <summary>
    ///     Logic of the backup stroage provider
    /// </summary>
    public class BackupStorageProvider : ProviderDisposable
    {
        private readonly DbAccessor db;
        public BackupStorageProvider() : base(new DbAccessor())
        {
            this.db = this.DbAccessor as DbAccessor;
        }
        /// <summary>
        /// The cleaner is registered once per AppDomain, the first time this type is used. If this
        /// class is never touched, the cleaner is not registered.
        /// </summary>
        static BackupStorageProvider()
        {
            //Make sure the backup linked to removed device will be removed as well.
            NodeProvider.RegisterDeviceCleaner(Clean);
        }
        /// <summary>
        /// Each call uses its own provider and database accessor, so the cleaner does not depend on
        /// any caller's instance.
        /// </summary>
        private static void Clean(Guid deviceId)
        {
            //All the backup for the device will be removed.
            using (var provider = new BackupStorageProvider())
            {
                provider.ClearBackup(deviceId);
            }
        }

        /// <summary>
        ///     Remove the backup files of the device from the storage.
        /// </summary>
        /// <param name="deviceId">GUID which identifies device</param>
        private void ClearBackup(Guid deviceId)
        {
            //Get the records(backupfile instances)
            var entitis = db.GetBackupFiles().Where(x => x.DeviceId == deviceId).ToArray();
            //Remove the corresonding backup files.
            if (entitis.Any())
            {
                this.Delete(entitis);
            }
        }

        /// <summary>
        /// Save the backup file as stream
        /// </summary>
        /// <param name="deviceId">GUID which identifies device.</param>
        /// <param name="backupType">Type of the backup.</param>
        /// <param name="toc">the table of content for the backup files.</param>
        /// <param name="input">Stream for the backup file.</param>
        /// <param name="filename">Name of the backup file</param>
        /// <returns>Storage record of the file</returns>
        public Model.BackupStorageFile Save(Guid deviceId, string backupType, string toc, Stream input, string filename = "ManagedBackpackFile")
        {
            // The content is compared only against the newest backup of the same device and type.
            // An unchanged upload refreshes that record and writes no new file.
            Model.BackupStorageFile lastOne = GetLatestBackupFile(deviceId, backupType);
            // IsMatch reads the input stream. The same stream is then passed to Create and to
            // StorageManager.Save in the else branch, so both depend on its position at that
            // point.
            if (lastOne != null && lastOne.IsMatch(input))
            {
                //There is no change to the backup and it's already there,
                // no need to store it again. just update its record.
                var result = db.SetBackupFile(ModelConverter.BackupFileToEntity(lastOne, db));
                return ModelConverter.BackupFileFromEntity(result);
            }
            else
            {
                Model.BackupStorageFile file = Model.BackupStorageFile.Create(deviceId, backupType, toc, input);

                var manager = new StorageManager();
                var result1 = manager.Save(file.LogicalPath, filename, input);
                // A database record is written only after the file was stored. If storing fails,
                // null is returned and no record is created.
                if (result1 != null)
                {
                    var result2 = db.SetBackupFile(ModelConverter.BackupFileToEntity(file, db));
                    return ModelConverter.BackupFileFromEntity(result2);
                }
            }
            // Null here means the storage save returned null.
            return null;
        }

        /// <summary>
        /// Load the backup file as a stream.
        /// </summary>
        /// <param name="backupFile">Storage record of the file</param>
        public Stream Load(Model.BackupStorageFile backupFile)
        {
            return Load(backupFile.LogicalPath);
        }

        /// <summary>
        /// Load the backup file as a stream.
        /// </summary>
        /// <param name="logicalPath">logical path of the file</param>
        /// <returns></returns>
        public Stream Load(string logicalPath)
        {
            var manager = new StorageManager();
            return manager.Load(logicalPath);
        }

        /// <summary>
        /// Get the latest backup file for the device enity.
        /// </summary>
        /// <param name="deviceid">GUID which identifies device.</param>
        /// <param name="backupType">BackupType filter, null is returned when it is empty</param>
        /// <returns>The latest backup file.</returns>
        public Model.BackupStorageFile GetLatestBackupFile(Guid deviceid, string backupType)
        {
            // A blank backup type yields null rather than matching every type.
            if (string.IsNullOrWhiteSpace(backupType))
            {
                return null;
            }
            // The newest backup is the one with the greatest LastUpdate. Any ties are resolved by
            // the order the database returns.
            var file = db.GetBackupFiles(deviceid, backupType).OrderByDescending(m => m.LastUpdate).FirstOrDefault();
            if (file != null)
            {
                return ModelConverter.BackupFileFromEntity(file);
            }
            return null; // No backup for this device.
        }

        public IEnumerable<Model.BackupStorageFile> GetLatestBackupFilesPerDevice(string backupType)
        {
            // A blank backup type yields an empty list instead of backups of every type.
            if (string.IsNullOrWhiteSpace(backupType))
            {
                return new List<Model.BackupStorageFile>();
            }
            // AsEnumerable pulls every backup of the type into memory before grouping. Each group
            // then yields its newest backup by LastUpdate, so the result holds one file per
            // device.
            var files = db.GetBackupFiles(backupType).AsEnumerable()
                .GroupBy(m => m.DeviceId, (key, list) => list.OrderByDescending(x => x.LastUpdate).FirstOrDefault())
                .Select(ModelConverter.BackupFileFromEntity);
            return files;
        }

        public IEnumerable<Model.BackupStorageFile> GetBackupStorageFiles(Guid deviceId, string backupType, Query i_query)
        {
            var entities = db.GetBackupFiles(deviceId, backupType).ExecuteQuery(i_query).AsEnumerable();
            return entities.Select(ModelConverter.BackupFileFromEntity);
        }

        /// <summary>
        /// Get Storage file object by logical path.
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="logicPath"></param>
        /// <returns></returns>
        public Model.BackupStorageFile GetBackupStorageFile(Guid deviceId, string logicPath)
        {
            var bfEntity = db.GetBackupFile(deviceId, logicPath);
            return ModelConverter.BackupFileFromEntity(bfEntity);
        }

        /// <summary>
        /// Remvoe the backup file from the storage
        /// </summary>
        /// <param name="file">Storage record of the file</param>
        public void Delete(Model.BackupStorageFile file)
        {
            Delete(file.LogicalPath);
        }

        /// <summary>
        /// Remvoe the backup file from the storage
        /// </summary>
        /// <param name="logicalPath">logical path of the file</param>
        /// <returns>
        /// The stroage file,null if there is no such file.
        /// </returns>
        public Model.StorageFile Delete(string logicalPath)
        {
            var manager = new StorageManager();
            return manager.Delete(logicalPath);
        }

        /// <summary>
        /// Purge backup files up to the specified time
        /// </summary>
        /// <param name="backupType">backup type. This should be System.Type value as string</param>
        /// <param name="untilUtc">specify the UTC last update to purge</param>
        /// <returns>numbers of files purged</returns>
        public int Purge(string backupType, DateTime untilUtc)
        {
            int count = 0;
            // Only backups of this type with a LastUpdate up to untilUtc are selected. The
            // inclusive or exclusive bound is decided inside GetBackupFiles.
            var entitis = db.GetBackupFiles(backupType, untilUtc);

            // Any and Count each run the query separately, and Delete enumerates it again.
            if (entitis.Any())
            {
                count = entitis.Count();
                Delete(entitis);
            }
            return count;
        }

        /// <summary>
        /// Purge backup files of each device beyond the newest generations
        /// </summary>
        /// <param name="backupType">backup type. This should be System.Type value as string</param>
        /// <param name="numberSurvivingGenerations">size of generation that will be survived</param>
        /// <returns>number of files purged</returns>
        public int Purge(string backupType, int numberSurvivingGenerations)
        {
            int count = 0;
            // Each device's backups are sorted newest first and all but the first
            // numberSurvivingGenerations are kept for deletion. For example, with 5 backups and a
            // value of 2, the 3 oldest are purged. A value of 0 purges every backup of the type,
            // and a negative value also purges every backup, since Skip treats it as 0.
            var EntityForDelete = db.GetBackupFiles(backupType)
                                        .AsEnumerable()
                                        .GroupBy(x => x.DeviceId)
                                        .SelectMany(
                                            x =>
                                                x.OrderByDescending(d => d.LastUpdate)
                                                .Skip(numberSurvivingGenerations));

            // The query is deferred, so Any, Count and Delete each re-run the grouping over
            // freshly loaded data.
            if (EntityForDelete.Any())
            {
                count = EntityForDelete.Count();
                Delete(EntityForDelete);
            }

            return count;
        }

        /// <summary>
        ///    Get devices with their latest backup file.
        /// </summary>
        /// <param name="backupType"></param>
        /// <param name="groupId"></param>
        /// <param name="query"></param>
        /// <param name="deviceFilters"></param>
        /// <returns></returns>
        public IEnumerable<Storage.Model.DeviceWithLatestBackupStorage> GetDeviceWithLatestBackupStorage(string backupType, Guid groupId = default(Guid), Query query = null, ICollection<Filter> deviceFilters = null)
        {
            // A blank backup type yields an empty list instead of joining against every type.
            if (string.IsNullOrWhiteSpace(backupType))
            {
                return new List<Model.DeviceWithLatestBackupStorage>();
            }
            IEnumerable<Node.DBModel.DeviceBaseEntity> deviceEntities;
            using (var provider = new NodeProvider())
            {
                // A null filter collection means no device filtering. A group id of default(Guid)
                // is passed to GetDeviceEntities unchanged.
                deviceEntities = deviceFilters == null
                    ? provider.GetDeviceEntities(groupId).ToList()
                    : provider.GetDeviceEntities(groupId).ExecuteQuery(new Query(deviceFilters)).ToList();
            }
            // Devices are loaded up front and the NodeProvider is disposed first, so the join
            // below runs in memory against the backup query, not as one database query.
            var devices_datas = deviceEntities.Join(
                            db.GetBackupFiles(backupType),
                            d => d.DeviceId,
                            b => b.DeviceId,
                            (d, b) => new DBModel.DeviceBackupStorageFileEntity
                            {
                                deviceBaseEntity = d,
                                backupStorageFileEntity = b
                            })
                            //excluding those records(file not latest)
                            .Where(b1 => !db.GetBackupFiles().Any(b2 => b2.DeviceId == b1.backupStorageFileEntity.DeviceId &&
                                                                            b2.BackupType == b1.backupStorageFileEntity.BackupType &&
                                                                            b2.LastUpdate > b1.backupStorageFileEntity.LastUpdate)
                                                                            ).AsQueryable().ExecuteQuery(query).AsEnumerable();
            return devices_datas.Select(e => ModelConverter.DeviceWithLatestBackupFromEntity(e)).ToList();
        }

        /// <summary>
        ///    Get devices with their latest backup file.
        /// </summary>
        /// <param name="backupType"></param>
        /// <param name="deviceResource"></param>
        /// <param name="groupId"></param>
        /// <param name="query"></param>
        /// <param name="deviceFilters"></param>
        /// <returns></returns>
        public IEnumerable<Storage.Model.DeviceWithLatestBackupStorage> GetDeviceWithLatestBackupStorage(
                                                                      string backupType,
                                                                      Node.Model.DeviceResource deviceResource,
                                                                      Guid groupId = default(Guid),
                                                                      Query query = null,
                                                                      ICollection<Filter> deviceFilters = null)
        {
            if (string.IsNullOrWhiteSpace(backupType))
            {
                return new List<Model.DeviceWithLatestBackupStorage>();
            }
            IEnumerable<Node.DBModel.DeviceBaseEntity> deviceEntities;
            using (var provider = new NodeProvider())
            {
                deviceEntities = deviceFilters == null
                    ? provider.GetDeviceEntities(groupId).ToList()
                    : provider.GetDeviceEntities(groupId).ExecuteQuery(new Query(deviceFilters)).ToList();
            }

            // Filter names are mapped through the resource's ColumnsMap so the same device filters
            // can be applied to resource records. Names missing from the map pass through
            // unchanged.
            var deviceFiltersForResources = (deviceFilters ?? new List<Filter>()).Select(f => new Commons.DbUtils.Filter()
            {
                Name = deviceResource.ColumnsMap.ContainsKey(f.Name) ? deviceResource.ColumnsMap[f.Name] : f.Name,
                Operation = f.Operation,
                Values = f.Values

            }).ToList();

            // Only devices that have at least one resource of this resource type, matching the
            // mapped filters, stay in the result.
            var devIdsWithRes = new HashSet<Guid>(db.GetResources(deviceResource.GetType().Name, deviceFiltersForResources).Select(r=>r.DeviceId).ToList());
            // If no device has a matching resource, the method returns early without querying
            // backups.
            if (!devIdsWithRes.Any())
            {
                return Array.Empty<Model.DeviceWithLatestBackupStorage>();
            }
            deviceEntities = deviceEntities.Where(d => devIdsWithRes.Contains(d.DeviceId)).ToList();

            var devices_datas = deviceEntities.Join(
                            db.GetBackupFiles(backupType),
                            d => d.DeviceId,
                            b => b.DeviceId,
                            (d, b) => new DBModel.DeviceBackupStorageFileEntity
                            {
                                deviceBaseEntity = d,
                                backupStorageFileEntity = b
                            })
                            //excluding those records(file not latest)
                            .Where(b1 => !db.GetBackupFiles().Any(b2 => b2.DeviceId == b1.backupStorageFileEntity.DeviceId &&
                                                                            b2.BackupType == b1.backupStorageFileEntity.BackupType &&
                                                                            b2.LastUpdate > b1.backupStorageFileEntity.LastUpdate)
                                                                            ).AsQueryable().ExecuteQuery(query).AsEnumerable();
            return devices_datas.Select(e => ModelConverter.DeviceWithLatestBackupFromEntity(e)).ToList();
        }

        /// <summary>
        /// Remvoe the backup files from the storage
        /// </summary>
        /// <param name="backups">The collection of backup file entitis to be cleaned</param>
        private void Delete(IEnumerable<DBModel.BackupStorageFileEntity> backups)
        {
            StorageManager storageManager = new StorageManager();
            // Delete the related file from file storage in case there is.
            backups?.ToList().ForEach(x => storageManager.Delete(x.LogicalPath));
        }
    }
}
