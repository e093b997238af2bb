using System.Linq;
using System.IO;
using System.IO.Compression;

namespace Selnevel.BRIDEMEX.MC.Commons.FileUtils
{
    /// <summary>
    /// Zip file utilities
    /// </summary>
    public static class ZipUtils
    {
        /// <summary>
        /// Read content of file in zip package
        /// </summary>
        /// <param name="zipFile"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string ReadFile(string zipFile, string path)
        {
            try
            {
                using (var archive = ZipFile.OpenRead(zipFile))
                {
                    // Both names are resolved against the current directory, which normalises
                    // separators and ".." segments. The comparison is ordinal and case-sensitive.
                    var entry = archive.Entries.FirstOrDefault(e => Path.GetFullPath(e.FullName).Equals(Path.GetFullPath(path)));
                    return entry != null ? new StreamReader((entry).Open()).ReadToEnd() : null;
                }
            }
            catch
            {
                // Returns null if the archive is missing, the entry is absent, or reading fails.
                return null;
            }
        }
    }
}
