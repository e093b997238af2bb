/*
 * Maps a device's DCM platform and security-policy support onto the generic string columns Str0
 * and Str1 of a DeviceResource. ColumnsMap tells the base which column holds which property. The
 * constructor that takes a DTO stores enum names instead of numbers, and Enum.GetName yields null
 * for a value that is not defined in the enum, which leaves that column null.
 */
using System;
using System.Collections.Generic;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model
{
    public class SPAbility : DeviceResource
    {
        /// <summary>
        /// The map is static and shared by every instance, so every SPAbility row uses the same two
        /// columns.
        /// </summary>
        private static readonly IDictionary<string, string> map =
                                new Dictionary<string, string>()
                                        {
                                            { "DevicePlatform", "Str0" },
                                            { "SecurityPolicySupport", "Str1" },
                                        };

        public override IDictionary<string, string> ColumnsMap
        {
            get { return map; }
        }

        public string DevicePlatform
        {
            get
            {
                return this.Str0;
            }
            set
            {
                this.Str0 = value;
            }
        }

        public string SecurityPolicySupport
        {
            get
            {
                return this.Str1;
            }
            set
            {
                this.Str1 = value;
            }
        }

        public SPAbility()
        {
        }

        /// <summary>
        /// Convert printerDto to Node.
        /// </summary>
        public SPAbility(Guid deviceId, DcmAbilityAcquireResultDto dto)
        {
            this.DeviceId = deviceId;
            this.DevicePlatform = Enum.GetName(typeof(DevicePlatform), dto.Type);
            this.SecurityPolicySupport = Enum.GetName(typeof(SpSupport), dto.SecurityPolicySupport);
        }
    }
}
