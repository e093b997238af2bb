/*
 * Marks what extra value a message carries: none, base set id, additional set id or data band.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Model
{
    /// <summary>
    /// メッセージの付加情報種類
    /// </summary>
    public enum MessageAdditionalType
    {
        None,
        BaseSetId,
        AdditionalSetId,
        DataBand
    }
}
