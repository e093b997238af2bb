/*
 * Entity classes for two tables: agent notifications, and subtask instances run directly on a
 * device. Each class keeps a plain string column for a value the model exposes as a richer type.
 * The notification's argument array is stored as JSON text through _Arguments, and the subtask
 * status enum is stored by name through Status_. IsTerminated asks SubtaskInstanceDTO whether the
 * parsed status is final.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.TaskControl.DBModel
{
  [Table("SYS_AgentNotifications")]
  internal class AgentNotificationEntity
  {
    [Key]
    public Guid NotificationId { get; set; }
    [Required]
    public Guid AgentId { get; set; }
    /// <summary>
    /// Observer のクラス。
    /// End-To-Endで統一されている。
    /// 
    /// ex.ノードがオブザーバーを登録
    /// class: DeviceObserverManager, method: RegisterNotification
    /// 
    /// ex.フロントからオブザーバーを登録
    /// class: ManagerEventsSubscriber, method: SubscribeEvents
    /// 
    /// ex.通知の処理
    /// class: *異なる* をnodeプロジェクトから実行。
    /// </summary>
    [Required, StringLength(200)]
    public string ObserverClass { get; set; }
    [Required, StringLength(200)]
    public string Operation { get; set; }
    /// <summary>
    /// Not a column of its own; it is persisted only through _Arguments below.
    /// </summary>
    [NotMapped]
    public string[] Arguments { get; set; }

    [Required, Column("Arguments"), StringLength(4000)]
    public string _Arguments
    {
      get
      {
        // A null array is written as an empty JSON array, so the required column never gets null.
        return Arguments != null
          ? JsonConvert.SerializeObject(Arguments)
          : JsonConvert.SerializeObject(new string[0]);
      }
      set
      {
        // A null column reads back as an empty array; any other text is parsed as a JSON string
        // array.
        Arguments = value == null
          ? new string[0]
          : JsonConvert.DeserializeObject<string[]>(value);
      }
    }

    public DateTime CreatedDate { get; set; }
  }

  [Table("SYS_DirectSubtaskInstances")]
  internal class DirectSubtaskInstanceEntity
  {
    [Key]
    public Guid InstanceId { get; set; }
    [Required]
    public Guid AgentId { get; set; }
    [Required]
    public Guid DeviceId { get; set; }
    /// <summary>
    /// クラスの名前空間付きのFQDNを期待します。
    /// </summary>
    [Required, StringLength(200)]
    public string OwnerClass { get; set; }
    public string Contents { get; set; }
    [Required, StringLength(50)]
    [Column("Status")]
    public string Status_ { get; set; }

    [NotMapped]
    public SubtaskInstanceDTO.TaskStatus Status
    {
      // Parsing ignores case, so a name stored in lowercase still matches its member; a null or
      // unknown stored value throws from Enum.Parse.
      get => (SubtaskInstanceDTO.TaskStatus)System.Enum.Parse(typeof(SubtaskInstanceDTO.TaskStatus), Status_, true);
      // Stores the member name, which is the form the getter parses back.
      set => Status_ = value.ToString();
    }

    public string Result { get; set; }
    public DateTime? EndedDate { get; set; }

    public bool IsTerminated()
    {
      return SubtaskInstanceDTO.IsTerminated(Status);
    }
  }
}
