namespace Selnevel.BRIDEMEX.MC.TaskControl
{
	/// <summary>
	/// Task/Subtaskが、個別に設定を保存したい場合に使用するContextから提供されるインタフェース.
	/// これは Task/Subtaskが import してはならない.
	/// </summary>
	public abstract class TaskConfiger
	{
		/// <summary>
		/// 設定を取得する.
		/// </summary>
		/// <param name="instanceId"> インスタンスID. </param>
		/// <param name="name"> キー名. </param>
		/// <param name="args">
		/// キー長をnとすると、キーを出すまでの階層数は(n+1)になる。
		/// 特定ソリューション(たとえばEthernet accessのように)下でユニークでない場合などは、
		/// URLソリューションをここで設定しておくと良い.
		/// </param>
		/// <returns>
		/// キーの値.
		/// キーが存在しない場合、nullが帰る.
		/// </returns>
		public abstract string GetConfig(System.Guid instanceId, string name, params string[] args);
	}
}
