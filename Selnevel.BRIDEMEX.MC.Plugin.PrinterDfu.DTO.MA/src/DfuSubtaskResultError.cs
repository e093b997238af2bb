/*
 * Gives each kind of firmware-update subtask failure a fixed identifier string. The code groups
 * them as device and firmware-file problems, SOAP and HTTP or socket communication failures, and a
 * catch-all unexpected error. The class holds no state and needs no setup, so any value can be
 * read at any time and is the same on every read.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.DTO.MA
{
    /// <summary>
    /// Every member is a static get-only property whose getter returns a string literal, so no
    /// value can be assigned or changed at run time. All values start with "dfu:subtask.log.", and
    /// all but the unexpected-error value go on with "firm.". Code that matches on a value must
    /// compare the whole string, since the shared prefix fits every member.
    /// </summary>
    public static class DfuSubtaskResultError
    {
        /// <summary>
        /// デバイスの発行した権限不足エラー
        /// </summary>
        public static string DevicePermissionErrorStr { get { return "dfu:subtask.log.firm.device.permission.error"; } }
        /// <summary>
        /// アップデート不要
        /// </summary>
        public static string UpdateUnneccessaryStr { get { return "dfu:subtask.log.firm.update.unneccessary.error"; } }
        /// <summary>
        /// ファームグループ未登録
        /// </summary>
        public static string FirmGroupNotExistStr { get { return "dfu:subtask.log.firm.group.not.exist.error"; } }
        /// <summary>
        /// ファームファイル未存在
        /// </summary>
        public static string FirmFileNotExistStr { get { return "dfu:subtask.log.firm.file.not.exist.error"; } }
        /// <summary>
        /// CDSサーバーエラー
        /// </summary>
        public static string CdsServerErrorStr { get { return "dfu:subtask.log.firm.cds.server.error"; } }
        /// <summary>
        /// 機器不対応
        /// </summary>
        public static string FirmNotSupportErrorStr { get { return "dfu:subtask.log.firm.not.support.error"; } }
        /// <summary>
        /// ファームファイル読み取りエラー
        /// </summary>
        public static string FirmFileReadErrorStr { get { return "dfu:subtask.log.firm.file.read.error"; } }
        /// <summary>
        ///  デバイスの発行したエラー
        /// </summary>
        public static string FirmDeviceErrorStr { get { return "dfu:subtask.log.firm.device.error"; } }

        /* SOAPエラー */
        /// <summary>
        ///  デバイス通信失敗(Soap)
        /// </summary>
        public static string FirmSoapCommunicationErrorStr { get { return "dfu:subtask.log.firm.soap.communication.error"; } }
        /* SOAPエラー */

        /* HTTPエラー */
        /// <summary>
        /// HTTP/Httpsリクエスト失敗（デバイス）
        /// </summary>
        public static string FirmHttpCommunicationErrorStr { get { return "dfu:subtask.log.firm.http.communication.error"; } }
        /// <summary>
        /// Socke通信エラー（デバイス）
        /// </summary>
        public static string FirmSocketCommunicationErrorStr { get { return "dfu:subtask.log.firm.socket.communication.error"; } }
        /// <summary>
        /// 電源デバイス認証失敗、不正なHTTPレスポンス(デバイス)
        /// </summary>
        public static string FirmHttpResponseErrorStr { get { return "dfu:subtask.log.firm.http.response.error"; } }
        /* HTTPエラー */
        /// <summary>
        /// Unexpectedエラー
        /// </summary>
        public static string UnexpectedErrorStr { get { return "dfu:subtask.log.unexpected.error"; } }
    }
}
