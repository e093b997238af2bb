/*
 * Deletes stored firmware files under the public Firm storage area that the CDS service no longer
 * lists, but only while registration progress is None. The known paths are read once. Each stored
 * entry outside that set is then deleted in turn. The progress state is checked again before every
 * deletion, so a registration that starts mid-run stops the sweep.
 */
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.CdsService.Provider;
using Selnevel.BRIDEMEX.MC.Node.Storage;
using Selnevel.BRIDEMEX.MC.Node.Storage.Cleanup;
using Selnevel.BRIDEMEX.MC.Node.Storage.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Model;
using NLog;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister
{
    public class FirmwareDataCleaner : IDataCleaner
    {
        private static readonly Logger s_logger = LogManager.GetCurrentClassLogger();

        public void Clean()
        {
            if (!ProgressState.Instance.Is(RegisterProgress.None))
            {
                s_logger.Info("Register progress is not None. Skip clean.");
                return;
            }

            s_logger.Info("Clean start.");
            try
            {
                // Remove old firm data.
                IEnumerable<string> paths;
                using (CdsServiceProvider cdsServiceProvider = new CdsServiceProvider())
                {
                    // ToList forces the deferred Select to run while the provider is still open;
                    // the resulting paths are compared against each entry's LogicalPath below.
                    paths = cdsServiceProvider.GetFirmFiles().Select(f => f.FilePath).ToList();
                }

                StorageManager storageManager = new StorageManager();
                foreach (var s in storageManager.List(@"^public\\Firm\\.*\\.*\\.*", true).Where(s => !paths.Contains(s.LogicalPath)))
                {
                    if (!ProgressState.Instance.Is(RegisterProgress.None))
                    {
                        // The remaining files are left in place, and the finally block still logs
                        // the end.
                        return;
                    }
                    storageManager.Delete(s);
                    s_logger.Info("FirmFile [{0}] Deleted.", s.LogicalPath);
                }
            }
            finally
            {
                s_logger.Info("Clean end.");
            }
        }
    }
}
