/*
 * Defines the task-log table with two columns, command ID and result; their headers are localized
 * text looked up through X by key.
 */
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDcm.Models.DcmDataDistribute
{
    /// <summary>
    /// DcmDataDistributeTaskLogTableSettings
    /// </summary>
    public class DcmDataDistributeTaskLogTableSettings : TableSettings<DcmDataDistributeTaskLog>
    {
        public DcmDataDistributeTaskLogTableSettings(string language) : base(language, "dcm")
        {
            // Both columns take the same two boolean flags, and each gets a fixed Id string that
            // identifies it in the table.
            Table(
                this.Column((DcmDataDistributeTaskLog item)=>item.CommandId, this.X("data.distribute.tasklog.commandid"), false, true
                    , Id: "commandId"),
                this.Column((DcmDataDistributeTaskLog item)=>item.Result, this.X("data.distribute.tasklog.result"), false, true
                    , Id: "result")
            );
        }
    }
}
