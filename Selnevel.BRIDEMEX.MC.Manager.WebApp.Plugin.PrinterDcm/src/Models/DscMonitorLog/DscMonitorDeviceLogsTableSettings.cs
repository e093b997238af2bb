/*
 * Builds the table of monitor log entries for one device. Rows are fetched from the printer
 * provider for the device id given to the constructor. Each column pairs a digest property shown
 * to the user with the entity field named by its Query, so the sortable columns have a stored
 * field to sort on.
 */
using System;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DscMonitor;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DBModel;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDcm.Models.DscMonitorLog
{
    public class DscMonitorDeviceLogsTableSettings : TableSettings<DscMonitorLogDigest, DscMonitorLogEntity>
    {
        /// <summary>
        /// Language sets the locale for the headers built with X and for the exported status text.
        /// The data lambda captures deviceId and uses it on every fetch.
        /// </summary>
        public DscMonitorDeviceLogsTableSettings(string language, Guid deviceId) : base(language, @"dcm")
        {
            DataFrom<PrinterDcmProvider>(
                (query, provider) =>
                {
                    // The incoming query is passed through unchanged, and deviceId is the only
                    // extra restriction added here.
                    return provider.GetDscMonitorLogs(deviceId, query);
                }
            );

            // Each Id gives the column a stable name apart from its localized header. The logId
            // column is hidden, and its header is a fixed string rather than a localized one.
            Table(
                Column(
                    (Digest) => Digest.Filename,X("dsc-monitor-log.filename"), isRequired: true, sortable: true,
                    Query: Query(( DscLogEntity) => DscLogEntity.Filename), Id: "fileName"
                ),
                Column(
                    (Digest) => Digest.LoggedAt, X("dsc-monitor-log.loggedAt"), isRequired: true, sortable: true,
                    Query: Query(( DscLogEntity) => DscLogEntity.LoggedAt), Id: "loggedAt"
                ),
                Column(
                    (Digest) => Digest.LastModified, X("dsc-monitor-log.lastModified"), isRequired: true, sortable: true, 
                    Query: Query(( DscLogEntity) => DscLogEntity.LastModified ), Id: "lastModified"
                ),
                Column(
                    (Digest) => Digest.Status, X("dsc-monitor-log.status"),isRequired: true, sortable: true, 
                    Query: Query(( DscLogEntity) => DscLogEntity.Status ), Id: "status",
                    ExportFormatter: ( DscMonitorLogStatus stt) => {
                        // The exported status is looked up in the "dcm" resources under a key
                        // ending in the enum value's name. For example, a value named Done would
                        // use the key ending "component.status.Done".
                        return Commons.G10NUtils.L10N.X("dcm","dsc.monitor.tasklog.detail.component.status." + stt.ToString(), language);
                    }),
                Column(
                    (Digest) => Digest.NumOfDiffs, X("dsc-monitor-log.numOfDiffs"), isRequired: true, sortable: true, 
                    Query: Query(( DscLogEntity) => DscLogEntity.NumOfDiffs ), Id: "numOfDiffs"
                ),
                Column(
                    (Digest) => Digest.LogId, "Log Id", Show: false,
                    Id: "logId"
                )
            );
        }
    }
}
