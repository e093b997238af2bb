/*
 * Imports an uploaded application package: the stream is opened as a zip, its manifest becomes an
 * Application, and an upload whose id and version already exist is rejected. The rest of the work
 * goes through the virtual HandleAplication hook, which subclasses override and whose default
 * stores the file through the caller's save callback and records the application in the provider.
 * An audit entry is written only when the hook returns an Application. Every other outcome is
 * passed back as returned, and any exception becomes the invalid-file error.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.StorageActions
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Security.Principal;
    using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
    using Selnevel.BRIDEMEX.MC.Node.Storage;
    using Selnevel.BRIDEMEX.MC.Node.Storage.Model;
    using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;
    using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model;

    public class ApplicationStorageAction : StorageActionC
    {
        protected const string TYPE_APPLICATION = "Application";
        protected const string ERROR_INVALID = "licenses.component.error.invalid.application.file";
        protected const string ERROR_EXIST = "applications.component.error.upload.application";

        /// <summary>
        /// Process application file
        /// </summary>
        /// <param name="save">save stream action</param>
        /// <param name="path">path</param>
        /// <param name="fileName">file name</param>
        /// <param name="stream">stream</param>
        /// <param name="user">visit user</param>
        /// <param name="client">the client machine name</param>
        /// <returns>data or error object if failed, it will return error dto; else it will return created application object</returns>
        public override object Process(Func<string, string, System.IO.Stream, StorageFile> save, string path, string fileName, System.IO.Stream stream, System.Security.Principal.IPrincipal user, string client)
        {
            try
            {
                // ZipArchive closes the upload stream when it is disposed, so the hook must finish
                // its reads and the save inside this block.
                using (ZipArchive archive = new ZipArchive(stream))
                {
                    Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model.Application app = null;
                    using (PrinterDamProvider provider = new PrinterDamProvider())
                    {
                        Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model.ManifestFile manifest = Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model.ManifestFile.CreateFrom(Selnevel.BRIDEMEX.MC.Commons.FileUtils.NameValues.ReadManifest(archive));
                        app = new Application();
                        app.Set(manifest);
                        
                        // Duplicates are matched on id plus version, so a new version of an
                        // existing application is accepted.
                        if (provider.GetApplication(app.Id, app.Version) != null)
                        {
                            return this.CreateErrorDto(ERROR_EXIST, fileName);
                        }
                        
                        object result = this.HandleAplication(save, app, provider, fileName, stream, archive);
                        // Error DTOs and the null returned for missing arguments skip the audit.
                        if (result is Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model.Application)
                        {
                            Helper.AddAudit(client, user, "PrinterApplication", "ImportApplication", "dam", "dam.audit.application.import", new List<string>() { path });
                        }

                        return result;
                    }
                }
            }
            catch
            {
                // Any failure, such as a stream that is not a zip or a manifest that cannot be
                // read, is reported as the same invalid-file error.
                return this.CreateErrorDto(ERROR_INVALID);
            }
        }

        protected virtual object HandleAplication(Func<string, string, System.IO.Stream, StorageFile> save, Application app, PrinterDamProvider provider, string fileName, System.IO.Stream stream, ZipArchive archive)
        {
            return this.SaveAplication(save, app, provider, fileName, stream, archive);
        }

        /// <summary>
        /// Returns null without saving when any argument is null. Otherwise it stores the package
        /// under the application's logical path and persists the application through the provider.
        /// </summary>
        protected Application SaveAplication(Func<string, string, System.IO.Stream, StorageFile> save, Application app, PrinterDamProvider provider, string fileName, System.IO.Stream stream, ZipArchive archive)
        {
            if (save == null || provider == null || stream == null || archive == null || app == null)
            {
                return null;
            }
            // The manifest read left the stream at the zip's central directory: the whole file is saved.
            stream.Position = 0;
            var storage = save(app.GetLogicalPath(), fileName, stream);
            // If the save callback returns no file, FileName is set to null and the application is
            // still persisted.
            app.FileName = storage?.FileName;
            provider.AddOrUpdateApplication(app);
            return app;
        }

        protected UploadErrorDto CreateErrorDto(string resourceId, string argInfo = "")
        {
            return new UploadErrorDto
            {
                Type = TYPE_APPLICATION,
                ResourceId = resourceId,
                ArgInfo = argInfo
            };
        }
    }
}
