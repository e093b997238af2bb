using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Commons.Packages
{
    /// <summary>
    /// A package zip and the manifest read from its root JSON entry.
    /// </summary>
    public class PackageFile
    {
        public PackageFile(string i_filePath)
        {
            FilePath = i_filePath;
            using (var archive = ZipFile.OpenRead(i_filePath))
            {
                var entry = archive.Entries.FirstOrDefault(e => !e.FullName.Contains("/") && e.FullName.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                            ?? throw new InvalidDataException("no package manifest in " + i_filePath);
                using (var reader = new StreamReader(entry.Open()))
                {
                    Package = JsonConvert.DeserializeObject<Package>(reader.ReadToEnd());
                }
            }
        }

        public string FilePath { get; }

        public Package Package { get; }
    }
}
