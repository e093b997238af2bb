/*
 * Resolves which devices a license covers and pairs each license with each of its devices.
 * ExtractDevicesFromLicense picks devices by serial number, or else by device ids plus group
 * membership. MergeWithDevice flattens a license sequence through it into DeviceWithLicense items
 * that carry a DTO copy of the license fields.
 */
using System.Linq;
using System.Collections.Generic;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model;
using DeviceWithLicense = Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Model.DeviceWithLicense;
using LicenseDto = Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA.LicenseDto;
using LicenseCategory = Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA.LicenseCategory;
using System;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager
{
    public static class Extension
    {
        public static IEnumerable<DeviceBase> ExtractDevicesFromLicense(this License license, NodeProvider nodeProvider)
        {

            if (license.SerialNos.Any())
            {
                // A "*" anywhere in SerialNos skips serial matching, so the license falls through
                // to device ids and groups, the same as with an empty list.
                if (!license.SerialNos.Any(serialNo => serialNo == "*"))
                    return nodeProvider.GetDevices().Where(d => license.SerialNos.Contains(d.SerialNumber));
            }

            var result = nodeProvider.GetDevices(license.DeviceIds, true).ToList(); 
            var subresult = (nodeProvider.GetDeviceGroups()
                .Where(x => license.GroupIds.Contains(x.GroupId))
                .ToList().SelectMany(group => nodeProvider.GetGroupMembers(group)));

            result.AddRange(subresult);
            // A device listed by id and also found in a group is kept once; e.g. ids [A] plus
            // group members [A, B] give A, B.
            return result.DistinctByDeviceId();
        }

        public static IEnumerable<DeviceWithLicense> MergeWithDevice(this IEnumerable<License> source, NodeProvider nodeProvider)
        {
            // The query is deferred, so devices are looked up only on enumeration. Category is
            // converted by name, so Enum.Parse throws if the DTO enum has no member of that name.
            var result = from lic in source
                         from device in ExtractDevicesFromLicense(lic, nodeProvider)
                         select new DeviceWithLicense
                         {
                             DeviceBase = device,
                             License = new LicenseDto
                             {
                                 ApplicationId = lic.ApplicationId,
                                 FileId = lic.FileId,
                                 LogicalPath = lic.LogicalPath,
                                 Category = (LicenseCategory)Enum.Parse(typeof(LicenseCategory), lic.Category.ToString()),
                                 Functions = lic.Functions
                             }
                         };

            return result;
        }

    }
}
