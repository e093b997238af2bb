/*
 * Stores an uploaded DSC file. After the shared DcmDataProcessor step, the upload must yield a
 * device spec ID, its decompressed data must pass TgzFile.IsDscCreate, and that data may hold no
 * files except dcm.xml and DSC_CREATE. Then a DSC record with the command IDs, spec ID and
 * platform is created, the stream is saved under the record's logical path, an audit entry is
 * written, and the record is persisted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Selnevel.BRIDEMEX.MC.Node.Storage;
using Selnevel.BRIDEMEX.MC.Node.Storage.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Dto;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData;
using ICSharpCode.SharpZipLib.Tar;
using System.IO;
using System.IO.Compression;
using System.Text;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.StorageActions
{
    using Model;
    using System.Web;

    /// <summary>
    /// Storage action for dsc data.
    /// </summary>
    public class DscDataStorageAction : StorageActionC
    {
        private const string INVALID_DSC_DATA = "dcmdata.storageaction.exception.invalid.data.dsc";
        private const string INVALID_DSC_DATA_EX = "dcmdata.storageaction.exception.invalid.data.dsc.has-extra-data";
        /// <summary>
        /// Names are compared by file name only and case-sensitively, so dcm.xml in any subfolder
        /// passes but DCM.xml does not.
        /// </summary>
        private static string[] FilenamesInValidDscFile = new[] { "dcm.xml", "DSC_CREATE" };

        /// <summary>
        /// Process the storage action.
        /// </summary>
        /// <param name="save">Save file action.</param>
        /// <param name="path">Path user defined.</param>
        /// <param name="fileName">File name.</param>
        /// <param name="stream">File stream.</param>
        /// <param name="user">User.</param>
        /// <param name="client">Client.</param>
        /// <returns>process result.</returns>
        public override object Process(Func<string, string, Stream, StorageFile> save, string path, string fileName, Stream stream, IPrincipal user, string client)
        {
            // Same splitting and decoding as the DCM upload, where a path without '/' also fails
            // at pp[1].
            string[] pp = path.Split(new char[] { '/' }, 2).Select(s => HttpUtility.UrlDecode(s)).ToArray();
            using (DcmDataProcessor.ProcessResult p = DcmDataProcessor.Process(stream, pp[1]))
            {
                string specId = p.DcmXmlAnalyzer.GetDeviceSpecId();
                if (specId == null)
                {
                    throw new ArgumentException(INVALID_DSC_DATA);
                }

                // Both checks run before any record is created, so a rejected upload stores
                // nothing.
                string error = GetError(p.DecompressedDcmData);
                if (error != null)
                {
                    throw new ArgumentException(error);
                }

                using (PrinterDcmProvider dp = new PrinterDcmProvider())
                {
                    DscData dscData = dp.AddDscData(Uri.UnescapeDataString(pp[0]), Uri.UnescapeDataString(pp[1]),
                        p.DcmXmlAnalyzer.FileCommandIDs, specId, p.DcmXmlAnalyzer.Platform);

                    dscData.StorageFile = save(dscData.LogicalPath, fileName, stream);
                    Helper.AddAudit(client, user, "DeviceConfiguration", "UploadDscFile", "dcm", "dcm-dsc.audit.upload", new List<string> { fileName });

                    return dp.AddOrUpdateDscData(dscData);
                }
            }
        }

        /// <summary>
        /// Test the DSC datra.
        /// </summary>
        /// <param name="tar">Stream of tgz.</param>
        /// <returns>Indicate if error occurs.</returns>
        public string GetError(Stream tar)
        {
            // The data is copied so that each check can read from the start: IsDscCreate reads
            // tar, and IsDscXmlOnly reads the copy. Setting tar.Position needs a seekable stream.
            using (MemoryStream ms = new MemoryStream())
            {
                tar.CopyTo(ms);

                tar.Position = 0;
                ms.Position = 0;

                // The DSC check comes first, so an archive that fails it reports INVALID_DSC_DATA
                // even if it also holds extra files.
                if (!TgzFile.IsDscCreate(tar))
                {
                    return INVALID_DSC_DATA;
                }
                else if (!this.IsDscXmlOnly(ms))
                {
                    return INVALID_DSC_DATA_EX;
                }

                return null;
            }
        }

        /// <summary>
        /// Test if the DSC data only containes dcm.xml and DSC_CREATE.
        /// </summary>
        /// <param name="tar">Stream of tgz.</param>
        /// <returns>Indicate if it is the case.</returns>
        public bool IsDscXmlOnly(Stream tar)
        {
            // The stream is gunzipped and read as a tar with ASCII entry names. The GZipStream
            // closes the passed stream when it is disposed.
            using (GZipStream zipStream = new GZipStream(tar, CompressionMode.Decompress))
            {
                using (TarInputStream tarStream = new TarInputStream(zipStream, Encoding.ASCII))
                {
                    TarEntry tarEntry;

                    while ((tarEntry = tarStream.GetNextEntry()) != null)
                    {
                        // Directory entries are skipped. The first file with a name outside the
                        // list returns false, and an archive with no files at all returns true.
                        if (!tarEntry.IsDirectory)
                        {
                            string fileName = Path.GetFileName(tarEntry.Name);

                            if (!FilenamesInValidDscFile.Contains(fileName))
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }
    }
}
