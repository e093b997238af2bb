/*
 * Builds the table for DSC data records without passwords, following the same load-then-sort
 * pattern as the DCM table. It adds a per-row deletable flag. After loading and sorting, the
 * callback looks up the current user's regions. It then wraps each row in
 * DscDataWithoutPwdWithDeletable, with the flag decided by DscDataWithoutPwd.CanDelete for that
 * row's DcmId. If the region lookup returns false, every row is marked deletable. A sort on Name
 * or DeviceSpecId goes to the provider, while file name and upload time sorts are applied in
 * memory.
 */
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DBModel;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using DbQuery = Selnevel.BRIDEMEX.MC.Commons.DbUtils.Query;

using System.Linq;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDcm.Models.DcmDataManage
{
    public class DscDataWithoutPwdTableSettings : TableSettings<DscDataWithoutPwdWithDeletable, DscDataEntity>
    {
        /// <summary>
        /// Sort names the provider handles itself; a sort on any of these sends the full query to
        /// the provider.
        /// </summary>
        private static string[] ColumnNames =
        {
            nameof(DscDataWithoutPwd.Name),
            nameof(DscDataWithoutPwd.DeviceSpecId)
        };
        public DscDataWithoutPwdTableSettings(string language) : base(language, "dcm")
        {
            DataFrom<PrinterDcmProvider>(
                (query, provider) =>
                {
                    // A null query or a missing sort yields a null name, which Contains does not
                    // match, so the result is false.
                    var supportRegionColums = ColumnNames.Contains(query?.Sort?.Name);
                    // When the sort is not in ColumnNames, null is passed in place of the query.
                    var dscData = provider.GetDscDataWithoutPwd(supportRegionColums ? query : null);

                    // Fills regions with the user's region IDs; the returned flag chooses between
                    // the two return paths below.
                    var getRegionResult = RegionUtils.GetUserRegions(Username, out IEnumerable<System.Guid> regions);

                    // map sorting columns
                    var mapping = new Dictionary<string, System.Func<DscDataWithoutPwd, object>>
                    {
                        [nameof(DscDataWithoutPwd.StorageFileName)] = (DscData) => DscData.StorageFile.FileName,
                        [nameof(DscDataWithoutPwd.StorageFileTime)] = (DscData) => DscData.StorageFile.TimeStamp
                    };

                    // Same in-memory ordering as the DCM table; it runs only when the provider did
                    // not receive the sort.
                    if (!supportRegionColums && query != null)
                    {
                        if (query.Sort?.Name != null && mapping.ContainsKey(query.Sort.Name))
                        {
                            dscData = query.Sort.Ascending
                                ? dscData.OrderBy(mapping[query.Sort.Name])
                                : dscData.OrderByDescending(mapping[query.Sort.Name]);
                        }
                    }

                    // The region list is not consulted on this path.
                    if (getRegionResult == false)
                    {
                        //if an authenticated exception case happens, return all region list
                        return dscData.ToList().Select(d => new DscDataWithoutPwdWithDeletable(d, true)).ToList();
                    }

                    // CanDelete is called once per row, with the provider, that row's DcmId and
                    // the user's regions.
                    return dscData.ToList().Select(d => new DscDataWithoutPwdWithDeletable(d, DscDataWithoutPwd.CanDelete(provider, d.DcmId, regions))).ToList();
                }
                );
            // The Name and DeviceSpecId columns query the entity properties listed in ColumnNames.
            // The file name and upload date columns use the mapping keys for the in-memory sort.
            Table(
                Column<System.Guid>(DscData => DscData.DcmId, "ID", false, false, Id: "dcmDataId"),
                Column<string>(DscData => DscData.Name, X("dcm.data.name"), true, true, Id: "name", Query: Query<string>(DscDataEntity => DscDataEntity.Name)),
                Column<string>(DscData => DscData.DeviceSpecId, X("dsc.data.devSpecId"), false, true, Id: "devSpecId", Query: Query<string>(DscDataEntity => DscDataEntity.DeviceSpecId)),
                Column<string>(DscData => DscData.Link, X("dsc.data.link"), true, true, Id: "link"),
                Column<string>(DscData => DscData.StorageFile.FileName, X("dcm.data.filename"), true, true, Id: "downloadDcmData", Query: Query(nameof(DscDataWithoutPwd.StorageFileName))),
                Column<System.DateTime>(DscData => DscData.StorageFile.TimeStamp, X("dcm.data.uploadedDate"), false, true, Id: "uploadedDate", Query: Query(nameof(DscDataWithoutPwd.StorageFileTime))),
                Column<System.Guid>(DscData => DscData.DcmId, "", true, true, Id: "deleteButton")
            );
        }
    }
}
