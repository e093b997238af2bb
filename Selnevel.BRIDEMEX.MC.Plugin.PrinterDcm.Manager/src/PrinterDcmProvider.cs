using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DBModel;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DscMonitor;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Node.Model;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager
{
    /// <summary>
    /// Facade over DbAccessor for the DCM plugin's data (security policies and their logs, DCM/DSC
    /// data, DSC monitor items and logs, certificates and keys); entities become models through ModelConverter.
    /// </summary>
    public class PrinterDcmProvider : ProviderDisposable
    {
        private readonly DbAccessor db;

        public PrinterDcmProvider() : base(new DbAccessor())
        {
            db = DbAccessor as DbAccessor;
        }
        #region SecurityPolicyMaster
        public IEnumerable<SecurityPolicyMaster> GetSecurityPolicyMasters(Query query = null)
        {
            return db.GetSecurityPolicyMasters().ExecuteQuery(query).AsEnumerable().Select(e => ModelConverter.EntityToModel(e));
        }

        public SecurityPolicyMaster GetSecurityPolicyMaster(Guid masterId)
        {
            return ModelConverter.EntityToModel(db.GetSecurityPolicyMaster(masterId));
        }

        public SecurityPolicyMaster SetSecurityPolicyMaster(SecurityPolicyMaster master)
        {
            return ModelConverter.EntityToModel(db.AddOrUpdateSecurityMaster(ModelConverter.ModelToEntity(master, db)));
        }

        public SecurityPolicyMaster DeleteSecurityPolicyMaster(Guid masterId)
        {
            return ModelConverter.EntityToModel(db.DeleteSecurityPolicyMaster(masterId));
        }

        /// <summary>The device's security-policy logs, newest LoggedFrom first.</summary>
        public IEnumerable<SecurityPolicyLog> GetSecuritPolicyLogs(Guid deviceId)
        {
            return db.GetSecurityPolicyLogs(deviceId).Select(e => ModelConverter.EntityToModel(e)).ToList();
        }

        /// <summary>The device's security-policy logs with the status of their audit (a log never audited: status 0).</summary>
        public IEnumerable<SecurityPolicyLogWithStatus> GetSecurityPolicyLogWithStatus(Guid deviceId, Query query)
        {
            return db.GetSpLogsAuditLogsJoinedEntity(deviceId).ExecuteQuery(query).AsEnumerable()
                .Select(e => new SecurityPolicyLogWithStatus(e.SpLog) { SecurityPolicyStatus = DeviceWithSecurityPolicyStatus.ToResourceKey(e.Status) }).ToList();
        }

        public SecurityPolicyLog SetSecurityPolicyLog(SecurityPolicyLog log)
        {
            return ModelConverter.EntityToModel(db.AddOrUpdateSecurityPolicyLog(ModelConverter.ModelToEntity(log, db)));
        }

        public SecurityPolicyAuditLog AddSecurityPolicyAuditLog(SecurityPolicyAuditLog audit)
        {
            return ModelConverter.EntityToModel(db.AddSecurityPolicyAuditLog(ModelConverter.ModelToEntity(audit, db)));
        }

        public SecurityPolicyAuditLog GetSecurityPolicyAuditLog(Guid auditId)
        {
            var entity = db.GetSecurityPolicyAuditLog(auditId);
            return entity == null ? null : ModelConverter.EntityToModel(entity);
        }

        /// <summary>The audit log of the security-policy log; null when none.</summary>
        public SecurityPolicyAuditLog GetAuditLogByLogId(Guid logId)
        {
            var entity = db.GetAuditLogByLogId(logId);
            return entity == null ? null : ModelConverter.EntityToModel(entity);
        }

        /// <summary>
        /// The security-policy log (actual) beside its audit log (desired: the master and count it was audited against,
        /// as the monitor hooker stores them); desired parts stay null when the log was never audited; null when no log.
        /// </summary>
        public SecurityPolicyLogActualAndDesired GetLogActualAndDesiredLog(Guid logId)
        {
            var log = db.GetSecurityPolicyLog(logId);
            if (log == null)
            {
                return null;
            }
            var audit = GetAuditLogByLogId(logId);
            return new SecurityPolicyLogActualAndDesired
            {
                Date = log.LoggedFrom,
                Count = log.ChangedCount,
                DesiredCount = audit?.ChangedCount,
                ActualLog = ModelConverter.EntityToModel(log),
                DesiredLog = audit,
            };
        }

        public void PurgeSecurityPolicyLog(DateTime until)
        {
            db.PurgeSecurityPolicyLogs(until);
        }
        #endregion

        #region DcmData / DscData
        public IEnumerable<DcmData> GetDcmData()
        {
            return db.GetDcmData().AsEnumerable().Select(e => ModelConverter.EntityToModel(e)).ToList();
        }

        public DcmData GetDcmData(Guid dcmId)
        {
            return ModelConverter.EntityToModel(db.GetDcmData(dcmId));
        }

        public IEnumerable<DscData> GetDscData()
        {
            return db.GetDscData().AsEnumerable().Select(e => ModelConverter.EntityToModel(e)).ToList();
        }

        public DscData GetDscData(Guid dcmId)
        {
            return ModelConverter.EntityToModel(db.GetDscData(dcmId));
        }

        public Links GetDscLinks(Guid dcmId)
        {
            return db.GetDscLinks(dcmId);
        }

        /// <summary>A new DCM data record (not stored yet) for an uploaded file; AddOrUpdateDcmData stores it.</summary>
        public DcmData AddDcmData(string name, string password, long commandIds)
        {
            return new DcmData { Name = name, Password = password, CommandCategory = commandIds };
        }

        /// <summary>A new DSC data record (not stored yet) for an uploaded file (dsc: made by DSC) or one made from monitor items; AddOrUpdateDscData stores it.</summary>
        public DscData AddDscData(string name, string password, long commandIds, string deviceSpecId, string platform, bool dsc = true)
        {
            return new DscData { Name = name, Password = password, CommandCategory = commandIds, DeviceSpecId = deviceSpecId, Platform = platform, Dsc = dsc };
        }

        public DcmData AddOrUpdateDcmData(DcmData data)
        {
            return ModelConverter.EntityToModel(db.AddOrUpdateDcmData(ModelConverter.ModelToEntity(data, db)));
        }

        public DcmData DeleteDcmData(Guid dcmId)
        {
            return ModelConverter.EntityToModel(db.DeleteDcmData(dcmId));
        }

        public DscData AddOrUpdateDscData(DscData data)
        {
            return ModelConverter.EntityToModel(db.AddOrUpdateDscData(ModelConverter.ModelToEntity(data, db)));
        }

        public DscData DeleteDscData(Guid dcmId)
        {
            return ModelConverter.EntityToModel(db.DeleteDscData(dcmId));
        }

        public void AddDscLinks(Guid dcmId, Links links)
        {
            db.AddDscLinks(dcmId, links);
        }

        public void RemoveDscLinks(Guid dcmId, Links links)
        {
            db.RemoveDscLinks(dcmId, links);
        }
        #endregion

        #region DscMonitorItems
        public IEnumerable<DscMonitorItems> GetDscMonitorItems(Query query)
        {
            return db.GetDscMonitorItems().ExecuteQuery(query).AsEnumerable().Select(e => ModelConverter.EntityToModel(e));
        }

        public DscMonitorItems GetDscMonitorItems(Guid itemsId)
        {
            return ModelConverter.EntityToModel(db.GetDscMonitorItems(itemsId));
        }

        public DscMonitorItems AddOrUpdateDscMonitorItems(DscMonitorItems items)
        {
            return ModelConverter.EntityToModel(db.AddOrUpdateDscMonitorItems(ModelConverter.ModelToEntity(items, db)));
        }

        public DscMonitorItems DeleteDscMonitorItems(Guid itemsId)
        {
            return ModelConverter.EntityToModel(db.DeleteDscMonitorItems(itemsId));
        }
        #endregion

        #region DscMonitorLog
        public DscMonitorLog AddDscMonitorLog(Guid deviceId, DateTime loggedAt, DscMonitorLogStatus status, Guid dcmId, string filename, string deviceSpecId, IEnumerable<DscMonitorDiff> diffs)
        {
            return ModelConverter.EntityToModel(db.AddDscMonitorLog(deviceId, loggedAt, status, dcmId, filename, deviceSpecId, diffs));
        }

        public DscMonitorLog UpdateDscMonitorLogLastModified(Guid logId, DateTime at)
        {
            return ModelConverter.EntityToModel(db.UpdateDscMonitorLogLastModified(logId, at));
        }

        public DscMonitorLog GetDscMonitorLog(Guid logId)
        {
            return ModelConverter.EntityToModel(db.GetDscMonitorLog(logId));
        }

        public DscMonitorLog GetLastDscMonitorLog(Guid deviceId, Guid dcmId)
        {
            return ModelConverter.EntityToModel(db.GetLastDscMonitorLog(deviceId, dcmId));
        }

        public IEnumerable<DscMonitorLogDigest> GetDscMonitorLogs(Guid deviceId, Query query)
        {
            return db.GetDscMonitorLogs(deviceId).ExecuteQuery(query).AsEnumerable().Select(e => ModelConverter.EntityToDigest(e)).ToList();
        }

        public void PurgeDscMonitorLogs(DateTime before)
        {
            db.PurgeDscMonitoryLogs(before);
        }
        #endregion

        #region Certificate / Pkcs12Key
        public IEnumerable<Certificate> GetCerts(Query query = null)
        {
            return db.GetCerts().ExecuteQuery(query).AsEnumerable().Select(e => ModelConverter.EntityToCert(e)).ToList();
        }

        public IEnumerable<Pkcs12Key> GetKeys(Query query = null)
        {
            return db.GetKeys().ExecuteQuery(query).AsEnumerable().Select(e => ModelConverter.EntityToKey(e)).ToList();
        }

        public Certificate GetCert(string certId)
        {
            var entity = db.GetCert(certId);
            return (entity == null || entity.IsP12) ? null : ModelConverter.EntityToCert(entity);
        }

        public Pkcs12Key GetKey(string keyId)
        {
            var entity = db.GetCert(keyId);
            return (entity == null || !entity.IsP12) ? null : ModelConverter.EntityToKey(entity);
        }

        public bool IsPkcs12(string certId)
        {
            return db.IsPkcs12(certId);
        }

        public Certificate AddCert(X509Certificate2 cert)
        {
            return ModelConverter.EntityToCert(db.AddCert(ModelConverter.ModelToEntity(new Certificate(cert))));
        }

        public Certificate DeleteCert(string certId)
        {
            var entity = db.DeleteCert(certId);
            return (entity == null) ? null : entity.IsP12 ? ModelConverter.EntityToKey(entity) : ModelConverter.EntityToCert(entity);
        }

        public void UpdateVerifyResult(Certificate cert)
        {
            db.UpdateVerifyResult(cert);
        }

        public IDictionary<string, int> GetNumOfDevicesForCerts()
        {
            return db.GetNumOfDevicesForCerts();
        }

        public IDictionary<string, int> GetNumOfDevicesForKeys()
        {
            return db.GetNumOfDevicesForKeys();
        }

        public bool DevicesHasCertExist(string certId)
        {
            return db.DevicesHasCertExist(certId);
        }

        /// <summary>The devices (within the query's filter) holding the certificate or key.</summary>
        public IEnumerable<DeviceBaseEntity> GetDevicesHaveCert(string certId, Query query)
        {
            return db.GetDeviceHasCert(certId, query);
        }

        /// <summary>The certificates; removable: only those some device holds (the ones a remove task can take off).</summary>
        public IEnumerable<Certificate> GetCerts(bool removable, Query query)
        {
            return (removable ? db.GetCertsWithDevices() : db.GetCerts()).ExecuteQuery(query).AsEnumerable().Select(e => ModelConverter.EntityToCert(e)).ToList();
        }

        /// <summary>The key pairs; removable: only those some device holds.</summary>
        public IEnumerable<Pkcs12Key> GetKeys(bool removable, Query query)
        {
            return (removable ? db.GetKeysWithDevices() : db.GetKeys()).ExecuteQuery(query).AsEnumerable().Select(e => ModelConverter.EntityToKey(e)).ToList();
        }

        public IEnumerable<Pkcs12Key> GetKeysInDevice(Guid deviceId, Query query)
        {
            return db.GetKeysInDevice(deviceId, query).Select(e => ModelConverter.EntityToKey(e)).ToList();
        }

        /// <summary>The managed devices holding the certificate or key, with their agents' names.</summary>
        public IEnumerable<DeviceBaseWithAgentName> GetDevicesWithAgentNameHaveCert(string certId, Query query)
        {
            return GetDevicesWithAgentName(db.GetDeviceHasCert(certId, null).Select(d => d.DeviceId), query);
        }

        /// <summary>The managed devices (of the device group unless groupId is empty) holding any certificate or key, with their alerts.</summary>
        public IEnumerable<DeviceBaseWithAgentName> GetDevicesWithAgentNameHaveCerts(Guid groupId, Query query, string lang)
        {
            var ids = db.GetDeviceHasCerts(null).Select(d => d.DeviceId).ToList();
            if (groupId != Guid.Empty)
            {
                using (var np = new Selnevel.BRIDEMEX.MC.Node.NodeProvider())
                {
                    var inGroup = new HashSet<Guid>(np.GetDeviceEntities(groupId).Select(d => d.DeviceId));
                    ids = ids.Where(inGroup.Contains).ToList();
                }
            }
            return GetDevicesWithAgentName(ids, query).Select(d => SetAlerts(d, lang)).ToList();
        }

        /// <summary>Sets the device's alerts from its alert codes in the language, as the device tables do; returns the device.</summary>
        public static DeviceBaseWithAgentName SetAlerts(DeviceBaseWithAgentName device, string lang)
        {
            device.Alerts = Selnevel.BRIDEMEX.MC.ManagerCore.Device.AlertCodeFilterFactory.AlertCodesToAlerts(device.DeviceType, device.AlertCodes, lang);
            return device;
        }

        private static IEnumerable<DeviceBaseWithAgentName> GetDevicesWithAgentName(IEnumerable<Guid> deviceIds, Query query)
        {
            var ids = deviceIds.Select(id => id.ToString()).ToArray();
            if (!ids.Any())
            {
                return Array.Empty<DeviceBaseWithAgentName>();
            }
            // NodeProvider takes the DeviceId filter off the query again before running it.
            if (query?.Filters == null)
            {
                query = new Query(new List<Filter>(), query?.Sort, query?.Skip, query?.Take);
            }
            query.Filters.Add(new Filter { Name = "DeviceId", Operation = Filter.Op.In, Values = ids });
            using (var np = new Selnevel.BRIDEMEX.MC.Node.NodeProvider())
            {
                return np.GetDevicesWithAgentName(query).ToList();
            }
        }

        public Links GetKeyLinks(string keyId)
        {
            return db.GetKeyLinks(keyId);
        }

        public Tuple<int, int> GetKeyLinksCount(string keyId)
        {
            return db.GetKeyLinksCount(keyId);
        }

        /// <summary>The CA certificates read from a device: each is stored once and the device's certificate links become exactly these.</summary>
        public void AddCertsInDevice(Guid deviceId, IEnumerable<X509Certificate2> certs)
        {
            var models = certs.Select(c => new Certificate(c)).ToList();
            models.ForEach(m => db.AddCert(ModelConverter.ModelToEntity(m)));
            db.UpdateCertsNDevice(deviceId, new HashSet<string>(models.Select(m => m.CertId)), true);
        }

        /// <summary>The key pairs read from a device: each is stored once and the device's key links become exactly these.</summary>
        public void AddKeysInDevice(Guid deviceId, IEnumerable<Pkcs12Key> keys)
        {
            var models = keys.ToList();
            models.ForEach(m => db.AddCert(ModelConverter.ModelToEntity(m)));
            db.UpdateCertsNDevice(deviceId, new HashSet<string>(models.Select(m => m.CertId)), false);
        }

        public IEnumerable<Certificate> GetCertsInDevice(Guid deviceId, Query query)
        {
            return db.GetCertsInDevice(deviceId, query).Select(e => ModelConverter.EntityToCert(e)).ToList();
        }

        public void AddKeyLinks(string keyId, Links links)
        {
            db.AddKeyLinks(keyId, links);
        }

        public void RemoveKeyLinks(string keyId, Links links)
        {
            db.RemoveKeyLinks(keyId, links);
        }
        #endregion

        /// <summary>The ids among deviceIds of devices in the managed state.</summary>
        public IEnumerable<Guid> FilterManaged(IEnumerable<Guid> deviceIds)
        {
            var ids = deviceIds.ToList();
            return db.GetDevices().Where(d => d.State == (int)Selnevel.BRIDEMEX.MC.Node.Model.DeviceBase.DeviceState.Managed && ids.Contains(d.DeviceId)).Select(d => d.DeviceId).ToList();
        }
        /// <summary>The ids among deviceIds whose DCM ability (resource DcmAbility) names one of the platforms (Str0).</summary>
        public IEnumerable<Guid> FilterDcmByPlatforms(IEnumerable<Guid> deviceIds, IEnumerable<string> platforms)
        {
            var ids = deviceIds.ToList();
            var names = platforms.ToList();
            return db.GetDeviceResources().Where(r => r.ResType == nameof(DcmAbility) && ids.Contains(r.DeviceId) && names.Contains(r.Str0)).Select(r => r.DeviceId).ToList();
        }

        /// <summary>The ids among deviceIds whose DCM ability has one of the specification ids (Str2).</summary>
        public IEnumerable<Guid> FilterDcmBySpecificationIds(IEnumerable<Guid> deviceIds, IEnumerable<string> specIds)
        {
            var ids = deviceIds.ToList();
            var names = specIds.ToList();
            return db.GetDeviceResources().Where(r => r.ResType == nameof(DcmAbility) && ids.Contains(r.DeviceId) && names.Contains(r.Str2)).Select(r => r.DeviceId).ToList();
        }

        #region Tables and dashboard panels
        /// <summary>The DCM data without their passwords, each with its stored file.</summary>
        public IEnumerable<DcmDataWithoutPwd> GetDcmDataWithoutPwd(Query query)
        {
            var storage = new Selnevel.BRIDEMEX.MC.Node.Storage.StorageManager();
            return db.GetDcmData().ExecuteQuery(query).AsEnumerable().Select(e => ModelConverter.EntityToModelNoPwd(e))
                .Select(d => { d.StorageFile = storage.Get(d.LogicalPath); return d; }).ToList();
        }

        /// <summary>The DSC data without their passwords, each with its stored file.</summary>
        public IEnumerable<DscDataWithoutPwd> GetDscDataWithoutPwd(Query query)
        {
            var storage = new Selnevel.BRIDEMEX.MC.Node.Storage.StorageManager();
            return db.GetDscData().ExecuteQuery(query).AsEnumerable().Select(e => ModelConverter.EntityToModelNoPwd(e))
                .Select(d => { d.StorageFile = storage.Get(d.LogicalPath); return d; }).ToList();
        }

        /// <summary>Each device's latest DSC monitor log (by LastModified) with its device, of the device group unless groupId is empty.</summary>
        public IEnumerable<DscMonitorLogDigestWithDevice> GetDscMonitorLogsWithDevice(Guid groupId, Query query)
        {
            var all = db.GetDscMonitorLogs();
            var logs = db.GetDscMonitorLogsWithDeivce().Where(l => !all.Any(o => o.DeviceId == l.DeviceId && o.LastModified > l.LastModified));
            if (groupId != Guid.Empty)
            {
                var ids = DeviceIdsInGroup(groupId);
                logs = logs.Where(l => ids.Contains(l.DeviceId));
            }
            return logs.ExecuteQuery(query).AsEnumerable().Select(e => ModelConverter.EntityToDigestWithDevice(e)).ToList();
        }

        /// <summary>The devices (in the regions of regionQuery, of the device group unless groupId is empty) with their latest security-policy log and its audit status.</summary>
        public IEnumerable<DeviceWithSecurityPolicyStatus> GetDeviceWithSecuritPolicyLogs(Guid groupId, Query query, Query regionQuery)
        {
            var devices = db.GetDevices().ExecuteQuery(regionQuery);
            if (groupId != Guid.Empty)
            {
                var ids = DeviceIdsInGroup(groupId);
                devices = devices.Where(d => ids.Contains(d.DeviceId));
            }
            return db.GetDevicesSpLogsAuditLogsJoinedEntity(devices).ExecuteQuery(query).AsEnumerable()
                .Select(e => new DeviceWithSecurityPolicyStatus(e.SpLog, e.Device) { SecurityPolicyStatus = DeviceWithSecurityPolicyStatus.ToResourceKey(e.Status) }).ToList();
        }

        private static List<Guid> DeviceIdsInGroup(Guid groupId)
        {
            using (var np = new Selnevel.BRIDEMEX.MC.Node.NodeProvider())
            {
                return np.GetDeviceEntities(groupId).Select(d => d.DeviceId).ToList();
            }
        }
        #endregion
    }
}
