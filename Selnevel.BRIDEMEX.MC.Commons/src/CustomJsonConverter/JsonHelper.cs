/*
 * Loads objects of type T from the JSON files that match a pattern in one directory, looking only
 * at the top level. FromFilesSingle reads one object per file, and FromFilesMultiple reads a
 * collection per file and adds all of them to one list. Files that fail to read or deserialize are
 * skipped without notice, and a missing directory gives an empty list.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter
{
    public static class JsonHelper
    {
        public static ICollection<T> FromFilesSingle<T>(string path, string pattern)
            where T : class
        {
            List<T> retVal = new List<T>();
            FileInfo[] fis = GetFiles(path, pattern);
            foreach (FileInfo fi in fis)
            {
                try
                {
                    // A file whose content is the literal null deserializes to null and adds
                    // nothing.
                    T t = JsonConvert.DeserializeObject<T>(File.ReadAllText(fi.FullName));
                    if (t != null)
                    {
                        retVal.Add(t);
                    }
                }
                catch
                { }
            }

            return retVal;
        }

        public static ICollection<T> FromFilesMultiple<T>(string path, string pattern)
            where T : class
        {
            List<T> retVal = new List<T>();
            FileInfo[] fis = GetFiles(path, pattern);
            foreach (FileInfo fi in fis)
            {
                try
                {
                    // Each file must hold a JSON array. A file with a single object fails to
                    // deserialize, and the catch skips it.
                    ICollection<T> tc = JsonConvert.DeserializeObject<ICollection<T>>(File.ReadAllText(fi.FullName));
                    if (tc != null && tc.Count != 0)
                    {
                        retVal.AddRange(tc);
                    }
                }
                catch
                { }
            }

            return retVal;
        }

        /// <summary>
        /// A directory that does not exist gives an empty array, so callers never see
        /// DirectoryNotFoundException from here.
        /// </summary>
        private static FileInfo[] GetFiles(string path, string pattern)
        {
            DirectoryInfo di = new DirectoryInfo(path);
            if (!di.Exists)
            {
                return new FileInfo[0];
            }

            return di.GetFiles(pattern);
        }
    }
}
