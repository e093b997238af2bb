/*
 * Maps one firmware entry onto the generic numeric and string columns of a DeviceResource row.
 * ColumnsMap publishes the same property-to-column pairs that the property accessors use. The DTO
 * constructor and ToDto convert between the row and FirmwareDto. ToDto carries no DeviceId, so the
 * device link exists only on the row side.
 */
using System;
using System.Collections.Generic;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Scanner.Model
{
    /// <summary>
    /// Row of SYS_DeviceResources table with ResType="Firmware".
    /// </summary>
    public class Firmware : DeviceResource
    {
        /// <summary>
        /// These pairs must stay in step with the property accessors below. For example, Name is
        /// read and written through Str0, matching its entry here.
        /// </summary>
        private static readonly IDictionary<string, string> map = new Dictionary<string, string>
        {
            {"FirmwareType", "Num0"},
            {"Name", "Str0"},
            {"Localize", "Str1"},
            {"Version", "Str2"},
            {"Revision", "Str3"},
        };
        public override IDictionary<string, string> ColumnsMap => map;

        public int FirmwareType
        {
            get => Num0;
            set => Num0 = value;
        }

        public string Name
        {
            get => Str0;
            set => Str0 = value;
        }

        public string Localize
        {
            get => Str1;
            set => Str1 = value;
        }

        public string Version
        {
            get => Str2;
            set => Str2 = value;
        }

        public string Revision
        {
            get => Str3;
            set => Str3 = value;
        }

        /// <summary>
        /// Needed by EntityFramework.
        /// </summary>
        public Firmware() { }

        public Firmware(Guid deviceId, FirmwareDto dto)
        {
            DeviceId = deviceId;
            // The enum is stored in Num0 as its integer value.
            FirmwareType = (int)dto.Type;
            Name = dto.Name;
            Localize = dto.Localize;
            Version = dto.Version;
            Revision = dto.Revision;
        }

        public FirmwareDto ToDto()
        {
            return new FirmwareDto
            {
                Type = (FirmwareType)(byte)FirmwareType,
                Name = Name,
                Localize = Localize,
                Version = Version,
                Revision = Revision,
            };
        }
    }
}
