/*
 * Stores an uploaded DCM file. The path's two parts feed DcmDataProcessor and a new record that
 * carries the file's command IDs. The raw stream is then saved through the save delegate under the
 * record's logical path, an audit entry is written, and the record is persisted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Selnevel.BRIDEMEX.MC.Node.Storage;
using Selnevel.BRIDEMEX.MC.Node.Storage.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Dto;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData;
using System.IO;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.StorageActions
{
    using Model;
    using System.Web;

    /// <summary>
    /// Storage action for dcm data.
    /// </summary>
    public class DcmDataStorageAction : StorageActionC
    {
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
            // The limit of 2 keeps any later '/' inside the second part, so "a/b%2Fc/d" gives
            // ["a", "b/c/d"]. A path without '/' gives one element, and pp[1] then throws
            // IndexOutOfRangeException. UrlDecode also turns '+' into a space.
            string[] pp = path.Split(new char[] { '/' }, 2).Select(s => HttpUtility.UrlDecode(s)).ToArray();
            using (DcmDataProcessor.ProcessResult p = DcmDataProcessor.Process(stream, pp[1]))
            {
                using (PrinterDcmProvider dp = new PrinterDcmProvider())
                {
                    // The parts were URL-decoded above and are unescaped again here, so "%2520"
                    // ends as a space: UrlDecode gives "%20" and UnescapeDataString gives " ".
                    DcmData dcmData = dp.AddDcmData(Uri.UnescapeDataString(pp[0]), Uri.UnescapeDataString(pp[1]), p.DcmXmlAnalyzer.FileCommandIDs);

                    // save needs the record's LogicalPath, so the record must be created first.
                    dcmData.StorageFile = save(dcmData.LogicalPath, fileName, stream);
                    Helper.AddAudit(client, user, "DeviceConfiguration", "UploadDcmFile", "dcm", "dcm-dcm.audit.upload", new List<string> { fileName });
                    return dp.AddOrUpdateDcmData(dcmData);
                }
            }
        }
    }
}
