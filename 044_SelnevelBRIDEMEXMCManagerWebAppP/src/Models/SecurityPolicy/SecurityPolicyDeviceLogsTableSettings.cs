using System;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DBModel;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.PrinterDcm.Models.SecurityPolicy
{
    public class SecurityPolicyDeviceLogsTableSettings : TableSettings<SecurityPolicyLogWithStatus, SpLogJoinAuditLogJoinedEntity>
    {
        public SecurityPolicyDeviceLogsTableSettings(string Language, Guid deviceId)
            : base(Language, "dcm")
        {
            // Rows are fetched per request for the one device whose id was given to the
            // constructor, so each device needs its own settings instance.
            DataFrom<PrinterDcmProvider>((query, provider) => provider.GetSecurityPolicyLogWithStatus(deviceId, query));
            Table(
                Column(SecurityPolicyLogWithStatus => SecurityPolicyLogWithStatus.LogId, X("dcm-sp.component.device.logId"), searchable: false, sortable: false, fieldName: "logId"),
                Column(SecurityPolicyLogWithStatus => SecurityPolicyLogWithStatus.LoggedFrom, X("dcm-sp.component.device.loggedFrom"), searchable: true, sortable: true, fieldName: "firstDate",
                    query: Query<DateTime>(logEntity => logEntity.SpLog.LoggedFrom, fieldIsSortable: true)),
                Column(SecurityPolicyLogWithStatus => SecurityPolicyLogWithStatus.LoggedUntil, X("dcm-sp.component.update.date"), searchable: true, sortable: true, fieldName: "lastUpdate",
                    query: Query<DateTime>(logEntity => logEntity.SpLog.LoggedUntil, fieldIsSortable: true)),
                Column(SecurityPolicyLogWithStatus => SecurityPolicyLogWithStatus.ChangedCount, X("dcm-sp.component.device.changedCount"), searchable: true, sortable: true, fieldName: "changedCount",
                    query: Query<long>(logEntity => logEntity.SpLog.ChangedCount, fieldIsSortable: true)),
                Column(SecurityPolicyLogWithStatus => SecurityPolicyLogWithStatus.SecurityPolicyStatus, X("dcm-sp.component.status"), searchable: true, sortable: true, fieldName: "status",
                    query: Query<int>(logEntity => logEntity.Status, fieldIsSortable: true),
                    formatter: status => X(status))
            );
        }
    }
}
