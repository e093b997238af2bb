/*
 * Deletes stored files under the AbmAddressBookDelivery storage path unless a running or waiting
 * AbmAddressBookDelivery task still needs them. Active task IDs are gathered first. ToList
 * materializes them inside the using block, before the provider is disposed. Each listed file is
 * then kept or deleted by matching those IDs against its logical path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Node.Storage;
using Selnevel.BRIDEMEX.MC.Node.Storage.Cleanup;
using Selnevel.BRIDEMEX.MC.Node.Storage.Model;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.AddressBookDelivery
{
    public class AbmAddressBookDeliveryDataCleaner : IDataCleaner
    {
        public void Clean()
        {
            IEnumerable<Guid> duringExectionAbmTaskIds;
            using (var taskControl = new TaskControlProvider())
            {
                duringExectionAbmTaskIds =
                    taskControl.GetTaskInstances("AbmAddressBookDelivery")
                    .Where(
                    x =>
                        (x.Status == (SubtaskInstanceDTO.TaskStatus.RUNNING) || x.Status == (SubtaskInstanceDTO.TaskStatus.WAITING))
                        ).Select(y => y.TaskId).ToList();
            }

            StorageManager storageManager = new StorageManager();
            ICollection<StorageFile> storageFiles = storageManager.List("AbmAddressBookDelivery/*", true);
            
            // A null listing means there is nothing to inspect, so the method returns without
            // deleting.
            if (storageFiles == null)
            {
                return;
            }

            storageFiles.ToList().ForEach(file =>
            {
                // A file is kept when its logical path contains the text of any active task ID.
                // With no active tasks, Any is false for every file, so all listed files are
                // deleted.
                if (!duringExectionAbmTaskIds.Any(x => file.LogicalPath.Contains(x.ToString())))
                {
                    storageManager.Delete(file);
                }
            });
        }
    }
}
