/*
 * Models for scheduled tasks, their recurrence rules, and the instances and subtask instances
 * created when they run. A ScheduledTask owns a TaskSchedule, which holds an optional Recurrence
 * and a timezone. Book picks a timezone from the task's targets, computes NextDate with
 * ScheduleCalculator, derives LocalDate and then restores the task's own timezone.
 * ValidateExecuteTime checks that booked date against the schedule's start and end.
 * CreateTaskInstance copies a task into a TaskInstance for one run, and
 * CreateRecoveryScheduledTask builds a fresh task back from an instance.
 */
using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Selnevel.BRIDEMEX.MC.Commons.DateTimeUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.TaskControl.Model
{
  /// <summary>
  /// Each list setter stores a new list with distinct values in ascending order and turns null into
  /// an empty list, so a list property that has been assigned never reads as null.
  /// </summary>
  public class Recurrence
  {
    private ICollection<int> m_months;

    private ICollection<int> m_daysOfMonth;

    private ICollection<DayOfWeek> m_daysOfWeek;

    private ICollection<int> m_hours;

    private ICollection<int> m_minutes;

    private ICollection<int> m_setpos;

    internal static readonly DateTime DefaultEndDate = DateTime.MaxValue;

    /// <summary>
    /// Assigns through the setters, so each list is rebuilt rather than shared with i_from. EndDate
    /// is read through its getter, so an unset end date on i_from becomes an explicit stored
    /// default here.
    /// </summary>
    internal Recurrence CopyFrom(Recurrence i_from)
    {
      Months = i_from.Months;
      DaysOfMonth = i_from.DaysOfMonth;
      DaysOfWeek = i_from.DaysOfWeek;
      Hours = i_from.Hours;
      Minutes = i_from.Minutes;
      Setpos = i_from.Setpos;
      Frequency = i_from.Frequency;
      Interval = i_from.Interval;
      EndDate = i_from.EndDate;

      return this;
    }

    [JsonProperty(PropertyName = "months")]
    public ICollection<int> Months
    {
      get => m_months;
      // Example: { 12, 3, 3 } is stored as { 3, 12 }, while { 0 } throws and nothing is stored.
      set => m_months = ToDistinctOrderedCollection(value, 1, 12, "month must be 1-12.");
    }

    [JsonProperty(PropertyName = "daysOfMonth")]
    public ICollection<int> DaysOfMonth
    {
      get => m_daysOfMonth;
      set => m_daysOfMonth = ToDistinctOrderedCollection(value, 1, 31, "day of month must be 1-31.");
    }

    [JsonProperty(PropertyName = "daysOfWeek",
      ItemConverterType = typeof(StringEnumConverter))]
    public ICollection<DayOfWeek> DaysOfWeek
    {
      get => m_daysOfWeek;
      // Day values get no range check; duplicates are dropped and the values are ordered by their
      // numeric value, with Sunday first.
      set => m_daysOfWeek = value?.Distinct().OrderBy(e => e).ToList() ?? new List<DayOfWeek>();
    }

    [JsonProperty(PropertyName = "hours")]
    public ICollection<int> Hours
    {
      get => m_hours;
      set => m_hours = ToDistinctOrderedCollection(value, 0, 23, "hour must be 0-23.");
    }

    [JsonProperty(PropertyName = "minutes")]
    public ICollection<int> Minutes
    {
      get => m_minutes;
      set => m_minutes = ToDistinctOrderedCollection(value, 0, 59, "minute must be 0-59");
    }

    [JsonProperty(PropertyName = "setpos")]
    public ICollection<int> Setpos
    {
      get => m_setpos;
      set
      {
        // Zero is rejected and magnitudes up to 366 are allowed: -1 and 366 pass, while 0 and 400
        // throw.
        if (value != null && (value.Any(e => e == 0 || e < -366 || 366 < e)))
        {
          throw new ArgumentOutOfRangeException(nameof(value), "setpos must be -366 - 366, except 0.");
        }
        m_setpos = value?.Distinct().OrderBy(e => e).ToList() ?? new List<int>();
      }
    }

    /// <summary>
    /// If any entry falls outside min..max inclusive, the whole list is rejected before
    /// deduplication and the field is left unchanged.
    /// </summary>
    private static ICollection<int> ToDistinctOrderedCollection(ICollection<int> list, int min, int max, string errMsg)
    {
      if (list != null && list.Any(e => e < min || max < e))
      {
        throw new ArgumentOutOfRangeException(errMsg);
      }

      return list?.Distinct().OrderBy(e => e).ToList() ?? new List<int>();
    }

    public enum RecurrenceFrequency
    {
      Year = 0,
      Month = 1,
      Week = 2,
      Day = 3,
      Hour = 4,
      Minute = 5
    }

    [JsonProperty(PropertyName = "frequency")]
    [JsonConverter(typeof(StringEnumConverter))]
    public Recurrence.RecurrenceFrequency Frequency { get; set; }

    /// <summary>
    /// Range is only an annotation; the property itself accepts any int unless a validator checks
    /// the attribute.
    /// </summary>
    [JsonProperty(PropertyName = "interval")]
    [Range(1, int.MaxValue)]
    public int Interval { get; set; }

    /// <summary>
    /// Private, but the JsonProperty attribute still lets Json.NET read and write it; null means no
    /// end date was given.
    /// </summary>
    [JsonProperty(PropertyName = "endDate")]
    [JsonConverter(typeof(IsoDateTimeConverter))]
    private DateTime? _EndDate { get; set; }

    [JsonIgnore]
    public DateTime EndDate
    {
      // With no stored end date, the getter returns DateTime.MaxValue as Unspecified kind, passed
      // through ClearSecond.
      get => _EndDate ?? DateTimeExtentions.ClearSecond(DateTime.SpecifyKind(DefaultEndDate, DateTimeKind.Unspecified));
      set => _EndDate = value;
    }
  }

  /// <summary>
  /// NextDate and LocalDate are outputs of Book; LocalDate is kept only when UseTargetTZ is true.
  /// </summary>
  public class ScheduledTask
  {
    public enum TaskTarget
    {
      Device = 0,
      Agent = 1,
      Manager = 2,
      System,
      Nodes,
      AllNodes
    }

    [JsonProperty(PropertyName = "taskId",
      NullValueHandling = NullValueHandling.Ignore)]
    public Guid TaskId { get; set; } = Guid.NewGuid();
    [JsonProperty(PropertyName = "ownerClass")]
    public string OwnerClass { get; set; }
    [JsonProperty(PropertyName = "target"),
      JsonConverter(typeof(StringEnumConverter))]
    public ScheduledTask.TaskTarget Target { get; set; }
    [JsonProperty(PropertyName = "useTargetTZ")]
    public bool UseTargetTZ { get; set; } = true;
    [JsonProperty(PropertyName = "localDate")]
    public DateTime? LocalDate { get; set; }
    [JsonProperty(PropertyName = "name")]
    public string Name { get; set; }
    [JsonProperty(PropertyName = "contents")]
    public string Contents { get; set; }
    [JsonProperty(PropertyName = "active")]
    public bool Active { get; set; } = true;
    [JsonProperty(PropertyName = "lastModified"),
      JsonConverter(typeof(IsoDateTimeConverter))]
    public DateTime? LastModified { get; set; } = DateTime.UtcNow;
    [JsonProperty(PropertyName = "nextDate"),
      JsonConverter(typeof(IsoDateTimeConverter))]
    public DateTime? NextDate { get; set; }
    [JsonProperty(PropertyName = "schedule")]
    public TaskSchedule Schedule { get; set; }
    [JsonProperty(PropertyName = "type"),
      JsonConverter(typeof(StringEnumConverter))]
    public EditableTask.TaskType Type { get; set; }
    [JsonProperty(PropertyName = "targetSelection")]
    public bool TargetSelection { get; set; }
    [JsonProperty(PropertyName = "notifyConditions")]
    public int NotifyConditions { get; set; }
    [JsonProperty(PropertyName = "notifyAddresses")]
    public string NotifyAddresses { get; set; }
    [JsonProperty(PropertyName = "notifyAttachSubtaskLog")]
    public bool NotifyAttachSubtaskLog { get; set; }
    [JsonProperty(PropertyName = "notifyAttachFormat")]
    public string NotifyAttachFormat { get; set; } = string.Empty;
    [JsonProperty(PropertyName = "notifyAttachOptions")]
    public IDictionary<string, bool> NotifyAttachOptions { get; set; }
    [JsonProperty(PropertyName = "anyRegion")]
    public bool AnyRegion { get; set; }

    public ScheduledTask Clone()
    {
      // Shallow copy: Schedule, NotifyAttachOptions and the other references are shared, so
      // setting the clone's Schedule.Timezone also changes this task's.
      return (ScheduledTask)MemberwiseClone();
    }

    /// <summary>
    /// プロパティの NextDate と LocalDate を更新します。
    /// </summary>
    public void Book(DateTime i_now, TaskControlProvider provider)
    {
      if (Schedule == null)
      {
        throw new InvalidOperationException("cannot book event without schedule.");
      }

      // A non-recurring schedule that uses neither target timezones nor its own timezone is fixed
      // to UTC for good.
      if (Schedule.Recurrence == null && !UseTargetTZ && Schedule.Timezone == null)
      {
        Schedule.Timezone = TimeZoneInfo.Utc;
      }

      // Remembers the task's own timezone, or UTC if it has none, so it can be restored after a
      // target-derived timezone is used for the calculation.
      var timeZoneInfo = Schedule.Timezone ?? TimeZoneInfo.Utc;
      // When UseTargetTZ is true, this may replace Schedule.Timezone with a timezone taken from
      // the targets.
      SetScheduleTimezoneToCalcNext(provider);

      var calculator = new ScheduleCalculator(Schedule);
      NextDate = calculator.GetNext(i_now, NextDate);
      // Converts the UTC NextDate using the calculation timezone, which is still in place at this
      // point; GetNext must return a value or .Value throws.
      LocalDate = TZ.UtcToLocalTime(NextDate.Value, Schedule.Timezone);
      // Puts back the remembered timezone. A schedule that had none now keeps UTC, so
      // Schedule.Timezone is non-null once Book returns.
      Schedule.Timezone = timeZoneInfo;

      if (!UseTargetTZ)
      {
        LocalDate = null;
      }
    }

    /// <summary>
    /// Tasks with no schedule or no recurrence always pass. Otherwise call this after Book, since
    /// LocalDate or NextDate must have a value. Without a stored start date, StartDate is the
    /// current local time.
    /// </summary>
    public bool ValidateExecuteTime()
    {
      if (Schedule != null && Schedule.Recurrence != null)
      {
        var startDate = Schedule.StartDate;
        var endDate = Schedule.Recurrence.EndDate;
        var executeDate = UseTargetTZ
          ? LocalDate.Value
          : TZ.UtcToLocalTime(NextDate.Value, Schedule.Timezone);
        // Both bounds are inclusive: with start 09:00 and end 17:00, a run at 17:00 passes and one
        // at 17:01 fails.
        var ans = executeDate.CompareTo(startDate) >= 0 && executeDate.CompareTo(endDate) <= 0;
        return ans;
      }
      return true;
    }

    /// <summary>
    /// Target の Timezone を Schedule の Timezone に設定して、NextDate を計算可能にする。
    /// </summary>
    /// <param name="provider"></param>
    private void SetScheduleTimezoneToCalcNext(TaskControlProvider provider)
    {
      if (Schedule == null || !UseTargetTZ)
      {
        return;
      }

      // Uses the timezones of the task's target devices and falls back to those from NodeProvider
      // when none are found. TZ.MaxOffsetTimezone then picks one of them.
      if (Target == TaskTarget.Device)
      {
        using (var nodeProvider = new NodeProvider())
        {
          var targetDevices = provider.GetTaskTargetDevices(TaskId);
          var deviceTimezones = targetDevices.GetDeviceTimezones();
          if (!deviceTimezones.Any())
          {
            deviceTimezones = nodeProvider.GetDeviceTimezones();
          }
          Schedule.Timezone = TZ.MaxOffsetTimezone(deviceTimezones.ToList());
        }
      }
      else if (Target == TaskTarget.Agent)
      {
        // Agents have no fallback list; a null result is caught by the check below.
        var targetAgents = provider.GetTaskTargetAgents(TaskId);
        var agentTimezones = targetAgents.GetAgentTimezones();
        Schedule.Timezone = TZ.MaxOffsetTimezone(agentTimezones.ToList());
      }
      else if (Target == TaskTarget.Manager)
      {
        Schedule.Timezone = TimeZoneInfo.Local;
      }

      // For System, Nodes and AllNodes the existing timezone is kept; any timezone still null at
      // this point becomes the server's local one.
      if (Schedule.Timezone == null)
      {
        Schedule.Timezone = TimeZoneInfo.Local;
      }
    }

    /// <summary>
    /// Instance を作成します。
    /// </summary>
    /// <param name="regions"></param>
    /// <param name="parentInstanceId"></param>
    /// <param name="contentsConverter"></param>
    /// <returns></returns>
    public TaskInstance CreateTaskInstance(string regions = "*", Guid? parentInstanceId = null, Func<ScheduledTask, string> contentsConverter = null)
    {
      // The new run gets a fresh InstanceId and NEW status from the TaskInstance defaults. When
      // contentsConverter is given, it builds the contents from the whole task.
      // NotifyAttachOptions is shared with the task, not copied.
      var taskInstance = new TaskInstance
      {
        TaskId = TaskId,
        Name = Name,
        OwnerClass = OwnerClass,
        Target = Target,
        UseTargetTZ = UseTargetTZ,
        Type = Type,
        TargetSelection = TargetSelection,
        Contents = contentsConverter != null ? contentsConverter(this) : Contents,
        ParentInstanceId = parentInstanceId,
        NotifyConditions = NotifyConditions,
        NotifyAddresses = NotifyAddresses,
        NotifyAttachSubtaskLog = NotifyAttachSubtaskLog,
        NotifyAttachFormat = NotifyAttachFormat,
        NotifyAttachOptions = NotifyAttachOptions,
        Regions = regions
      };
      // LocalDate is copied only when target timezones are used and both dates are set. Otherwise
      // the instance keeps default(DateTime), since its LocalDate is not nullable.
      if (UseTargetTZ)
      {
        if (LocalDate != null)
        {
          if (NextDate != null)
          {
            taskInstance.LocalDate = LocalDate.Value;
          }
        }
      }
      return taskInstance;
    }
  }

  /// <summary>
  /// One run of a scheduled task, with its status and result.
  /// </summary>
  public class TaskInstance
  {
    [JsonProperty("instanceId")]
    public Guid InstanceId { get; set; } = Guid.NewGuid();
    [JsonProperty("taskId")]
    public Guid TaskId { get; set; }
    [JsonProperty("parentInstanceId")]
    public Guid? ParentInstanceId { get; set; }
    [JsonProperty("ownerClass")]
    public string OwnerClass { get; set; }
    [JsonProperty(PropertyName = "target"),
      JsonConverter(typeof(StringEnumConverter))]
    public ScheduledTask.TaskTarget Target { get; set; }
    [JsonProperty(PropertyName = "useTargetTZ")]
    public bool UseTargetTZ { get; set; } = true;
    [JsonProperty(PropertyName = "localDate"),
      JsonConverter(typeof(IsoDateTimeConverter))]
    public DateTime LocalDate { get; set; }
    [JsonProperty(PropertyName = "contents")]
    public string Contents { get; set; }
    [JsonProperty(PropertyName = "name")]
    public string Name { get; set; }
    [JsonProperty("status"),
      JsonConverter(typeof(StringEnumConverter))]
    public SubtaskInstanceDTO.TaskStatus Status { get; set; } = SubtaskInstanceDTO.TaskStatus.NEW;
    [JsonProperty("createdDate"),
      JsonConverter(typeof(IsoDateTimeConverter))]
    public DateTime CreatedDate { get; set; } = DateTime.UtcNow;
    [JsonProperty("result")]
    public string Result { get; set; }
    [JsonProperty("endedDate"),
      JsonConverter(typeof(IsoDateTimeConverter))]
    public DateTime? EndedDate { get; set; }
    [JsonProperty("type"),
      JsonConverter(typeof(StringEnumConverter))]
    public EditableTask.TaskType Type { get; set; }
    [JsonProperty("targetSelection")]
    public bool TargetSelection { get; set; }
    [JsonProperty("notifyConditions")]
    public int NotifyConditions { get; set; }
    [JsonProperty("notifyAddresses")]
    public string NotifyAddresses { get; set; }
    [JsonProperty(PropertyName = "notifyAttachSubtaskLog")]
    public bool NotifyAttachSubtaskLog { get; set; }
    [JsonProperty(PropertyName = "notifyAttachFormat")]
    public string NotifyAttachFormat { get; set; } = string.Empty;
    [JsonProperty(PropertyName = "notifyAttachOptions")]
    public IDictionary<string, bool> NotifyAttachOptions { get; set; }
    [JsonProperty("regions")]
    public string Regions { get; set; } = AnyRegion;

    public static readonly string AnyRegion = "*";

    /// <summary>
    /// Carries only identity, timing and contents; status, result and notification settings are not
    /// copied.
    /// </summary>
    public TaskInstanceDTO ToDto()
    {
      return new TaskInstanceDTO
      {
        InstanceId = InstanceId,
        TaskId = TaskId,
        OwnerClass = OwnerClass,
        Name = Name,
        UseTargetTZ = UseTargetTZ,
        LocalDate = LocalDate,
        Contents = Contents
      };
    }

    /// <summary>
    /// The final states are those of SubtaskInstanceDTO.IsTerminated; any other status means the
    /// run is still open.
    /// </summary>
    public bool IsTerminated()
    {
      return SubtaskInstanceDTO.IsTerminated(Status);
    }

    /// <summary>
    /// Instance から Scheduled Task を作成します。
    /// </summary>
    /// <param name="copier">
    /// テキストのコピー方法。
    /// このメソッドには Instance の Contents 以外の情報が必要なので、呼び出し元でコピー方法を渡してもらいます。
    /// </param>
    /// <returns></returns>
    public ScheduledTask CreateRecoveryScheduledTask(Func<string, string> copier)
    {
      // Gets a new TaskId and leaves Schedule, NextDate and LocalDate unset, with Active true by
      // default. TargetSelection is true for every target except Manager.
      var scheduledTask = new ScheduledTask
      {
        TaskId = Guid.NewGuid(),
        Name = Name,
        OwnerClass = OwnerClass,
        Target = Target,
        UseTargetTZ = UseTargetTZ,
        Type = Type,
        TargetSelection = (Target == ScheduledTask.TaskTarget.Manager) ? false : true,
        Contents = copier(Contents),
        NotifyAddresses = NotifyAddresses,
        NotifyConditions = NotifyConditions,
        NotifyAttachSubtaskLog = NotifyAttachSubtaskLog,
        NotifyAttachFormat = NotifyAttachFormat,
        NotifyAttachOptions = NotifyAttachOptions,
        AnyRegion = false
      };
      // Only an exact match counts: a Regions value that lists "*" among other entries leaves
      // AnyRegion false.
      if (Regions == "*")
      {
        scheduledTask.AnyRegion = true;
      }
      return scheduledTask;
    }
  }

  /// <summary>
  /// Links a task to one target id; the target type is serialized as its enum name.
  /// </summary>
  public class TaskTargetNode
  {
    public enum TargetType
    {
      D,
      A,
      G
    }

    [JsonProperty("taskId")]
    public Guid TaskId { get; set; }
    [JsonProperty("targetId")]
    public Guid TargetId { get; set; }
    [JsonProperty("target"),
      JsonConverter(typeof(StringEnumConverter))]
    public TaskTargetNode.TargetType Target { get; set; }
  }

  /// <summary>
  /// When no start date is stored, StartDate is taken from the clock on every read, so two reads
  /// can differ.
  /// </summary>
  public class TaskSchedule
  {
    [JsonProperty(PropertyName = "recurrence")]
    public Recurrence Recurrence { get; set; }

    [JsonProperty(PropertyName = "startDate")]
    [JsonConverter(typeof(IsoDateTimeConverter))]
    private DateTime? _StartDate { get; set; }

    [JsonIgnore]
    public DateTime StartDate
    {
      get => _StartDate ?? DateTimeExtentions.ClearSecond(DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified));
      set => _StartDate = value;
    }

    [JsonProperty(PropertyName = "timezone")]
    [JsonConverter(typeof(TimeZoneConverter))]
    public TimeZoneInfo Timezone { get; set; }
  }

  /// <summary>
  /// DeviceId defaults to Guid.Empty when none is assigned.
  /// </summary>
  public class SubtaskInstance
  {
    [JsonProperty("instanceId")]
    public Guid InstanceId { get; set; }
    [JsonProperty("agentId")]
    public Guid AgentId { get; set; }
    [JsonProperty("deviceId")]
    public Guid DeviceId { get; set; } = Guid.Empty;
    [JsonProperty("contents")]
    public string Contents { get; set; }
    [JsonProperty("status"),
      JsonConverter(typeof(StringEnumConverter))]
    public SubtaskInstanceDTO.TaskStatus Status { get; set; }
    [JsonProperty("result")]
    public string Result { get; set; }
    [JsonProperty("endedDate"),
      JsonConverter(typeof(IsoDateTimeConverter))]
    public DateTime? EndedDate { get; set; }

    /// <summary>
    /// EndedDate is not carried into the DTO.
    /// </summary>
    public SubtaskInstanceDTO ToDto()
    {
      return new SubtaskInstanceDTO
      {
        InstanceId = InstanceId,
        AgentId = AgentId,
        DeviceId = DeviceId,
        Contents = Contents,
        Status = Status,
        Result = Result
      };
    }

    public bool IsTerminated()
    {
      return SubtaskInstanceDTO.IsTerminated(Status);
    }
  }
}
