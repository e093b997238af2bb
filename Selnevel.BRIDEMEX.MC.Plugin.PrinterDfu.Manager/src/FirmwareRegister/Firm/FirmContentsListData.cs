using System.Xml;
using Selnevel.BRIDEMEX.MC.CdsService.Common;
using Selnevel.BRIDEMEX.MC.CdsService.Model;
using NLog;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Firm
{
    /// <summary>
    /// FirmContentsListFileのデータ
    /// </summary>
    public class FirmContentsListData
    {
        /// <summary>
        /// インポート対象のファミリ
        /// </summary>
        public string ImportFamily { get; set; } = string.Empty;
        /// <summary>
        /// 登録済みファミリ
        /// </summary>
        public string RegisteredFamily { get; set; } = string.Empty;
        /// <summary>
        /// 登録済みバージョン
        /// </summary>
        public string RegisteredVersion { get; set; } = string.Empty;
        /// <summary>
        /// ImportNode
        /// </summary>
        public XmlNode ImportNode { get; set; }
    }
}
