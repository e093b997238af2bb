/*
 * Callback given owner, key and plaintext value after each SetConfig.
 */
namespace Selnevel.BRIDEMEX.MC.LocalConfig
{
	/// <summary>
	/// 構成情報更新フックインタフェース
	/// </summary>
	public interface ISetConfigHooker
	{
		void Hook(string owner, string key, string value);
	}
}
