/*
 * Reads and changes applications, licenses and uninstalled-license records through one shared
 * DbAccessor, converting each entity to or from its model with ModelConverter. Read paths run a
 * database query, optionally narrow it with a Query through ExecuteQuery, then convert each row.
 * License results also pick up their stored file from StorageManager or have device lists reduced
 * to what NodeProvider returns. Deletes remove the database row first and then the stored file at
 * the returned model's logical path. Transfer licenses are rebuilt from uninstalled-license
 * content and may be written back to storage.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Node.Storage;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.DBModel;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using ApplicationModel = Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model.Application;
using LicenseModel = Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model.License;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager
{
    public class PrinterDamProvider : ProviderDisposable
    {
        private readonly DbAccessor db;

        /// <summary>
        /// The accessor is handed to the base class, and the same instance is read back through the
        /// DbAccessor property so the provider's methods can call its concrete members.
        /// </summary>
        public PrinterDamProvider() : base(new DbAccessor())
        {
            db = DbAccessor as DbAccessor;
        }

        #region Application

        public IEnumerable<ApplicationModel> GetApplications(Query i_query = null)
        {
            // Mapping happens lazily, so conversion runs only when the caller enumerates the
            // result.
            return db.GetApplications()
                .ExecuteQuery(i_query)
                .AsEnumerable()
                .Select(e => ModelConverter.ApplicationFromEntity(e));
        }

        public ApplicationModel GetApplication(Guid applicationId, string version)
        {
            var applicationEntity = db.GetApplication(applicationId, version);
            return ModelConverter.ApplicationFromEntity(applicationEntity);
        }

        public ApplicationModel AddOrUpdateApplication(ApplicationModel application)
        {
            if (application == null)
                return null;
            var entity = db.AddOrUpdateApplication(ModelConverter.ApplicationToEntity(application, db));
            return ModelConverter.ApplicationFromEntity(entity);
        }

        public ApplicationModel DeleteApplication(ApplicationModel application)
        {
            if (application == null)
                return null;
            return DeleteApplication(application.Id, application.Version);
        }

        public ApplicationModel DeleteApplication(Guid id, string version)
        {
            // The stored files are deleted only when the database delete returns an entity, so an
            // unknown id or version touches no storage.
            var retVal = ModelConverter.ApplicationFromEntity(db.DeleteApplication(id, version));
            if (retVal != null)
                new StorageManager().Delete(retVal.GetLogicalPath());

            return retVal;
        }
        #endregion

        #region License

        public IEnumerable<LicenseModel> GetLicenses(Query i_query = null)
        {
            var storageManager = new StorageManager();
            // The query result is materialised with ToList, but the conversion and storage lookups
            // stay lazy and run each time the result is enumerated.
            return db.GetLicenses()
                    .Include(lic => lic.DeviceIds)
                    .ExecuteQuery(i_query).ToList()
                    .Select(e =>
                    {
                        // Only device links whose Device.State is 0 are kept on the returned
                        // license.
                        e.DeviceIds = e.DeviceIds.Where(id => id.Device.State == 0).ToList();
                        var license = ModelConverter.LicenseFromEntity(e);
                        license.StorageFile = storageManager.Get(license.LogicalPath, true);
                        return license;
                    });
        }

        public IEnumerable<LicenseNApp> GetActiveLicenseWithApp(StorageProvider provider, Query i_query = null, string lang = null)
        {
            // Only active licenses are returned, and the Query is applied after that filter.
            var licenses = db.GetLicensesWithApp(provider, lang).Where(l => l.Active)
                .ExecuteQuery(i_query).AsEnumerable().Select(e => ModelConverter.LicenseNAppFromEntity(e));

            return FilterWithManagedDevices(licenses);
        }

        private static IEnumerable<LicenseNApp> FilterWithManagedDevices(IEnumerable<LicenseNApp> licenses)
        {
            // The inner ToList is needed because it forces every GetDevices call to run before the
            // using block disposes the NodeProvider.
            using (var nodeProvider = new NodeProvider())
            {
                return licenses.Select(l =>
                {
                    // Licenses with a null or empty device list skip the lookup and keep their
                    // list as it is.
                    if (l.DeviceIds != null && l.DeviceIds.Any())
                    {
                        // The license's device ids are replaced by the ids of the devices that
                        // GetDevices returns for them.
                        l.DeviceIds = nodeProvider.GetDevices(l.DeviceIds, true).Select(d => d.DeviceId).ToList();
                    }
                    return l;
                }).ToList();
            }
        }

        public IEnumerable<LicenseNApp> GetLicenseWithApp(StorageProvider provider, Query i_query = null, string lang = null)
        {
            var licenses = db.GetLicensesWithApp(provider, lang).ExecuteQuery(i_query).AsEnumerable().Select(e => ModelConverter.LicenseNAppFromEntity(e));
            return FilterWithManagedDevices(licenses);
        }

        /// <summary>
        /// An empty or null id list returns an empty list without querying.
        /// </summary>
        public IEnumerable<LicenseNApp> GetLicenseWithApp(StorageProvider provider, ICollection<Guid> licenseIds)
        {
            if (licenseIds == null || licenseIds.Count == 0)
                return new List<LicenseNApp>();

            // Every license with its application is loaded and filtered, not only the requested
            // ones, and no language is passed.
            var licenseNApps = db.GetLicensesWithApp(provider, null)
                .AsEnumerable()
                .Select(e => ModelConverter.LicenseNAppFromEntity(e));


            var filteredLicenses = FilterWithManagedDevices(licenseNApps);

            // The results follow the order of licenseIds, then are sorted by application name. Ids
            // with no match are dropped, and an id listed twice yields the same license twice. For
            // example, ids [x, y] where only y exists return just y's license.
            return licenseIds
                .Select(id => filteredLicenses?.FirstOrDefault(license => license.UniqueId == id))
                .Where(license => license != null)
                .OrderBy(lic => lic.ApplicationName);
        }
        public LicenseModel GetLicense(Guid fileId)
        {
            var licenseEntity = db.GetLicense(fileId);
            if (licenseEntity == null)
                return null;

            // The null-conditional keeps a license with no device collection from failing here.
            // The filter matches the one in GetLicenses.
            licenseEntity.DeviceIds = licenseEntity.DeviceIds?.Where(id => id.Device.State == 0).ToList();

            var license = ModelConverter.LicenseFromEntity(licenseEntity);
            var storageManager = new StorageManager();
            license.StorageFile = storageManager.Get(license.LogicalPath, true);
            return license;
        }

        public LicenseModel AddOrUpdateLicense(LicenseModel license)
        {
            if (license == null)
                return null;
            // An active license is rejected with null when any conflicting license is also active.
            // Inactive licenses skip the check and are always saved.
            if (license.Active)
            {
                // The license is converted twice, once for the conflict query and again for the
                // save below.
                var conflicts = db.GetConflictedLicenses(ModelConverter.LicenseToEntity(license, db));
                if (conflicts.Any(entity => entity.Active))
                {
                    return null;
                }
            }
            var licenseEntity = db.AddOrUpdateLicense(ModelConverter.LicenseToEntity(license, db));
            var retVal = ModelConverter.LicenseFromEntity(licenseEntity);
            var storageManager = new StorageManager();
            retVal.StorageFile = storageManager.Get(retVal.LogicalPath, true);
            return retVal;
        }

        public ICollection<LicenseModel> GetConflictedLicenses(LicenseModel license)
        {
            // A null license gives null rather than an empty list.
            return license == null ? null : db.GetConflictedLicenses(ModelConverter.LicenseToEntity(license, db)).Select(e => ModelConverter.LicenseFromEntity(e)).ToList();
        }

        public void BatchDeleteLicenses(ICollection<Guid> i_ids)
        {
            db.BatchDeleteLicense(i_ids);
        }

        public LicenseModel DeleteLicense(LicenseModel license)
        {
            if (license == null)
                return null;

            return DeleteLicense(license.FileId);
        }

        public LicenseModel DeleteLicense(Guid fileId)
        {
            // The storage delete runs even when no entity was deleted, and then it gets a null
            // path.
            var retVal = ModelConverter.LicenseFromEntity(db.DeleteLicense(fileId));
            new StorageManager().Delete(retVal?.LogicalPath);

            return retVal;
        }

        #endregion Licence

        public IEnumerable<UninstalledLicensesSummary> GetUninstalledLicenses(Query query = null)
        {
            // Records are grouped by application id and version. Each summary is built from the
            // group's first record and the group's size, so three records for one application
            // version give one summary with a count of 3.
            return db.GetUninstalledLicenses()
                .ExecuteQuery(query)
                 .AsEnumerable()
                 .GroupBy(entity => new { entity.ApplicationId, entity.ApplicationVersion })
                 .Select(e => ModelConverter.UninstalledLicenseSummaryFromEntity(e.FirstOrDefault(), e.Count()));
        }

        public void DeleteUninstalledLicenses(string applicationId, string version) { db.DeleteUninstalledLicenses(applicationId, version); }

        public bool LicenseHasSerialNo(Guid fileId, string serialNo)
        {
            // A blank or whitespace serial number returns false without querying the database.
            return !string.IsNullOrWhiteSpace(serialNo) && db.HasSerialNo(fileId, serialNo);
        }

        public bool LicenseHasDeviceId(Guid fileId, Guid deviceId)
        {
            return db.HasDeviceId(fileId, deviceId);
        }

        public bool LicenseHasGroupId(Guid fileId, Guid groupId)
        {
            return db.HasGroupId(fileId, groupId);
        }

        public ICollection<Guid> GetDevicesForLicense(Guid fileId)
        {
            return db.GetDeivcesForLicense(fileId);
        }

        public ICollection<Guid> GetGroupsForLicense(Guid fileId)
        {
            return db.GetGroupsForLicense(fileId);
        }

        public ICollection<string> GetSerialsForLicense(Guid fileId)
        {
            return db.GetSerialsForLicense(fileId);
        }

        public IEnumerable<UninstalledLicense> GetUninstalledLicense(Guid deviceId)
        {
            // Null rows stay null in the result. Enum.Parse throws when a row's Type text is not
            // an ApplicationType name.
            return db.GetUninstalledLicense(deviceId)
                .AsEnumerable().Select(license =>
                {
                    if (license != null)
                    {
                        return new UninstalledLicense
                        {
                            LicenseId = license.LicenseId,
                            DeviceId = license.DeviceId,
                            ReceivedDate = license.ReceivedDate,
                            License = new UninstalledLicenseDto
                            {
                                LicenseContent = license.LicenseContent,
                                ApplicationId = license.ApplicationId,
                                Name = license.ApplicationName,
                                Version = license.ApplicationVersion,
                                Type = (ApplicationDto.ApplicationType)Enum.Parse(typeof(ApplicationDto.ApplicationType), license.Type)
                            }
                        };
                    }
                    return null;
                });
        }

        public void AddUninstalledLicenses(IEnumerable<UninstalledLicense> uninstalledLicenses)
        {
            // Records that the converter turns into null are left out before the insert.
            db.AddUninstalledLicenses(uninstalledLicenses.Select(uninstalledLicense => ModelConverter.UninstalledLicenseToEntity(uninstalledLicense)).Where(uninstalledLicense => (uninstalledLicense != null)));
        }

        public UninstalledLicenseDetail GetUninstalledLicenseDetail(string appId, string version, Query i_query = null)
        {
            var detail = new UninstalledLicenseDetail();
            var queryableResult = db.GetUninstalledLicenseDetail(appId, version);

            // Null is returned only when the application version has no records at all. If the
            // Query filters every record out, the empty seed detail is returned instead.
            if (!queryableResult.Any())
            {
                return null;
            }

            return queryableResult
                .ExecuteQuery(i_query)
                 .AsEnumerable()
                 .Aggregate(detail, (result, next) =>
                 {
                     result.ApplicationName = next.ApplicationName;
                     result.ApplicationType = (ApplicationDto.ApplicationType)Enum.Parse(typeof(ApplicationDto.ApplicationType), next.Type);
                     // The device conversion runs twice for each row that passes.
                     if (ModelConverter.UninstalledLicenseDeviceFromEntity(next) != null)
                         result.Devices.Add(ModelConverter.UninstalledLicenseDeviceFromEntity(next));

                     return result;
                 });
        }

        public UninstalledLicense DeleteUninstalledLicense(Guid licenseId)
        {
            return ModelConverter.UninstalledLicenseFromEntity(db.DeleteUninstalledLicense(licenseId));

        }

        public IEnumerable<UninstalledLicenseWithDevice> GetUninstalledLicenseWithDevice(string applicationId, string version)
        {
            // The conversion is lazy, so the database is queried when the result is enumerated.
            return db.GetUninstalledLicenseDetail(applicationId, version).AsEnumerable().Select(e => ModelConverter.UninstalledLicenseWithDeviceFromEntity(e));

        }

        public UninstalledLicenseWithDevice GetUninstalledLicenseWithDevice(Guid licenseId)
        {
            return ModelConverter.UninstalledLicenseWithDeviceFromEntity(db.GetUninstalledLicenseById(licenseId)); ;
        }

        /// <summary>
        /// The stored license text is parsed into a license model.
        /// </summary>
        public LicenseModel GenerateTransferLicense(UninstalledLicenseWithDevice uninstalledLicense)
        {
            using (Stream LicenseFileStream = LicenseFileReader.GenerateStreamFromString(uninstalledLicense.LicenseContent))
            {
                using (var reader = new StreamReader(LicenseFileStream))
                {
                    var license = LicenseFileReader.Read(reader);
                    // If a license with the same FileId already exists, it is returned with the
                    // device added to its device ids and nothing is written to storage.
                    var licenseExists = GetLicense(license.FileId);
                    if (licenseExists != null)
                    {
                        licenseExists.DeviceIds = GenerateDeviceIds(licenseExists, uninstalledLicense.DeviceId);
                        return licenseExists;
                    }
                    // A new license gets the device added only when its serial numbers contain
                    // "*". Otherwise its device ids are left as parsed.
                    if (license.SerialNos.Contains("*"))
                    {
                        license.DeviceIds = GenerateDeviceIds(license, uninstalledLicense.DeviceId);
                    }

                    var storageManager = new StorageManager();
                    // The stored file name is application name, serial number and received date,
                    // for example App-123-20240105.lic for a license received on 5 January 2024.
                    license.StorageFile = storageManager.Save(license.LogicalPath, $"{uninstalledLicense.ApplicationName}-{uninstalledLicense.SerialNumber}-{uninstalledLicense.ReceivedDate.ToString("yyyyMMdd")}.lic", LicenseFileStream);

                    return license;
                }
            }
        }

        /// <summary>
        /// Returns a new list, so the license's own collection is not changed. A device already
        /// present is not added again. For example, [a, b] with b gives [a, b], [a] with c gives
        /// [a, c], and null with c gives [c].
        /// </summary>
        private ICollection<Guid> GenerateDeviceIds(LicenseModel license, Guid DeviceId)
        {
            var deviceIds = license.DeviceIds != null ? license.DeviceIds.ToList() : new List<Guid>();
            if (!deviceIds.Contains(DeviceId))
            {
                deviceIds.Add(DeviceId);
            }
            return deviceIds;
        }
    }
}
