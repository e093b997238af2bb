/*
 * Maps one interpreter entry onto the generic numeric and string columns of a DeviceResource row.
 * ColumnsMap publishes the same property-to-column pairs that the property accessors use. The DTO
 * constructor and ToDto copy the same four fields in both directions, and DeviceId is set only
 * when building from a DTO.
 */
using System;
using System.Collections.Generic;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Scanner.Model
{
    /// <summary>
    /// Row of SYS_DeviceResources table with ResType='Interpreter'.
    /// </summary>
    public class Interpreter: DeviceResource
    {
        /// <summary>
        /// LangFamily is the only numeric field, stored in Num0. The three text fields take Str0 to
        /// Str2 in order.
        /// </summary>
        private static readonly IDictionary<string, string> map = new Dictionary<string, string>
        {
            {"LangFamily", "Num0"},
            {"Description", "Str0"},
            {"LangLevel", "Str1"},
            {"Version", "Str2"},
        };
        public override IDictionary<string, string> ColumnsMap => map;

        public int LangFamily
        {
            get => Num0;
            set => Num0 = value;
        }

        public string Description
        {
            get => Str0;
            set => Str0 = value;
        }

        public string LangLevel
        {
            get => Str1;
            set => Str1 = value;
        }

        public string Version
        {
            get => Str2;
            set => Str2 = value;
        }

        /// <summary>
        /// Needed by EntityFramework.
        /// </summary>
        public Interpreter() { }

        /// <summary>
        /// DeviceId ties the new row to its device. The DTO itself carries no device identity.
        /// </summary>
        public Interpreter(Guid deviceId, InterpreterDto dto)
        {
            DeviceId = deviceId;
            LangFamily = dto.LangFamily;
            Description = dto.Description;
            LangLevel = dto.LangLevel;
            Version = dto.Version;
        }

        /// <summary>
        /// The returned DTO has no DeviceId, so callers must keep track of which device it came
        /// from.
        /// </summary>
        public InterpreterDto ToDto()
        {
            return new InterpreterDto
            {
                LangFamily = LangFamily,
                Description = Description,
                LangLevel = LangLevel,
                Version = Version,
            };
        }
    }
}
