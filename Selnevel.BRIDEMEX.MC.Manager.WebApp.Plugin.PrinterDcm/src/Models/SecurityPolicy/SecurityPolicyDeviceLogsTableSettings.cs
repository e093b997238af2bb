/*
 * Declares the columns of the security policy log table for one device. Each displayed property of
 * SecurityPolicyLogWithStatus is bound to a column id and, where searchable and sortable, to an
 * expression over the joined log entity. The constructor registers the provider call as the data
 * source before declaring the columns.
 */
using System;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DBModel;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDcm.Models.SecurityPolicy
{
    /// <summary>
    /// The second type argument is the entity type that each Query lambda below reads from, so
    /// sorting and searching use the SpLog fields and Status on that entity rather than the row
    /// model.
    /// </summary>
    public class SecurityPolicyDeviceLogsTableSettings : TableSettings<SecurityPolicyLogWithStatus, SpLogJoinAuditLogJoinedEntity>
    {
        public SecurityPolicyDeviceLogsTableSettings(string Language, Guid deviceId)
            : base(Language, "dcm")
        {
            // Rows are fetched per request for the one device whose id was given to the
            // constructor, so each device needs its own settings instance.
            DataFrom<PrinterDcmProvider>((query, provider) => provider.GetSecurityPolicyLogWithStatus(deviceId, query));
            // Ids differ from property names: LoggedFrom is exposed as firstDate and LoggedUntil
            // as lastUpdate. The logId column has no Query and takes part in neither search nor
            // sort.
            Table(
                Column(SecurityPolicyLogWithStatus => SecurityPolicyLogWithStatus.LogId, X("dcm-sp.component.device.logId"), searchable: false, sortable: false, Id: "logId"),
                Column(SecurityPolicyLogWithStatus => SecurityPolicyLogWithStatus.LoggedFrom, X("dcm-sp.component.device.loggedFrom"), searchable: true, sortable: true, Id: "firstDate",
                    Query: Query<DateTime>(logEntity => logEntity.SpLog.LoggedFrom, Sortable: true)),
                Column(SecurityPolicyLogWithStatus => SecurityPolicyLogWithStatus.LoggedUntil, X("dcm-sp.component.update.date"), searchable: true, sortable: true, Id: "lastUpdate",
                    Query: Query<DateTime>(logEntity => logEntity.SpLog.LoggedUntil, Sortable: true)),
                Column(SecurityPolicyLogWithStatus => SecurityPolicyLogWithStatus.ChangedCount, X("dcm-sp.component.device.changedCount"), searchable: true, sortable: true, Id: "changedCount",
                    Query: Query<long>(logEntity => logEntity.SpLog.ChangedCount, Sortable: true)),
                Column(SecurityPolicyLogWithStatus => SecurityPolicyLogWithStatus.SecurityPolicyStatus, X("dcm-sp.component.status"), searchable: true, sortable: true, Id: "status",
                    Query: Query<int>(logEntity => logEntity.Status, Sortable: true),
                    ExportFormatter: status => X(status))
            );
        }
    }
}
