namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.SsDb
{
    // Named by InteractiveConverters (which imports only System namespaces) and schema_support.
    /// <summary>One field of a struct value as the settings database describes it (StructConverter).</summary>
    public class StructDetailUiModel
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public string Unit { get; set; }
        public string Value { get; set; }
        public string Alias { get; set; }
    }
}

namespace Selnevel.BRIDEMEX.MC.PrinterDcm.DTO.UI { }
namespace Selnevel.BRIDEMEX.MC.PrinterDcm.DTO.UI.Setting { }
