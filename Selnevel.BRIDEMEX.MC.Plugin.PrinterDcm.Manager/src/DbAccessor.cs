/*
 * Data access over an Entity Framework 6 context (PrinterDcmDbContext) for security-policy logs
 * and their audits, DCM and DSC configuration data with device and group links, DSC monitor logs
 * and items, certificates and keys with their device links, and the shared device tables. Getters
 * mostly return IQueryable, so SQL runs only when the caller enumerates. Writes either call
 * SaveChanges directly or go through the inherited AddEntity, AddOrUpdateEntity and UpdateEntity
 * helpers, which receive a callback that re-reads the entity by its key. Certificates and keys
 * share one table and are told apart by IsP12: false for certificates, true for keys. Paired
 * public methods pass a bool that private helpers turn into an IsP12 != isCert filter. Link tables
 * are edited by id lists: Get*Links reads them, Remove*Links deletes only the listed pairs, and
 * Add*Links inserts pairs.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DscMonitor;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DBModel;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager
{
    /// <summary>
    /// Every query and write goes through the inherited db context. Link edits and deletes call
    /// SaveChanges themselves, so their changes are committed before the method returns and cannot
    /// be folded into a caller's later save.
    /// </summary>
    class DbAccessor : DbDisposable<PrinterDcmDbContext>
    {
        /// <summary>
        /// Shared by all instances and written to only by the delete and purge methods for masters,
        /// DCM data, DSC data, policy logs and monitor logs.
        /// </summary>
        static NLog.Logger s_logger = LogManager.GetCurrentClassLogger();
        #region [CRUD for SecurityPolicyMasterEntity]
        /// <summary>
        /// Returns the DbSet itself, so callers' filters and sorting are translated into SQL and
        /// nothing runs until they enumerate.
        /// </summary>
        public IQueryable<SecurityPolicyMasterEntity> GetSecurityPolicyMasters()
        {
            return this.db.DCM_SecurityPolicyMasters;
        }

        public SecurityPolicyMasterEntity GetSecurityPolicyMaster(Guid masterId)
        {
            // Find checks entities already tracked by this context before querying by primary key,
            // and returns null when no row has that key.
            return this.db.DCM_SecurityPolicyMasters.Find(masterId);
        }

        public SecurityPolicyMasterEntity AddOrUpdateSecurityMaster(SecurityPolicyMasterEntity entity)
        {
            // The lambda re-reads the stored master by MasterId for the inherited helper; this is
            // the only AddOrUpdateEntity call here that passes a third argument, true.
            return this.AddOrUpdateEntity<SecurityPolicyMasterEntity>(entity, () =>
            {
                return this.GetSecurityPolicyMaster(entity.MasterId);
            }, true);
        }

        public SecurityPolicyMasterEntity DeleteSecurityPolicyMaster(Guid masterId)
        {
            // An unknown id returns null without writing. Otherwise the removed entity is
            // returned, and its Name and MasterId stay readable for the log message after the
            // save.
            var entity = this.GetSecurityPolicyMaster(masterId);
            if (entity != null)
            {
                this.db.DCM_SecurityPolicyMasters.Remove(entity);
                this.db.SaveChanges();
                s_logger.Info("delete secutiry policy master {0}({1})", entity.Name, entity.MasterId);
            }

            return entity;
        }
        #endregion [/CRUD for SecurityPolicyMasterEntity]

        #region [CRUD for SecurityPolicyLogEntity]
        public IQueryable<SecurityPolicyLogEntity> GetSecurityPolicyLogs()
        {
            return this.db.DCM_SecurityPolicyLogs;
        }

        public IQueryable<SpLogJoinAuditLogJoinedEntity> GetSpLogsAuditLogsJoinedEntity(Guid deviceId)
        {
            // Left outer join: GroupJoin pairs each of the device's logs with its audit rows, and
            // SelectMany over DefaultIfEmpty keeps logs that have none, with Status 0. A log with
            // audits of status 2 and 3 yields two results; a log with no audit yields one result
            // with status 0.
            return this.db.DCM_SecurityPolicyLogs.Where(log => log.DeviceId == deviceId).GroupJoin(this.db.DCM_SecurityPolicyAuditLogs, log => log.LogId, splog => splog.LogId, (log, grp) => new { log, grp })
                .SelectMany(h => h.grp.DefaultIfEmpty(), (h, s) => new SpLogJoinAuditLogJoinedEntity { SpLog = h.log, Status = (s != null ? s.Status : 0) });
        }

        public IEnumerable<SecurityPolicyLogEntity> GetSecurityPolicyLogs(Guid deviceId)
        {
            // Declared as IEnumerable but still a deferred query. It runs again on each
            // enumeration and returns the newest LoggedFrom first.
            return this.db.DCM_SecurityPolicyLogs.Where(l => l.DeviceId == deviceId).OrderByDescending(l => l.LoggedFrom);
        }

        public SecurityPolicyLogEntity GetSecurityPolicyLog(Guid logId)
        {
            return this.db.DCM_SecurityPolicyLogs.Find(logId);
        }

        public SecurityPolicyLogEntity GetLastSecurityPolicyLog(Guid deviceId)
        {
            // Same filter and ordering as the method above, so the result is the first element of
            // that sequence, or null when the device has no logs.
            return this.db.DCM_SecurityPolicyLogs.Where(l => l.DeviceId == deviceId).OrderByDescending(l => l.LoggedFrom).FirstOrDefault();
        }

        public SecurityPolicyLogEntity AddOrUpdateSecurityPolicyLog(SecurityPolicyLogEntity log)
        {
            return this.AddOrUpdateEntity<SecurityPolicyLogEntity>(log, () =>
            {
                return this.GetSecurityPolicyLog(log.LogId);
            });
        }

        /// <summary>
        /// purge security policy logs until the date
        /// </summary>
        /// <param name="until">the date to purge</param>
        public void PurgeSecurityPolicyLogs(DateTime until)
        {
            // The comparison on LoggedUntil is strict. With until at 10:00, a log ending at 09:59
            // is deleted and one ending exactly at 10:00 stays.
            var logs = this.db.DCM_SecurityPolicyLogs.Where(l => l.LoggedUntil < until);
            if (logs != null)
            {
                // RemoveRange enumerates the query, loading every matching log into the context
                // before SaveChanges issues the deletes. The info message is written even when
                // nothing matched.
                this.db.DCM_SecurityPolicyLogs.RemoveRange(logs);
                this.db.SaveChanges();
                s_logger.Info("delete security policy logs until {0}", until);
            }
        }
        #endregion [/CRUD for SecurityPolicyLogEntity]

        #region [CRUD for SecurityPolicyAuditLogEntity]
        public IQueryable<SecurityPolicyAuditLogEntity> GetSecurityPolicyAuditLogs()
        {
            return this.db.DCM_SecurityPolicyAuditLogs;
        }

        public SecurityPolicyAuditLogEntity GetSecurityPolicyAuditLog(Guid auditId)
        {
            return this.db.DCM_SecurityPolicyAuditLogs.Find(auditId);
        }

        public SecurityPolicyAuditLogEntity GetAuditLogByLogId(Guid logId)
        {
            var queryable = this.db.DCM_SecurityPolicyAuditLogs.Where(l => l.LogId == logId);
            if (queryable == null)
            {
                return null;
            }
            // No ordering is applied, so when several audits share the LogId this query does not
            // fix which one is returned; the result is null when there are none.
            return queryable.FirstOrDefault();
        }

        public SecurityPolicyAuditLogEntity AddSecurityPolicyAuditLog(SecurityPolicyAuditLogEntity audit)
        {
            // Audit logs go through AddEntity only; this accessor has no update path for them.
            return this.AddEntity<SecurityPolicyAuditLogEntity>(audit, () =>
            {
                return this.GetSecurityPolicyAuditLog(audit.AuditLogId);
            });
        }
        #endregion [/CRUD for SecurityPolicyAuditLogEntity]

        #region [CRUD for DcmDataEntity]
        public IQueryable<DcmDataEntity> GetDcmData()
        {
            return this.db.DCM_DcmData;
        }

        public DcmDataEntity GetDcmData(Guid DcmId)
        {
            return this.db.DCM_DcmData.Find(DcmId);
        }

        public DcmDataEntity AddOrUpdateDcmData(DcmDataEntity entity)
        {
            return this.AddOrUpdateEntity<DcmDataEntity>(entity, () =>
            {
                return this.GetDcmData(entity.DcmId);
            });
        }

        public DcmDataEntity DeleteDcmData(Guid DcmId)
        {
            var entity = this.GetDcmData(DcmId);
            if (entity != null)
            {
                // Remove returns the entity it was given, so the reassignment keeps the same
                // object for the log message.
                entity = this.db.DCM_DcmData.Remove(entity);
                this.db.SaveChanges();
                s_logger.Info("delete device configration data {0}({1})", entity.Name, entity.DcmId);
            }

            return entity;
        }
        #endregion [/CRUD for DcmDataEntity]

        #region [CRUD for DscDataEntity]
        public IQueryable<DscDataEntity> GetDscData()
        {
            // get the DscDataEntity (db entity) from Dsc table
            return this.db.DCM_DscData;
        }

        public DscDataEntity GetDscData(Guid DcmId)
        {
            // getting the db entity using the DcmId
            return this.db.DCM_DscData.Find(DcmId);
        }

        public DscDataEntity AddOrUpdateDscData(DscDataEntity entity)
        {
            // add or update DscDataEntity data db entity
            return this.AddOrUpdateEntity<DscDataEntity>(entity, () =>
            {
                // DSC rows are keyed by DcmId, the same key name the DSC link tables below use.
                return this.GetDscData(entity.DcmId);
            });
        }

        public DscDataEntity DeleteDscData(Guid DcmId)
        {
            var entity = this.GetDscData(DcmId);
            if (entity != null)
            {
                entity = this.db.DCM_DscData.Remove(entity);
                this.db.SaveChanges();
                s_logger.Info("delete dsc data {0}({1})", entity.Name, entity.DcmId);
            }

            return entity;
        }

        public Links GetDscLinks(Guid dcmId)
        {
            // Getting the device & group ids associated with the dcmid in DCM_DscDataNDevices & DCM_DscDataNGroups table
            Links links = new Links();
            // Each ToArray runs its own query immediately, so the returned Links holds plain
            // arrays rather than live queries.
            links.DeviceIds = this.db.DCM_DscDataNDevices.Where(d => d.DcmId == dcmId).Select(d => d.DeviceId).ToArray();
            links.GroupIds = this.db.DCM_DscDataNGroups.Where(d => d.DcmId == dcmId).Select(d => d.GroupId).ToArray();
            return links; // return the links which has device & group ids
        }

        /// <summary>
        /// Remove DSC data from the Relational tables
        /// </summary>
        /// <param name="dcmId">Dsc Id</param>
        /// <param name="links">contains device & groupid</param>
        public void RemoveDscLinks(Guid dcmId, Links links)
        {
            // Deleting the DcmId from Device table and group table using the incoming DcmId value
            var devRemovals = this.db.DCM_DscDataNDevices.Where(d => d.DcmId == dcmId && links.DeviceIds.Contains(d.DeviceId));
            // Contains on the id array becomes an IN list in SQL. Only pairs with this dcmId and a
            // listed id are removed, so unknown ids are ignored and an empty array removes
            // nothing. Removals from both tables commit in the single SaveChanges below.
            this.db.DCM_DscDataNDevices.RemoveRange(devRemovals);
            var grpRemovals = this.db.DCM_DscDataNGroups.Where(g => g.DcmId == dcmId && links.GroupIds.Contains(g.GroupId));
            this.db.DCM_DscDataNGroups.RemoveRange(grpRemovals);
            this.db.SaveChanges();
        }

        /// <summary>
        /// Add dcmId to Device & Group table in DB
        /// </summary>
        /// <param name="dcmId">Dcm Ids</param>
        /// <param name="links"> contains device And Group ID</param>
        public void AddDscLinks(Guid dcmId, Links links)
        {
            // Existing pairs are not checked here, and device and group rows are inserted in one
            // SaveChanges. For example, DeviceIds {D1, D2} and GroupIds {G1} add three rows for
            // dcmId.
            this.db.DCM_DscDataNDevices.AddRange(links.DeviceIds.Select(devId => new DscDataNDeviceEntity { DcmId = dcmId, DeviceId = devId }));
            this.db.DCM_DscDataNGroups.AddRange(links.GroupIds.Select(grpId => new DscDataNGroupEntity { DcmId = dcmId, GroupId = grpId }));
            this.db.SaveChanges();
        }
        #endregion [/CRUD for DscDataEntity]

        #region [CRUD for DscMonitorLogEntity]
        public DscMonitorLogEntity AddDscMonitorLog(Guid deviceId, DateTime loggedAt, DscMonitorLogStatus status, Guid dcmId, string filename, string deviceSpecId, IEnumerable<DscMonitorDiff> diffs)
        {
            // LastModified starts equal to loggedAt, so GetLastDscMonitorLog and the purge use the
            // log's own time until UpdateDscMonitorLogLastModified moves it. A null diffs is
            // serialized by Json.NET as the text null and gives NumOfDiffs 0. Otherwise Count()
            // enumerates diffs a second time; three diffs give a three-element JSON array and
            // NumOfDiffs 3.
            var entity = new DscMonitorLogEntity
            {
                DeviceId = deviceId,
                LoggedAt = loggedAt,
                LastModified = loggedAt,
                Status = (int)status,
                DcmId = dcmId,
                Filename = filename,
                DeviceSpecId = deviceSpecId,
                Diffs = JsonConvert.SerializeObject(diffs),
                NumOfDiffs = (diffs is null) ? 0 : diffs.Count(),
            };
            // The callback looks the new log up by entity.LogId. SaveChanges then runs after the
            // inherited AddEntity call.
            var returnEntity = this.AddEntity<DscMonitorLogEntity>(entity, () => { return this.GetDscMonitorLog(entity.LogId); });
            this.db.SaveChanges();

            return returnEntity;
        }

        /// <summary>
        /// Update the LastModified date of the log.
        /// </summary>
        /// <param name="logId">LogId</param>
        /// <param name="at">New last modified time</param>
        public DscMonitorLogEntity UpdateDscMonitorLogLastModified(Guid logId, DateTime at)
        {
            // An unknown logId returns null and nothing is written.
            var log = this.GetDscMonitorLog(logId);
            if (log != null)
            {
                // Moving LastModified forward can make this log the one GetLastDscMonitorLog picks
                // for its device and DCM pair. It also keeps the log out of PurgeDscMonitoryLogs
                // for any cutoff at or before the new time.
                log.LastModified = at;
                this.UpdateEntity<DscMonitorLogEntity>(log);
            }

            return log;
        }

        public IQueryable<DscMonitorLogEntity> GetDscMonitorLogs()
        {
            return this.db.DCM_DscMonitorLogs;
        }

        public IQueryable<DscMonitorLogEntity> GetDscMonitorLogs(Guid deviceId)
        {
            return this.db.DCM_DscMonitorLogs.Where(l => l.DeviceId == deviceId);
        }

        // for api model dsc-monitor
        public IQueryable<DscMonitorLogEntity> GetDscMonitorLogsWithDeivce()
        {
            // Include eager-loads the Device navigation in the same SQL statement, so each result
            // arrives with its Device populated.
            return this.db.DCM_DscMonitorLogs.Include(l => l.Device);
        }

        public DscMonitorLogEntity GetDscMonitorLog(Guid logId)
        {
            return this.db.DCM_DscMonitorLogs.Find(logId);
        }

        public DscMonitorLogEntity GetLastDscMonitorLog(Guid deviceId, Guid dcmId)
        {
            // The latest log is chosen by LastModified, not LoggedAt. Log A, logged at 09:00 and
            // moved to 12:00, beats log B, logged at 11:00 and never moved.
            return this.db.DCM_DscMonitorLogs.Where(l => l.DeviceId == deviceId && l.DcmId == dcmId).OrderByDescending(l => l.LastModified).FirstOrDefault();
        }

        /// <summary>
        /// purge dsc monitor logs last modified before the date
        /// </summary>
        /// <param name="before">the date to purge</param>
        public void PurgeDscMonitoryLogs(DateTime before)
        {
            // Uses the same strict "<" comparison and the same load-then-delete pattern as the
            // security policy log purge, but on LastModified.
            var logs = this.db.DCM_DscMonitorLogs.Where(l => l.LastModified < before);
            if (logs != null)
            {
                this.db.DCM_DscMonitorLogs.RemoveRange(logs);
                this.db.SaveChanges();
                s_logger.Info("delete dsc monitor logs before {0}", before);
            }
        }
        #endregion [/CRUD for DscMonitorLogEntity]

        #region [CRUD for CertificateEntity]
        public IQueryable<CertificateEntity> GetCerts()
        {
            // IsP12 false marks certificates and true marks keys; both live in this table.
            return this.db.DCM_Certificates.Where(c => c.IsP12 == false);
        }

        public IQueryable<CertificateEntity> GetKeys()
        {
            return this.db.DCM_Certificates.Where(c => c.IsP12 == true);
        }

        public IQueryable<CertificateEntity> GetCertsWithDevices()
        {
            // The distinct-id query never runs on its own: EF folds it into the outer query as a
            // subquery. The single statement returns certificates linked to at least one device,
            // whatever that device's state.
            var ids = db.DCM_CertsNDevices.Select(r => r.CertId).Distinct();
            return this.db.DCM_Certificates.Where(c => c.IsP12 == false && ids.Contains(c.CertId));
        }

        public IQueryable<CertificateEntity> GetKeysWithDevices()
        {
            var ids = db.DCM_CertsNDevices.Select(r => r.CertId).Distinct();
            return this.db.DCM_Certificates.Where(c => c.IsP12 == true && ids.Contains(c.CertId));
        }

        /// <summary>
        /// Get the certificate or key by its Id
        /// </summary>
        /// <param name="id">Cert or Key Id</param>
        /// <returns>Certificate Entity</returns>
        public CertificateEntity GetCert(string id)
        {
            // The key here is a string, unlike the Guid keys of the other tables; the result is
            // null when no row matches.
            return this.db.DCM_Certificates.Find(id);
        }

        /// <summary>
        /// Add a certificate or key
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public CertificateEntity AddCert(CertificateEntity entity)
        {
            return this.AddEntity<CertificateEntity>(entity, () =>
            {
                return this.GetCert(entity.CertId);
            });
        }

        public void UpdateVerifyResult(Certificate cert)
        {
            // A null cert or an unknown CertId leaves the database untouched. Valid is an enum and
            // is stored as its int value.
            if (cert != null)
            {
                var entity = this.GetCert(cert.CertId);
                if (entity != null)
                {
                    entity.Valid = (int)cert.Valid;
                    entity.VerifiedAt = cert.VerifiedAt;
                    entity.InvalidReason = cert.InvalidReason;
                    this.UpdateEntity(entity);
                }
            }
        }

        public CertificateEntity DeleteCert(string id)
        {
            var entity = this.GetCert(id);
            if (entity != null)
            {
                // Only the certificate row is removed. Its rows in DCM_CertsNDevices,
                // DCM_KeysNDevices and DCM_KeysNGroups are not touched by this method.
                entity = this.db.DCM_Certificates.Remove(entity);
                this.db.SaveChanges();
            }
            return entity;
        }
        #endregion [/CRUD for CertificateEntity]

        #region [Certificates/Keys & Device many-to-many association]
        /// <summary>
        /// Assign Certificate or Keys to Devices
        /// </summary>
        /// <param name="deviceId">Device Id</param>
        /// <param name="certIds">List of Cert or Key Ids</param>
        /// <param name="isCert">Keys(false) or Cert(true)</param>
        public void UpdateCertsNDevice(Guid deviceId, HashSet<string> certIds, bool isCert)
        {
            // Get the existing devices and certificate relations for the deviceId.
            var relations = new HashSet<string>(this.db.DCM_CertsNDevices.Where(r => r.DeviceId == deviceId).Join(
                this.db.DCM_Certificates.Where(c => c.IsP12 != isCert), relation => relation.CertId, cert => cert.CertId, (relation, cert) => relation.CertId
                ).ToList());

            // Getting the difference between the incoming certificate with the existing cert ids
            var added = new HashSet<string>(certIds);
            // The join above keeps only links whose certificate is of the requested kind (IsP12 !=
            // isCert), so updating certificates leaves the device's key links alone, and vice
            // versa. The two ExceptWith calls turn the sets into a diff: existing {A, B} and
            // incoming {B, C} give added {C} and removed {A}, and B is untouched. certIds must not
            // be null, because both the HashSet constructor and ExceptWith throw on null.
            added.ExceptWith(relations);
            relations.ExceptWith(certIds);

            // Remove the existing relations if present between selected certificate and device
            if (relations.Any())
            {
                // Find receives CertId then DeviceId, which has to match the key order of
                // CertNDeviceEntity. Every id here came from an existing link of this device.
                var remove = relations.Select(certId => this.db.DCM_CertsNDevices.Find(certId, deviceId));
                this.db.DCM_CertsNDevices.RemoveRange(remove);
                // Removals and additions are saved by separate SaveChanges calls, so if the insert
                // fails, the removals stay committed.
                this.db.SaveChanges();
            }

            // Create the relationship between the new Certs and devices in the table DCM_CertsNDevices
            if (added.Any())
            {
                // Incoming ids are not checked against DCM_Certificates here; each one becomes a
                // new link row.
                var add = added.Select(certId => new CertNDeviceEntity { DeviceId = deviceId, CertId = certId });
                this.db.DCM_CertsNDevices.AddRange(add);
                this.db.SaveChanges();
            }
        }

        public IEnumerable<CertificateEntity> GetCertsInDevice(Guid deviceId, Query query)
        {
            return this.GetCertsOrKeysInDevice(deviceId, query, true);
        }

        public IEnumerable<CertificateEntity> GetKeysInDevice(Guid deviceId, Query query)
        {
            return this.GetCertsOrKeysInDevice(deviceId, query, false);
        }

        private IEnumerable<CertificateEntity> GetCertsOrKeysInDevice(Guid deviceId, Query query, bool isCert)
        {
            var certIds = this.db.DCM_CertsNDevices.Where(r => r.DeviceId == deviceId).Select(r => r.CertId);
            // certIds stays a subquery. The kind filter, the caller's Query applied through
            // ExecuteQuery, and ToList all run together, and the result is a materialized list.
            return this.db.DCM_Certificates.Where(c => c.IsP12 != isCert && certIds.Contains(c.CertId)).ExecuteQuery<CertificateEntity>(query).ToList();
        }

        /// <summary>
        /// Get devices with Cert Id
        /// </summary>
        /// <param name="certId">certId</param>
        /// <param name="query">query</param>
        /// <returns>device list</returns>
        public IEnumerable<DeviceBaseEntity> GetDeviceHasCert(string certId, Query query)
        {
            // getting the devices from Certs n Devices Table
            var deviceIds = this.db.DCM_CertsNDevices.Where(r => r.CertId == certId).Select(r => r.DeviceId);
            // Only devices in the Managed state are returned. There is no IsP12 filter, so this
            // works the same for a certificate id or a key id.
            return this.db.SYS_Devices.Where(d => d.State == (int)Selnevel.BRIDEMEX.MC.Node.Model.DeviceBase.DeviceState.Managed && deviceIds.Contains(d.DeviceId)).ExecuteQuery<DeviceBaseEntity>(query).ToList();
        }

        public IEnumerable<DeviceBaseEntity> GetDeviceHasCerts(Query query)
        {
            // Returns devices linked to any certificate or key, each at most once, again limited
            // to managed ones.
            var deviceIds = this.db.DCM_CertsNDevices.Select(r => r.DeviceId).Distinct();
            return this.db.SYS_Devices.Where(d => d.State == (int)Selnevel.BRIDEMEX.MC.Node.Model.DeviceBase.DeviceState.Managed && deviceIds.Contains(d.DeviceId)).ExecuteQuery<DeviceBaseEntity>(query).ToList();
        }

        public IDictionary<string, int> GetNumOfDevicesForCerts()
        {
            return this.GetNumOfDevicesForCertsOrKeys(true);
        }

        public IDictionary<string, int> GetNumOfDevicesForKeys()
        {
            return this.GetNumOfDevicesForCertsOrKeys(false);
        }

        private IDictionary<string, int> GetNumOfDevicesForCertsOrKeys(bool isCert)
        {
            // Only links to managed devices are counted. Cert A linked to managed D1 and D2 and
            // unmanaged D3 maps to 2. A certificate with no managed links gets no entry, so
            // callers see a missing key rather than 0.
            var relations = this.db.DCM_CertsNDevices.Where(r => r.Device.State == (int)Selnevel.BRIDEMEX.MC.Node.Model.DeviceBase.DeviceState.Managed);
            var certs = this.db.DCM_Certificates.Where(c => c.IsP12 != isCert);

            // did is projected but unused; each group's size is its count of link rows for that
            // certificate.
            return relations.Join(certs, relation => relation.CertId, cert => cert.CertId, (relation, cert) => new { cid = relation.CertId, did = relation.DeviceId }).GroupBy(x => x.cid).ToDictionary(g => g.Key, g => g.Count());
        }
        #endregion [/Certificates/Keys & Device many-to-many association]

        #region [Keys & Groups Relationship]
        public bool DevicesHasCertExist(string certId)
        {
            // Checks DCM_CertsNDevices, not the key link tables below, and matches certificates
            // and keys alike.
            return this.db.DCM_CertsNDevices.Any(r => r.CertId == certId);
        }

        /// <summary>
        /// Get device and group links using its cert Id
        /// </summary>
        /// <param name="certId">Certificate Id</param>
        /// <returns>Devices and group</returns>
        public Links GetKeyLinks(string certId)
        {
            Links links = new Links();
            // Keys have their own device and group link tables, separate from DCM_CertsNDevices.
            // As in GetDscLinks, each ToArray runs at once.
            links.DeviceIds = this.db.DCM_KeysNDevices.Where(d => d.CertId == certId).Select(d => d.DeviceId).ToArray();
            links.GroupIds = this.db.DCM_KeysNGroups.Where(d => d.CertId == certId).Select(d => d.GroupId).ToArray();

            return links;
        }

        public Tuple<int, int> GetKeyLinksCount(string certId)
        {
            // Item1 counts all group links, and Item2 counts device links to managed devices only.
            // A key in 2 groups and on 3 devices, one of them unmanaged, gives (2, 2).
            return new Tuple<int, int>(
                this.db.DCM_KeysNGroups.Count(g => g.CertId == certId), this.db.DCM_KeysNDevices.Count(d => d.CertId == certId && d.Device.State == (int)Selnevel.BRIDEMEX.MC.Node.Model.DeviceBase.DeviceState.Managed));
        }

        /// <summary>
        /// Remove the device and group links associated with the key
        /// </summary>
        /// <param name="certId">Cert Id</param>
        /// <param name="links">Device And Group Links</param>
        public void RemoveKeyLinks(string certId, Links links)
        {
            // Only pairs with this certId and a listed device or group id are removed, as in
            // RemoveDscLinks. Both removals commit in the one SaveChanges below.
            var devRemovals = this.db.DCM_KeysNDevices.Where(d => d.CertId == certId && links.DeviceIds.Contains(d.DeviceId));
            this.db.DCM_KeysNDevices.RemoveRange(devRemovals);

            var grpRemovals = this.db.DCM_KeysNGroups.Where(g => g.CertId == certId && links.GroupIds.Contains(g.GroupId));
            this.db.DCM_KeysNGroups.RemoveRange(grpRemovals);

            this.db.SaveChanges();
        }

        /// <summary>
        /// Add the device And Group links with the cert Id
        /// </summary>
        /// <param name="certId">Cert Id</param>
        /// <param name="links">Device And Group Links</param>
        public void AddKeyLinks(string certId, Links links)
        {
            // Inserts every listed pair without checking for existing rows, in one SaveChanges.
            this.db.DCM_KeysNDevices.AddRange(links.DeviceIds.Select(devId => new KeyNDeviceEntity { CertId = certId, DeviceId = devId }));
            this.db.DCM_KeysNGroups.AddRange(links.GroupIds.Select(grpId => new KeyNGroupEntity { CertId = certId, GroupId = grpId }));
            this.db.SaveChanges();
        }

        public bool IsPkcs12(string certId)
        {
            var certEntity = this.db.DCM_Certificates.Find(certId);
            // An unknown id reads as false, the same as a certificate, so the result alone does
            // not show whether the row exists.
            return certEntity is null ? false : certEntity.IsP12;
        }
        #endregion [/Keys & Groups Relationship]

        #region [CRUD for DscMonitorItemsEntity]
        public IQueryable<DscMonitorItemsEntity> GetDscMonitorItems()
        {
            return this.db.DCM_DscMonitorItems;
        }

        public DscMonitorItemsEntity GetDscMonitorItems(Guid ItemsId)
        {
            return this.db.DCM_DscMonitorItems.Find(ItemsId);
        }

        public DscMonitorItemsEntity AddOrUpdateDscMonitorItems(DscMonitorItemsEntity entity)
        {
            return this.AddOrUpdateEntity<DscMonitorItemsEntity>(entity, () =>
            {
                // The lookup uses MonitorItemsId, the key that Find matches against the ItemsId
                // passed to GetDscMonitorItems.
                return this.GetDscMonitorItems(entity.MonitorItemsId);
            });
        }

        /// <summary>
        /// Delete the Dsc Monitor items
        /// </summary>
        /// <param name="ItemsId">The items to be removed</param>
        /// <returns>the removed items entity</returns>
        public DscMonitorItemsEntity DeleteDscMonitorItems(Guid ItemsId)
        {
            var entity = this.GetDscMonitorItems(ItemsId);
            if (entity != null)
            {
                // Remove then save, with no log message, unlike the DCM and DSC deletes above.
                entity = this.db.DCM_DscMonitorItems.Remove(entity);
                this.db.SaveChanges();
            }

            return entity;
        }
        #endregion [/CRUD for DscMonitorItemsEntity]

        public IQueryable<DeviceBaseEntity> GetDevices()
        {
            // The whole device table is returned, including devices in any state, unlike the
            // managed-only queries above.
            return this.db.SYS_Devices;
        }

        public IQueryable<DeviceResourceEntity> GetDeviceResources()
        {
            return this.db.SYS_DeviceResources;
        }

        /// <summary>
        /// Each of the devices' latest security-policy log (by LoggedUntil) with its device and the status of its audit
        /// (a log never audited: status 0).
        /// </summary>
        public IQueryable<DeviceSpLogAuditLogJoinedEntity> GetDevicesSpLogsAuditLogsJoinedEntity(IQueryable<DeviceBaseEntity> devices)
        {
            var logs = this.db.DCM_SecurityPolicyLogs;
            // The NOT EXISTS check keeps a log only when no log of the same device has a later
            // LoggedUntil, so two logs tied at the latest time both stay and the device appears
            // twice. The inner join drops logs of devices outside the passed set and omits devices
            // without logs. The audit left join can multiply rows again, as in
            // GetSpLogsAuditLogsJoinedEntity.
            return logs.Where(log => !logs.Any(o => o.DeviceId == log.DeviceId && o.LoggedUntil > log.LoggedUntil))
                .Join(devices, log => log.DeviceId, d => d.DeviceId, (log, d) => new { log, d })
                .GroupJoin(this.db.DCM_SecurityPolicyAuditLogs, h => h.log.LogId, a => a.LogId, (h, grp) => new { h.log, h.d, grp })
                .SelectMany(h => h.grp.DefaultIfEmpty(), (h, s) => new DeviceSpLogAuditLogJoinedEntity { SpLog = h.log, Device = h.d, Status = (s != null ? s.Status : 0) });
        }
    }
}
