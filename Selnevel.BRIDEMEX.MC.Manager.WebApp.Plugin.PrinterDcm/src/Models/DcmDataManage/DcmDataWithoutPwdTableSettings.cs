/*
 * Builds the table for data records without passwords. DataFrom registers a callback that loads
 * rows from PrinterDcmProvider for a query, and Table declares the columns those rows fill.
 * Sorting is split between two places. A sort on Name goes to the provider with the whole query. A
 * sort on storage file name or upload time is done in memory after the provider applies only the
 * filters. Any other sort name reaches the provider as filters alone, so rows keep the provider's
 * order.
 */
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DBModel;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using DbQuery = Selnevel.BRIDEMEX.MC.Commons.DbUtils.Query;
using System.Linq;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDcm.Models.DcmDataManage
{
    public class DcmDataWithoutPwdTableSettings : TableSettings<DcmDataWithoutPwd, DcmDataEntity>
    {
        public DcmDataWithoutPwdTableSettings(string language) : base(language, "dcm")
        {
            DataFrom<PrinterDcmProvider>(
                (query, provider) =>
                {
                    // Only a sort on Name is passed to the provider; every other request passes the
                    // filters alone.
                    var supportRegionColumns = query?.Sort?.Name == nameof(DcmDataWithoutPwd.Name);
                    // A Name sort passes the query unchanged; otherwise a new DbQuery carrying
                    // only the filters drops the sort. A null query gives new DbQuery(null).
                    var dcmData = provider.GetDcmDataWithoutPwd(supportRegionColumns ? query : new DbQuery(query?.Filters));

                    // map sorting columns
                    var mapping = new Dictionary<string, System.Func<DcmDataWithoutPwd, object>>
                    {
                        [nameof(DcmDataWithoutPwd.StorageFileName)] = (DcmData) => DcmData.StorageFile.FileName,
                        [nameof(DcmDataWithoutPwd.StorageFileTime)] = (DcmData) => DcmData.StorageFile.TimeStamp
                    };

                    // Example: a sort on StorageFileTime with Ascending false orders rows by
                    // StorageFile.TimeStamp, newest first. A null query skips this step.
                    if (!supportRegionColumns && query != null)
                    {
                        if (query.Sort?.Name != null && mapping.ContainsKey(query.Sort.Name))
                        {
                            dcmData = query.Sort.Ascending
                                ? dcmData.OrderBy(mapping[query.Sort.Name])
                                : dcmData.OrderByDescending(mapping[query.Sort.Name]);
                        }
                    }

                    // Materializes the rows once, after any in-memory ordering has been added.
                    return dcmData.ToList();
                }
            );
            // The Query entries for file name and upload date use the same property names as the
            // mapping keys, which links these columns to the in-memory sort. Both the ID column
            // and the delete column read DcmId.
            Table(
                Column<System.Guid>(DcmData => DcmData.DcmId, "ID", false, false, Id: "dcmDataId"),
                Column<string>(DcmData => DcmData.Name, X("dcm.data.name"), false, true, Id: "name", Query: Query<string>(DcmDataEntity => DcmDataEntity.Name)),
                Column<string>(DcmData => DcmData.StorageFile.FileName, X("dcm.data.filename"), true, true, Id: "downloadDcmData", Query: Query(nameof(DcmDataWithoutPwd.StorageFileName))),
                Column<System.DateTime>(DcmData => DcmData.StorageFile.TimeStamp, X("dcm.data.uploadedDate"), false, true, Id: "uploadedDate", Query: Query(nameof(DcmDataWithoutPwd.StorageFileTime))),
                Column<System.Guid>(DcmData => DcmData.DcmId, "", true, true, Id: "deleteButton")
            );
        }
    }
}
