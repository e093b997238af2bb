/*
 * Helpers for the Firm\Temp staging folder under an upload root. DeleteTempFolder removes that
 * folder with everything in it. ExistTempData checks that the folder holds exactly one XML
 * contents list and a folder of the same name. Both wrap any failure in a CdsException.
 */
using System;
using System.IO;
using Selnevel.BRIDEMEX.MC.CdsService.Common;
using Selnevel.BRIDEMEX.MC.CdsService.Provider;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Firm;
using NLog;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.FirmManager
{
    /// <summary>
    /// firmアップロード系の共通処理(暫定)クラス
    /// </summary>
    public static class FirmUploadCommonUtil
    {
        /// <summary>
        /// ロガー
        /// </summary>
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 一次保存データを削除する
        /// </summary>
        /// <param name="i_webFolderPath">ファイルアップロード先ルートパス</param>
        public static void DeleteTempFolder(string i_webFolderPath)
        {
            try
            {
                // The subpath is joined with a backslash, so the layout assumes Windows path
                // separators.
                string tempPath = Path.Combine(i_webFolderPath, "Firm\\Temp");

                // 一次保存先フォルダの存在確認後、フォルダを丸ごと削除する
                if (Directory.Exists(tempPath))
                {
                    s_logger.Info("Delete path : {0}", tempPath);
                    // Recursive delete removes the XML file, its folder and any other content. A
                    // missing folder is simply skipped.
                    Directory.Delete(tempPath, true);
                }
            }
            catch (Exception ex)
            {
                const string ERR_MSG = "Directory delete error.";
                s_logger.Error(ex, ERR_MSG);
                throw new CdsException("E", 83886080L, ERR_MSG, ex);
            }
        }

        /// <summary>
        /// 一次保存データの存在チェック
        /// </summary>
        /// <param name="i_webFolderPath">ファイルアップロード先ルートパス</param>
        public static bool ExistTempData(string i_webFolderPath)
        {
            try
            {
                string tempPath = Path.Combine(i_webFolderPath, "Firm\\Temp");
                // If Temp does not exist, this throws, and the caller gets a CdsException rather
                // than false.
                string[] getFiles = Directory.GetFiles(tempPath, "*.xml");

                // 一次保存先フォルダに、コンテンツリストファイルが一件だけ存在していなければ、エラー
                if (getFiles.Length != 1)
                {
                    s_logger.Error("Inadequate xmlFile.");
                    return false;
                }

                // Firm群レジスタの実行を前提とするため、xmlファイルと同名のフォルダが必須
                string getXmlFileNameOnly = Path.GetFileNameWithoutExtension(getFiles[0]);
                // The name must match the XML base name; e.g. Temp holding pkg.xml and a folder
                // pkg passes, while pkg.xml with only a folder data fails.
                if (Directory.GetDirectories(tempPath, getXmlFileNameOnly).Length != 1)
                {
                    s_logger.Error("UploadFirmFolder is not exist.");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                const string ERR_MSG = "FindTempData Failed.";
                s_logger.Error(ex, ERR_MSG);
                // Wrapping keeps the failure type uniform for callers, which only need to handle
                // CdsException.
                throw new CdsException("E", 83886080L, ERR_MSG, ex);
            }
        }
    }
}
