/*
 * Maps between database entities and the Dcm plugin's models for SecurityPolicy masters, logs and
 * audit logs, Dcm and Dsc data, Dsc monitor logs, certificates, PKCS#12 keys and Dsc monitor item
 * sets. Entity-to-model methods return null for a null entity and fill a fresh model; some have
 * variants that drop the password or the diff list. Model-to-entity methods taking a DbAccessor
 * load the stored entity by key and update it in place. They create a new entity with that key
 * only when none exists, so members not written here keep their stored values. Certificates and
 * keys share CertificateEntity and are told apart by IsP12.
 */
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DscMonitor;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.SecurityPolicy;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DBModel;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager {

    /// <summary>
    /// Stateless static mapper in which overloads are chosen by argument type, so EntityToModel and
    /// ModelToEntity each cover several entity kinds.
    /// </summary>
    internal static class ModelConverter {
        #region Security Policy Master

        /// <summary>
        /// Explicit members are set first and CopyFrom runs afterwards, so any member CopyFrom also
        /// sets ends with its value.
        /// </summary>
        public static SecurityPolicyMaster EntityToModel(SecurityPolicyMasterEntity entity) {
            if (entity == null) { return null; }

            var model = new SecurityPolicyMaster {
                MasterId = entity.MasterId,
                Name = entity.Name,
                LastModified = entity.LastModified,
            };

            model.CopyFrom(entity);

            return model;
        }

        /// <summary>
        /// The entity already stored under MasterId is reused when db returns one; otherwise a new
        /// entity is created before the shared assignments below.
        /// </summary>
        public static SecurityPolicyMasterEntity ModelToEntity(SecurityPolicyMaster model, DbAccessor db) {
            if (model == null) { return null; }

            var entity = db.GetSecurityPolicyMaster(model.MasterId);
            if (entity == null) {
                // Only the key is set here; every other member is filled by the assignments that
                // follow.
                entity = new SecurityPolicyMasterEntity() { MasterId = model.MasterId, };
            }

            entity.Name = model.Name;
            // A model without LastModified is stamped with the current UTC time, so the entity's
            // LastModified is overwritten on every call.
            entity.LastModified = model.LastModified ?? DateTime.UtcNow;

            entity.CopyFrom(model);

            return entity;
        }
        #endregion

        #region Security Policy

        /// <summary>
        /// Same order as the master mapping: explicit fields first, then CopyFrom from the entity.
        /// </summary>
        public static SecurityPolicyLog EntityToModel(SecurityPolicyLogEntity entity) {
            if (entity == null) { return null; }

            var model = new SecurityPolicyLog {
                LogId = entity.LogId,
                DeviceId = entity.DeviceId,
                LoggedFrom = entity.LoggedFrom,
                LoggedUntil = entity.LoggedUntil,
                ChangedCount = entity.ChangedCount,
            };

            model.CopyFrom(entity);

            return model;
        }

        /// <summary>
        /// Looked up by LogId. DeviceId, the logging window and ChangedCount are overwritten even
        /// on an existing entity, so the model must carry their full values.
        /// </summary>
        public static SecurityPolicyLogEntity ModelToEntity(SecurityPolicyLog model, DbAccessor db) {
            if (model == null) { return null; }

            var entity = db.GetSecurityPolicyLog(model.LogId);
            if (entity == null) {
                entity = new SecurityPolicyLogEntity() { LogId = model.LogId, };
            }

            entity.DeviceId = model.DeviceId;
            entity.LoggedFrom = model.LoggedFrom;
            entity.LoggedUntil = model.LoggedUntil;
            entity.ChangedCount = model.ChangedCount;

            entity.CopyFrom(model);

            return entity;
        }
        #endregion

        #region Security Policy Audit Log

        /// <summary>
        /// Status is stored as an int. The enum cast does no validation, so an unknown stored
        /// number comes through as an undefined SecurityPolicyAuditLogStatus value rather than an
        /// error.
        /// </summary>
        public static SecurityPolicyAuditLog EntityToModel(SecurityPolicyAuditLogEntity entity) {
            if (entity == null) { return null; }

            var model = new SecurityPolicyAuditLog {
                AuditLogId = entity.AuditLogId,
                LogId = entity.LogId,
                LoggedAt = entity.LoggedAt,
                ChangedCount = entity.ChangedCount,
                Status = (SecurityPolicyAuditLogStatus)entity.Status,
            };

            model.CopyFrom(entity);

            return model;
        }
        /// <summary>
        /// Same lookup-or-create pattern, keyed by AuditLogId; Status goes back to its underlying
        /// int.
        /// </summary>
        public static SecurityPolicyAuditLogEntity ModelToEntity(SecurityPolicyAuditLog model, DbAccessor db) {
            if (model == null) { return null; }

            var entity = db.GetSecurityPolicyAuditLog(model.AuditLogId);
            if (entity == null) {
                entity = new SecurityPolicyAuditLogEntity() { AuditLogId = model.AuditLogId, };
            }

            entity.LogId = model.LogId;
            entity.LoggedAt = model.LoggedAt;
            entity.ChangedCount = model.ChangedCount;
            entity.Status = (int)model.Status;

            entity.CopyFrom(model);

            return entity;
        }
        #endregion
        #region Dcm Data

        /// <summary>
        /// Password-free projection that exposes only DcmId and Name, so CommandCategory is dropped
        /// as well.
        /// </summary>
        public static DcmDataWithoutPwd EntityToModelNoPwd(DcmDataEntity entity) {
            if (entity == null) { return null; }

            return new DcmDataWithoutPwd {
                DcmId = entity.DcmId,
                Name = entity.Name,
            };
        }

        /// <summary>
        /// Unlike the NoPwd variant, this carries Password and CommandCategory.
        /// </summary>
        public static DcmData EntityToModel(DcmDataEntity entity) {
            if (entity == null) { return null; }

            return new DcmData {
                DcmId = entity.DcmId,
                Name = entity.Name,
                Password = entity.Password,
                CommandCategory = entity.CommandCategory,
            };
        }

        /// <summary>
        /// Keyed by DcmId. Name, Password and CommandCategory are all overwritten, with null if the
        /// model holds null.
        /// </summary>
        public static DcmDataEntity ModelToEntity(DcmData model, DbAccessor db) {
            if (model == null) { return null; }

            var entity = db.GetDcmData(model.DcmId);
            if (entity == null) {
                entity = new DcmDataEntity();
                entity.DcmId = model.DcmId;
            }

            entity.Name = model.Name;
            entity.Password = model.Password;
            entity.CommandCategory = model.CommandCategory;

            return entity;
        }
        #endregion

        #region Dsc Data

        /// <summary>
        /// Keeps the device-related Dsc fields but leaves out Password and CommandCategory, like
        /// the Dcm variant.
        /// </summary>
        public static DscDataWithoutPwd EntityToModelNoPwd(DscDataEntity entity) {
            if (entity == null) { return null; }

            return new DscDataWithoutPwd {
                DcmId = entity.DcmId,
                Name = entity.Name,
                DeviceSpecId = entity.DeviceSpecId,
                Platform = entity.Platform,
                LinkLevel = entity.LinkLevel,
                Dsc = entity.Dsc,
            };
        }

        public static DscData EntityToModel(DscDataEntity entity) {
            if (entity == null) { return null; }

            return new DscData {
                DcmId = entity.DcmId,
                Name = entity.Name,
                Password = entity.Password,
                CommandCategory = entity.CommandCategory,
                DeviceSpecId = entity.DeviceSpecId,
                Platform = entity.Platform,
                LinkLevel = entity.LinkLevel,
                Dsc = entity.Dsc,
            };
        }

        /// <summary>
        /// Dsc entities are found through GetDscData with the model's DcmId, so that id is the key
        /// here. All seven non-key members are replaced.
        /// </summary>
        public static DscDataEntity ModelToEntity(DscData model, DbAccessor db) {
            if (model == null) { return null; }

            var entity = db.GetDscData(model.DcmId);
            if (entity == null) {
                entity = new DscDataEntity();
                entity.DcmId = model.DcmId;
            }

            entity.Name = model.Name;
            entity.Password = model.Password;
            entity.CommandCategory = model.CommandCategory;
            entity.DeviceSpecId = model.DeviceSpecId;
            entity.Platform = model.Platform;
            entity.LinkLevel = model.LinkLevel;
            entity.Dsc = model.Dsc;

            return entity;
        }
        #endregion

        #region DSC monitor

        /// <summary>
        /// Diffs is stored as JSON text and deserialized here into a DscMonitorDiff sequence;
        /// Status is cast from int without range checks.
        /// </summary>
        public static DscMonitorLog EntityToModel(DscMonitorLogEntity entity) {
            if (entity == null) { return null; }

            return new DscMonitorLog() {
                LogId = entity.LogId,
                DeviceId = entity.DeviceId,
                DeviceSpecId = entity.DeviceSpecId,
                LoggedAt = entity.LoggedAt,
                Status = (DscMonitorLogStatus)entity.Status,
                Filename = entity.Filename,
                DcmId = entity.DcmId,
                Diffs = JsonConvert.DeserializeObject<IEnumerable<DscMonitorDiff>>(entity.Diffs),
                NumOfDiffs = entity.NumOfDiffs,
                LastModified = entity.LastModified,
            };
        }

        /// <summary>
        /// Digest form with the same members as the full log minus Diffs, so no JSON is parsed.
        /// </summary>
        public static DscMonitorLogDigest EntityToDigest(DscMonitorLogEntity entity) {
            if (entity == null) { return null; }

            return new DscMonitorLogDigest() {
                LogId = entity.LogId,
                DeviceId = entity.DeviceId,
                DeviceSpecId = entity.DeviceSpecId,
                LoggedAt = entity.LoggedAt,
                Status = (DscMonitorLogStatus)entity.Status,
                Filename = entity.Filename,
                DcmId = entity.DcmId,
                NumOfDiffs = entity.NumOfDiffs,
                LastModified = entity.LastModified,
            };
        }

        /// <summary>
        /// Extends the digest fields with the related device, converted through ToDeviceBase.
        /// </summary>
        public static DscMonitorLogDigestWithDevice EntityToDigestWithDevice(DscMonitorLogEntity entity) {
            if (entity == null) { return null; }

            return new DscMonitorLogDigestWithDevice {
                LogId = entity.LogId,
                DeviceId = entity.DeviceId,
                DeviceSpecId = entity.DeviceSpecId,
                LoggedAt = entity.LoggedAt,
                Status = (DscMonitorLogStatus)entity.Status,
                Filename = entity.Filename,
                DcmId = entity.DcmId,
                NumOfDiffs = entity.NumOfDiffs,
                LastModified = entity.LastModified,
                /* You must pass model with complete data of related entity. */
                Device = entity.Device.ToDeviceBase(),
            };
        }
        #endregion

        #region Certificate

        /// <summary>
        /// The same CertificateEntity set can feed both EntityToCert and EntityToKey. Each returns
        /// null for the other kind, and this one skips IsP12 entities.
        /// </summary>
        public static Certificate EntityToCert(CertificateEntity entity) {
            if (entity == null || entity.IsP12) { return null; }

            return new Certificate() {
                CertId = entity.CertId,
                Issuer = entity.Issuer,
                Subject = entity.Subject,
                NotBefore = entity.NotBefore,
                NotAfter = entity.NotAfter,
                Algorithm = entity.Algorithm,
                SerialNumber = entity.SerialNumber,
                Thumbprint = entity.Thumbprint,
                RawData = entity.RawData,
                Valid = (Certificate.VerifyStatus)entity.Valid,
                VerifiedAt = entity.VerifiedAt,
                InvalidReason = entity.InvalidReason,
            };
        }

        /// <summary>
        /// Builds a new entity without a DbAccessor lookup, marked IsP12 false with an empty Name;
        /// ExportPass and Usage keep their defaults.
        /// </summary>
        public static CertificateEntity ModelToEntity(Certificate model) {
            if (model == null) { return null; }

            return new CertificateEntity {
                CertId = model.CertId,
                Issuer = model.Issuer,
                Subject = model.Subject,
                NotBefore = model.NotBefore,
                NotAfter = model.NotAfter,
                Algorithm = model.Algorithm,
                SerialNumber = model.SerialNumber,
                Thumbprint = model.Thumbprint,
                RawData = model.RawData,
                Valid = (int)model.Valid,
                VerifiedAt = model.VerifiedAt,
                InvalidReason = model.InvalidReason,
                IsP12 = false,
                Name = string.Empty,
            };
        }

        /// <summary>
        /// Inverse of EntityToCert: only IsP12 entities become keys. They carry Name, ExportPass
        /// and Usage on top of the certificate fields, with Usage cast from the stored uint.
        /// </summary>
        public static Pkcs12Key EntityToKey(CertificateEntity entity) {
            if (entity == null || !entity.IsP12) { return null; }

            return new Pkcs12Key() {
                CertId = entity.CertId,
                Issuer = entity.Issuer,
                Subject = entity.Subject,
                NotBefore = entity.NotBefore,
                NotAfter = entity.NotAfter,
                Algorithm = entity.Algorithm,
                SerialNumber = entity.SerialNumber,
                Thumbprint = entity.Thumbprint,
                RawData = entity.RawData,
                Valid = (Certificate.VerifyStatus)entity.Valid,
                VerifiedAt = entity.VerifiedAt,
                InvalidReason = entity.InvalidReason,
                Name = entity.Name,
                ExportPass = entity.ExportPass,
                Usage = (Pkcs12Key.KeyUsage)entity.Usage,
            };
        }

        /// <summary>
        /// Also a fresh entity with no lookup. IsP12 true is what lets EntityToKey read it back and
        /// makes EntityToCert skip it.
        /// </summary>
        public static CertificateEntity ModelToEntity(Pkcs12Key model) {
            if (model == null) { return null; }

            return new CertificateEntity {
                CertId = model.CertId,
                Issuer = model.Issuer,
                Subject = model.Subject,
                NotBefore = model.NotBefore,
                NotAfter = model.NotAfter,
                Algorithm = model.Algorithm,
                SerialNumber = model.SerialNumber,
                Thumbprint = model.Thumbprint,
                RawData = model.RawData,
                Valid = (int)model.Valid,
                VerifiedAt = model.VerifiedAt,
                InvalidReason = model.InvalidReason,
                IsP12 = true,
                Name = model.Name,
                ExportPass = model.ExportPass,
                Usage = (uint)model.Usage,
            };
        }
        #endregion

        #region Dsc Monitor Items

        /// <summary>
        /// Nodes and Groups are flattened to text with DscMonitorItems.ToText. Count records only
        /// the number of Nodes, so 3 nodes and 2 groups store Count 3.
        /// </summary>
        public static DscMonitorItemsEntity ModelToEntity(DscMonitorItems model, DbAccessor db) {
            if (model == null) { return null; }

            var entity = db.GetDscMonitorItems(model.MonitorItemsId);
            if (entity == null) {
                entity = new DscMonitorItemsEntity();
                entity.MonitorItemsId = model.MonitorItemsId;
            }

            entity.Name = model.Name;
            entity.Nodes = DscMonitorItems.ToText(model.Nodes);
            entity.Groups = DscMonitorItems.ToText(model.Groups);
            entity.Count = model.Nodes.Length;

            return entity;
        }

        /// <summary>
        /// Rebuilds both arrays from their text form with ToArray; the stored Count is not read
        /// back.
        /// </summary>
        public static DscMonitorItems EntityToModel(DscMonitorItemsEntity entity) {
            if (entity == null) { return null; }

            return new DscMonitorItems {
                MonitorItemsId = entity.MonitorItemsId,
                Name = entity.Name,
                Nodes = DscMonitorItems.ToArray(entity.Nodes),
                Groups = DscMonitorItems.ToArray(entity.Groups),
            };
        }
        #endregion
    }
}
