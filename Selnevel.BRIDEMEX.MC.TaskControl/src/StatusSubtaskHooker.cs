/*
 * Both Hook and HookDirect hand the subtask instance to StatusHookerSubcontractor.Hook and return
 * null instead of a rewritten subtask.
 */
namespace Selnevel.BRIDEMEX.MC.TaskControl
{
	using Selnevel.BRIDEMEX.MC.DTO.MA;
	using Selnevel.BRIDEMEX.MC.Node;

	public class StatusSubtaskHooker : SubtaskHooker
	{
		public override SubtaskInstanceDTO Hook(SubtaskInstanceDTO i_in)
		{
			StatusHookerSubcontractor.Hook(i_in);
			return null;
		}
		public override SubtaskInstanceDTO HookDirect(SubtaskInstanceDTO i_in)
		{
			return this.Hook(i_in);
		}
	}
}
