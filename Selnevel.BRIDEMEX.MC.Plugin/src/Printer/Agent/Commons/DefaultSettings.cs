/*
 * Wraps the communication settings returned by RouterAPIFacade.GetCommSettings. The static method
 * passes them straight through, and each new instance stores that result in CommSettings, which
 * only this class can set.
 */
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;

namespace Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons
{
    /// <summary>
    /// デフォルトセットを提供するクラス
    /// </summary>
    public class DefaultSettings
    {
        /// <summary>
        /// 通信設定をキャッシュから取得して返す
        /// </summary>
        /// <returns>CommSettingsDTO</returns>
        public static CommSettingsDTO GetDefaultCommSettings()
        {
            return RouterAPIFacade.GetCommSettings();
        }

        /// <summary>
        /// デフォルトCommSettingsのコンストラクタ
        /// </summary>
        public DefaultSettings()
        {
            // Settings are read once per instance, so every construction makes its own call to the
            // facade.
            this.CommSettings = DefaultSettings.GetDefaultCommSettings();
        }

        /// <summary>
        /// getter, setter
        /// </summary>
        internal CommSettingsDTO CommSettings { get; private set; }
    }
}
