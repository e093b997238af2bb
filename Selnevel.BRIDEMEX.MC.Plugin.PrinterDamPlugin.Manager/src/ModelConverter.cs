/*
 * Maps between the domain models (Application, License, UninstalledLicense) and their database
 * entities, and builds view objects such as LicenseNApp and the uninstalled-licence summaries from
 * entities. ApplicationToEntity and LicenseToEntity first ask DbAccessor for a stored entity with
 * the same key and overwrite it in place, creating a new entity only when none exists.
 * LastModified and the key fields are therefore written only on creation. Among a licence's child
 * rows, serial numbers are merged into the stored list, while device and group lists are replaced.
 * Each public method returns null for null input.
 */
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.DBModel;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using LicenseCategory = Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model.LicenseCategory;
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager
{
    internal static class ModelConverter
    {
        #region Application Converter

        /// <summary>
        /// The lookup key is the Id and Version pair. A new application version therefore gets its
        /// own entity, while the same version has its name, type, file name and vendor overwritten.
        /// </summary>
        public static ApplicationEntity ApplicationToEntity(Application i_application, DbAccessor i_db)
        {
            if (i_application == null)
            {
                return null;
            }

            var entity = i_db.GetApplication(i_application.Id, i_application.Version);

            if (entity == null)
            {
                entity = new ApplicationEntity
                {
                    ApplicationId = i_application.Id,
                    Version = i_application.Version,
                    LastModified = i_application.LastModified
                };
            }

            entity.Name = i_application.Name;
            // Type is stored as the enum member name. ApplicationFromEntity parses it back without
            // regard to case.
            entity.Type = i_application.Type.ToString();
            entity.FileName = i_application.FileName;
            entity.Vendor = i_application.Vendor;

            return entity;
        }

        public static Application ApplicationFromEntity(ApplicationEntity i_entity)
        {
            if (i_entity == null)
            {
                return null;
            }

            // Enum.Parse ignores case here. A name that matches no member throws
            // ArgumentException, and a null Type throws ArgumentNullException.
            return new Application
            {
                Id = i_entity.ApplicationId,
                Name = i_entity.Name,
                Version = i_entity.Version,
                Vendor = i_entity.Vendor,
                FileName = i_entity.FileName,
                Type = (Application.ApplicationType)System.Enum.Parse(typeof(Application.ApplicationType), i_entity.Type, true),
                LastModified = i_entity.LastModified
            };
        }

        #endregion

        #region License Converter

        public static LicenseEntity LicenseToEntity(License i_license, DbAccessor i_db)
        {
            if (i_license == null)
            {
                return null;
            }

            // Stored licences are looked up by FileId alone. FileVersion, category and the other
            // fields below then overwrite what the stored entity held.
            var entity = i_db.GetLicense(i_license.FileId) ??
                         new LicenseEntity {FileId = i_license.FileId, LastModified = i_license.LastModified};

            ConvertSerialNos(i_license, entity);
            ConvertDeviceIds(i_license, entity);
            ConvertGroupIds(i_license, entity);

            entity.FileVersion = i_license.FileVersion;
            entity.Category = (int) i_license.Category;
            entity.Type = (int) i_license.Type;
            entity.ApplicationId = i_license.ApplicationId;
            entity.FunctionId = i_license.FunctionId;
            // Functions is kept as JSON text. A null collection is written as "null", which
            // LicenseFromEntity reads back as null.
            entity.Functions = JsonConvert.SerializeObject(i_license.Functions);
            entity.ContractEndDate = i_license.ContractEndDate;
            entity.ContractStartDate = i_license.ContractStartDate;
            entity.ContractUpdateDate = i_license.ContractUpdateDate;
            entity.ValidatedPeriod = i_license.ValidatedPeriod;
            entity.Active = i_license.Active;

            return entity;
        }

        /// <summary>
        /// Serial numbers are merged, not replaced. If the entity holds A and B and the license
        /// holds B and C, the entity ends with A, B and C. Serials dropped from the license stay on
        /// the entity.
        /// </summary>
        private static void ConvertSerialNos(License i_license, LicenseEntity entity)
        {
            var serials = i_license.SerialNos
                                   ?.Select(s => new LicenseNSerialNoEntity {FileId = i_license.FileId, SerialNo = s})
                                   .ToList();

            // When the entity has no list yet, the new list is assigned as it is. Duplicates
            // within the license's own serials are kept in that case.
            if (entity.SerialNos == null)
            {
                entity.SerialNos = serials;
            }
            else
            {
                serials?.ForEach(ls =>
                {
                    // The FileId of every new row equals the license's FileId, so in effect this
                    // test compares serial numbers. A serial repeated in the license is added only
                    // once, because the first copy is already in the list when the second is
                    // checked.
                    if (!entity.SerialNos.Any(els => els.FileId == ls.FileId && els.SerialNo == ls.SerialNo))
                    {
                        entity.SerialNos.Add(ls);
                    }
                });
            }
        }

        private static void ConvertDeviceIds(License i_license, LicenseEntity entity)
        {
            var devices = i_license.DeviceIds?.Select(d => new LicenseNDeviceEntity
            {
                FileId = i_license.FileId,
                DeviceId = d
            }).ToList();
            // Device rows are replaced wholesale. A null DeviceIds leaves the entity with a null
            // list.
            entity.DeviceIds = devices;

        }

        private static void ConvertGroupIds(License i_license, LicenseEntity entity)
        {
            var groups = i_license.GroupIds?.Select(d => new LicenseNGroupEntity
            {
                FileId = i_license.FileId,
                GroupId = d,                
            }).ToList();

            // Group rows are replaced the same way as device rows.
            entity.GroupIds = groups;
        }
        /// <summary>
        /// This reverses LicenseToEntity. The integer Category and Type are cast back to enums
        /// without a range check. Functions must hold JSON text, because DeserializeObject throws
        /// on a null string.
        /// </summary>
        public static License LicenseFromEntity(LicenseEntity i_entity)
        {
            if (i_entity == null)
            {
                return null;
            }

            return new License
            {
                FileId = i_entity.FileId,
                FileVersion = i_entity.FileVersion,
                Category = (LicenseCategory) i_entity.Category,
                Type = (LicenseType) i_entity.Type,
                ApplicationId = i_entity.ApplicationId,
                SerialNos = i_entity.SerialNos?.Select(e => e.SerialNo).ToArray(),
                DeviceIds = i_entity.DeviceIds?.Select(e => e.DeviceId).ToArray(),
                GroupIds = i_entity.GroupIds?.Select(e => e.GroupId).ToArray(),
                FunctionId = i_entity.FunctionId,
                Functions = JsonConvert.DeserializeObject<ICollection<string>>(i_entity.Functions),
                ContractStartDate = i_entity.ContractStartDate,
                ContractEndDate = i_entity.ContractEndDate,
                ContractUpdateDate = i_entity.ContractUpdateDate,
                ValidatedPeriod = i_entity.ValidatedPeriod,
                Active = i_entity.Active,
                LastModified = i_entity.LastModified
            };
        }

        /// <summary>
        /// Shared fields are mapped as in LicenseFromEntity. Application name, file name, file path
        /// and uploaded date are added, while FunctionId and ContractUpdateDate are not copied.
        /// </summary>
        public static LicenseNApp LicenseNAppFromEntity(LicenseNAppEntity i_entity)
        {
            if (i_entity == null)
            {
                return null;
            }

            return new LicenseNApp
            {
                ApplicationId = i_entity.ApplicationId,
                FileId = i_entity.FileId,
                Type = (LicenseType) i_entity.Type,
                Category = (LicenseCategory) i_entity.Category,
                SerialNos = i_entity.SerialNos?.Select(e => e.SerialNo).ToArray(),
                DeviceIds = i_entity.DeviceIds?.Select(e => e.DeviceId).ToArray(),
                GroupIds = i_entity.GroupIds?.Select(e => e.GroupId).ToArray(),
                ContractStartDate = i_entity.ContractStartDate,
                ContractEndDate = i_entity.ContractEndDate,
                ValidatedPeriod = i_entity.ValidatedPeriod,
                Active = i_entity.Active,
                ApplicationName = i_entity.ApplicationName,
                Functions = JsonConvert.DeserializeObject<ICollection<string>>(i_entity.Functions),
                FileName = i_entity.FileName,
                FilePath = i_entity.FilePath,
                UploadedDate = i_entity.UploadedDate
            };
        }

        /// <summary>
        /// Count comes from the caller and is not derived from the entity. Type is parsed from the
        /// stored name without regard to case.
        /// </summary>
        public static UninstalledLicensesSummary UninstalledLicenseSummaryFromEntity(UninstalledLicenseEntity i_entity, int count)
        {
            if (i_entity == null)
            {
                return null;
            }

            return new UninstalledLicensesSummary
            {
                ApplicationId = i_entity.ApplicationId,
                ApplicationName = i_entity.ApplicationName,
                Type = (ApplicationDto.ApplicationType)System.Enum.Parse(typeof(ApplicationDto.ApplicationType),
                    i_entity.Type, true),
                ApplicationVersion = i_entity.ApplicationVersion,
                Count = count
            };
        }

        /// <summary>
        /// The entity's Device must be non-null, because the serial number is read from it.
        /// </summary>
        public static UninstalledLicenseWithDevice UninstalledLicenseWithDeviceFromEntity(UninstalledLicenseEntity i_entity)
        {
            if (i_entity == null)
            {
                return null;
            }

            return new UninstalledLicenseWithDevice()
            {
                LicenseId = i_entity.LicenseId,
                ApplicationName = i_entity.ApplicationName,
                LicenseContent = i_entity.LicenseContent,
                ReceivedDate = i_entity.ReceivedDate,
                DeviceId = i_entity.DeviceId,
                SerialNumber = i_entity.Device.SerialNumber
            };            
        }

        /// <summary>
        /// uninstalledLicense.License must be non-null, since most fields come from it. Type is
        /// stored as the enum name and LicenseType as its integer value.
        /// </summary>
        public static UninstalledLicenseEntity UninstalledLicenseToEntity(UninstalledLicense uninstalledLicense)
        {
            if (uninstalledLicense == null)
            {
                return null;
            }

            return new UninstalledLicenseEntity()
            {
                DeviceId = uninstalledLicense.DeviceId,
                ApplicationId = uninstalledLicense.License.ApplicationId,
                ApplicationVersion = uninstalledLicense.License.Version,
                LicenseId = uninstalledLicense.LicenseId,
                ApplicationName = uninstalledLicense.License.Name,
                LicenseContent = uninstalledLicense.License.LicenseContent,
                Type = uninstalledLicense.License.Type.ToString(),
                ReceivedDate = uninstalledLicense.ReceivedDate,
                ValidatedPeriod = uninstalledLicense.ValidatedPeriod,
                LicenseType = (int)uninstalledLicense.LicenseType
            };
        }

        /// <summary>
        /// Type is parsed as Application.ApplicationType and then cast to
        /// ApplicationDto.ApplicationType. That cast maps by numeric value, not by name.
        /// ValidatedPeriod and LicenseType are not read back here.
        /// </summary>
        public static UninstalledLicense UninstalledLicenseFromEntity(UninstalledLicenseEntity uninstalledLicenseEntity)
        {
            if (uninstalledLicenseEntity == null)
            {
                return null;
            }

            return new UninstalledLicense()
            {
                LicenseId = uninstalledLicenseEntity.LicenseId,
                DeviceId = uninstalledLicenseEntity.DeviceId,
                ReceivedDate = uninstalledLicenseEntity.ReceivedDate,
                License = new UninstalledLicenseDto
                {
                    ApplicationId = uninstalledLicenseEntity.ApplicationId,
                    Version = uninstalledLicenseEntity.ApplicationVersion,
                    Name = uninstalledLicenseEntity.ApplicationName,
                    LicenseContent = uninstalledLicenseEntity.LicenseContent,
                    Type = (ApplicationDto.ApplicationType)System.Enum.Parse(typeof(Application.ApplicationType), uninstalledLicenseEntity.Type, true)
                }
            };
        }

        /// <summary>
        /// The entity's Device must be non-null. The device's numeric IPv4Address is turned into
        /// the address form with NetUtils.LongToIPv4Address, and LicenseType is cast back from its
        /// stored integer.
        /// </summary>
        public static UninstalledLicenseDevice UninstalledLicenseDeviceFromEntity(UninstalledLicenseEntity i_entity)
        {
            if (i_entity == null)
            {
                return null;
            }

            return new UninstalledLicenseDevice()
            {
                DeviceId = i_entity.DeviceId,
                RegionId = i_entity.Device.RegionId,
                LicenseId = i_entity.LicenseId,
                DeviceName = i_entity.Device.DeviceName,                
                Location = i_entity.Device.Location,
                IPv4Address = NetUtils.LongToIPv4Address(i_entity.Device.IPv4Address),
                ReceivedDate = i_entity.ReceivedDate,
                ValidatedPeriod = i_entity.ValidatedPeriod,
                LicenseType = (LicenseType) i_entity.LicenseType
            };
        }

        #endregion
    }
}
