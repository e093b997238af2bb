/*
 * Reads and writes the task-control tables through one Entity Framework context: scheduled tasks
 * with their region links and target nodes, task instances (top-level and batch children),
 * per-agent subtask statuses, direct subtasks and agent notifications. Query methods return
 * deferred IQueryable results that run only when enumerated, while write methods call SaveChanges
 * before returning, so each write is normally its own unit of work unless the caller opens
 * BeginTransaction first. Several bulk methods switch off automatic change detection around their
 * work and set entity states by hand. Deleting a top-level instance, whether singly or by purge,
 * also removes the instances whose ParentInstanceId points to it.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.TaskControl.DBModel;
using NLog;

namespace Selnevel.BRIDEMEX.MC.TaskControl
{
    /// <summary>
    /// Every member works against the db context inherited from DbDisposable, so all entities
    /// returned here stay tracked by that one context until it is disposed.
    /// </summary>
    class DbAccessor : DbDisposable<TaskControlDbContext>
    {
        /// <summary>
        /// このクラスのロガー。
        /// </summary>
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// トランザクションを開始します。
        /// 特殊な用途向けのメソッドのため、ふつうに使用している分にはトランザクションは長くても変更 1 回分の SaveChanges の間しかかかりません。
        /// </summary>
        /// <remarks>
        /// MysqlContext にトランザクションを生成・操作するメソッドのインターフェースが用意されていないため、このメソッドを用意しています。
        /// </remarks>
        public DbContextTransaction BeginTransaction()
        {
            // The caller owns the returned transaction and must commit or dispose it; SaveChanges
            // calls made by this accessor while it is open run inside it.
            return this.db.Database.BeginTransaction();
        }

        #region "タスク登録情報へのアクセス"
        /// <summary>
        /// 条件でタスク登録情報を検索します
        /// </summary>
        /// <returns>条件で検索されたタスク登録情報</returns>
        internal IQueryable<ScheduledTaskEntity> GetTasks(string i_owner)
        {
            // Matches OwnerClass exactly; the query is deferred, so nothing is read until the
            // caller enumerates it.
            return this.db.SYS_ScheduledTasks.Where((t) => t.OwnerClass == i_owner);
        }

        /// <summary>
        /// 条件でタスク登録情報を検索します
        /// </summary>
        /// <returns>条件で検索されたタスク登録情報</returns>
        internal IQueryable<ScheduledTaskEntity> GetTasks()
        {
            // Unfiltered set, including inactive tasks and tasks of every type.
            return this.db.SYS_ScheduledTasks;
        }

        /// <summary>
        /// キーを指定して、エンティティを取得します。
        /// </summary>
        /// <param name="i_id">取得するエンティティのキー</param>
        /// <returns>
        /// 指定のキーと一致するエンティティ。一致するものがなければ null。</returns>
        internal ScheduledTaskEntity GetTask(Guid i_id)
        {
            // Find checks entities already tracked by the context before querying, so an entity
            // added earlier on this accessor can be returned without a round trip.
            return this.db.SYS_ScheduledTasks.Find(i_id);
        }

        /// <summary>
        /// タスク登録情報を検索します
        /// </summary>
        /// <param name="i_utcNow">タスク登録時間</param>
        /// <returns>条件で検索されたタスク登録情報</returns>
        internal IQueryable<ScheduledTaskEntity> GetTasksOnTime(DateTime i_utcNow)
        {
            // A task is due when its NextDate is at or before the given time and it is active;
            // with NextDate 10:00 and i_utcNow 10:05 it is returned, with NextDate 10:06 it is
            // not, and an inactive task never is.
            return this.db.SYS_ScheduledTasks.Where((t) => t.NextDate <= i_utcNow && t.Active == true);
        }

        /// <summary>
        /// タスク情報
        /// </summary>
        /// <param name="i_entity">エンティティ</param>
        /// <returns>変更したエンティティ</returns>
        internal ScheduledTaskEntity AddTask(ScheduledTaskEntity i_entity)
        {
            // The lookup delegate lets AddEntity find an existing row by TaskId; among the add
            // methods only this one passes true as the third argument.
            return this.AddEntity(i_entity, () => this.GetTask(i_entity.TaskId), true);
        }

        /// <summary>
        /// タスク情報を更新登録します。
        /// </summary>
        /// <param name="i_entity">エンティティ。</param>
        /// <param name="i_updateLastModified">更新日時を現在時刻で更新する場合は true。デフォルトは true。</param>
        /// <returns>更新済みの Entity。</returns>
        internal ScheduledTaskEntity UpdateTask(ScheduledTaskEntity i_entity, bool i_updateLastModified = true)
        {
            // Passes the caller's flag through unchanged, so the default of true applies unless
            // the caller opts out.
            return this.UpdateEntity(i_entity,i_updateLastModified);
        }

        /// <summary>
        /// taskId に一致するエンティティを削除します。<br/>
        /// 関連する各実行ステータスは削除されますが、実行インスタンスは削除されません。
        /// </summary>
        /// <param name="i_id">スケジュールタスクとして登録されているエンティティの Id（主キー）</param>
        /// <returns>削除されたエンティティ。I_id に一致するエンティティがなかったら null。</returns>
        internal ScheduledTaskEntity DeleteTask(Guid i_id)
        {
            // A missing id returns null without calling SaveChanges or logging.
            var entity = this.GetTask(i_id);
            if (entity == null)
            {
                return null;
            }

            // The log line is written only after SaveChanges returns, so only committed deletions
            // are recorded.
            this.db.SYS_ScheduledTasks.Remove(entity);
            this.db.SaveChanges();
            s_logger.Info("delete scheduled task: id={0}/class={1}/name={2}", entity.TaskId, entity.OwnerClass, entity.Name);
            return entity;
        }

        /// <summary>
        /// Ownerクラス毎の登録されたコマンド数を取得する
        /// </summary>
        /// <returns>ownerClass：登録コマンド数</returns>
        internal IDictionary<string, int> GetScheduledTaskUsage()
        {
            // Counts only active tasks of the Registered type, grouped by owner; with two such
            // tasks for owner A and one for B the result is {A: 2, B: 1}, and with none it is an
            // empty dictionary.
            return this.db.SYS_ScheduledTasks
                .Where(t => t.Type == ScheduledTaskEntity.ScheduledTaskType.Registered && t.Active == true)
                .GroupBy(t => t.OwnerClass)
                .Select(g => new { OwnerClass = g.Key, Count = g.Count() })
                .OrderBy(g => g.OwnerClass)
                .ToDictionary(t => t.OwnerClass, t => t.Count);
        }
        #endregion
        #region 対象機器ID情報へのアクセス

        /// <summary>
        /// 条件でタスク登録情報を検索します
        /// </summary>
        /// <returns>条件で検索されたタスク登録情報</returns>
        public IQueryable<ScheduledTasksNRegionsEntity> GetRegionsByTaskId(Guid taskId)
        {
            // Deferred query; SetTaskRegions and RemoveTaskRegions both rely on it to find the
            // existing links.
            return this.db.SYS_ScheduledTasksNRegions.Where(sr => sr.TaskId == taskId);
        }

        /// <summary>
        /// Replaces every region link of a task: old links are removed and new ones added, and both
        /// go to the database in one SaveChanges, so an empty regionIds simply clears the links.
        /// </summary>
        public void SetTaskRegions(Guid taskId, IEnumerable<Guid> regionIds)
        {
            // すでに関連がないかを検索し、もしあれば削除
            var prevAssosications = this.GetRegionsByTaskId(taskId);
            // Any runs a query at once; RemoveRange then enumerates the same deferred query again
            // to load the rows it marks for deletion.
            if (prevAssosications.Any())
            {
                this.db.SYS_ScheduledTasksNRegions.RemoveRange(prevAssosications);
            }

            // 新しい関連を作る
            this.db.SYS_ScheduledTasksNRegions.AddRange(regionIds.Select(regionId => new ScheduledTasksNRegionsEntity(taskId, regionId)));

            this.db.SaveChanges();
        }

        /// <summary>
        /// Same removal as SetTaskRegions without adding new links, leaving the task with no
        /// regions.
        /// </summary>
        public void RemoveTaskRegions(Guid taskId)
        {
            // すでに関連がないかを検索し、もしあれば削除
            var prevAssosications = this.GetRegionsByTaskId(taskId);
            if (prevAssosications.Any())
            {
                this.db.SYS_ScheduledTasksNRegions.RemoveRange(prevAssosications);
            }

            this.db.SaveChanges();
        }

        #endregion

        #region 対象機器IDへのアクセス

        /// <summary>
        /// すべての対象機器へのアクセスを返します。
        /// </summary>
        /// <returns>対象機器へのアクセスのリスト</returns>
        internal IQueryable<TaskTargetNodeEntity> GetTaskTargets()
        {
            // All target nodes of all tasks, unfiltered.
            return this.db.SYS_TaskTargetNodes;
        }

        /// <summary>
        /// The whole array is removed in one SaveChanges, so either every row in it is deleted or
        /// the save fails as a whole.
        /// </summary>
        internal void DeleteTaskTargets(TaskTargetNodeEntity[] i_targets)
        {
            this.db.SYS_TaskTargetNodes.RemoveRange(i_targets);
            this.db.SaveChanges();
        }

        /// <summary>
        /// UnitIdで対象機器へのアクセスを検索し返します 
        /// </summary>
        /// <param name="i_taskId">UnitIdマスタ</param>
        /// <returns>対象機器へのアクセスのリスト</returns>
        internal IQueryable<TaskTargetNodeEntity> GetTaskTargets(Guid i_taskId)
        {
            // The task lookup runs immediately; if the task does not exist an empty in-memory
            // queryable is returned and the target table is never queried.
            return this.GetTask(i_taskId) == null
                ? Enumerable.Empty<TaskTargetNodeEntity>().AsQueryable()
                : this.db.SYS_TaskTargetNodes.Where((t) => t.TaskId == i_taskId);
        }

        internal void SetTaskTargets(Guid i_taskId, IEnumerable<TaskTargetNodeEntity> i_targets)
        {
          // The task is passed through UpdateTask with i_updateLastModified left at its default of
          // true before its targets are replaced.
          var scheduledTask = this.GetTask(i_taskId);
          UpdateTask(scheduledTask);

          // All current targets of the task are removed and the new ones added; both changes are
          // sent together in the following SaveChanges.
          this.db.SYS_TaskTargetNodes.RemoveRange(this.db.SYS_TaskTargetNodes.Where((t) => t.TaskId == i_taskId));
          this.db.SYS_TaskTargetNodes.AddRange(i_targets);
          this.db.SaveChanges();
        }
        #endregion

        #region タスク実行情報へのアクセス
        /// <summary>
        /// タスク実行情報をすべて取得します。
        /// </summary>
        /// <returns></returns>
        internal IQueryable<TaskInstanceEntity> GetTaskInstances()
        {
          // Only top-level instances, those with no ParentInstanceId; children of a batch are read
          // through GetChildrenTaskInstances.
          return this.db.SYS_TaskInstances.Where(i => i.ParentInstanceId == null);
        }

        internal IQueryable<TaskInstanceEntity> GetChildrenTaskInstances(Guid batchTaskId) {
          // Returns the instances whose ParentInstanceId equals the given batch instance id.
          return this.db.SYS_TaskInstances.Where(i => i.ParentInstanceId == batchTaskId);
        }

        /// <summary>
        /// 条件でタスク実行情報を検索します
        /// </summary>
        /// <param name="i_owner">起動コマンドへのアクセス</param>
        /// <returns>条件で検索されたタスク実行情報</returns>
        internal IQueryable<TaskInstanceEntity> GetTaskInstances(string i_owner)
        {
            // Builds on the top-level query, so child instances are never returned even when their
            // OwnerClass matches.
            return this.GetTaskInstances().Where(i => i.OwnerClass == i_owner);
        }

        /// <summary>
        /// 条件でタスク実行情報を検索します
        /// </summary>
        /// <returns>条件で検索されたタスク実行情報</returns>
        internal TaskInstanceEntity GetTaskInstance(Guid i_id)
        {
            // Unlike GetTaskInstances, Find looks up any instance by key, whether top-level or
            // child.
            return this.db.SYS_TaskInstances.Find(i_id);
        }

        /// <summary>
        /// タスク登録情報
        /// </summary>
        /// <param name="i_entity">エンティティ</param>
        /// <returns>変更したエンティティ</returns>
        internal TaskInstanceEntity AddTaskInstance(TaskInstanceEntity i_entity)
        {
            // The lookup delegate lets AddEntity check for an existing row by InstanceId.
            return this.AddEntity(i_entity, () => this.GetTaskInstance(i_entity.InstanceId));
        }

        /// <summary>
        /// タスク実行情報を更新登録します。
        /// </summary>
        /// <param name="i_entity">エンティティ。</param>
        /// <returns>更新済みの Entity。</returns>
        internal TaskInstanceEntity UpdateTaskInstance(TaskInstanceEntity i_entity)
        {
            // Forwards the entity unchanged to UpdateEntity.
            return this.UpdateEntity(i_entity);
        }

        /// <summary>
        /// 終了時間以前のタスク実行情報を削除します。
        /// </summary>
        /// <param name="i_epoc">終了時間</param>
        internal void PurgeTaskInstances(DateTime i_epoc)
        {
            // Only top-level instances are tested against the date; a parent created at or before
            // i_epoc is selected.
            var parentTaskInstances = GetTaskInstances().Where(i => i.CreatedDate <= i_epoc);
            // Children are selected through their parent alone, so a child is purged with its
            // parent whatever its own CreatedDate is, and a child whose parent is kept stays.
            var childTaskInstances = from p in parentTaskInstances
                                     from i in this.db.SYS_TaskInstances
                                     where p.InstanceId == i.ParentInstanceId
                                     select i;
            // Parents and children are removed in a single SaveChanges.
            this.db.SYS_TaskInstances.RemoveRange(parentTaskInstances.Concat(childTaskInstances));
            this.db.SaveChanges();
        }
        
        /// <summary>
        /// InstanceIDに合致するタスク実行情報を削除します。
        /// コマンドインスタンスを削除すると各機器の実行状態も削除されます。
        /// </summary>
        /// <param name="i_instanceId">削除するタスク実行情報の InstanceId。</param>
        internal void DeleteTaskInstance(Guid i_instanceId)
        {
            // An unknown id is ignored without error.
            var entity = this.GetTaskInstance(i_instanceId);
            if (entity != null)
            {
                // 親タスクの場合は、子インスタンスも削除する。
                //   子タスクの場合は、親バッチ処理が定義した一時処理であるため、個別には削除しない。
                if (!entity.ParentInstanceId.HasValue)
                {
                    this.db.SYS_TaskInstances.Remove(entity);
                    // RemoveRange returns the child entities it marked, which are logged once the
                    // save has succeeded.
                    var removedChildren = this.db.SYS_TaskInstances.RemoveRange(
                        this.db.SYS_TaskInstances.Where(i => i.ParentInstanceId == i_instanceId));
                    this.db.SaveChanges();
                    s_logger.Info("delete task instance: id={0}/class={1}/status={2}", 
                        entity.TaskId, entity.OwnerClass, entity.Status);
                    removedChildren.ToList().ForEach(c =>
                    {
                        s_logger.Info(string.Format("delete child task instance: parentId={0}/id={1}/class={2}/status={3}",
                            c.ParentInstanceId, c.TaskId, c.OwnerClass, c.Status));
                    });
                }
            }
        }
        #endregion
        #region タスク実行ステータス情報へのアクセス を取得します。
        /// <summary>
        /// Ownerクラス毎の実行回数を取得する
        /// </summary>
        /// <param name="utcStart">集計開始日時</param>
        /// <param name="utcEnd">集計終了日時</param>
        /// <returns>ownerClass：実行回数</returns>
        internal IDictionary<string, int> GetTaskInstanceUsage(DateTime utcStart, DateTime utcEnd)
        {
            // The range is half-open: an instance ending exactly at utcStart counts, one ending
            // exactly at utcEnd does not. The query reads SYS_TaskInstances directly, so child
            // instances are counted as well as top-level ones.
            return this.db.SYS_TaskInstances
                .Where(t => utcStart <= t.EndedDate && t.EndedDate < utcEnd)
                .GroupBy(t => t.OwnerClass)
                .Select(g => new { OwnerClass = g.Key, Count = g.Count() })
                .OrderBy(s => s.OwnerClass)
                .ToDictionary(s => s.OwnerClass, s => s.Count);
        }
        #endregion
        #region 実行機器情報へのアクセス
        /// <summary>
        /// All subtask statuses of every instance, unfiltered.
        /// </summary>
        public IQueryable<SubtaskInstanceEntity> GetSubtaskInstances()
        {
            return this.db.SYS_SubtaskInstances;
        }

        /// <summary>
        /// 条件でタスク実行ステータスを検索します
        /// </summary>
        /// <param name="i_instanceId">タスク実行情報のキー</param>
        /// <returns>条件で検索されたタスク実行ステータス</returns>
        public IQueryable<SubtaskInstanceEntity> GetSubtaskInstances(Guid i_instanceId)
        {
            // Every agent and device row belonging to one task instance.
            return this.db.SYS_SubtaskInstances.Where((s) => s.InstanceId == i_instanceId);
        }

        /// <summary>
        /// 条件でタスク実行ステータスを検索します
        /// </summary>
        /// <param name="i_instanceId">タスク実行情報のキー</param>
        /// <param name="i_agentId">コントローラーのエンティティID</param>
        /// <returns>条件で検索されたタスク実行ステータス</returns>
        public IQueryable<SubtaskInstanceEntity> GetSubtaskInstances(Guid i_instanceId, Guid i_agentId)
        {
            // Narrows to the rows of one agent within an instance, which may cover several
            // devices.
            return this.db.SYS_SubtaskInstances.Where((s) => s.InstanceId == i_instanceId && s.AgentId == i_agentId);
        }

        /// <summary>
        /// キーを指定して、タスク実行ステータスを返します。
        /// </summary>
        /// <param name="i_instanceId">タスク実行ステータスのキー</param>
        /// <param name="i_agentId">タスク実行ステータスのキー</param>
        /// <param name="i_deviceId">タスク実行ステータスのキー</param>
        /// <returns>指定のキーと一致するタスク実行ステータス。一致するものがなければ null。</returns>
        public SubtaskInstanceEntity GetSubtaskInstance(Guid i_instanceId, Guid i_agentId, Guid i_deviceId)
        {
            // Find takes the composite key values in the order the key is defined, here instance,
            // agent, device.
            return this.db.SYS_SubtaskInstances.Find(i_instanceId, i_agentId, i_deviceId);
        }

        /// <summary>
        /// タスク実行ステータスを追加登録します。
        /// </summary>
        /// <param name="i_entity">追加登録するエンティティ。</param>
        /// <returns>登録されたエンティティ。</returns>
        public SubtaskInstanceEntity AddSubtaskInstance(SubtaskInstanceEntity i_entity)
        {
            // The lookup delegate uses the same three-part key as GetSubtaskInstance.
            return this.AddEntity(i_entity, () => this.GetSubtaskInstance(i_entity.InstanceId, i_entity.AgentId, i_entity.DeviceId));
        }

        public IEnumerable<SubtaskInstanceEntity> BulkAddSubtaskInstances(IEnumerable<SubtaskInstanceEntity> entities) {
            // With change detection off, AddRange does not scan tracked entities for changes,
            // which speeds up large inserts.
            this.db.Configuration.AutoDetectChangesEnabled = false;

            var result = this.db.SYS_SubtaskInstances.AddRange(entities);
            this.db.SaveChanges();

            // Detection is switched back on so later calls on this context see property changes
            // again.
            this.db.Configuration.AutoDetectChangesEnabled = true;

            return result;
        }

        /// <summary>
        /// タスク実行ステータスを更新登録します。
        /// </summary>
        /// <param name="i_entity">更新登録するエンティティ。</param>
        /// <returns>更新済みの Entity。</returns>
        public SubtaskInstanceEntity UpdateSubtaskInstance(SubtaskInstanceEntity i_entity)
        {
            return this.UpdateEntity(i_entity);
        }

        /// <summary>
        /// 指定したタスク実行情報と agentId の組み合わせのタスク実行ステータスを登録します。
        /// </summary>
        public void AddSubtaskInstances(IEnumerable<Guid> i_ids, SubtaskInstanceEntity i_entity, Action<SubtaskInstanceEntity, Guid> i_IdSetter)
        {
            // Each id yields one new WAITING row that copies keys and Contents from i_entity; the
            // rows are saved together at the end.
            foreach(var agentId in i_ids)
            {
                var entity = new SubtaskInstanceEntity
                {
                    InstanceId = i_entity.InstanceId,
                    AgentId = i_entity.AgentId,
                    DeviceId = i_entity.DeviceId,
                    Contents = i_entity.Contents,
                    Status = SubtaskInstanceDTO.TaskStatus.WAITING
                };
                // The setter decides which key field receives the id; if AgentId is still
                // Guid.Empty afterwards the row is left out, so that one bad target does not fail
                // the whole save.
                i_IdSetter(entity, agentId);
                // 子機起動が一か所でも失敗したらタスクが落ちる問題への対応
                if (entity.AgentId != Guid.Empty) {
                    this.db.SYS_SubtaskInstances.Add(entity);
                }
            }
            // Runs even when every row was skipped, in which case nothing is written.
            this.db.SaveChanges();
        }
        #endregion

        /// <summary>
        /// 指定されたタスクインスタンスIDの子機処理のステータスごとの件数を取得する 
        /// </summary>
        /// <param name="taskId">タスクID</param>
        /// <returns>Key:子機処理のステータス, Value:件数</returns>
        public IDictionary<SubtaskInstanceDTO.TaskStatus, int> CountSubtasksByStatus(Guid taskId)
        {
            // Grouping is done in the database on the raw Status_ string; after ToList the keys
            // are turned into enum values in memory.
            return this.db.SYS_SubtaskInstances.Where(t => t.InstanceId == taskId)
                .GroupBy(t => t.Status_)
                .ToList()
                .Select(g => new KeyValuePair<string, int>(g.Key, g.Count()))
                .Aggregate(new Dictionary<SubtaskInstanceDTO.TaskStatus, int>(),
                    (a, c) => {
                        // Parsing ignores case, and a stored string that names no TaskStatus
                        // member makes Enum.Parse throw.
                        a.Add((SubtaskInstanceDTO.TaskStatus)Enum.Parse(typeof(SubtaskInstanceDTO.TaskStatus), c.Key, true), c.Value);
                        return a;
                    });
        }
        #region Direct Subtask Instances
        internal DirectSubtaskInstanceEntity GetDirectSubtaskInstance(Guid instanceId)
        {
            // Find by InstanceId; returns null when nothing matches.
            return this.db.SYS_DirectSubtaskInstances.Find(instanceId);
        }

        public DirectSubtaskInstanceEntity AddDirectSubtaskInstance(DirectSubtaskInstanceEntity i_entity)
        {
            // The lookup delegate lets AddEntity check for an existing row by InstanceId.
            return this.AddEntity(i_entity, () => this.GetDirectSubtaskInstance(i_entity.InstanceId));
        }

        public DirectSubtaskInstanceEntity UpdateDirectSubtaskInstance(DirectSubtaskInstanceEntity i_entity)
        {
            // Forwards the entity unchanged to UpdateEntity.
            return this.UpdateEntity(i_entity);
        }

        public void DeleteDirectSubtaskInstance(Guid instanceId)
        {
            // 存在チェックしてから削除する。
            var entity = this.db.SYS_DirectSubtaskInstances.Find(instanceId);
            // A missing id is ignored, so deleting twice is harmless.
            if (entity != null)
            {
                this.db.SYS_DirectSubtaskInstances.Remove(entity);
                this.db.SaveChanges();
            }
        }

        /// <summary>
        /// 対象機器に対する子機タスクインスタンスを削除する。
        /// </summary>
        /// <param name="deviceIds">対象機器IDリスト</param>
        public void DeleteDirectSubtaskInstancesByDeviceIds(IEnumerable<Guid> deviceIds)
        {
            // Change detection stays off for the whole loop and is restored once every device has
            // been processed.
            this.db.Configuration.AutoDetectChangesEnabled = false;
            foreach (var deviceId in deviceIds)
            {
                try
                {
                    this.DeleteDirectSubtaskInstancesByDeviceId(deviceId);
                }
                catch
                {
                    // Entries left marked Deleted by the failed device are reset to Unchanged, so
                    // the next device's SaveChanges does not send them again and fail for the same
                    // reason.
                    foreach (var entry in this.db.ChangeTracker.Entries<DirectSubtaskInstanceEntity>()
                        .Where(e => e.State == EntityState.Deleted).ToList())
                    {
                        entry.State = EntityState.Unchanged;
                    }
                    // エラー時は、スルーして次の machineId の処理に進む。
                    // クリアに成功するまで定期的に実行される。
                }
            }
            this.db.Configuration.AutoDetectChangesEnabled = true;
        }

        private void DeleteDirectSubtaskInstancesByDeviceId(Guid deviceId)
        {
            // Deletes every direct subtask of one device with its own SaveChanges, so each device
            // succeeds or fails on its own.
            var entities = this.db.SYS_DirectSubtaskInstances
                .Where(d => d.DeviceId == deviceId);

            // When the device has no rows, SaveChanges is skipped.
            if (!entities.Any())
            {
                return;
            }

            this.db.SYS_DirectSubtaskInstances.RemoveRange(entities);
            this.db.SaveChanges();
        }

        /// <summary>
        /// Direct Subtask Instance について、終了時間以前のものを削除します。
        /// </summary>
        /// <param name="i_epoch"></param>
        public void DeleteOldDirectSubtaskInstances(DateTime i_epoch)
        {
            // Rows whose EndedDate is at or before i_epoch are selected; one ending exactly at
            // i_epoch is deleted.
            var entities = this.db.SYS_DirectSubtaskInstances
                .Where(d => d != null && d.EndedDate <= i_epoch);

            // SaveChanges is skipped when no rows match.
            if (!entities.Any())
            {
                return;
            }

            this.db.SYS_DirectSubtaskInstances.RemoveRange(entities);
            this.db.SaveChanges();
        }

        /// <summary>
        /// All direct subtasks, unfiltered and deferred.
        /// </summary>
        public IQueryable<DirectSubtaskInstanceEntity> GetDirectSubtaskInstances()
        {
            return this.db.SYS_DirectSubtaskInstances;
        }
        #endregion

        #region Agent Notifications
        public IQueryable<AgentNotificationEntity> GetAgentNotifications()
        {
            // All notifications for every agent, deferred.
            return this.db.SYS_AgentNotifications;
        }

        internal AgentNotificationEntity GetAgentNotification(Guid i_notificationId)
        {
            // Find by NotificationId; returns null when nothing matches.
            return this.db.SYS_AgentNotifications.Find(i_notificationId);
        }

        public AgentNotificationEntity AddAgentNotification(AgentNotificationEntity i_entity)
        {
            try {
                // Any exception from the add is logged at Debug level only and turned into a null
                // result, so callers must check for null.
                return this.AddEntity(i_entity, () => this.GetAgentNotification(i_entity.NotificationId));
            } catch (Exception ex) {
                s_logger.Debug(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// A missing id is ignored without error.
        /// </summary>
        public void DeleteAgentNotification(Guid i_notificationId)
        {
            // 存在チェックしてから削除する。
            var entity = this.db.SYS_AgentNotifications.Find(i_notificationId);
            if (entity != null)
            {
                this.db.SYS_AgentNotifications.Remove(entity);
                this.db.SaveChanges();
            }
        }

        public void PurgeAgentNotifications(DateTime i_epoc)
        {
            // Matching notifications are loaded into memory and removed one by one, then deleted
            // in one SaveChanges; one created exactly at i_epoc is included.
            this.db.SYS_AgentNotifications.Where(i => i.CreatedDate <= i_epoc).ToList().ForEach(i =>
            {
                this.db.SYS_AgentNotifications.Remove(i);
            });
            this.db.SaveChanges();
        }

        internal void AddAgentNotifications(
            IEnumerable<Guid> i_agents, string i_observer, string i_op, params string[] i_arguments)
        {
            foreach (var agentId in i_agents)
            {
                // Each agent gets a notification with a new id and the current UTC time, sharing
                // the same observer, operation and arguments.
                var entity = new AgentNotificationEntity
                {
                    NotificationId = Guid.NewGuid(),
                    CreatedDate = DateTime.UtcNow,
                    AgentId = agentId,
                    ObserverClass = i_observer,
                    Operation = i_op,
                    Arguments = i_arguments
                };

                this.db.SYS_AgentNotifications.Add(entity);

                //NodeControlネットワーク機器の子機ノードタスク登録状態解除は、明示指定したmachineIdの数だけ
                //呼ばれることに対応。AgentNotificationEntityのDB登録は、一意となるように追加。
                try
                {
                    // Each notification is saved on its own so that a failed insert, such as a
                    // duplicate, is only logged and the loop moves on; the failed entity is
                    // detached from the context so the next SaveChanges does not send it again.
                    this.db.SaveChanges();
                }
                catch (Exception ex)
                {
                    this.db.Entry(entity).State = EntityState.Detached;
                    s_logger.Debug(ex);
                }
            }
        }

        public void DeleteAgentNotifications(IEnumerable<Guid> agents)
        {
            // agents.Contains is turned into a set filter in the query; matching notifications are
            // loaded, removed and then deleted together in one SaveChanges.
            this.db.SYS_AgentNotifications
                .Where(n => agents.Contains(n.AgentId))
                .ToList()
                .ForEach(n => this.db.SYS_AgentNotifications.Remove(n));
            this.db.SaveChanges();
        }
        #endregion

        /// <summary>
        /// Reload overwrites the entity's tracked values with the current database row, dropping
        /// any unsaved changes made to it.
        /// </summary>
        internal void ReloadTaskInstance(TaskInstanceEntity entity)
        {
            // 該当レコードだけ再読み込みを行う。
            this.db.Entry(entity).Reload();
        }

        internal IEnumerable<SubtaskInstanceEntity> BulkUpdateSubtaskInstancesByStatus(
            IEnumerable<SubtaskInstanceEntity> subtasks, SubtaskInstanceDTO.TaskStatus status)
        {
            // Change detection is off, so each entity is marked Modified by hand below; without
            // that its new values would not be saved.
            this.db.Configuration.AutoDetectChangesEnabled = false;

            var result = new List<SubtaskInstanceEntity>();
            foreach (var s in subtasks)
            {
                // EndedDate is read from the clock on each pass, so entities in one call can get
                // slightly different end times.
                s.Status = status;
                s.EndedDate = DateTime.UtcNow;
                result.Add(s);
                // Setting Modified attaches an untracked entity and makes SaveChanges write all of
                // its properties, not only the two changed ones.
                this.db.Entry(s).State = EntityState.Modified;
            }
            // All entities are saved in one SaveChanges, and the returned list holds the same
            // objects that were passed in.
            this.db.SaveChanges();

            this.db.Configuration.AutoDetectChangesEnabled = true;

            return result;
        }
    }
}
