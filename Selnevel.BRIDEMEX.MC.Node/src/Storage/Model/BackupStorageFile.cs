using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Node.Storage.Model
{
    /// <summary>
    /// One backup of a device: the stored file (LogicalPath), its type, size, content hash and
    /// table of contents.
    /// </summary>
    public class BackupStorageFile
    {
        public BackupStorageFile(Guid i_deviceId, string i_logicalPath, string i_backupType, DateTime i_lastUpdate, long i_size, string i_hash, string i_toc)
        {
            DeviceId = i_deviceId;
            LogicalPath = i_logicalPath;
            BackupType = i_backupType;
            LastUpdate = i_lastUpdate;
            Size = i_size;
            Hash = i_hash;
            Toc = i_toc;
        }

        [JsonProperty("deviceId")]
        public Guid DeviceId { get; private set; }

        [JsonProperty("logicalPath")]
        public string LogicalPath { get; private set; }

        [JsonProperty("backupType")]
        public string BackupType { get; private set; }

        [JsonProperty("lastUpdate")]
        public DateTime LastUpdate { get; private set; }

        [JsonProperty("size")]
        public long Size { get; private set; }

        [JsonProperty("hash")]
        public string Hash { get; private set; }

        [JsonProperty("toc")]
        public string Toc { get; private set; }

        /// <summary>
        /// The file part of the logical path, a Guid given by Create.
        /// </summary>
        [JsonProperty("uniqueId")]
        public string UniqueId => LogicalPath?.Split('/').Last();

        /// <summary>
        /// A new backup record for the content of i_input under "backup/{deviceId}/{new id}"; the
        /// stream is read and set back to its start.
        /// </summary>
        public static BackupStorageFile Create(Guid i_deviceId, string i_backupType, string i_toc, Stream i_input)
        {
            long size;
            var hash = ComputeHash(i_input, out size);
            return new BackupStorageFile(i_deviceId, "backup/" + i_deviceId + "/" + Guid.NewGuid(), i_backupType, DateTime.UtcNow, size, hash, i_toc);
        }

        /// <summary>
        /// True when i_input holds the same content as this backup; the stream is set back to its
        /// start.
        /// </summary>
        public bool IsMatch(Stream i_input)
        {
            long size;
            var hash = ComputeHash(i_input, out size);
            return size == Size && hash == Hash;
        }

        private static string ComputeHash(Stream i_input, out long o_size)
        {
            var start = i_input.Position;
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(i_input);
                o_size = i_input.Position - start;
                i_input.Position = start;
                return BitConverter.ToString(hash).Replace("-", "");
            }
        }
    }
}
