/*
 * Defines the table of DCM data records on top of the inherited base settings. Each column binds a
 * DcmData property to a header and, where given, to a query on the entity.
 */
using System;
using System.Web;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.ManagerCore.Region;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DBModel;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDcm.Models.DcmDataManage
{
    /// <summary>
    /// Dcm Data Table Settings
    /// </summary>
    public class DcmDataTableSettings : DcmDataWithoutPwdTableSettings
    {
        public DcmDataTableSettings(string language)
            : base(language)
        {
            // The ID column has a fixed header. Name is queried through the entity's Name
            // property, while file name and upload time are queried by the named fields
            // StorageFileName and StorageFileTime. The file name column is the default sort.
            this.Table(
                this.Column<Guid>(DcmData => DcmData.DcmId, "ID", false, false, Id: "dcmDataId"),
                this.Column<string>(DcmData => DcmData.Name, X("dcm.data.name"), Query: Query<string>(DcmDataEntity => DcmDataEntity.Name), Id: "name"),
                this.Column<string>(DcmData => DcmData.StorageFile.FileName, X("dcm.data.filename"), isSortDefault: true, Query: Query("StorageFileName", true), Id: "downloadDcmData"),
                this.Column<DateTime>(DcmData => DcmData.StorageFile.TimeStamp, X("dcm.data.uploadedDate"), Query: Query("StorageFileTime", true), Id: "uploadedDate")
            );
        }
    }
}
