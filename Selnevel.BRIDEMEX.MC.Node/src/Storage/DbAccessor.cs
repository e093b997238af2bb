/*
 * Data-access layer over the storage database context `db`, inherited from the disposable base. It
 * reads and writes the storage-file, backup-file and device-resource tables. Lookups by key go
 * through `Find`, and the list methods return unexecuted `IQueryable` values that callers can
 * refine further. The two Set methods hand their entity and a key lookup to the shared
 * `AddOrUpdateEntity` helper. Callers that need several writes to succeed or fail together can
 * open a transaction with `BeginTransaction` first.
 */
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Node.Storage.DBModel;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;

namespace Selnevel.BRIDEMEX.MC.Node.Storage
{
    internal class DbAccessor : Selnevel.BRIDEMEX.MC.Commons.DbUtils.DbDisposable<StorageDbContext>
    {
        public DbContextTransaction BeginTransaction()
        {
            return db.Database.BeginTransaction();
        }

        #region StorageFileEntity

        /// <summary>
        /// Adds every entity in one batch, then blocks on the asynchronous save so the rows are
        /// written before the method returns.
        /// </summary>
        public void AddFiles( IEnumerable<StorageFileEntity> entities)
        {
            db.SYS_StorageFiles.AddRange(entities);

            db.SaveChangesAsync().Wait();
        }

        /// <summary>
        /// Returns the table as a deferred query, so nothing runs until the caller enumerates it.
        /// </summary>
        public IQueryable<StorageFileEntity> GetFiles()
        {
            return db.SYS_StorageFiles;
        }

        /// <summary>
        /// Looks up by primary key, the logical path, and returns null when no row matches.
        /// </summary>
        public StorageFileEntity GetFile( string logicalPath)
        {
            return db.SYS_StorageFiles.Find(logicalPath);
        }


        /// <summary>
        /// Inserts or updates the entity
        /// </summary>
        public StorageFileEntity SetFile( StorageFileEntity entity)
        {
            // The lambda defers the key lookup so the helper can decide between insert and update
            // by the entity's logical path.
            return AddOrUpdateEntity(entity, () => GetFile(entity.LogicalPath));
        }

        /// <summary>
        /// Null input is a no-op and returns null instead of touching the context.
        /// </summary>
        public StorageFileEntity DeleteFile( StorageFileEntity entity)
        {
            if (entity == null)
            {
                return null;
            }

            var delEntity = db.SYS_StorageFiles.Remove(entity); // set the state Deleted

            db.SaveChanges(); // actually delete

            return delEntity;
        }
        #endregion

        #region BackupStorageFileEntity

        public BackupStorageFileEntity GetBackupFile( Guid deviceId, string logicalPath)
        {
            return db.SYS_BackupStorageFiles.Find(deviceId, logicalPath);
        }

        public IQueryable<BackupStorageFileEntity> GetBackupFiles()
        {
            return db.SYS_BackupStorageFiles;
        }

        /// <summary>
        /// Builds on the unfiltered query, so it adds only the device condition.
        /// </summary>
        public IQueryable<BackupStorageFileEntity> GetBackupFiles( Guid deviceId)
        {
            return GetBackupFiles().Where(d => d.DeviceId == deviceId);
        }

        /// <summary>
        /// Все файлы по данному типу бекапа
        /// </summary>
        public IQueryable<BackupStorageFileEntity> GetBackupFiles( string backupType)
        {
            return GetBackupFiles().Where(d => d.BackupType == backupType);
        }

        public IQueryable<BackupStorageFileEntity> GetBackupFiles( Guid deviceId, string backupType)
        {
            // Orders newest first, so the first element is the device's most recent backup of that
            // type.
            return GetBackupFiles(deviceId).Where(d => d.BackupType == backupType).OrderByDescending(d => d.LastUpdate);
        }


        /// <summary>
        /// Inserts or updates the entity
        /// </summary>
        public BackupStorageFileEntity SetBackupFile( BackupStorageFileEntity entity)
        {
            // Stamps the current UTC time before the upsert, replacing whatever LastUpdate the
            // caller supplied.
            entity.LastUpdate = DateTime.UtcNow;

            return AddOrUpdateEntity(entity, () => GetBackupFile(entity.DeviceId, entity.LogicalPath));
        }

        public IQueryable<BackupStorageFileEntity> GetBackupFiles( string backupType, DateTime untilUtc)
        {
            // The bound is exclusive, so a backup stamped exactly at `untilUtc` is left out.
            return db.SYS_BackupStorageFiles.Where(c => c.BackupType == backupType && c.LastUpdate < untilUtc);
        }


        #endregion


        public IQueryable<DeviceResourceEntity> GetResources( string i_type, ICollection<Commons.DbUtils.Filter> filters)
        {
            // Joins all supplied filters with AND into one predicate that the database can
            // translate.
            Expression<Func<DeviceResourceEntity, bool>> where = Commons.DbUtils.Filter.CreateAndExpression<DeviceResourceEntity>(filters, null, null, null);

            // Narrows to the resource type first, then applies the combined filter predicate.
            return db.SYS_DeviceResources.Where(r => r.ResType == i_type).Where(where);
        }
    }
}
