/*
 * Validates and compares product data bands, which are From–To string ranges in one of two fixed
 * formats of 8 or 10 characters. CheckDataBandFormat checks a single From–To pair for length,
 * pattern and order. CheckDataBandDuplication classifies how two DeviceProducts' bands relate as
 * one of the RESULT_ codes. CheckDataBandDuplicationForList applies that check across a list and
 * returns the first hit. Unexpected failures are logged and rethrown as CdsException.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Selnevel.BRIDEMEX.MC.CdsService.Common;
using Selnevel.BRIDEMEX.MC.CdsService.Model;
using NLog;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Firm
{
    /// <summary>
    /// デバイスプロダクト情報ユーティリティクラス
    /// </summary>
    public static class DeviceProductUtil
    {
        #region メンバー定数

        /// <summary>
        /// プロダクトデータバンド重複チェック結果:該当レコードなし
        /// </summary>
        public const int RESULT_NO_MATCH = 0;

        /// <summary>
        /// プロダクトデータバンド重複チェック結果:該当レコードあり(Start-End共に完全一致)
        /// </summary>
        public const int RESULT_MATCH = 1;

        /// <summary>
        /// プロダクトデータバンド重複チェック結果:該当レコードあり(範囲に完全一致しないデータが存在)
        /// </summary>
        public const int RESULT_RANGE_ERROR = 2;

        /// <summary>
        /// A data band "from-to" splits into these two items.
        /// </summary>
        public const int DATA_BAND_ARRAY_SIZE = 2;
        /// <summary>
        /// Positions of the From and To parts within that two-item split.
        /// </summary>
        public const int DATABAND_FROM_INDEX = 0;
        public const int DATABAND_TO_INDEX = 1;

        /// <summary>
        /// プロダクトデータバンド最大文字数(Type1)
        /// </summary>
        private const int MAX_TYPE1_DATABAND = 8;

        /// <summary>
        /// プロダクトデータバンド最大文字数(Type2)
        /// </summary>
        private const int MAX_TYPE2_DATABAND = 10;

        /// <summary>
        /// プロダクトデータバンド正規表現(Type1)(最大8文字)
        /// </summary>
        private const string PTN_TYPE1_DATABAND = @"^([0-9,A-Z]{2})([A-Z])([0-9]{5})$";

        /// <summary>
        /// プロダクトデータバンド正規表現(Type2)(最大10文字)
        /// </summary>
        private const string PTN_TYPE2_DATABAND = @"^([A-Z]{4})([0-9]{6})$";
        #endregion

        /// <summary>
        /// ロガー
        /// </summary>
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 正規表現(OIPデータバンド)(8桁)
        /// </summary>
        private static Regex s_regexType1 = new Regex(PTN_TYPE1_DATABAND);

        /// <summary>
        /// 正規表現(OIPデータバンド)(10桁)
        /// </summary>
        private static Regex s_regexType2 = new Regex(PTN_TYPE2_DATABAND);

        #region メンバーメソッド

        /// <summary>
        /// DataBandFormatチェック(個別レコード)
        /// </summary>
        /// <param name="i_start">対象FROM</param>
        /// <param name="i_end">対象TO</param>
        /// <returns>true：正常、false：DataBand書式不正</returns>
        public static bool CheckDataBandFormat(string i_start, string i_end)
        {
            // A null start or end throws on Length, and the catch below turns that into a
            // CdsException rather than returning false.
            try
            {
                // Length check
                if (i_start.Length != MAX_TYPE1_DATABAND && i_start.Length != MAX_TYPE2_DATABAND)
                {
                    s_logger.Error("[format] Model DataBand(Start) Length Invalid : {0}", i_start);
                    return false;
                }

                // The two lengths are tested independently here. A valid 8-character start with a
                // valid 10-character end gets past the pattern checks and is rejected further
                // down.
                if (i_end.Length != MAX_TYPE1_DATABAND && i_end.Length != MAX_TYPE2_DATABAND)
                {
                    s_logger.Error("[format] Model DataBand(End) Length Invalid : {0}", i_end);
                    return false;
                }

                // 型式1はExpression1, 型式2はExpression2
                if (i_start.Length == MAX_TYPE1_DATABAND && !s_regexType1.IsMatch(i_start))
                {
                    s_logger.Error("[format] Model DataBand(start) Regex error : {0}", i_start);
                    return false;
                }

                // Each side is matched against the pattern for its own length. "X9A12345" passes
                // the 8-character pattern, and "ABCD123456" passes the 10-character one.
                if (i_end.Length == MAX_TYPE1_DATABAND && !s_regexType1.IsMatch(i_end))
                {
                    s_logger.Error("[format] Model DataBand(End) Regex error : {0}", i_end);
                    return false;
                }

                if (i_start.Length == MAX_TYPE2_DATABAND && !s_regexType2.IsMatch(i_start))
                {
                    s_logger.Error("[format] Model DataBand(start) Regex error : {0}", i_start);
                    return false;
                }

                if (i_end.Length == MAX_TYPE2_DATABAND && !s_regexType2.IsMatch(i_end))
                {
                    s_logger.Error("[format] Model DataBand(End) Regex error : {0}", i_end);
                    return false;
                }

                // Both sides are well formed by now but may use different formats, which cannot
                // form a range.
                if (i_start.Length != i_end.Length)
                {
                    s_logger.Error("[format] Model DataBand(start) and (End) Length different error Start : {0}  End : {1}", i_start.Length, i_end.Length);
                    return false;
                }

                // Range check
                if (i_start.CompareTo(i_end) > 0)
                {
                    // Reached when start sorts after end under the culture-sensitive string
                    // CompareTo; e.g. "X9A00100" to "X9A00050" fails, and equal start and end
                    // pass.
                    s_logger.Error("[format] Model DataBand Range error : {0} to {1}", i_start, i_end);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                s_logger.Error(ex, "Regex operation error.");
                // Any exception, such as a null argument, becomes a CdsException, so callers see
                // either true, false or that exception.
                throw new CdsException("E", 50331648L, "Regex operation error", ex);
            }
        }

        /// <summary>
        /// プロダクトデータバンド重複チェック
        /// </summary>
        /// <param name="i_devProListForCheck">比較用DeviceProductリスト</param>
        /// <param name="i_target">比較対象DeviceProduct</param>
        /// <returns>RESULT_NO_MATCH=0, RESULT_MATCH=1, RESULT_RANGE_ERROR=2</returns>
        public static int CheckDataBandDuplicationForList(IEnumerable<DeviceProduct> i_devProListForCheck, DeviceProduct i_target)
        {
            // An empty list gives RESULT_NO_MATCH.
            try
            {
                // FROM-TO重複(衝突)のみを確認する
                foreach (var item in i_devProListForCheck)
                {
                    int ret = CheckDataBandDuplication(item, i_target);
                    if (ret != RESULT_NO_MATCH)
                    {
                        // Returns the first non-zero result, so list order matters: an exact match
                        // early in the list hides a range error in a later item.
                        return ret;
                    }
                }

                return RESULT_NO_MATCH;
            }
            catch (CdsException)
            {
                // A CdsException from the per-item check is logged here and rethrown as is.
                s_logger.Error("[format] DataBand info Duplication.");
                throw;
            }
            catch (Exception ex)
            {
                s_logger.Error(ex, CommonUtil.FindErrMessage(50331648L));
                throw new CdsException("E", 50331648L, ex);
            }
        }

        /// <summary>
        /// プロダクトデータバンド重複チェック
        /// </summary>
        /// <param name="i_devProForCheck">比較用DeviceProduct</param>
        /// <param name="i_target">比較対象DeviceProduct</param>
        /// <returns>RESULT_NO_MATCH=0, RESULT_MATCH=1, RESULT_RANGE_ERROR=2</returns>
        public static int CheckDataBandDuplication(DeviceProduct i_devProForCheck, DeviceProduct i_target)
        {
            try
            {
                // 桁数が異なるデータバンドは重複なしとする
                if (i_devProForCheck.DataBandFrom.Length != i_target.DataBandFrom.Length)
                {
                    // Only the From lengths are compared. An 8-character band and a 10-character
                    // band are never treated as overlapping.
                    return RESULT_NO_MATCH;
                }

                // 対象のデータバンドStart-Endが比較用の範囲と重なるかを判定する
                bool gb = i_devProForCheck.DataBandFrom.CompareTo(i_target.DataBandFrom) <= 0
                    && i_devProForCheck.DataBandTo.CompareTo(i_target.DataBandFrom) >= 0;

                // gb holds when the target's From lies inside the checked range, and lb holds when
                // the target's To lies inside it; both bounds are inclusive.
                bool lb = i_devProForCheck.DataBandFrom.CompareTo(i_target.DataBandTo) <= 0
                    && i_devProForCheck.DataBandTo.CompareTo(i_target.DataBandTo) >= 0;

                // Covers a checked range lying strictly inside the target, which neither end test
                // catches; e.g. checked 00200–00300 within target 00100–00400.
                bool between = i_devProForCheck.DataBandFrom.CompareTo(i_target.DataBandFrom) > 0
                    && i_devProForCheck.DataBandTo.CompareTo(i_target.DataBandTo) < 0;

                // No overlap gives 0, identical From and To give 1, and any other overlap gives 2;
                // e.g. checked X9A00100–X9A00200 against target X9A00150–X9A00300 sets gb and
                // returns RESULT_RANGE_ERROR.
                return (!gb && !lb && !between) ? RESULT_NO_MATCH :
                    ((i_devProForCheck.DataBandFrom == i_target.DataBandFrom) && (i_devProForCheck.DataBandTo == i_target.DataBandTo)) ? RESULT_MATCH : RESULT_RANGE_ERROR;
            }
            catch (Exception ex)
            {
                s_logger.Error(ex, "string compare operation error.");
                // Wraps failures such as a null DataBandFrom on either product.
                throw new CdsException("E", 50331648L, "string compare operation error", ex);
            }
        }
        #endregion
    }
}
