/*
 * Parses manifest-style text into a dictionary of "Name: value" pairs, where a line starting with
 * one space continues the previous value. Input can come from a file path, a JAR or ZIP archive,
 * or an open reader. Every entry point funnels into ReadNameValues(StreamReader). The path-based
 * readers turn any exception into null.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;

namespace Selnevel.BRIDEMEX.MC.Commons.FileUtils
{
    /// <summary>
    /// Name-value file reader
    /// </summary>
    public static class NameValues
    {
        /// <summary>
        /// A name is ASCII letters, digits, '-' or '_', followed by exactly ": " and a non-empty
        /// value.
        /// </summary>
        private static readonly Regex RegexNameValue = new Regex(@"^([a-zA-Z0-9-_]+): (.+)$", RegexOptions.Compiled);
        /// <summary>
        /// Only the first space is stripped; any further leading spaces stay part of the appended
        /// text.
        /// </summary>
        private static readonly Regex RegexContinue = new Regex(@"^ (.+)$", RegexOptions.Compiled);
        /// <summary>
        /// Picks the first entry whose path starts with META-INF, then either slash, then
        /// MANIFEST.MF.
        /// </summary>
        private static readonly Regex RegexManifest = new Regex(@"^META-INF[\/\\]MANIFEST.MF", RegexOptions.Compiled);

        /// <summary>
        /// Read name-value from file
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static IDictionary<string, string> ReadNameValues(string path)
        {
            try
            {
                using (var reader = File.OpenText(path))
                {
                    return ReadNameValues(reader);
                }
            }
            catch
            {
                // Any failure, such as a missing file, yields null rather than an empty
                // dictionary.
                return null;
            }
        }

        /// <summary>
        /// Read manifest file from JAR package
        /// </summary>
        /// <param name="jar"></param>
        /// <returns></returns>
        public static IDictionary<string, string> ReadManifest(string jar)
        {
            try
            {
                using (var archive = ZipFile.OpenRead(jar))
                {
                    return ReadManifest(archive);
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Read manifest file from given archive
        /// </summary>
        /// <param name="archive"></param>
        /// <returns></returns>
        public static IDictionary<string, string> ReadManifest(ZipArchive archive)
        {
            var manifest = archive.Entries.FirstOrDefault(e => RegexManifest.IsMatch(e.FullName));
            // An archive with no matching entry gives null; a manifest with no pairs gives an
            // empty dictionary.
            return manifest != null ? ReadNameValues(new StreamReader((manifest).Open())) : null;
        }

        /// <summary>
        /// Read name-value from manifest
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public static IDictionary<string, string> ReadNameValues(StreamReader reader)
        {
            var nameValues = new Dictionary<string, string>();

            // name holds the key that continuation lines extend; it stays null until the first
            // pair is read.
            string line, name = null;
            while ((line = reader.ReadLine()) != null)
            {
                Match match = RegexNameValue.Match(line);
                if (match.Success)
                {
                    name = match.Groups[1].Value;
                    // A repeated name overwrites the earlier value.
                    nameValues[name] = match.Groups[2].Value;
                }
                else if (name != null)
                {
                    match = RegexContinue.Match(line);
                    if (match.Success)
                    {
                        // Example: "Main-Class: com.ex" followed by " ample" stores "com.example".
                        nameValues[name] = new StringBuilder(nameValues[name]).Append(match.Groups[1].Value).ToString();
                    }
                    else
                    {
                        // Any other line, such as a blank one, ends the current entry, so later
                        // continuation lines are ignored until the next pair.
                        name = null;
                    }
                }
            }
            return nameValues;
        }
    }
}
