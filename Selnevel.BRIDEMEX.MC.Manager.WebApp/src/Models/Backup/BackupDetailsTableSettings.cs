/*
 * Defines a one-column table listing the stored backup files of a single device and backup type.
 * Rows are fetched from BackupStorageProvider, and each file's LastUpdate is shown under the
 * common date label.
 */
using System;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Node.Storage;
using Selnevel.BRIDEMEX.MC.Node.Storage.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Storage.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Backup
{
    public class BackupDetailsTableSettings : TableSettings<BackupStorageFile, BackupStorageFileEntity>
    {
        public BackupDetailsTableSettings(string Language, string backupType, Guid deviceId)
            : base(Language, "base")
        {
            // Setting data source
            DataFrom<BackupStorageProvider>((query, provider) =>
                provider.GetBackupStorageFiles(deviceId, backupType, query));

            // LastUpdate is read from BackupStorageFile for display and from
            // BackupStorageFileEntity for the query.
            Table(Column(BackupStorageFile => BackupStorageFile.LastUpdate,
                X("common.label.date"), true,
                true,
                null, "backupDateFile", Query(BackupStorageFileEntity => BackupStorageFileEntity.LastUpdate),
                null, true)
            );
        }
    }
}
