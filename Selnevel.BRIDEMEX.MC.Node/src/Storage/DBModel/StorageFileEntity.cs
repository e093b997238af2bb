using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Selnevel.BRIDEMEX.MC.Node.Storage.DBModel
{
    [Table("SYS_StorageFiles")]
    public class StorageFileEntity
    {
        [Key]
        [StringLength(400)]
        public string LogicalPath { get; set; }

        [StringLength(260)]
        public string FileName { get; set; }

        [StringLength(50)]
        public string FolderId { get; set; }

        [StringLength(50)]
        public string FileId { get; set; }

        public DateTime Timestamp { get; set; }
    }

    [Table("SYS_BackupStorageFiles")]
    public class BackupStorageFileEntity
    {
        [Key, Column(Order = 0)]
        public Guid DeviceId { get; set; }

        [Key, Column(Order = 1)]
        [StringLength(400)]
        public string LogicalPath { get; set; }

        [StringLength(200)]
        public string BackupType { get; set; }

        public DateTime LastUpdate { get; set; }

        public long Size { get; set; }

        [StringLength(128)]
        public string Hash { get; set; }

        public string Toc { get; set; }
    }

    /// <summary>
    /// A device row joined with one of its backup rows (not a table).
    /// </summary>
    public class DeviceBackupStorageFileEntity
    {
        public Node.DBModel.DeviceBaseEntity deviceBaseEntity { get; set; }

        public BackupStorageFileEntity backupStorageFileEntity { get; set; }
    }
}
