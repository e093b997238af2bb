namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Model
{
    /// <summary>更新対象範囲</summary>
    public enum UpdateRange
    {
        /// <summary>差分情報 </summary>
        OnlyDifference,

        /// <summary>全件 </summary>
        All
    }
}
