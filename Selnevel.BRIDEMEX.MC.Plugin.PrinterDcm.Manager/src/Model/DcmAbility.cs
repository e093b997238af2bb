/*
 * Stores a device's DCM capabilities as a DeviceResource by mapping each typed property onto a
 * generic numeric or string column listed in ColumnsMap, and offers static lookups over the stored
 * records. The single-device helpers open a NodeProvider, read the device's DcmAbility resources
 * and use only the first one; they return an empty string or false when there are none. The
 * multi-device helpers pass ids to PrinterDcmProvider filters in chunks and merge the matches into
 * a set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model
{
    public class DcmAbility : DeviceResource
    {
        /// <summary>
        /// HasCertAbility accepts a device only if its stored platform name is in this list, and
        /// DevicesHasCertAbility filters by the same list.
        /// </summary>
        public static readonly string[] CertSupportedPlatforms = new string[] { "NADA_XPT" };

        private static readonly IDictionary<string, string> map = new Dictionary<string, string>
        {
            { "IsSupport", "Num0" },
            { "CertSupport", "Num1" },
            { "DevicePlatform", "Str0" },
            { "Version", "Str1" },
            { "SpecificationId", "Str2" },
        };

        public DcmAbility()
        {
        }

        public DcmAbility(Guid deviceId, DcmAbilityAcquireResultDto dto)
        {
            DeviceId = deviceId;
            // Enum.GetName returns null when dto.Type matches no DevicePlatform member, so
            // DevicePlatform can be null.
            DevicePlatform = Enum.GetName(typeof(DevicePlatform), dto.Type);
            Version = dto.Version;
            IsSupport = dto.Support;
            CertSupport = dto.CertificateSupport;
            SpecificationId = dto.SpecificationId;
        }

        public override IDictionary<string, string> ColumnsMap => map;

        public bool IsSupport
        {
            // Stored as 1 or 0; any nonzero column value reads as true.
            get { return Num0 != 0; }
            set { Num0 = value ? 1 : 0; }
        }

        public bool CertSupport
        {
            get { return Num1 != 0; }
            set { Num1 = value ? 1 : 0; }
        }

        public string DevicePlatform
        {
            get { return Str0; }
            set { Str0 = value; }
        }

        public string Version
        {
            get { return Str1; }
            set { Str1 = value; }
        }

        public string SpecificationId
        {
            // Null is turned into an empty string on both read and write, so this getter does not
            // return null.
            get { return Str2 ?? string.Empty; }
            set { Str2 = value ?? string.Empty; }
        }

        public static string GetSpecId(Guid deviceId)
        {
            using (var nodeProvider = new NodeProvider())
            {
                var data = nodeProvider.GetResources<DcmAbility>(deviceId);
                if (data != null && data.Count() > 0)
                {
                    return data.ElementAt(0).SpecificationId ?? "";
                }
            }
            return "";
        }

        public static string GetPlarform(Guid deviceId)
        {
            using (var nodeProvider = new NodeProvider())
            {
                var data = nodeProvider.GetResources<DcmAbility>(deviceId);
                if (data != null && data.Count() > 0)
                {
                    return data.ElementAt(0).DevicePlatform ?? "";
                }
            }
            return "";
        }

        public static bool HasCertAbility(Guid deviceId)
        {
            using (var nodeProvider = new NodeProvider())
            {
                var data = nodeProvider.GetResources<DcmAbility>(deviceId);
                if (data != null && data.Count() > 0)
                {
                    // Both the support flag and a listed platform are required, so a NADA_XPT
                    // device with CertSupport false still returns false.
                    return data.ElementAt(0).CertSupport && CertSupportedPlatforms.Contains(data.ElementAt(0).DevicePlatform);
                }
            }
            return false;
        }

        /// <summary>
        /// Query store for actual DCM abilities for each device ID and see which devices support certification and which do not.
        /// </summary>
        public static IEnumerable<Guid> DevicesHasCertAbility(IEnumerable<Guid> deviceIds)
        {
            return DevicesHasPlatforms(deviceIds, CertSupportedPlatforms);
        }

        public static IEnumerable<Guid> DevicesHasPlatforms(IEnumerable<Guid> deviceIds, IEnumerable<string> platforms)
        {
            var result = new HashSet<Guid>();
            // A new provider is opened for each chunk of ids, sized by ChunkSize, and ToArray
            // reads all matches before that provider is disposed.
            foreach (var chunk in deviceIds.SliceIntoChunk(ChunkSize))
            {
                using (var pr = new PrinterDcmProvider())
                {
                    foreach (var id in pr.FilterDcmByPlatforms(chunk, platforms).ToArray())
                    {
                        // The set drops duplicates, so an id that repeats in the input or matches
                        // twice is returned once; the order of the result is not defined.
                        result.Add(id);
                    }
                }
            }

            return result;
        }

        public static IEnumerable<Guid> DevicesHasSpenIds(IEnumerable<Guid> deviceIds, IEnumerable<string> specIds)
        {
            var result = new HashSet<Guid>();
            foreach (var chunk in deviceIds.SliceIntoChunk(ChunkSize))
            {
                using (var pr = new PrinterDcmProvider())
                {
                    // Uses the same chunking as DevicesHasPlatforms but filters by specification
                    // id instead of platform.
                    foreach (var id in pr.FilterDcmBySpecificationIds(chunk, specIds).ToArray())
                    {
                        result.Add(id);
                    }
                }
            }

            return result;
        }

        private const int ChunkSize = 2000;
    }
}
