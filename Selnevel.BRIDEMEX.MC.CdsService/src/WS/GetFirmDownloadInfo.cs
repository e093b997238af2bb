/*
 * Answers a device's SOAP request for firmware download information. Execute logs the request and
 * checks the serial number, then passes MainProcess, which takes a CdsServiceProvider, to
 * WsCommonUtil.RunMainProcess. MainProcess runs CheckParameter, CheckVersion and GetDownloadInfo
 * in order, stops at the first result that is not a success, and finally moves the delivery from
 * DeliveryWait to Receiving. GetDownloadInfo stores the per-firm-type file list in
 * m_dlFirmComponentsForResponse, and CreateResponse attaches that list only when the final result
 * succeeded. The instance holds per-request state, so each request needs its own instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.CdsService.Common;
using Selnevel.BRIDEMEX.MC.CdsService.Model;
using Selnevel.BRIDEMEX.MC.CdsService.Provider;
using Selnevel.BRIDEMEX.MC.CdsService.WS.Common;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;

namespace Selnevel.BRIDEMEX.MC.CdsService.WS
{
    public class GetFirmDownloadInfo
    {
        /// <summary>
        /// Method type code shared by all instances; every result this class builds, and the serial
        /// number check, is tagged with it.
        /// </summary>
        private static uint s_soapMethodType = 589824u;
        private readonly CdsLogger m_logger;
        private readonly string m_serialNumber;
        private readonly firmDownloadInfoRequestType m_firmDownloadInfo;
        /// <summary>
        /// Set only at the end of a successful GetDownloadInfo, so it stays unset when an earlier
        /// step fails. It is still not sent if the later delivery status update fails.
        /// </summary>
        private downloadFirmComponentType[] m_dlFirmComponentsForResponse;

        //コンストラクタ
        public GetFirmDownloadInfo(string i_serialNumber, firmDownloadInfoRequestType i_firmDownloadInfoRequest)
        {
            m_serialNumber = i_serialNumber;
            m_firmDownloadInfo = i_firmDownloadInfoRequest;
            // The logger is built from the serial number, so every entry for this request goes
            // through the same serial-specific logger.
            m_logger = new CdsLogger(i_serialNumber);
        }

        public firmDownloadInfoResponseType Execute()
        {
            // Runs before any validation, so it must cope with a null request and null list
            // entries, which LogParameter checks for.
            LogParameter();

            //機番のチェック Start
            responseType response = WsCommonUtil.CheckSerialNumber(s_soapMethodType, m_serialNumber);
            // An invalid serial number ends the request here, without running MainProcess and
            // without PressTimeStamp on the result.
            if (!response.IsSucceed())
            {
                m_logger.Error("{0:X}:stop:InvalidSerialNumber", response.resultCode);
                return CreateResponse(response);
            }
            //機番のチェック End

            return CreateResponse(WsCommonUtil.RunMainProcess(MainProcess, s_soapMethodType, "GetFirmDownloadInfo").PressTimeStamp());
        }

        protected firmDownloadInfoResponseType CreateResponse(responseType i_response)
        {
            firmDownloadInfoResponseType response = new firmDownloadInfoResponseType();
            // Writes the current UTC time onto the passed result object itself, so the caller's
            // instance is changed as well.
            i_response.timestamp = System.DateTime.Now.ToUniversalTime();
            response.result = i_response;

            // The file list goes out only with a successful result; a failed result carries no
            // download information even if GetDownloadInfo had already filled the field.
            if (i_response.IsSucceed())
            {
                response.dlFirmComponentList = m_dlFirmComponentsForResponse;
            }

            return response;
        }

        /// <summary>
        /// The order matters: the version check must pass before any URLs are built, and the status
        /// change comes last, so a delivery only enters Receiving once the device has been given a
        /// complete file list.
        /// </summary>
        private responseType MainProcess(CdsServiceProvider i_provider)
        {
            m_logger.Info("Check Parameter");
            var response = CheckParameter();
            if (!response.IsSucceed())
            {
                m_logger.Warn("CheckParameter interrupted");
                return response;
            }

            m_logger.Info("Check Version");
            response = CheckVersion(i_provider);
            if (!response.IsSucceed())
            {
                m_logger.Warn("CheckVersion interrupted");
                return response;
            }

            m_logger.Info("Get DownloadInfo");
            response = GetDownloadInfo(i_provider);
            if (!response.IsSucceed())
            {
                m_logger.Warn("GetDownloadInfo interrupted");
                return response;
            }
            // The device receives the files now: postDownloadEnd takes a delivery in Receiving only.
            response = DeliveryInfoUtil.GetFirmDeliveryBase(s_soapMethodType, i_provider, m_serialNumber, m_firmDownloadInfo.deliveryId, out FirmDeliveryBase firmDeliveryBase);
            // Only a delivery in DeliveryWait is advanced. Any other status leaves the record
            // untouched and returns the successful lookup result, and a failed lookup returns its
            // own error.
            if (response.IsSucceed() && firmDeliveryBase.Status == DeliveryStatus.DeliveryWait)
            {
                firmDeliveryBase.Status = DeliveryStatus.Receiving;
                response = DeliveryInfoUtil.UpdateFirmDeliveryBase(s_soapMethodType, i_provider, firmDeliveryBase);
            }

            return response;
        }

        /// <summary>
        /// Checks only that the request and its component list exist and that the list is not
        /// empty; null entries inside the list are not rejected here.
        /// </summary>
        private responseType CheckParameter()
        {
            // パラメータのチェック
            if ((m_firmDownloadInfo == null)
                || (m_firmDownloadInfo.currentFirmComponentList == null)
                || (m_firmDownloadInfo.currentFirmComponentList.Length == 0))
            {
                //NG
                var response = new responseType().ToParameterInvalidError(s_soapMethodType, "Invalid FirmDownloadInfoRequest");
                m_logger.Error("{0:X}:stop:Invalid FirmDownloadInfoRequest", response.resultCode);
                return response;
            }

            return new responseType().ToSucceed(s_soapMethodType);
        }

        /// <summary>
        /// Accepts the request only if the device's reported versions, after exclusion, match the
        /// delivery's FirmVersionCur exactly, type by type. Example: the delivery has MAIN and SUB
        /// and the device reports MAIN and SUB, so the counts are equal at 2; each type is then
        /// looked up and its versions compared, and any difference returns FirmVersionInvalid.
        /// </summary>
        private responseType CheckVersion(CdsServiceProvider i_provider)
        {
            // バージョンチェック
            // 1.デバイスバージョンより納品バージョンが新しいか
            // 2.納品の方が新しい場合、送信されたバージョンの整合性が取れているか

            // デバイスから受け取ったバージョン情報をDeliveryIDから見つけた配信情報のバージョン情報と突合
            // システムエラーにより表示可能な納品がない場合 9BB14001
            IEnumerable<FirmDeliveryComponent> dlFirmDeliveryComponents;
            var response = GetDlFirmDeliveryComponents(i_provider, out dlFirmDeliveryComponents);
            if (!response.IsSucceed())
            {
                m_logger.Warn("GetDlFirmDeliveryComponents interrupted");
                return response;
            }

            //XMLをオブジェクトに変換
            IList<CurrentFirmComponent> currentFirmComponents = null;
            try
            {
                // ToList forces the conversion to run inside the try, so any conversion exception
                // becomes a system error response instead of escaping.
                currentFirmComponents = FirmInfoUtil.ConvertFirmComponents(s_soapMethodType, m_serialNumber, m_firmDownloadInfo.currentFirmComponentList).ToList();
            }
            catch (Exception e)
            {
                m_logger.Warn("ConvertComponentInfo interrupted.");
                var ret = new responseType().ToSystemError(s_soapMethodType, e.Message);
                m_logger.Warn(e);
                return ret;
            }

            // 受け取ったデバイス情報から機種情報を取得
            DeviceProduct deviceProduct;
            response = FirmInfoUtil.GetDeviceProduct(s_soapMethodType, i_provider, m_serialNumber, out deviceProduct);
            if (!response.IsSucceed())
            {
                m_logger.Warn("getDeviceProduct interrupted");
                return response;
            }

            // 上記機種に対して、除外バージョン情報リストを取得
            IList<CurrentFirmComponent> excludedCurrentFirmComponentList;
            // The list returned here, not the raw device list, is what is compared against the
            // delivery below.
            response = FirmInfoUtil.GetExcludedCurrentFirmComponents(s_soapMethodType, i_provider, deviceProduct.DeviceProductCode, currentFirmComponents, out excludedCurrentFirmComponentList);
            if (!response.IsSucceed())
            {
                m_logger.Warn("getExcludeCrntFirmCompList interrupted");
                return response;
            }

            // Duplicates are removed by FirmType, so the count check below compares numbers of
            // distinct types rather than raw rows.
            var distinctFirmDeliveryComponents = GetDistinctFirmDeliveryComponents(dlFirmDeliveryComponents);

            // Built once and reused by every mismatch branch below, so all of them report the same
            // result code.
            var invalidFirmVersionResponse = new responseType().ToFirmVersionInvalidError(s_soapMethodType, "invalid FirmVersion");

            // 突合
            if (excludedCurrentFirmComponentList.Count != distinctFirmDeliveryComponents.Count)
            {
                m_logger.Error("{0:X}:Version unmatch(excludedCurrentFirmComponentList.Length={1}," +
                         "distinctFirmDeliveryComponents.Length={2}", invalidFirmVersionResponse.resultCode,
                         excludedCurrentFirmComponentList.Count, distinctFirmDeliveryComponents.Count);
                return invalidFirmVersionResponse;
            }

            // Equal counts alone are not enough: each reported type must also appear in the
            // delivery, and its version must match.
            foreach (var excluded in excludedCurrentFirmComponentList)
            {
                //数が合っていてもfirmtypeのセットが異なる場合があるためFirstOrDefault
                var firmVersion = distinctFirmDeliveryComponents.FirstOrDefault(d => d.FirmType == excluded.FirmType);
                if (firmVersion == null)
                {
                    m_logger.Error("{0:X}:Version unmatch(no firm component)", invalidFirmVersionResponse.resultCode);
                    return invalidFirmVersionResponse;
                }

                // A nonzero result means the versions differ in either direction, so a device that
                // is newer than FirmVersionCur is rejected as well as an older one.
                int nRet = FirmUtil.CompareFirmVer(excluded.FirmVersion, firmVersion.FirmVersionCur);
                if (nRet != 0)
                {
                    m_logger.Error("{0:X}:GetDlFirmDeliveryComponentsersion unmatch", invalidFirmVersionResponse.resultCode);
                    return invalidFirmVersionResponse;
                }
            }

            // On full agreement this returns the success result from the exclusion lookup.
            return response;
        }

        /// <summary>
        /// The emptiness check runs before filtering, so a delivery with only FIRM-GROUP rows
        /// passes and yields an empty sequence. Example: rows FIRM-GROUP, MAIN with version "1.0",
        /// and SUB with an empty version leave only MAIN. The Where filter is deferred and runs
        /// only when the caller enumerates it.
        /// </summary>
        private responseType GetDlFirmDeliveryComponents(CdsServiceProvider i_provider, out IEnumerable<FirmDeliveryComponent> o_firmDeliveryComponents)
        {
            o_firmDeliveryComponents = null;
            try
            {
                var firmDeliveryComponents = i_provider.GetFirmDeliveryComponents(m_firmDownloadInfo.deliveryId);
                if (!firmDeliveryComponents.Any())
                {
                    var ret = new responseType().ToNoDeliveryInfoError(s_soapMethodType, "no exist DeliveryInfo");
                    m_logger.Error("{0:X}:DeliveryInfo not exist", ret.resultCode);
                    return ret;
                }

                // FIRMグループ、およびFIRMパッケージバージョンがNULLのデータを除いて処理する。
                firmDeliveryComponents = firmDeliveryComponents.Where(p => p.FirmType != "FIRM-GROUP" && !string.IsNullOrEmpty(p.FirmVersionCur));

                o_firmDeliveryComponents = firmDeliveryComponents;
            }
            catch (Exception e)
            {
                // Any exception from the provider becomes a database error result and is logged,
                // rather than propagating.
                var response = new responseType().ToDbError(s_soapMethodType, e);
                m_logger.Warn("CdsServiceProvider.GetFirmDeliveryComponents interrupted. ResultCode:{0:X}", response.resultCode);
                m_logger.Warn(e);
                return response;
            }

            return new responseType().ToSucceed(s_soapMethodType);
        }

        /// <summary>
        /// Collects the file records for the base and additional sets, deduplicates the delivery
        /// components by type, and picks the URL base for this device. It then builds one entry per
        /// firm type, holding that type's files with full URLs.
        /// </summary>
        private responseType GetDownloadInfo(CdsServiceProvider i_provider)
        {
            //共通サーバのIP(NW据付設定で設定した、SIPアドレス)を取得する。
            //設定なしの場合はエラーにする。
            string urlCommon = "";

            // 配布バイナリファイルの情報を取得
            long basesetId;
            IEnumerable<FirmComponentFileInfo> firmComponentFileInfos;
            var response = GetFirmComponentFileInfo(i_provider, out basesetId, out firmComponentFileInfos);
            if (!response.IsSucceed())
            {
                m_logger.Warn("GetFirmComponentFileViewInfo interrupted");
                return response;
            }

            // 配布バイナリファイルの情報を取得
            IEnumerable<FirmDeliveryComponent> dlFirmDeliveryComponents;
            response = DeliveryInfoUtil.GetDlFirmDeliveryComponents(s_soapMethodType, i_provider, m_firmDownloadInfo.deliveryId, out dlFirmDeliveryComponents);
            if (!response.IsSucceed())
            {
                m_logger.Warn("getDlFirmCompoVerInfo interrupted");
                return response;
            }

            var distinctFirmDeliveryComponents = GetDistinctFirmDeliveryComponents(dlFirmDeliveryComponents);

            //共通サーバからファイルを取得するのであれば、
            //納品情報からNWのセグメントを取得する。
            //対象の機番のNW情報を取得する。
            //対象の機番がNW情報にあるなら、共有サーバからファイルを取得する。
            //対象の機番がNW情報になければ、共通サーバからファイルを取得する。
            using (var nodeProvider = new NodeProvider())
            {
                // Looks the serial number up among all node devices. Two or more matches are a
                // serial number error. No match uses the common server URL. One match uses the
                // agent's URL only when the agent is not local, public file caching is enabled and
                // the device can speak IPv4; otherwise it also falls back to the common URL.
                var listDevice = nodeProvider.GetDevices().Where((x) => x.SerialNumber == m_serialNumber).ToList();
                if (listDevice.Count >= 2)
                {
                    //NG シリアル番号重複
                    return new responseType().ToSerialNumberInvalidError(s_soapMethodType);
                }

                if (listDevice.Count == 0)
                {
                    // httpsEnabled is passed through as sent by the device and may be null.
                    response = SettingUtil.GetUrlCommon(s_soapMethodType, m_firmDownloadInfo.httpsEnabled, out urlCommon);
                }
                else
                {
                    var agent = nodeProvider.GetAgentForDevice(listDevice[0].DeviceId);
                    if (!agent.IsLocal && SettingUtil.IsCachePublicFilesEnabled() && listDevice[0].CanSpeakIpv4())
                    {
                        response = SettingUtil.GetAgentUrlCommon(agent, s_soapMethodType, m_firmDownloadInfo.httpsEnabled, out urlCommon);
                    }
                    else
                    {
                        response = SettingUtil.GetUrlCommon(s_soapMethodType, m_firmDownloadInfo.httpsEnabled, out urlCommon);
                    }
                }
            }

            // This checks the URL lookup result from whichever branch ran; the early
            // duplicate-serial return above has already left, and the using block disposed
            // nodeProvider on the way out.
            if (!response.IsSucceed())
            {
                m_logger.Warn("GetUrlCommon interrupted");
                return response;
            }

            var dlFirmComponentsForResponse = new List<downloadFirmComponentType>();

            // FIRMグループ以外の配布ファイル情報をダウンロード対象に含める
            // ※組み合わせマスタで定義された1つのパッケージに対して、設計としては「FIRMグループ」というバージョンは存在しない
            // よって、DbのFirmDeliveryComponentには「FIRMグループ行」１と「FIRMタイプ(MAINおよびSUB等)」ｎがレコードとして作られ

            foreach (var deliveryComponent in distinctFirmDeliveryComponents)
            {
                // The response advertises FirmVersionRsv, the version to install, while
                // CheckVersion compared the device against FirmVersionCur.
                var firmcomp = new firmComponentType { firmType = deliveryComponent.FirmType, firmVersion = deliveryComponent.FirmVersionRsv};
                // URLを含めたファイル情報を取得

                // FirmType単位にバイナリファイルをセットにしそのグループに対して一つのハッシュコードを持つ
                // デバイスはセットにしたバイナリファイルに対して髄ハッシュコードを算出 → サーバーかけ合わせ整合性チェック
                // デバイス側が分けて確認する方がうまく行くかもしれないので維持しておく


                IList<FirmComponentFileInfo> getFirmComponentFileInfos;
                // Every distinct firm type in the delivery must have at least one file record; a
                // single type without files fails the whole request with FirmInfoInvalid.
                response = ExtractFirmComponentFileInfos(deliveryComponent.FirmType, firmComponentFileInfos, out getFirmComponentFileInfos);
                if (!response.IsSucceed())
                {
                    m_logger.Warn("ExtractFirmComponentFileInfos interrupted");
                    return response;
                }

                var dlFileInfoList = new List<downloadFileType>();

                foreach (var fileinfo in getFirmComponentFileInfos)
                {
                    // Plain concatenation, so urlCommon must supply any separator itself. The
                    // whole URL then has backslashes turned into slashes and only spaces escaped.
                    // Example: base "B/" plus path "fw\a b.bin" gives "B/fw/a%20b.bin".
                    string url = urlCommon + fileinfo.FilePath;
                    url = url.Replace('\\', '/');
                    url = url.Replace(" ", "%20");

                    dlFileInfoList.Add(new downloadFileType
                    {
                        fileUrl = url,
                        fileSize = fileinfo.FileSize,
                        fileHashcode = fileinfo.FileHashCode
                    });
                }

                dlFirmComponentsForResponse.Add(new downloadFirmComponentType
                {
                    firmComponentInfo= firmcomp,
                    dlFileInfoList = dlFileInfoList.ToArray()
                });
            }

            // Kept on the instance so that CreateResponse can attach it if the remaining steps
            // succeed.
            m_dlFirmComponentsForResponse = dlFirmComponentsForResponse.ToArray();

            return response;
        }

        /// <summary>
        /// Gathers file records for the delivery's base set together with every selected additional
        /// set, in one provider query. Example: base set 10 with additional sets 11 and 12 queries
        /// for the list [10, 11, 12]. Failed lookup results are returned unchanged, and exceptions
        /// become database errors.
        /// </summary>
        private responseType GetFirmComponentFileInfo(CdsServiceProvider i_provider, out long o_basesetId, out IEnumerable<FirmComponentFileInfo> o_firmComponentFileInfos)
        {
            o_basesetId = 0;
            o_firmComponentFileInfos = null;
            FirmDeliveryBase firmDeliveryBase = null;
            var response = new responseType().ToSucceed(s_soapMethodType);

            try
            {
                response = DeliveryInfoUtil.GetFirmDeliveryBase(s_soapMethodType, i_provider, m_serialNumber, m_firmDownloadInfo.deliveryId, out firmDeliveryBase);
                if (!response.IsSucceed())
                {
                    m_logger.Warn("GetFirmDeliveryBase interrupted");
                    return response;
                }

                //ベースセットID
                o_basesetId = firmDeliveryBase.BaseSetId;

                // 追加セット情報の取得
                IEnumerable<SelectedAdditionalSet> selectedAdditionalSets;
                response = DeliveryInfoUtil.GetSelectedAdditionalSets(s_soapMethodType, i_provider, m_firmDownloadInfo.deliveryId, out selectedAdditionalSets);
                if (!response.IsSucceed())
                {
                    m_logger.Warn("getSelectedAdditionalsetInfoList interrupted");
                    return response;
                }

                var listBaseAndAddId = new List<long> { o_basesetId };
                listBaseAndAddId.AddRange(selectedAdditionalSets.Select(a => a.AdditionalSetId));

                // FIRM管理情報からベースセットIDに対応するFIRMコンポーネントファイル情報を抽出する。
                o_firmComponentFileInfos = i_provider.GetFirmComponentFileInfos(listBaseAndAddId);
            }
            catch (Exception e)
            {
                response = new responseType().ToDbError(s_soapMethodType, e);
                m_logger.Warn("Get FirmComponentFileInfo interrupted. ResultCode:{0:X}", response.resultCode);
                m_logger.Warn(e);
                return response;
            }

            return response;
        }

        private responseType ExtractFirmComponentFileInfos(string i_strFirmType, IEnumerable<FirmComponentFileInfo> i_firmComponentFileInfos, out IList<FirmComponentFileInfo> o_firmComponentFileInfos)
        {
            // Matching is exact, case-sensitive string equality on FirmType.
            o_firmComponentFileInfos = i_firmComponentFileInfos.Where(p => p.FirmType == i_strFirmType)?.ToList();
            if (!o_firmComponentFileInfos.Any())
            {
                var response = new responseType().ToFirmInfoInvalidError(s_soapMethodType, "invalid FirmInfo");
                m_logger.Error("{0:X}:Invalid FirmInfo(firm component file info)", response.resultCode);
                return response;
            }

            return new responseType().ToSucceed(s_soapMethodType);
        }

        /// <summary>
        /// Keeps the first component seen for each FirmType and preserves input order. Example:
        /// MAIN(a), SUB, MAIN(b) gives MAIN(a), SUB, so a later duplicate never replaces the
        /// earlier one.
        /// </summary>
        private IList<FirmDeliveryComponent> GetDistinctFirmDeliveryComponents(IEnumerable<FirmDeliveryComponent> i_duplicatedFirmDeliveryComponents)
        {

            var distinctFirmDeliveryComponents = new List<FirmDeliveryComponent>();
            var firmTypeList = new List<string>();

            //重複を異なるFirmTypeで無くす。
            foreach (var dupDeliveryComponent in i_duplicatedFirmDeliveryComponents)
            {
                if (!firmTypeList.Contains(dupDeliveryComponent.FirmType))
                {
                    firmTypeList.Add(dupDeliveryComponent.FirmType);
                    distinctFirmDeliveryComponents.Add(dupDeliveryComponent);
                }
            }

            return distinctFirmDeliveryComponents;
        }

        /// <summary>
        /// Logs whatever part of the request is present and never throws on a null request, a null
        /// list or null entries, because it runs before CheckParameter.
        /// </summary>
        private void LogParameter()
        {
            // Parameter
            m_logger.Info("serialNumber = {0}", m_serialNumber);
            if (m_firmDownloadInfo == null)
            {
                m_logger.Info("firmDownloadInfoRequest is null");
                return;
            }

            m_logger.Info("firmDownloadInfoRequest.deliveryId = {0}", m_firmDownloadInfo.deliveryId);
            if (m_firmDownloadInfo.currentFirmComponentList == null)
            {
                m_logger.Info("firmDownloadInfoRequest.currentFirmComponentList is null");
            }
            else
            {
                m_logger.Info("[Param]m_firmDownloadInfoRequest.currentFirmComponentList cnt = {0}", m_firmDownloadInfo.currentFirmComponentList.Length);
                m_logger.Info("[Param]firmType,firmVersion");
                for (int i = 0; i < m_firmDownloadInfo.currentFirmComponentList.Length; i++)
                {
                    if (m_firmDownloadInfo.currentFirmComponentList[i] == null)
                    {
                        m_logger.Info("[Param]m_firmDownloadInfoRequest.currentFirmComponentList[{0}] = null", i);
                    }
                    else
                    {
                        m_logger.Info("[Param]{0},{1}", m_firmDownloadInfo.currentFirmComponentList[i].firmType,
                                                        m_firmDownloadInfo.currentFirmComponentList[i].firmVersion);
                    }
                }
            }

            // The early return only ends logging; a missing httpsEnabled is not treated as an
            // error here.
            if (!m_firmDownloadInfo.httpsEnabled.HasValue)
            {
                m_logger.Info("firmDownloadInfoRequest.httpsEnabled is null");
                return;
            }

            m_logger.Info("firmDownloadInfoRequest.httpsEnabled = {0}", m_firmDownloadInfo.httpsEnabled);
        }
    }
}
