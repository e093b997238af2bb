/*
 * Defines the table of DSC data records on top of the inherited base settings. It maps each
 * record's id, name, device spec id, link and stored file details to a header and, where given, to
 * a query on the entity.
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
    /// Dsc Data Table Settings
    /// </summary>
    public class DscDataTableSettings : DscDataWithoutPwdTableSettings
    {
        public DscDataTableSettings(string language)
            : base(language)
        {
            // Name and device spec id are queried through entity properties, while file name and
            // upload time are queried by the named fields StorageFileName and StorageFileTime. The
            // link column gets no query, and no column is marked as the default sort.
            this.Table(
                this.Column<Guid>(DscData => DscData.DcmId, "ID", false, false, Id: "dcmDataId"),
                this.Column<string>(DscData => DscData.Name, X("dcm.data.name"), Query: Query<string>(DscDataEntity => DscDataEntity.Name), Id: "name"),
                this.Column<string>(DscData => DscData.DeviceSpecId, X("dsc.data.devSpecId"), Query: Query<string>(DscDataEntity => DscDataEntity.DeviceSpecId), Id: "devSpecId"),
                this.Column<string>(DscData => DscData.Link, X("dsc.data.link"), false, Id: "link"),
                this.Column<string>(DscData => DscData.StorageFile.FileName, X("dcm.data.filename"), Query: Query("StorageFileName", true), Id: "downloadDcmData"),
                this.Column<DateTime>(DscData => DscData.StorageFile.TimeStamp, X("dcm.data.uploadedDate"), Query: Query("StorageFileTime", true), Id: "uploadedDate")
            );
        }
    }
}
