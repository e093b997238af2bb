/*
 * Defines byte-backed firmware categories, numbered upward from 1.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma
{
    /// <summary>
    /// enum for firmware type
    /// </summary>
    public enum FirmwareType : byte
    {
        /// <summary>
        /// Starting at 1 leaves 0, the default value, unnamed; each later member adds one, so
        /// ControllerPlatform is 21.
        /// </summary>
        DocumentFeeder = 1,
        Finisher,
        Other,
        Main,
        Scan,
        Print,
        FaxBoard,
        PdlBoard,
        TrayDeck,
        BootRom,
        FaxBoard2,
        Stacker,
        PerfectBinder,
        Folder,
        Puncher,
        Inserter,
        SaddleStitcher,
        Trimmer,
        Accessory,
        ExternalController,
        ControllerPlatform
    }
}
