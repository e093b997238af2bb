/*
 * Runs a firmware update for one device as a subtask and reports the outcome as a SubtaskResult.
 * Go parses the device id from the subtask target. In batch mode it waits until the task's
 * TryFetch succeeds, asks FirmwareUpdater for a delivery id, and then monitors that delivery.
 * Otherwise it monitors at once, using the delivery id stored in the subtask contents.
 * WaitToFinishUpdate polls the delivery status every five seconds until completion, and failures
 * surface as UpdaterException, which Go turns into a Failed result. The device id and task are
 * held in fields set at the start of Go and read by the helpers.
 */
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Scanner;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.DTO.MA;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Newtonsoft.Json;
using NLog;
using System;
using System.Linq;
using System.Threading;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Agent.FirmwareUpdate
{
    /// <summary>
    /// Firmware Update サブタスク
    /// </summary>
    public class FirmwareUpdateSubtask : SubtaskBase
    {
        /// <summary>
        /// ロガー
        /// </summary>
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 処理対象デバイス。
        /// </summary>
        private Guid m_deviceId;
        /// <summary>
        /// タスク
        /// </summary>
        private FirmwareUpdateTask m_task;
        /// <summary>
        /// サブタスク
        /// </summary>
        private Subtask m_subtask;

        /// <summary>
        /// ファームウェアアップデートを実行します
        /// </summary>
        /// <param name="subtask">サブタスク</param>
        /// <returns>処理結果</returns>
        public override SubtaskResult Go(Subtask subtask)
        {
            m_subtask = subtask;

            // Set before the try block so that the finally block can call Release on it on every
            // exit path.
            m_task = TaskBase as FirmwareUpdateTask;
            // A single error DTO is shared by whichever catch block runs.
            var errorDto = new SubtaskResultDTO();
            try
            {
                //target(deviceId)取得
                m_deviceId = Guid.Parse(subtask.Target);

                // 一括（バッチ）によるファームウェア更新タスクの場合は、キューから取得できるのを待って、
                // キューから取得できたら、アップデートファームウェア配信（要求）を行います。
                // アップデートファームウェア配信の詳細情報は、アップデートプロトコルのシーケンス
                // 「ファームウェア情報照会（要求）」に記載されています。
                if (m_task.IsBatch)
                {
                    // キューから取得するまでループしながら待機。
                    while (!m_task.TryFetch()) Thread.Sleep(5000);

                    // ファームウェア情報照会（要求）を実行する。
                    long deliveryId;
                    // deliveryId stays 0 when the updater yields no delivery; Item1 is the DTO
                    // handed to the callback and Item2 its error flag.
                    var result = RequestUpdate(out deliveryId);

                    // deliveryIdを取得できなかった場合は終了する。
                    if (deliveryId == 0)
                    {
                        // With no delivery id, the error flag picks the status: true gives Failed
                        // and false gives Success, so a run that got no delivery but reported no
                        // error still counts as success.
                        return MakeSubtaskResult(subtask,
                                                 result.Item2
                                                     ? SubtaskResult.StatusCode.Failed
                                                     : SubtaskResult.StatusCode.Success,
                                                 result.Item1);
                    }

                    // deliveryIdが取得できたら、ファームウェア情報照会（要求）が完了するまで（更新ステータスを監視）待機する。
                    return WaitToFinishUpdate(subtask, deliveryId);
                }
                //マルチ実行の場合はキュー取得処理不要のため処理開始
                else
                {
                    //ファームウェア情報照会（要求）が完了するまで(更新ステータスを監視)待機する
                    return WaitToFinishUpdate(subtask);
                }
            }
            // Updaterで例外が発生した場合
            catch (UpdaterException updaterEx)
            {
                // UpdaterException, thrown by the updater or by the status polling, is logged and
                // mapped to a Failed result carrying its error string.
                s_logger.Error(updaterEx, updaterEx.Message);
                errorDto.AddCommonError(SubtaskErrorStatus.ValidError, updaterEx.ExceptionErrorStr);
                return MakeSubtaskResult(subtask, SubtaskResult.StatusCode.Failed, errorDto);
            }
            // 予期しない例外が発生した場合
            catch (Exception ex)
            {
                // Any other exception, such as a target that Guid.Parse rejects or status JSON
                // that cannot be parsed, becomes a Failed result with the generic unknown-error
                // string.
                s_logger.Warn(ex, string.Format("Unexpected error occurs. for {0}.", m_deviceId));
                errorDto.AddCommonError(SubtaskErrorStatus.ValidError, SubtaskErrorStr.UnknownErrorStr);
                return MakeSubtaskResult(subtask, SubtaskResult.StatusCode.Failed, errorDto);
            }
            finally
            {
                // Runs after every return and every handled exception, so Release is called once
                // per Go call, whether it succeeded or failed.
                s_logger.Info(string.Format("firmwareUpdateSubtask.Go end. for {0}.", m_deviceId));
                m_task.Release();

            }
        }

        /// <summary>
        ///ファームウェア情報照会（要求）を実施します
        /// </summary>
        /// <param name="deliveryId">配信ID</param>
        /// <returns>
        ///     ファームウェア情報照会（要求）結果。
        ///     キャンセルの場合は、falseを返却する。
        /// </returns>
        private Tuple<SubtaskResultDTO, bool> RequestUpdate(out long deliveryId)
        {
            // An out parameter must be assigned on every path; 0 tells Go that no delivery was
            // obtained.
            deliveryId = 0;
            SubtaskResultDTO result = null;
            // Starts as true so that, if the updater never invokes the callback, the caller sees a
            // failure with a null DTO.
            var isError = true;
            var updater = new FirmwareUpdater(m_task.LcdsAddrs,
                                              m_task.LcdsProxyAddrs,
                                              m_task.IsHttps,
                                              m_task.DistributeCert,
                                              m_task.DowngradeToHttp, 
                                              m_task.DeviceCertificate,
                                              m_task.CommSettings);
            // The callback writes into the captured locals, which are read only after
            // UpdateRequest returns, so the tuple reflects the callback only if it ran before that
            // return.
            deliveryId = updater.UpdateRequest(m_deviceId,
                                               (resultDto, isTaskError) =>
                                               {
                                                   result = resultDto;
                                                   isError = isTaskError;
                                               });

            return new Tuple<SubtaskResultDTO, bool>(result, isError);
        }



        /// <summary>
        /// ファームウェア情報照会（要求）が完了するまで(更新ステータスを監視)待機する
        /// </summary>
        /// <param name="subtask">サブタスク</param>
        /// <param name="deliveryId">配信ID</param>
        /// <returns>サブタスクの実行結果</returns>
        private SubtaskResult WaitToFinishUpdate(Subtask subtask, long deliveryId = 0)
        {
            s_logger.Warn(String.Format("WaitToFinishUpdate start. for {0}, {1}.", m_deviceId, deliveryId));
            // Contents is parsed as UpdateRequestResult JSON on every call, even when a delivery
            // id was passed in.
            var request = JsonConvert.DeserializeObject<UpdateRequestResult>(subtask.Contents);
            // A nonzero argument from the batch path wins, and the default 0 falls back to the
            // stored id; for example, argument 0 with contents holding DeliveryId 42 polls
            // delivery 42.
            deliveryId = deliveryId != 0 ? deliveryId : request.DeliveryId;

            // The loop exits only through the Complete return or a thrown exception, so a delivery
            // that stays in a waiting state keeps this thread polling every five seconds.
            while (true)
            {
                //5秒待機
                Thread.Sleep(5000);
                // Asks the router for this task's FirmwareUpdate status, keyed by the delivery id
                // as a string.
                string resultString = RouterAPIFacade.GetTaskConfig(Guid.Parse(subtask.TaskId), "FirmwareUpdate", "status", new string[] { deliveryId.ToString() });
                // The response is a JSON string whose value is itself JSON, so it is decoded
                // twice: first to the inner string, then to FirmDeliveryBase.
                string deliveryInfoJavaString = JsonConvert.DeserializeObject<string>(resultString);
                FirmDeliveryBase deliveryInfo = JsonConvert.DeserializeObject<FirmDeliveryBase>(deliveryInfoJavaString);
                // A bad result code, a zero delivery id, or an Error, PreDeliveryError or NotExist
                // status each ends the wait with an exception carrying the result code.
                if (!IsSucceeded(deliveryInfo))
                {
                    throw new UpdaterException(string.Empty, deliveryInfo.ResultCode);
                }

                s_logger.Debug(String.Format("FirmwareUpdate Status for {0} = {1}.", m_deviceId, deliveryInfo.Status));

                //ステータスごとの処理を記載 
                switch (deliveryInfo.Status)
                {
                    // New, DeliveryWait and WaitCom only break out of the switch, so the loop
                    // sleeps and polls again.
                    case DeliveryStatus.New:  // リクエスト中
                        break;
                    case DeliveryStatus.DeliveryWait:   // リクエスト受信待ち
                        break;
                    case DeliveryStatus.WaitCom:  // リクエスト拒絶待ち
                        break;
                    case DeliveryStatus.Complete:    // 成功通知待ち
                        // Triggers a scan of this one device before the Success result is built
                        // from the final status.
                        PrinterScannerTask.ScanOne(m_deviceId);
                        return MakeSubtaskResult(subtask, SubtaskResult.StatusCode.Success, deliveryInfo);
                    // Cancel and Error both end the wait by throwing, which Go maps to Failed.
                    case DeliveryStatus.Cancel:    // 失敗通知　状態不正
                    case DeliveryStatus.Error: // 失敗通知　更新失敗
                        throw new UpdaterException(string.Empty, deliveryInfo.ResultCode);
                }
            }
        }

        /// <summary>
        /// 成功判定
        /// </summary>
        /// <param name="resultCode">結果コード</param>
        /// <returns>判定結果</returns>
        private bool IsSucceeded(int resultCode)
        {
            // The x8 format gives eight lowercase hex digits padded with zeros, and it shows
            // negative values in two's-complement form.
            var errorCodeDigitOne = resultCode.ToString("x8");// 16進数の文字列にする
            // Only codes whose highest hex digit is 0 pass, that is 0 through 0x0FFFFFFF:
            // 0x00000102 gives "00000102" and passes, while 0x80000001 gives "80000001" and fails,
            // as does any negative value.
            return errorCodeDigitOne.FirstOrDefault() == '0';// 先頭桁が0の場合のみ正常
        }


        /// <summary>
        /// 成功判定
        /// </summary>
        /// <param name="response">レスポンス</param>
        /// <returns>判定結果</returns>
        private bool IsSucceeded(FirmDeliveryBase response)
        {

            // The checks run in order, and the first one that fails logs a warning and returns
            // false.
            if (!IsSucceeded(response.ResultCode))
            {
                s_logger.Warn(String.Format("failed GetDeliveryStatusInfo() for {0}. result code: {1}.",
                                            m_deviceId,
                                            response.ResultCode));
                return false;
            }

            if (response.DeliveryId == 0)
            {
                s_logger.Warn(String.Format("failed GetDeliveryStatusInfo() deliveryId is 0 for {0}.", m_deviceId));
                return false;
            }

            switch (response.Status)
            {
                // These three statuses count as failed even with a good result code; any other
                // status, Cancel included, passes this check.
                case DeliveryStatus.Error:
                case DeliveryStatus.PreDeliveryError:
                case DeliveryStatus.NotExist:
                    s_logger.Warn(String.Format("failed GetDeliveryStatusInfo() for {0}. status: {1}.",
                                                m_deviceId,
                                                response.Status));
                    return false;
            }

            return true;
        }

        /// <summary>
        /// サブタスクの実行結果を生成します
        /// </summary>
        /// <param name="subtask">サブタスク</param>
        /// <param name="statusCode">実行結果</param>
        /// <param name="response">FirmwareUpdate処理結果</param>
        /// <returns>サブタスクの実行結果</returns>
        private SubtaskResult MakeSubtaskResult(Subtask subtask,
                                                SubtaskResult.StatusCode statusCode,
                                                FirmDeliveryBase response)
        {
            // 処理対象デバイスより返却される情報を格納し、DTOを返却します。
            var dto = new FirmwareUpdateResultDto
            {
                Succeeded = IsSucceeded(response),
                ResultCode = response.ResultCode,
            };
            // Wraps the device's result code and its pass or fail judgement as a detail, so the
            // Success path also reports the code; IsSucceeded runs again here and may log its
            // warnings a second time.
            var result = new SubtaskResultDTO();
            result.AddDetail(dto);
            return MakeSubtaskResult(subtask, statusCode, result);
        }

        /// <summary>
        /// サブタスクの実行結果を生成します
        /// </summary>
        /// <param name="subtask">サブタスク</param>
        /// <param name="statusCode">実行結果</param>
        /// <param name="result">サブタスク処理結果</param>
        /// <returns>サブタスクの実行結果</returns>
        private SubtaskResult MakeSubtaskResult(Subtask subtask,
                                                SubtaskResult.StatusCode statusCode,
                                                SubtaskResultDTO result)
        {
            // Copies the task id, subtask id and target from the incoming subtask so that the
            // result maps back to it; the DTO may be null when RequestUpdate's callback never ran.
            return new SubtaskResult
            {
                TaskId = subtask.TaskId,
                SubtaskId = subtask.SubtaskId,
                Target = subtask.Target,
                Status = statusCode,
                Result = result,
            };
        }
    }
}
