/*
 * Persists a device's ability result as a generic device resource. IsSupport is kept in the
 * numeric column Num0 as 1 or 0, and DevicePlatform in the text column Str0 as an enum name. The
 * constructor converts from the result DTO and ToDto converts back.
 */
using System;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.AbilityAcquire.Model
{
    public class AbmAbility : DeviceResource
    {
        private static readonly IDictionary<string, string> map = new Dictionary<string, string>
        {
            {"IsSupport", "Num0"},
            {"DevicePlatform", "Str0"}
        };

        public override IDictionary<string, string> ColumnsMap { get { return map; } }

        public bool IsSupport
        {
            // Any nonzero Num0 reads as true, while the setter only writes 1 or 0.
            get { return Num0 == 0 ? false : true; }
            set { Num0 = value ? 1 : 0; }
        }

        public string DevicePlatform
        {
            get { return Str0; }
            set { Str0 = value; }
        }

        public AbmAbility() { }

        public AbmAbility(Guid deviceId, AbilityAcquireResultDto dto)
        {
            DeviceId = deviceId;
            IsSupport = dto.IsSupport;
            DevicePlatform = Enum.GetName(typeof(DevicePlatform), dto.DevicePlatform);
        }

        /// <summary>
        /// Requires Str0 to hold a defined DevicePlatform name; Enum.Parse throws on null or
        /// unknown text.
        /// </summary>
        public AbilityAcquireResultDto ToDto()
        {
            return new AbilityAcquireResultDto
            {
                IsSupport = IsSupport,
                DevicePlatform = (DevicePlatform)Enum.Parse(typeof(DevicePlatform), DevicePlatform)
            };
        }
    }
}
