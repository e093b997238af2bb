/*
 * Reads EULA texts out of an application zip. ReadEulaData finds the EULA/Property entry and
 * passes each of its lines to getCultureInfo, which splits out a culture, a default name and an
 * encoding name. It then opens the matching EULA entry with the encoding that getEULAEncoding
 * returns, and records each text found as an EulaData with a running index.
 */
using Selnevel.BRIDEMEX.MC.ManagerCore.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Utility
{
    public static class EulaHelper
    {
        private static readonly Regex RegexProperty = new Regex(@"^EULA[\/\\]Property", RegexOptions.Compiled);
        public static readonly char CHAR_EQUALS = '=';
        public static readonly char CHAR_KORON = ':';

        public static bool ReadEulaData(ZipArchive archive, out List<EulaData> o_eulaList)
        {
            o_eulaList = new List<EulaData>();

            var eulaPropertyEntry = archive.Entries.FirstOrDefault(e => RegexProperty.IsMatch(e.FullName));
            if (eulaPropertyEntry == null)
            {
                // A missing property entry counts as success with an empty list, so packages
                // without EULAs are accepted.
                return true; //EULA not existed
            }

            try
            {
                // The property file itself is decoded with Encoding.Default, not with any of the
                // per-culture encodings.
                using (var propertyReader = new StreamReader(eulaPropertyEntry.Open(), Encoding.Default))
                {
                    int fileIndex = 1;

                    while (!propertyReader.EndOfStream)
                    {
                        var line = propertyReader.ReadLine();
                        string cultureName = string.Empty;
                        string encodingName = string.Empty;
                        string defaultName = string.Empty;

                        getCultureInfo(line, out cultureName, out defaultName, out encodingName);

                        if (!string.IsNullOrEmpty(cultureName))
                        {
                            Encoding encoding = getEULAEncoding(encodingName);
                            // The culture name goes into the pattern as is and is matched as a
                            // prefix, so the first archive entry whose path begins with EULA/ plus
                            // that name is taken; for example, "en_US" matches "EULA/en_US.txt".
                            var regexEULA = new Regex(@"^EULA[\/\\]" + cultureName, RegexOptions.Compiled);

                            var eulaEntry = archive.Entries.FirstOrDefault(e => regexEULA.IsMatch(e.FullName));
                            
                            if (eulaEntry != null)
                            {
                                using (var eulaReader = new StreamReader(eulaEntry.Open(), encoding))
                                {
                                    string eulaContent = eulaReader.ReadToEnd();

                                    EulaData eulaData = new EulaData()
                                    {
                                        Culture = cultureName.Replace('_', '-'),
                                        Eula = eulaContent,
                                        FileIndex = fileIndex,
                                        DefaultName = defaultName
                                    };
                                    // fileIndex advances only when a text was actually read, so
                                    // the indexes run 1, 2, 3 over the EULAs found, even when some
                                    // property lines are skipped.
                                    fileIndex += 1;

                                    o_eulaList.Add(eulaData);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Expects lines such as "en_US=English:UTF-8", which give culture "en_US", default name
        /// "English" and encoding "UTF-8". A line with no '=' after its first character, or with
        /// more than one '=', leaves all three empty and is skipped. A value without a single ':'
        /// after its first character keeps the culture but leaves the name and encoding empty.
        /// </summary>
        private static void getCultureInfo(string i_culture, out string o_culturename, out string o_defaultname, out string o_encoding)
        {
            o_culturename = string.Empty;
            o_encoding = string.Empty;
            o_defaultname = string.Empty;

            if (!string.IsNullOrEmpty(i_culture))
            {
                if (i_culture.IndexOf(CHAR_EQUALS) > 0)
                {
                    string[] words = i_culture.Split(CHAR_EQUALS);

                    if (words != null && words.Length == 2)
                    {
                        o_culturename = words[0];

                        string propertyValue = words[1];
                        if (propertyValue.IndexOf(CHAR_KORON) > 0)
                        {
                            string[] degitalSignature = propertyValue.Split(CHAR_KORON);
                            if (degitalSignature != null && degitalSignature.Length == 2)
                            {
                                o_encoding = degitalSignature[1];
                                o_defaultname = degitalSignature[0];
                            }
                        }
                    }
                }
            }
        }

        private static Encoding getEULAEncoding(string i_encodingname)
        {
            try
            {
                if (!string.IsNullOrEmpty(i_encodingname))
                {
                    // Encoding.GetEncoding throws for an unknown name; the catch and the final
                    // return make an unknown or empty name fall back to UTF-8.
                    return Encoding.GetEncoding(i_encodingname) ?? Encoding.UTF8;
                }
            }
            catch { }

            return Encoding.UTF8;
        }
    }
}
