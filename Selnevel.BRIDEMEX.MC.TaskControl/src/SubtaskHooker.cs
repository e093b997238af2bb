using Selnevel.BRIDEMEX.MC.DTO.MA;


namespace Selnevel.BRIDEMEX.MC.TaskControl
{
	/// <summary>
	/// サブタスクに手を加えるためのインタフェース.
	/// サブタスクの実行時に用いられる.
	/// </summary>
	public abstract class  SubtaskHooker
	{
		/// <summary>
		/// サブタスクを書き換える.
		/// </summary>
		/// <param name="i_in"> 書き換え対象サブタスク </param>
		/// <returns> 書き換え後サブタスク. </returns>
		public abstract SubtaskInstanceDTO Hook(SubtaskInstanceDTO i_in);

		/// <summary>
		/// By default there is no direct hook, so it returns null; overrides may supply one.
		/// </summary>
		public virtual SubtaskInstanceDTO HookDirect(SubtaskInstanceDTO i_in)
		{
			return null;
		}
	}
}
