namespace Selnevel.BRIDEMEX.Protocol.Config.Abm
{
    using Common.Data;

    /// <summary>
    /// サービスの処理結果を保持するデータクラスです｡
    /// </summary>
    public class ServiceResult
    {
        /// <summary>
        /// Gets or sets サービスタイプを表すenumです。
        /// </summary>
        public ServiceType ServiceType { get; set; }

        /// <summary>
        /// Gets or sets 処理結果を表すenumです。
        /// </summary>
        public ExecuteResult ExecResult { get; set; }
    }
}
