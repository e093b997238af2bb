/*
 * Runs a batch of SMS password changes. BatchPrepare checks the task ID, then loads the
 * communication settings and the task's JSON content. After that it fetches the batch's subtask
 * instances and registers one DamChangeSmsPasswordSubtask per device. PrepareEnqueueSubtasks
 * reloads the content before the next subtasks are added, so subtasks read the latest passwords
 * through Contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.Base.Agent.McTaskbase;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.DTO.MA;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDam.Agent.ChangeSmsPassword
{
    /// <summary>
    /// SMSパスワード一括変更の管理用Taskクラス
    /// </summary>
    public class DamChangeSmsPasswordTask : ScheduleTaskbase
    {
        /// <summary>
        /// リフレクションの検索に使用する
        /// </summary>
        protected override string GetHookerName()
        {
            return "DamChangeSmsPassword";
        }

        /// <summary>
        /// タスクコンテント
        /// </summary>
        public ChangeSmsPasswordDto Contents { get; private set; }

        /// <summary>
        /// エージェント起動後のタスク初期化処理
        /// </summary>
        /// <param name="i_taskId">任务Id</param>
        /// <param name="i_instance">ネットワーク上の他のコンポーネントの参照</param>
        public override void BatchPrepare(string i_taskId, object i_instance)
        {
            // タスク情報を取得
            if (!Guid.TryParse(i_taskId, out Guid taskId))
            {
                // An ID that is not a GUID returns before base.BatchPrepare runs, leaving
                // CommSettings, Contents and the batch subtasks unset.
                return;
            }

            base.BatchPrepare(i_taskId, i_instance);

            // 通信設定を取得
            CommSettings = RouterAPIFacade.GetCommSettings();

            // タスクのコンテンツ（タスクの入出力情報）を取得する
            SetContents(taskId);

            //一括でサブタスクを取得し、SubTask形式に変換して一括サブタスクを作成する
            IList<Subtask> lst = (RouterAPIFacade.GetSubtaskInstancesForBatch(Guid.Parse(this.TaskId))).Select(
                                    subtaskInstanceDto => MapToSubTask(subtaskInstanceDto)).ToList();

            // CommSettings and Contents are loaded before any subtask is registered, because each
            // subtask reads both from this task when it runs.
            foreach (Subtask subtask in lst)
            {
                // Each subtask is keyed by its device GUID, which is parsed back from Target.
                AddBatchSubtask(System.Guid.Parse(subtask.Target), subtask);
            }
        }

        /// <summary>
        /// 次回分サブタスクを追加する前の処理
        /// </summary>
        public override void PrepareEnqueueSubtasks()
        {
            // The base preparation runs first, and then Contents is refreshed from the server.
            base.PrepareEnqueueSubtasks();
            //タスクコンテントを再取得
            SetContents(Guid.Parse(TaskId));
        }

        /// <summary>
        /// サブタスクインスタンス情報から、サブタスク情報を作成して返す。
        /// </summary>
        /// <param name="subtaskInstanceDto">サブタスクインスタンス情報</param>
        /// <returns>サブタスク情報</returns>
        protected override Subtask MapToSubTask(SubtaskInstanceDTO subtaskInstanceDto)
        {
            // The device ID string is passed twice. The subtask's Target must parse as a GUID,
            // both in BatchPrepare and in DamChangeSmsPasswordSubtask.Go.
            return new Subtask(this.TaskId, subtaskInstanceDto.DeviceId.ToString(),
                                typeof(DamChangeSmsPasswordSubtask).FullName, subtaskInstanceDto.DeviceId.ToString(), "");
        }

        /// <summary>
        /// タスクコンテントをセットする
        /// </summary>
        /// <param name="taskId">タスクID</param>
        private void SetContents(Guid taskId)
        {
            TaskInstanceDTO taskInstance = RouterAPIFacade.GetTaskInstance(taskId);
            // Each call replaces Contents with a freshly deserialized object, and malformed JSON
            // makes Json.NET throw.
            Contents = JsonConvert.DeserializeObject<ChangeSmsPasswordDto>(taskInstance.Contents);
        }
    }
}
