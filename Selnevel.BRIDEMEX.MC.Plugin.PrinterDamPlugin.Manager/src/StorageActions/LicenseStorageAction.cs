/*
 * Imports uploaded license files, either one .lic file or a .zip whose entries are each imported
 * as a separate license. Each license is buffered in memory and probed: content that opens as a
 * zip with entries is a license package, whose .lic entries merge into one option-package license,
 * and anything else is parsed as a single license file. Either kind is rejected when its FileId is
 * already stored. Otherwise the raw bytes go through the caller's save callback and the provider
 * records the license. Failures return as UploadErrorDto values, and any other non-null result is
 * audited.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.StorageActions
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
    using Selnevel.BRIDEMEX.MC.Node.Storage;
    using Selnevel.BRIDEMEX.MC.Node.Storage.Model;
    using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;
    using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model;
    using LicenseCategory = Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model.LicenseCategory;

    public class LicenseStorageAction : StorageActionC
    {
        private const string ZIP_FILENAME_EXTENSION = ".zip";
        private const string LICENSE_FILENAME_EXTENSION = ".lic";
        private const string TYPE_LICENSE = "License";
        private const string ERROR_INVALID = "licenses.component.error.invalid.license.file";
        private const string ERROR_INVALID_FILES = "licenses.component.error.invalid.license.files";
        private const string ERROR_EXIST = "licenses.component.error.upload.license";
        private const string ERROR_UPLOAD = "licenses.component.error.upload.licenses";
        private const string ERROR_UNSUPPORT = "licenses.component.error.upload.unsupported.file";

        public override object Process(Func<string, string, System.IO.Stream, StorageFile> save, string path, string fileName, System.IO.Stream stream, System.Security.Principal.IPrincipal user, string client)
        {
            // The extension check ignores case, so "A.ZIP" and "b.LIC" pass, while "c.txt" gets
            // the unsupported-file error naming the file.
            if (!CheckFileType(fileName))
            {
                return this.CreateErrorDto(ERROR_UNSUPPORT, fileName);
            }

            object result = null;
            // A .zip upload is treated as a batch of license files, not as a license package; a
            // package inside it is recognised per entry by StrogeLicense.
            if (fileName.EndsWith(ZIP_FILENAME_EXTENSION, StringComparison.OrdinalIgnoreCase))
            {
                result = this.StrogeLicenses(save, stream);
            }
            else
            {
                result = this.StrogeLicense(save, fileName, stream);
            }

            if (result != null && !(result is UploadErrorDto))
            {
                Helper.AddAudit(client, user, "PrinterApplication", "ImportLicense", "dam", "dam.audit.license.import", new List<string>() { fileName });
            }

            return result;
        }

        private bool CheckFileType(string fileName)
        {
            if (!fileName.EndsWith(ZIP_FILENAME_EXTENSION, StringComparison.OrdinalIgnoreCase) && 
                !fileName.EndsWith(LICENSE_FILENAME_EXTENSION, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Imports each archive entry on its own, so entries stored before a failing one stay
        /// stored. The list of licenses is returned only when no entry failed.
        /// </summary>
        private object StrogeLicenses(Func<string, string, System.IO.Stream, StorageFile> save, System.IO.Stream stream)
        {
            var failedItems = new List<string>();
            var licenseModels = new List<License>();
            try
            {
                using (ZipArchive archive = new ZipArchive(stream))
                {
                    foreach (var entry in archive.Entries)
                    {
                        // Directory entries have an empty Name and are skipped.
                        if (!string.IsNullOrEmpty(entry.Name))
                        {
                            var result = this.StrogeLicense(save, entry.Name, entry.Open());
                            if (result is UploadErrorDto)
                            {
                                failedItems.Add(entry.Name);
                            }
                            else
                            {
                                licenseModels.Add(result as License);
                            }
                        }
                    }
                }

                if (failedItems.Count == 0)
                {
                    return licenseModels;
                }

                return this.CreateErrorDto(failedItems);
            }
            catch (System.Exception)
            {
                // Exceptions from opening the batch, or from an entry's storage step other than
                // the parse failures handled inside, end up here as one generic batch error.
                return this.CreateErrorDto(ERROR_INVALID_FILES);
            }
        }

        /// <summary>
        /// Copies the input into a seekable memory buffer so it can be probed, rewound and saved;
        /// zip entry streams cannot seek.
        /// </summary>
        private object StrogeLicense(Func<string, string, System.IO.Stream, StorageFile> save, string fileName, Stream stream)
        {
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                memoryStream.Position = 0;
                // A zip with at least one entry is a package. Any other content, including an
                // empty zip, goes to the single-file parser.
                if (this.IsLicensePackage(memoryStream))
                {
                    return this.StrogeLicensePackageLicense(save, fileName, memoryStream);
                }

                return this.StrogeOtherLicense(save, fileName, memoryStream);
            }
        }

        private object StrogeLicensePackageLicense(Func<string, string, System.IO.Stream, StorageFile> save, string fileName, Stream stream)
        {
            var licenses = new List<License>();
            try
            {
                using (ZipArchive archive = new ZipArchive(stream))
                {
                    foreach (var entry in archive.Entries)
                    {
                        // Only .lic entries count; other files in the package are ignored here but
                        // are still saved with it.
                        if (!string.IsNullOrEmpty(entry.Name) && entry.Name.EndsWith(LICENSE_FILENAME_EXTENSION, StringComparison.OrdinalIgnoreCase))
                        {
                            var libcense = this.ReadLicense(entry);
                            licenses.Add(libcense);
                        }
                    }

                    if (licenses.Count == 0)
                    {
                        return this.CreateErrorDto(ERROR_INVALID);
                    }

                    // The merged license takes its identity from the first .lic entry, so the
                    // duplicate check below uses that entry's FileId.
                    var license = this.GenerateLicensePackageLicense(licenses);
                    using (PrinterDamProvider provider = new PrinterDamProvider())
                    {
                        var oldLicense = provider.GetLicense(license.FileId);
                        if (oldLicense != null)
                        {
                            return this.CreateErrorDto(ERROR_EXIST, oldLicense.FileId.ToString());
                        }

                        // Reading entries moved the buffer's position, so it is rewound to save
                        // the whole package file, not just its .lic parts.
                        stream.Position = 0;
                        license.StorageFile = save(license.LogicalPath, fileName, stream);
                        return provider.AddOrUpdateLicense(license);
                    }
                }
            }
            catch (System.Exception)
            {
                // Unreadable package entries, a failed save or a provider error all become the
                // invalid-license error.
                return this.CreateErrorDto(ERROR_INVALID);
            }
        }

        private object StrogeOtherLicense(Func<string, string, System.IO.Stream, StorageFile> save, string fileName, Stream stream)
        {
            using (StreamReader reader = new StreamReader(stream))
            {
                License license = null;
                try
                {
                    license = LicenseFileReader.Read(reader);
                }
                catch (System.Exception)
                {
                    // Only parse failures are caught here; errors from the provider or the save
                    // callback propagate to the caller.
                    return this.CreateErrorDto(ERROR_INVALID);
                }

                using (PrinterDamProvider provider = new PrinterDamProvider())
                {
                    var oldLicense = provider.GetLicense(license.FileId);
                    if (oldLicense != null)
                    {
                        return this.CreateErrorDto(ERROR_EXIST, oldLicense.FileId.ToString());
                    }

                    // Reading the license advanced the buffer, so it is rewound to store the
                    // file's full content.
                    stream.Position = 0;
                    license.StorageFile = save(license.LogicalPath, fileName, stream);
                    return provider.AddOrUpdateLicense(license);
                }
            }
        }

        /// <summary>
        /// Check whether the stream is license package
        /// A stream is license package only when it can be convert to a zip archive
        /// </summary>
        /// <param name="stream">license stream</param>
        /// <returns>True: license stream is license package; False: unknown</returns>
        private bool IsLicensePackage(Stream stream)
        {
            // The probe works on its own copy because ZipArchive closes the stream it wraps, which
            // would leave the caller's buffer unusable.
            using (MemoryStream memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                memoryStream.Position = 0;
                // The caller's stream is rewound after the copy so it can be read again from the
                // start.
                stream.Position = 0;

                try
                {
                    using (ZipArchive archive = new ZipArchive(memoryStream))
                    {
                        var entries = archive.Entries;
                        return entries != null && entries.Count > 0;
                    }
                }
                catch (System.Exception)
                {
                    // Anything that fails to parse as a zip is treated as a plain license file
                    // rather than an error.
                    return false;
                }
            }
        }

        private License ReadLicense(ZipArchiveEntry licenseEntry)
        {
            // Parse errors here propagate to the catch in StrogeLicensePackageLicense.
            using (StreamReader reader = new StreamReader(licenseEntry.Open()))
            {
                return LicenseFileReader.Read(reader);
            }
        }
        
        /// <summary>
        /// Merges the package's licenses into one inactive option-package license. FileId,
        /// FileVersion, SerialNos and FunctionId come from the first entry, and Functions lists
        /// every entry's FunctionId in archive order: entries f1, f2, f3 give FunctionId f1 and
        /// Functions [f1, f2, f3].
        /// </summary>
        private License GenerateLicensePackageLicense(List<License> licenses)
        {
            if (licenses == null || licenses.Count == 0)
            {
                return null;
            }

            return new License
            {
                FileId = licenses[0].FileId,
                FileVersion = licenses[0].FileVersion,
                SerialNos = licenses[0].SerialNos,
                Active = false,
                Category = LicenseCategory.OptionPackage,
                FunctionId = licenses[0].FunctionId,
                Functions = licenses.Select(l => l.FunctionId).ToArray()
            };
        }

        private UploadErrorDto CreateErrorDto(string resourceId, string argInfo = "")
        {
            return new UploadErrorDto
            {
                Type = TYPE_LICENSE,
                ResourceId = resourceId,
                ArgInfo = argInfo
            };
        }

        /// <summary>
        /// Quotes each failed name and joins them with commas, so ["x.lic", "y.lic"] gives
        /// "'x.lic','y.lic'". Removing the trailing comma needs a non-empty list, which
        /// StrogeLicenses ensures by calling this only after a failure.
        /// </summary>
        private UploadErrorDto CreateErrorDto(List<string> names)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            names.ForEach((item) => { sb.Append(string.Format("'{0}'", item) + ","); });
            sb.Remove(sb.Length - 1, 1);
            return new UploadErrorDto
            {
                Type = TYPE_LICENSE,
                ResourceId = ERROR_UPLOAD,
                ArgInfo = sb.ToString()
            };
        }
    }
}
