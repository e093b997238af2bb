/*
 * Converts between the storage domain objects and their database entities in both directions.
 * Reading an entity yields a new domain object, and a null entity yields null. Writing with a
 * `DbAccessor` reuses the stored row when one exists, so the context tracks an update instead of a
 * new insert. Those entities are not saved here, so the caller must save them through the same
 * accessor. One more method flattens a device and its latest backup into a single view object.
 */
using System.Data.Entity;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Node.Storage.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Storage.Model;

namespace Selnevel.BRIDEMEX.MC.Node.Storage
{
    internal static class ModelConverter
    {
        public static StorageFile FileFromEntity( StorageFileEntity i_entity)
        {
            if (i_entity == null)
            {
                return null;
            }

            // Copies the five stored fields into the constructor, so the result is detached from
            // the context.
            return new StorageFile(i_entity.LogicalPath, i_entity.FileName, i_entity.FolderId, i_entity.FileId, i_entity.Timestamp);
        }

        public static StorageFileEntity FileToEntity( StorageFile i_file)
        {
            // Always builds a fresh, untracked entity with no database lookup, so saving it as a
            // new row collides with an existing path.
            return new StorageFileEntity()
            {
                LogicalPath = i_file.LogicalPath,
                FileName = i_file.FileName,
                FolderId = i_file.FolderId,
                FileId = i_file.FileId,
                Timestamp = i_file.TimeStamp
            };
        }

        /// <summary>
        /// Without saving. The result entity must be saved in the context sync
        /// </summary>
        public static StorageFileEntity FileToEntity( StorageFile i_file, DbAccessor i_db)
        {
            if (i_file == null)
            {
                return null;
            }

            // The provider instance is created and disposed around the lookup, so any resources it
            // holds are released before the method returns.
            using (new StorageProvider())
            {
                // load from database, search item first and if not found => create new
                var item = i_db.GetFile(i_file.LogicalPath);
                // The logical path is the key, so it is set only on a newly created entity and
                // never changed on a loaded one.
                if (item == null)
                {
                    item = new StorageFileEntity();
                    item.LogicalPath = i_file.LogicalPath;
                }

                // The remaining fields are overwritten on both new and loaded entities, so the
                // domain object always wins.
                item.FileName = i_file.FileName;
                item.FolderId = i_file.FolderId;
                item.FileId = i_file.FileId;
                item.Timestamp = i_file.TimeStamp;
                return item; // not saved in here, must be saved by caller
            }
        }

        public static BackupStorageFile BackupFileFromEntity( BackupStorageFileEntity i_entity)
        {
            if (i_entity == null)
            {
                return null;
            }

            return new BackupStorageFile(i_entity.DeviceId, i_entity.LogicalPath, i_entity.BackupType, i_entity.LastUpdate, i_entity.Size, i_entity.Hash, i_entity.Toc);
        }

        /// <summary>
        /// Без сохранения. The result entity must be saved in the context sync
        /// </summary>
        public static BackupStorageFileEntity BackupFileToEntity( BackupStorageFile i_file, DbAccessor i_db)
        {
            if (i_file == null)
            {
                return null;
            }

            // load from database or create new
            var item = i_db.GetBackupFile(i_file.DeviceId, i_file.LogicalPath);
            if (item == null)
            {
                item = new BackupStorageFileEntity();
                item.DeviceId = i_file.DeviceId;
                item.LogicalPath = i_file.LogicalPath;
            }

            item.BackupType = i_file.BackupType;
            item.Size = i_file.Size;
            item.Hash = i_file.Hash;
            // This copied value is replaced by the current UTC time if the entity is later passed
            // to `SetBackupFile`.
            item.LastUpdate = i_file.LastUpdate;
            item.Toc = i_file.Toc;
            return item;
        }



        public static DeviceWithLatestBackupStorage DeviceWithLatestBackupFromEntity( DeviceBackupStorageFileEntity i_entity)
        {
            // Only the wrapper is checked for null, and the device and backup parts are read
            // without checks.
            if (i_entity == null)
            {
                return null;
            }

            var devBase = i_entity.deviceBaseEntity.ToDeviceBase();

            // Device fields come from the converted device base, and only LastUpdate comes from
            // the backup row.
            return new DeviceWithLatestBackupStorage()
            {
                LastUpdate = i_entity.backupStorageFileEntity.LastUpdate,
                DeviceId = devBase.DeviceId,
                DeviceName = devBase.DeviceName,
                ProductName = devBase.ProductName,
                SerialNumber = devBase.SerialNumber,
                IPv4Address = devBase.IPv4Address,
                Location = devBase.Location,
                Organization = devBase.Organization,
                DeviceType = devBase.DeviceType
            };
        }
    }
}
