namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device.Base
{
    /// <summary>
    /// 集約タイプ
    /// </summary>
    public enum SummaryType
    {
        /// <summary>
        /// サービスコール数
        /// </summary>
        ServiceCall = 0,

        /// <summary>
        /// サービスコール数 + エラー数
        /// </summary>
        ServiceCallOrError = 1,

        /// <summary>
        /// サービスコール数 + エラー数 + 警告数
        /// </summary>
        ServiceCallOrErrorOrWarning = 2,

        /// <summary>
        /// 通信不良数
        /// </summary>
        NoResponse = 3,

        /// <summary>
        /// 通信不良数 + ダウン数
        /// </summary>
        NoResponseOrDown = 4
    }
}
