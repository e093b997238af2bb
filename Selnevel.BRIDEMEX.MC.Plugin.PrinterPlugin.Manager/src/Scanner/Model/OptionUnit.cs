/*
 * Maps one option unit entry onto the generic numeric and string columns of a DeviceResource row.
 * ColumnsMap publishes the same property-to-column pairs that the property accessors use. The DTO
 * constructor and ToDto copy type, description and location in both directions, and DeviceId is
 * set only when building from a DTO.
 */
using System;
using System.Collections.Generic;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Scanner.Model
{
    /// <summary>
    /// Row of SYS_DeviceResources table with ResType='OptionUnit'.
    /// </summary>
    public class OptionUnit: DeviceResource
    {
        /// <summary>
        /// Location is stored in Num1 and the description in Str0, even though the description is
        /// declared before the location below.
        /// </summary>
        private static readonly IDictionary<string, string> map = new Dictionary<string, string>
        {
            {"OptionUnitType", "Num0"},
            {"OptionUnitLocation", "Num1"},
            {"OptionUnitDescription", "Str0"},
        };
        public override IDictionary<string, string> ColumnsMap => map;

        public int OptionUnitType
        {
            get => Num0;
            set => Num0 = value;
        }

        public string OptionUnitDescription
        {
            get => Str0;
            set => Str0 = value;
        }

        public int OptionUnitLocation
        {
            get => Num1;
            set => Num1 = value;
        }

        /// <summary>
        /// Needed by EntityFramework.
        /// </summary>
        public OptionUnit() { }

        /// <summary>
        /// DeviceId ties the new row to its device. The DTO itself carries no device identity.
        /// </summary>
        public OptionUnit(Guid deviceId, OptionUnitDto dto)
        {
            DeviceId = deviceId;
            OptionUnitType = dto.OptionUnitType;
            OptionUnitDescription = dto.OptionUnitDescription;
            OptionUnitLocation = dto.OptionUnitLocation;
        }

        public OptionUnitDto ToDto()
        {
            return new OptionUnitDto
            {
                OptionUnitType = OptionUnitType,
                OptionUnitDescription = OptionUnitDescription,
                OptionUnitLocation = OptionUnitLocation,
            };
        }
    }
}
