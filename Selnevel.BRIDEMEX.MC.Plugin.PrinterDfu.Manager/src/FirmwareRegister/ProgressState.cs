/*
 * Holds the firmware registration progress as one process-wide state machine. Set checks each
 * requested move against a table of allowed transitions, then stores the new state, the file name
 * being processed and a JSON copy of the detail object. StartUpload and StartRegister are
 * shortcuts to Set. The two Update methods only replace the JSON detail, and only while the
 * matching state is current. Get returns the state and detail as one snapshot. All of this state
 * is guarded by one static lock, which also guards creation of the singleton.
 */
using System.Collections.Concurrent;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Model;
using Newtonsoft.Json;
using NLog;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister
{
    /// <summary>
    /// 登録進捗状態
    /// </summary>
    public class ProgressState
    {
        /// <summary>
        /// Shared by singleton creation and by every read or write of state, detail and file name
        /// that must be consistent.
        /// </summary>
        private static readonly object m_lock = new object();
        private static Logger s_logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Each key is a current state and its list holds the states it may move to. For example,
        /// from None only Uploading is allowed, so calling StartRegister while in None returns
        /// MismatchError. From Ended the only way on is back to None. A state with no entry in the
        /// table permits no move.
        /// </summary>
        private static readonly Dictionary<RegisterProgress, IEnumerable<RegisterProgress>> m_safetyChanges = new Dictionary<RegisterProgress, IEnumerable<RegisterProgress>>
        {
            {RegisterProgress.None,new List<RegisterProgress>{RegisterProgress.Uploading}},
            {RegisterProgress.Uploading,new List<RegisterProgress>{RegisterProgress.ApprovalPending,RegisterProgress.Ended,RegisterProgress.Canceling}},
            {RegisterProgress.Canceling,new List<RegisterProgress>{RegisterProgress.None,RegisterProgress.ApprovalPending}},
            {RegisterProgress.ApprovalPending,new List<RegisterProgress>{RegisterProgress.None,RegisterProgress.Registering}},
            {RegisterProgress.Registering,new List<RegisterProgress>{RegisterProgress.Ended,RegisterProgress.OtherDelivering}},
            {RegisterProgress.OtherDelivering,new List<RegisterProgress>{RegisterProgress.None,RegisterProgress.Registering}},
            {RegisterProgress.Ended,new List<RegisterProgress>{RegisterProgress.None}},
        };
        private static ProgressState m_instance;
        /// <summary>
        /// 処理中のファイル名
        /// </summary>
        public string ProcessingFileName { get; private set; }
        /// <summary>
        /// Creation uses double-checked locking: the second null check inside the lock means two
        /// threads that both pass the first check still create only one instance.
        /// </summary>
        public static ProgressState Instance
        {
            get
            {
                if (null == m_instance)
                {
                    lock (m_lock)
                    {
                        if (null == m_instance)
                        {
                            m_instance = new ProgressState();
                        }
                    }
                }
                return m_instance;
            }
        }
        /// <summary>
        /// Starts at the enum's default value. That value must be a key in the transition table for
        /// any first transition to succeed.
        /// </summary>
        private volatile RegisterProgress m_state;
        /// <summary>
        /// JSON of the last detail object, or an empty string when the last Set had no detail.
        /// </summary>
        private volatile string m_detail = "";

        private ProgressState()
        {
        }

        /// <summary>
        /// 成功判定
        /// </summary>
        /// <param name="result">応答結果</param>
        /// <returns>成功</returns>
        public static bool IsSuccess(RegisterPostingResult result)
        {
            return result == RegisterPostingResult.Success;
        }
        /// <summary>
        /// 受信開始
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <returns>処理結果</returns>
        public RegisterPostingResult StartUpload(string fileName)
        {
            // Because the target is Uploading, Set records fileName as ProcessingFileName. This
            // only succeeds when the current state is None.
            var result = Set(RegisterProgress.Uploading, new Processing { FileName = fileName });
            if (IsSuccess(result))
            {
                s_logger.Info("upload start FileName=[{0}]",fileName);
            }
            return result;
        }
        /// <summary>
        /// 受信進捗更新
        /// </summary>
        /// <param name="i_progress">進捗情報</param>
        /// <returns>処理結果</returns>
        public RegisterPostingResult UpdateUploadingProgress(Processing i_progress)
        {
            // A null progress gives the same MismatchError as calling this in the wrong state.
            var result = i_progress != null ? UpdateProgress(RegisterProgress.Uploading, i_progress) : RegisterPostingResult.MismatchError;
            return result;
        }
        /// <summary>
        /// ファーム登録進捗更新
        /// </summary>
        /// <param name="i_progress">進捗情報</param>
        /// <returns>処理結果</returns>
        public RegisterPostingResult UpdateRegisteringProgress(Processing i_progress)
        {
            var result = i_progress != null ? UpdateProgress(RegisterProgress.Registering, i_progress) : RegisterPostingResult.MismatchError;
            return result;
        }
        /// <summary>
        /// 進捗更新
        /// </summary>
        /// <param name="i_progressState">状態</param>
        /// <param name="i_progress">処理状況</param>
        private RegisterPostingResult UpdateProgress(RegisterProgress i_progressState, Processing i_progress)
        {
            // The state check and the detail write happen under one lock, so a concurrent Set
            // cannot change the state between them.
            lock (m_lock)
            {
                if (m_state != i_progressState)
                {
                    return RegisterPostingResult.MismatchError;
                }
                // Replaces the caller's FileName with the name recorded at upload start. This
                // changes the caller's object.
                i_progress.FileName = ProcessingFileName;
                m_detail = JsonConvert.SerializeObject(i_progress);
            }

            return RegisterPostingResult.Success;
        }
        /// <summary>
        /// 受信開始時
        /// </summary>
        /// <returns>登録結果</returns>
        public RegisterPostingResult StartRegister()
        {
            // Reuses the recorded file name. This is allowed only from ApprovalPending or
            // OtherDelivering.
            return Set(RegisterProgress.Registering, new Processing { FileName = ProcessingFileName });
        }
        /// <summary>
        /// 進捗状態設定
        /// </summary>
        /// <param name="i_to">状態</param>
        /// <param name="i_detail">その他</param>
        public RegisterPostingResult Set(RegisterProgress i_to, IRegisterProgressDetail i_detail = null)
        {
            // The state is read here outside the lock, so the "from" value in this log line can
            // differ from the prevState logged on success.
            s_logger.Info("Change progress state [{0}] to [{1}]", m_state, i_to);
            RegisterProgress prevState;
            lock (m_lock)
            {
                // Finds the table entry for the current state and checks whether i_to is in its
                // list. For example, Uploading to Canceling passes, while Uploading to None fails.
                if (!m_safetyChanges
                    .Where(x => x.Key == m_state)
                    .Any(x => x.Value.Contains(i_to)))
                {
                    return RegisterPostingResult.MismatchError;

                }
                // Only None and Uploading change the file name. None clears it; Uploading takes
                // the detail's name, or an empty string when the detail or its name is null.
                switch (i_to)
                {
                    case RegisterProgress.None:
                        ProcessingFileName = "";
                        break;
                    case RegisterProgress.Uploading:
                        ProcessingFileName = i_detail?.FileName ?? "";
                        break;
                    case RegisterProgress.Registering:
                    case RegisterProgress.Ended:
                    case RegisterProgress.Canceling:
                    case RegisterProgress.ApprovalPending:
                    case RegisterProgress.OtherDelivering:
                        break;
                }
                // The detail's FileName is overwritten with the recorded name before it is
                // serialized, so the stored JSON carries the current file name.
                if (i_detail != null)
                {
                    i_detail.FileName = ProcessingFileName;
                }
                prevState = m_state;
                m_state = i_to;
                // Passing no detail clears any earlier detail rather than keeping it.
                m_detail = i_detail == null ? "" : JsonConvert.SerializeObject(i_detail);
            }
            s_logger.Info("Succeeded change progress state [{0}] to [{1}]", prevState, i_to);
            return RegisterPostingResult.Success;
        }
        
        /// <summary>
        /// 取得
        /// </summary>
        /// <returns>状態</returns>
        public RegisterProgressInfo Get()
        {
            // The lock makes Progress and Detail come from the same update.
            lock (m_lock)
            {
                return new RegisterProgressInfo
                {
                    Progress = m_state,
                    Detail = m_detail,
                };
            }
        }
        /// <summary>
        /// 判定
        /// </summary>
        /// <param name="i_progress">進捗状態</param>
        /// <returns>判定</returns>
        public bool Is(RegisterProgress i_progress)
        {
            // Reads the volatile state without the lock, so the answer can be out of date as soon
            // as it returns.
            return m_state == i_progress;
        }
    }
}
