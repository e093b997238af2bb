/*
 * Reads and writes the printer DAM plugin's applications, licenses and uninstalled-license records
 * through the database context held by the DbDisposable base. Lookups mostly return live queries
 * or tracked entities, and the delete methods remove a found entity and save at once.
 * GetLicensesWithApp builds a flattened view in memory by matching each license to a stored file
 * and an application. Conflict detection compares a license with others of the same category using
 * its serial numbers, where "*" matches any serial.
 */
using Selnevel.BRIDEMEX.MC.Node.DBModel;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.DBModel;
using System;
using System.Data.Entity;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Node.Storage;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model;
using System.Threading;
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager
{
  internal class DbAccessor : DbDisposable<PrinterDamDbContext>
  {
    internal IQueryable<ApplicationEntity> GetApplications()
    {
      return this.db.PRN_DAM_Application;
    }

        /// <summary>
        /// Find takes the composite key values in the order the model declares them, here
        /// ApplicationId then Version, and returns null when no row matches.
        /// </summary>
        internal ApplicationEntity GetApplication(Guid applicationId, string version)
        {
            return this.db.PRN_DAM_Application.Find(new object[]
            {
                applicationId,
                version
            });
        }

    internal ApplicationEntity AddOrUpdateApplication(ApplicationEntity entity)
    {
        // The lookup lambda lets the base helper find an existing row with the same ApplicationId
        // and Version.
        return this.AddOrUpdateEntity<ApplicationEntity>(entity, () => this.GetApplication(entity.ApplicationId, entity.Version), true);
    }

    internal ApplicationEntity DeleteApplication(Guid applicationId, string version)
    {
        ApplicationEntity appEntity = this.GetApplication(applicationId, version);
        // When nothing matches, no save happens and null is returned, so callers can tell a
        // missing application from a deleted one.
        if ((appEntity) != null)
        {
            this.db.PRN_DAM_Application.Remove(appEntity);
            this.db.SaveChanges();
        }
        return appEntity;
    }

    internal IQueryable<LicenseEntity> GetLicenses()
    {
      return this.db.PRN_DAM_Licenses.OrderBy(l => l.ApplicationId);
    }

    internal IQueryable<LicenseNAppEntity> GetLicensesWithApp(StorageProvider provider, string lang = null)
    {
      // The storage provider's files are matched to licenses in memory by logical path.
      var sf = provider.GetFiles().AsQueryable();
      // Licenses and their SerialNos are loaded into memory by ToList before the joins, so the
      // application join also runs in memory. A license with FileId g matches files whose
      // LogicalPath is "public/g". A license with no file gets null FileName and FilePath and an
      // UploadedDate of DateTime.MinValue. A null ValidatedPeriod becomes int.MaxValue.
      return
          (from licNfile
          in this.db.PRN_DAM_Licenses.Include(License => License.SerialNos).ToList().GroupJoin(sf, lic => "public/" + lic.FileId.ToString(), file => file.LogicalPath, (lic, files) => new { lic, files })
          join app in this.db.PRN_DAM_Application
          on licNfile.lic.ApplicationId equals app.ApplicationId into apps
          select new { licNfile = licNfile, apps = apps }
          into d
          select new LicenseNAppEntity { FileId = d.licNfile.lic.FileId, ApplicationId = d.licNfile.lic.ApplicationId, ApplicationName = GetApplicationName(d.licNfile.lic, d.apps.FirstOrDefault(), lang), FunctionId = d.licNfile.lic.FunctionId, Functions = d.licNfile.lic.Functions, Type = d.licNfile.lic.Type, Category = d.licNfile.lic.Category, ValidatedPeriod = d.licNfile.lic.ValidatedPeriod ?? int.MaxValue, ContractStartDate = d.licNfile.lic.ContractStartDate, ContractEndDate = d.licNfile.lic.ContractEndDate, Active = d.licNfile.lic.Active, SerialNos = d.licNfile.lic.SerialNos, DeviceIds = d.licNfile.lic.DeviceIds, GroupIds = d.licNfile.lic.GroupIds, FileName = d.licNfile.files.FirstOrDefault()?.FileName, FilePath = d.licNfile.files.FirstOrDefault()?.LogicalPath, UploadedDate = d.licNfile.files.Any() ? d.licNfile.files.FirstOrDefault().TimeStamp : DateTime.MinValue }).ToList().AsQueryable();
    }

    /// <summary>
    /// Category 0 uses the application's name when one is present. Any other category uses the
    /// L10N.X string for its FunctionId, with lang or else the current thread's culture name. If
    /// neither case applies, the ApplicationId text is returned.
    /// </summary>
    static string GetApplicationName(LicenseEntity lic, ApplicationEntity app, string lang = null)
    {
      if (0 == lic.Category && (null != app) && !string.IsNullOrEmpty(app.Name))
        return app.Name;
      else if (0 != lic.Category && !string.IsNullOrEmpty(lic.FunctionId))
      {
        return MC.Commons.G10NUtils.L10N.X("printer-dam-iroptions", lic.FunctionId, lang ?? Thread.CurrentThread.CurrentCulture.Name);
      }
      return lic.ApplicationId.ToString();
    }

    internal LicenseEntity GetLicense(Guid fileId)
    {
      // DeviceIds and each one's Device are loaded eagerly, so callers can read the device details
      // without further queries.
      return this.db.PRN_DAM_Licenses.Include(license => license.DeviceIds.Select(device => device.Device)).FirstOrDefault((license) => license.FileId == fileId);
    }

    internal LicenseEntity AddOrUpdateLicense(LicenseEntity entity)
    {
      return this.AddOrUpdateEntity(entity, () => this.GetLicense(entity.FileId), true);
    }

    internal ICollection<LicenseEntity> GetConflictedLicenses(LicenseEntity entity)
    {
      // Candidates share the entity's Category but have a different FileId. In category 1 they
      // must also match the FunctionId, and in any other category the ApplicationId.
      List<LicenseEntity> cfltLicense = this.db.PRN_DAM_Licenses.Where((lic) => lic.Category == entity.Category && (lic.FileId != entity.FileId)).Where((lic) => entity.Category == 1 ? lic.FunctionId == entity.FunctionId : lic.ApplicationId == entity.ApplicationId).ToList();
      // If the stored license already carries the "*" serial, every candidate conflicts. The
      // serial check is skipped when there are no candidates.
      if (HasSerialNo(entity.FileId, "*") || (cfltLicense.Count == 0))
        return cfltLicense;
      // A candidate conflicts if it has "*" or shares a serial. For example, entity serials {A,B}
      // conflict with a license holding {B} or {*}, but not with one holding {C}.
      return cfltLicense.Where((lic) => lic.SerialNos.Any(l => l.SerialNo == "*" || entity.SerialNos.Any(e => l.SerialNo == e.SerialNo))).ToList();
    }

    internal LicenseEntity DeleteLicense(Guid fileId)
    {
      LicenseEntity licEntity = this.GetLicense(fileId);
      if ((licEntity) != null)
      {
        this.db.PRN_DAM_Licenses.Remove(licEntity);
        this.db.SaveChanges();
      }
      return licEntity;
    }

    internal void BatchDeleteLicense(ICollection<Guid> fileIds)
    {
        // The stored file of each deleted license is removed through StorageManager using the
        // license's LogicalPath.
        var storageManager = new StorageManager();
        this.db.Configuration.AutoDetectChangesEnabled = false;
        foreach (var fileId in fileIds)
        {
            try
            {
                // An exception while handling one id is swallowed, so the loop goes on to the
                // remaining ids.
                var licEntity = this.GetLicense(fileId);
                var license = ModelConverter.LicenseFromEntity(licEntity);
                if ((licEntity) != null)
                {
                    this.db.PRN_DAM_Licenses.Remove(licEntity);
                    storageManager.Delete(license?.LogicalPath);
                }
            }
            catch
            {
            }
            // Change detection is turned back on and SaveChanges runs on every pass, so each
            // removal is committed before the next id is handled.
            this.db.Configuration.AutoDetectChangesEnabled = true;
            this.db.SaveChanges();
        }
    }

    internal IQueryable<UninstalledLicenseEntity> GetUninstalledLicenses()
    {
      return this.db.PRN_DAM_UninstalledLicenses;
    }

    internal IQueryable<UninstalledLicenseEntity> GetUninstalledLicenses(
        string applicationId, string version)
    {
      return this.db.PRN_DAM_UninstalledLicenses.Where(e => (e.ApplicationId == applicationId && e.ApplicationVersion == version));
    }

    internal void DeleteUninstalledLicenses(string applicationId, string version)
    {
        // Every row matching both applicationId and version is removed in one save. If nothing
        // matches, the save has no changes to commit.
        this.db.PRN_DAM_UninstalledLicenses.RemoveRange(GetUninstalledLicenses(
            applicationId, version));
        this.db.SaveChanges();
    }

    internal bool HasSerialNo(Guid fileId, string serialNo)
    {
      // Each Has method uses Find on the join table's composite key, with the file id first, and
      // so can be answered from entities the context already tracks.
      return this.db.PRN_DAM_LicensesNSerialNos.Find(new object[] { fileId, serialNo }) != null;
    }

    internal bool HasDeviceId(Guid fileId, Guid deviceId)
    {
      return this.db.PRN_DAM_LicensesNDevices.Find(new object[] { fileId, deviceId }) != null;
    }

    internal bool HasGroupId(Guid fileId, Guid groupId)
    {
      return this.db.PRN_DAM_LicensesNGroups.Find(new object[] { fileId, groupId }) != null;
    }

    internal ICollection<Guid> GetDeivcesForLicense(Guid fileId)
    {
      return this.db.PRN_DAM_LicensesNDevices.Where(l => l.FileId == fileId).Select(l => l.DeviceId).ToList();
    }

    internal ICollection<Guid> GetGroupsForLicense(Guid fileId)
    {
      return this.db.PRN_DAM_LicensesNGroups.Where(l => l.FileId == fileId).Select(l => l.GroupId).ToList();
    }

    internal ICollection<string> GetSerialsForLicense(Guid fileId)
    {
        return this.db.PRN_DAM_LicensesNSerialNos.Where(l => l.FileId == fileId).Select(l => l.SerialNo).ToList();
    }

    internal IQueryable<UninstalledLicenseEntity> GetUninstalledLicense(Guid deviceId)
    {
        return this.db.PRN_DAM_UninstalledLicenses.Where(license => license.DeviceId == deviceId);
    }

    internal IQueryable<UninstalledLicenseEntity> GetUninstalledLicenseDetail(string appId, string version)
    {
        return this.db.PRN_DAM_UninstalledLicenses.Include(l => l.Device).Where(a => a.ApplicationId == appId && a.ApplicationVersion == version);
    }

    internal UninstalledLicenseEntity DeleteUninstalledLicense(Guid licenseId)
    {
      UninstalledLicenseEntity licEntity = this.GetUninstalledLicenseById(licenseId);
      if ((licEntity) != null)
      {
        this.db.PRN_DAM_UninstalledLicenses.Remove(licEntity);
        this.db.SaveChanges();
      }
      return licEntity;
    }

    internal UninstalledLicenseEntity GetUninstalledLicenseById(Guid licenseId)
    {
      // Find returns null for an unknown id, and in that case no Device load is tried.
      UninstalledLicenseEntity entity = this.db.PRN_DAM_UninstalledLicenses.Find(new object[] { licenseId });
      if(entity == null)
      {
          return null;
      }
      // The Device reference is loaded explicitly so the returned entity carries its device, as
      // the Include in GetUninstalledLicenseDetail does for queries.
      this.db.Entry(entity).Reference(e => e.Device).Load();
      return entity;
    }

    internal void AddUninstalledLicenses(IEnumerable<UninstalledLicenseEntity> uninstalledEntities)
    {
      // The base helper gets a lookup by LicenseId for each entity, which goes through
      // GetUninstalledLicenseById and so also loads the Device.
      this.AddEntities(uninstalledEntities, (IEntity) =>
          this.GetUninstalledLicenseById(IEntity.LicenseId));
    }
  }
}
