/*
 * Processes the results of ability-acquire subtasks. Hook reads the subtask's payload as a
 * DcmAbilityAcquireResultDto and, when one is present, stores it as device resources through a
 * NodeProvider. The same subtask instance is returned on every path, so the hook only adds side
 * effects.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.AbilityAcquire
{
  using Selnevel.BRIDEMEX.MC.DTO.MA;
  using Selnevel.BRIDEMEX.MC.Node;
  using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
  using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
  using Selnevel.BRIDEMEX.MC.TaskControl;
  using Selnevel.BRIDEMEX.MC.Tasks.SubtaskResultExtension;
  using NLog;

  /// <summary>
  /// Stores the dcm abilities acquired by an ability acquire subtask.
  /// </summary>
  public class DcmAbilityAcquireSubtaskHooker : SubtaskHooker
  {
    /// <summary>
    /// The Logger
    /// </summary>
    private static Logger s_logger = LogManager.GetCurrentClassLogger();

    /// <inheritdoc />
    public override SubtaskInstanceDTO Hook(SubtaskInstanceDTO i_in)
    {
      s_logger.Debug("DcmAbilityAcquireSubtaskHooker process device {0}", i_in?.DeviceId.ToString() ?? "null");
      if (i_in == null)
      {
        return null;
      }

      var result = i_in.Serialize<DcmAbilityAcquireResultDto>();
      // With no payload, only a COMPLETED_FAILED status is logged; other statuses pass through
      // silently.
      if (result == null)
      {
        if (i_in.Status == SubtaskInstanceDTO.TaskStatus.COMPLETED_FAILED)
        {
          s_logger.Warn("null result in dcm ability acquier subtask result");
        }

        return i_in;
      }

      using (NodeProvider pv = new NodeProvider())
      {
        try
        {
          // The same result is stored twice for the device, first as a DcmAbility and then as an
          // SPAbility, each in its own call.
          pv.SetResources(new[] { new DcmAbility(i_in.DeviceId, result) });
          pv.SetResources(new[] { new SPAbility(i_in.DeviceId, result) });
          s_logger.Debug("Set dcm ablity: {0}", i_in.DeviceId);
        }
        catch
        {
        }
      }

      return i_in;
    }

    /// <inheritdoc />
    public override SubtaskInstanceDTO HookDirect(SubtaskInstanceDTO i_in)
    {
      // The direct path behaves exactly like Hook.
      return this.Hook(i_in);
    }
  }
}
