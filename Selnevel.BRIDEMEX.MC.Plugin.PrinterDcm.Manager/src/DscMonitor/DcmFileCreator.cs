/*
 * Loads a DCM archive, checks its platform, lets callers prune and edit its XML, and repacks it.
 * The constructor unpacks the archive into a throwaway temp folder, keeps only the parsed dcm.xml
 * in memory and records where inside the archive that file lived. Every later method works on that
 * in-memory document: RemoveSpecifiedNodes and SetTargetGroup change it, GetAllElements,
 * GetAnalyser and CheckPassword read it with the stored password, and Save writes it back under
 * the recorded folder and compresses a fresh archive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData.Decrypt;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DscMonitor
{
    public class DcmFileCreator
    {
        private string Password { get; set; }
        /// <summary>
        /// Relative folder of dcm.xml inside the archive; each successful constructor run replaces
        /// this default with the folder actually found, and Save rebuilds that same layout from it.
        /// </summary>
        private readonly string DcmXmlFolder = "var\\xpt\\dcm\\work\\dcm";
        private XmlDocument m_dcmxml;

        /// <summary>
        /// Direct children of device_configuration that RemoveSpecifiedNodes never prunes, whatever
        /// monitors are requested.
        /// </summary>
        private static readonly string[] DcmMustHaveChild = new[]
        {
            "xml_information",
            "dcm_settings"
        };

        /// <summary>
        /// A node carrying all five of these attributes is a leaf setting for LeaveSpecifiedNodes;
        /// a node missing any of them is walked into as a group.
        /// </summary>
        private static readonly string[] DcmAttributesInclude = new[]
        {
            "size",
            "type",
            "level",
            "level_policy",
            "xml_size"
        };

        /// <summary>
        /// Accepts only archives whose XML reports a NADA_XPT or NEXUS platform (the two device_configuration layouts). Any
        /// failure while reading or parsing is rethrown as InvalidDataException.
        /// </summary>
        public DcmFileCreator(string path, string password)
        {
            var tmp = GetTempDirectory();

            try
            {
                string dcmxmlFilename;
                using (var fs = File.OpenRead(path))
                using (var iss = DcmDataProcessor.DecryptIfCrypted(fs, password))
                {
                    if (Directory.Exists(tmp))
                    {
                        Directory.Delete(tmp, true);
                    }

                    Directory.CreateDirectory(tmp);

                    dcmxmlFilename = TgzFile.Decompress(iss, tmp, false); // \dcm\dcm.xml

                    var dcmxmlstart = tmp.Length;
                    // Cuts the temp prefix and the trailing "\dcm.xml": with tmp "C:\T\x" (6
                    // chars) and "C:\T\x\dcm\dcm.xml" (18 chars) the length is 18 - 6 - 8 = 4,
                    // Substring gives "\dcm" and Trim leaves "dcm".
                    var dcmfolder = dcmxmlFilename.Length - dcmxmlstart - "\\dcm.xml".Length;
                    DcmXmlFolder = dcmxmlFilename.Substring(dcmxmlstart, dcmfolder).Trim('\\');
                }

                m_dcmxml = new XmlDocument();
                m_dcmxml.Load(dcmxmlFilename);
            }
            catch (Exception ex)
            {
                // Any I/O, decryption, decompression or XML error surfaces as InvalidDataException
                // carrying the inner message.
                throw new InvalidDataException(ex.Message);
            }

            Directory.Delete(tmp, true);

            if (DcmXmlDataAnalyzerBase.GetDeviceType(m_dcmxml) == DevicePlatform.NADA_XPT ||
                DcmXmlDataAnalyzerBase.GetDeviceType(m_dcmxml) == DevicePlatform.NEXUS)
            {
                Password = password;
                return;
            }

            throw new InvalidDataException("create-dcm.component.create.error.invalid-data");
        }
        

        public void Save(string path)
        {
            var tmp = GetTempDirectory();
            var xmlFolder = Path.Combine(tmp, DcmXmlFolder);
            var xmlFile = Path.Combine(xmlFolder, "dcm.xml");

            Directory.CreateDirectory(xmlFolder);
            m_dcmxml.Save(xmlFile);

            // The whole temp folder goes into the archive, so dcm.xml ends up at the same relative
            // path it was read from.
            var targettgz = TgzFile.Compress(tmp, Path.GetRandomFileName() + ".dcm");
            File.Copy(targettgz, path, true);

            try
            {
                Directory.Delete(tmp, true);
                File.Delete(targettgz);
            }
            catch { }
        }

        public static string GetTempDirectory() =>
            Path.Combine(Path.GetTempPath(), "renrilio-manager", Path.GetRandomFileName());

        /// <summary>
        /// Returns the requested groups that are not listed in target_groups, in input order;
        /// matching is exact, so with target_groups "A,B" and input ["A","C","c"] the result is
        /// ["C","c"].
        /// </summary>
        public string[] ContainsGroups(string[] groups)
        {
            var cmds = GetTargetGroups();
            return groups.Where(g => !cmds.Contains(g)).ToArray();
        }

        /// <summary>
        /// Prunes device_configuration down to the requested dotted setting paths and returns the
        /// requested paths that were not found. Nodes are collected first and detached after the
        /// walk, so the ChildNodes lists being iterated do not change underneath the loops.
        /// Duplicate requests collapse in the HashSet.
        /// </summary>
        public string[] RemoveSpecifiedNodes(string[] monitors)
        {
            var monitorHash = new HashSet<string>(monitors);
            var removes = new List<XmlNode>();
            foreach (XmlNode child in m_dcmxml.ChildNodes)
            {
                if (child.Name != "device_configuration")
                    continue;

                foreach (XmlNode item in child.ChildNodes)
                {
                    if (DcmMustHaveChild.Contains<string>(item.Name))
                        continue;

                    // Top-level paths start at the child's own name, so device_configuration never
                    // appears in a path.
                    var remained = LeaveSpecifiedNodes(item.Name, item, monitorHash, out var subRemoves);
                    if (!remained.Any())
                    {
                        removes.Add(item);
                    }
                    else
                    {
                        removes.AddRange(subRemoves);
                    }

                    // Found paths are struck from the set, leaving only the missing ones to
                    // return.
                    foreach (var r in remained)
                        monitorHash.Remove(r);
                }
            }

            foreach (var node in removes)
            {
                node.ParentNode.RemoveChild(node);
            }
            return monitorHash.ToArray();
        }

        /// <summary>
        /// Returns the dotted paths under node that are in hash and fills removes with descendants
        /// holding none. For group "net" with leaf children "ip" and "mask", where only "net.ip" is
        /// requested, the result is ["net.ip"] and removes holds "mask".
        /// </summary>
        private string[] LeaveSpecifiedNodes(string path, XmlNode node, HashSet<string> hash, out List<XmlNode> removes)
        {
            removes = new List<XmlNode>();
            var remains = new List<string>();
            if (node.Attributes.Count >= DcmAttributesInclude.Length
                && DcmAttributesInclude.All(a =>
                   node.Attributes[a] != null))
            {
                return hash.Contains(path) ? new [] { path } : Array.Empty<string>();
            }

            foreach (XmlNode item in node.ChildNodes)
            {
                // A child's own remove list is kept only when the child stays; a dropped child
                // takes its descendants with it.
                var paths = LeaveSpecifiedNodes(path + "." + item.Name, item, hash, out var subRemoves);
                if (!paths.Any())
                {
                    removes.Add(item);
                }
                else
                {
                    removes.AddRange(subRemoves);
                    remains.AddRange(paths);
                }
            }

            return remains.ToArray();
        }

        protected string[] GetTargetGroups()
        {
            // Proceeds only when exactly one dcm_settings element exists anywhere in the document;
            // zero or several give an empty array.
            var collection = m_dcmxml.GetElementsByTagName("dcm_settings");
            if (collection.Count == 1)
            {
                foreach (XmlNode n in collection[0].ChildNodes)
                {
                    if (string.Compare(n.Name, "target_groups") == 0)
                    {
                        // Only the first target_groups child is read, and entries are not trimmed:
                        // "a, b" gives "a" and " b".
                        return n.InnerText.Split(',');
                    }
                }
            }

            return Array.Empty<string>();
        }

        /// <summary>
        /// Overwrites every target_groups child under the single dcm_settings; otherwise nothing
        /// changes and no element is created.
        /// </summary>
        public void SetTargetGroup(string[] groups)
        {
            var collection = m_dcmxml.GetElementsByTagName("dcm_settings");
            if (collection.Count == 1)
            {
                foreach (XmlNode n in collection[0].ChildNodes)
                {
                    if (string.Compare(n.Name, "target_groups") == 0)
                    {
                        n.InnerText = string.Join(",", groups);
                    }
                }
            }
        }

        public ICollection<DcmXmlElement> GetAllElements()
        {
            var decrypt = new DcmXml(Password);
            // Decrypts the current serialized document, so earlier edits are reflected; a
            // non-success result yields an empty collection.
            if (decrypt.DecryptDcmXmlString(m_dcmxml.OuterXml) == DcmXml.Result.Success)
            {
                return decrypt.GetAllElements();
            }

            return Array.Empty<DcmXmlElement>();
        }

        public DcmXmlDataAnalyzerBase GetAnalyser()
        {
            return DcmXmlDataAnalyzerBase.CreateAnalyzer(m_dcmxml);
        }

        public bool CheckPassword() => GetAnalyser().CheckPassword(Password);
    }
}
