/*
 * Decides whether a firmware kind warning applies to the contents list file at
 * ContentsListFilePath, compared with firmware already registered for a set of device product
 * codes. For each code, CheckFirmKind finds the newest public base set and reads its firm family
 * kind from the provider. It then asks FirmKindWarnDecideManager to judge the file against that
 * kind. The first non-zero result stops the scan. If no code has a registered base set, the file
 * is judged against no registered kind. ContentsListFilePath must be set before CheckFirmKind
 * runs, and the outcome is left in FirmKindWarnResult.
 */
using Selnevel.BRIDEMEX.MC.CdsService.Common;
using Selnevel.BRIDEMEX.MC.CdsService.Model;
using Selnevel.BRIDEMEX.MC.CdsService.Provider;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Firm
{
    /// <summary>
    /// コンテンツリストファイルの管理クラス
    /// </summary>
    public class ContentsListFileManager
    {
        /// <summary>
        /// ロガー
        /// </summary>
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// コンテンツリストファイルのパス
        /// </summary>
        public string ContentsListFilePath { get; set; }

        /// <summary>
        /// FirmKindWarnResult
        /// </summary>
        public FirmKindWarnResult FirmKindWarnResult { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ContentsListFileManager()
        {
            this.ContentsListFilePath = string.Empty;
            // Starts with an empty result object, so reading FirmKindWarnResult before any check
            // gives a non-null value.
            this.FirmKindWarnResult = new FirmKindWarnResult();
        }

        /// <summary>
        /// FirmKind警告判定処理を呼び出す
        /// </summary>
        /// <param name="i_provider">cdsServiceProvider</param>
        /// <param name="i_devProCodeList">機種コードリスト</param>
        /// <param name="i_tempFolderPath">一次保存フォルダパス</param>
        public void CheckFirmKind(CdsServiceProvider i_provider, IEnumerable<string> i_devProCodeList, string i_tempFolderPath)
        {
            try
            {
                // Stays null only while no code has a public base set, which is what the fallback
                // after the loop tests.
                FirmKindWarnResult ret = null;
                foreach (var code in i_devProCodeList)
                {
                    long baseSetId = this.GetCheckFirmKindWarnTarget(i_provider, code);

                    // baseSetIdが未登録なら処理無し(-1以下checkは安全処理)(新規登録かつ有効状態のデータが存在しない状態)
                    if (baseSetId >= 0)
                    {
                        // 登録済みbaseSetの FirmKindを取得
                        FirmFamilyKind registerFirmFamilyKind = i_provider.GetFirmFamilyKind(baseSetId);

                        // 判定結果を格納
                        FirmKindWarnDecideManager decideManager = new FirmKindWarnDecideManager();
                        // Each judged code overwrites ret, so when every result is 0 the kept
                        // result is the one from the last code that had a base set.
                        ret = decideManager.Execute(this.ContentsListFilePath, registerFirmFamilyKind);

                        // 判定結果が0以外なら、ここで処理を止める
                        if (ret.Result != 0)
                        {
                            // Codes after the first non-zero result are not looked up; e.g. with
                            // codes A, B, C where B gives a non-zero result, C is never checked.
                            break;
                        }
                    }
                }

                // ret==nullなら条件が未判定であり、inputのFirmKindが最上位となるケースなので、
                // bundleFirmの状態に関わらずretを再生成する
                if (ret == null)
                {
                    FirmKindWarnDecideManager decideManager = new FirmKindWarnDecideManager();
                    // A null registered kind asks for the file to be judged on its own.
                    ret = decideManager.Execute(this.ContentsListFilePath, null);
                }

                this.FirmKindWarnResult = ret;
                s_logger.Trace("*** RegistFirmKindInfo : {0}", this.FirmKindWarnResult.RegistFirmKindInfo.FirmSeriesId);
                s_logger.Trace("*** TargetFirmKindInfo : {0}", this.FirmKindWarnResult.TargetFirmKindInfo.FirmSeriesId);
            }
            catch (CdsException)
            {
                // Rethrown unchanged so the original error code reaches the caller instead of
                // being replaced by the generic one below.
                throw;
            }
            catch (Exception ex)
            {
                s_logger.Error(ex, "Error occurred.");
                // Any other failure, including a provider or file error, is logged and wrapped in
                // a CdsException.
                throw new CdsException("E", 83886080L, ex);
            }
        }

        /// <summary>
        /// CheckFirmKind用baseSetId取得処理
        /// </summary>
        /// <param name="i_provider">cdsProvider</param>
        /// <param name="i_devProCode">機種コード</param>
        /// <returns>最新baseSetのbaseSetId</returns>
        private long GetCheckFirmKindWarnTarget(CdsServiceProvider i_provider, string i_devProCode)
        {
            // baseSetId取得基底処理
            BaseStatus baseSetStatus = BaseStatus.Public;
            // Only Public base sets are considered. The one with the highest FirmGroupVersion
            // wins, and an empty list gives -1, which the caller treats as not registered.
            var setItemList = i_provider.GetBaseSetInfos(i_devProCode, baseSetStatus);

            // ソートして最上位要素を保持(nullなら最上位値は-1)
            return setItemList.OrderByDescending(p => p.FirmGroupVersion).FirstOrDefault()?.BaseSetId ?? -1;
        }
    }
}
