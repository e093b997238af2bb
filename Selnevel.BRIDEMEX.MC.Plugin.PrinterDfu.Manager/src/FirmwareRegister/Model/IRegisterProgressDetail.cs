namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Model
{
    /// <summary>
    /// 登録進捗状況の詳細を示すインターフェース
    /// なるべくFileNameプロパティは定義すること
    /// </summary>
    public interface IRegisterProgressDetail
    {

        /// <summary>
        /// ファイル名（パス）
        /// </summary>
        string FileName { get; set; }
    }
}
