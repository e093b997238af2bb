/*
 * Deletes .cer files under App_Data/certificates that don't belong to a known agent. It keeps each
 * file named after an agent's id plus ".cer", and one further fixed name, and removes every other
 * .cer file in that folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Selnevel.BRIDEMEX.MC.Node.Storage.Cleanup;
using Selnevel.BRIDEMEX.MC.Node;

namespace Selnevel.BRIDEMEX.MC.ManagerCore
{
    public class BaseDataCleaner : IDataCleaner
    {
        public void Clean()
        {
            CleanCertFiles();
        }

        private void CleanCertFiles()
        {
            var existFileNames = new List<string>();

            using (var provider = new NodeProvider())
            {
                existFileNames = provider.GetAgents(null).Select(a => a.AgentId.ToString() + ".cer").ToList();
            }

            existFileNames.Add(Guid.Empty.ToString() + ".cer");

            var certPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "certificates");
            var certFiles = Directory.GetFiles(certPath, "*.cer");

            foreach (var filePath in certFiles)
            {
                // The name check is exact and case-sensitive, so a file whose name differs from an
                // agent's only in letter case is deleted.
                if (!existFileNames.Contains(Path.GetFileName(filePath)))
                    File.Delete(filePath);
            }
        }
    }
}
