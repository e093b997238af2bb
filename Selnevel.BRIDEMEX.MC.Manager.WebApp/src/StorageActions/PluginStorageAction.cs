/*
 * Handles uploads meant as plugin packages, and only Admin or API users may use it. Any file
 * already at path is removed, the upload is stored through the save delegate, and the saved file
 * is opened as a package. The package is then checked against the plugins resource folder under
 * the application base directory. If it can be installed the package is returned; otherwise, or if
 * reading or checking throws, the stored file is deleted again and null is returned.
 */
using System;
using System.IO;
using System.Security.Principal;

using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.Node.Storage;
using Selnevel.BRIDEMEX.MC.Node.Storage.Model;


namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.StorageActions
{
    public class PluginStorageAction : StorageAction
    {
        public override object Process(Func<string, string, Stream, StorageFile> save, string path, string fileName, Stream stream, IPrincipal user)
        {
            if (!user.IsInRole("Admin") && !user.IsInRole("API"))
            {
                throw new McWebApiException(System.Net.HttpStatusCode.Forbidden, "do no have access right.");
            }

            StorageManager sm = new StorageManager();
            sm.Delete(path);
            StorageFile file = save(path, fileName, stream);

            // The saved file's PhysicalPath is relative to the storage root, so it is joined to
            // StorageRootDir to open it.
            var pkgFilePath = Path.Combine(StorageManager.StorageRootDir, file.PhysicalPath);
            try
            {
                var info = new Selnevel.BRIDEMEX.MC.Commons.Packages.PackageFile(pkgFilePath);
                var pkg = info.Package;

                var baseDir = AppDomain.CurrentDomain.BaseDirectory;
                var resourceDir = Path.Combine(baseDir, "resource", "plugins");
                var pm = new Selnevel.BRIDEMEX.MC.Commons.Packages.PackageManager(resourceDir, baseDir);
                // This only checks installability; the package object is returned as the upload's
                // result.
                if (pm.CanInstallPackages(new[] { pkg }))
                {
                    return pkg;
                }
            }
            catch (Exception)
            {
                // Error, revert.
            }
            // Reached on a failed check or any exception, so a rejected upload leaves no file
            // behind.
            sm.Delete(path);
            return null;
        }
    }
}
