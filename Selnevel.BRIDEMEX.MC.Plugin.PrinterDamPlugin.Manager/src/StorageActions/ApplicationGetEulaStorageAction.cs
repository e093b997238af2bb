/*
 * Handles an uploaded application package by first reading EULA data from its archive. An
 * unreadable EULA section yields the invalid-file error, and a package with one or more EULAs is
 * returned with them attached but is not stored. Only packages with no EULAs go on to the base
 * class save path.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.StorageActions
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using Selnevel.BRIDEMEX.MC.ManagerCore.Model;
    using Selnevel.BRIDEMEX.MC.Node.Storage.Model;
    using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model;
    using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Utility;

    public class ApplicationGetEulaStorageAction : ApplicationStorageAction
    {
        protected override object HandleAplication(Func<string, string, System.IO.Stream, StorageFile> save, Application app, PrinterDamProvider provider, string fileName, System.IO.Stream stream, ZipArchive archive)
        {
            if (save == null || provider == null || stream == null || archive == null || app == null)
            {
                return null;
            }

            List<EulaData> eulaDatas;
            if (!EulaHelper.ReadEulaData(archive, out eulaDatas))
            {
                return this.CreateErrorDto(ERROR_INVALID);
            }

            // Because the caller audits any returned Application, this early return is still
            // recorded as an import.
            if (eulaDatas.Count >= 1)
            {
                app.Eulas = eulaDatas;
                app.Eulas = eulaDatas;
                return app;
            }

            return this.SaveAplication(save, app, provider, fileName, stream, archive);
        }
    }
}
