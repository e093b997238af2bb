namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.Definition
{
	/// <summary>
	/// WLS認証方式。名前はそのままRSTのAuthTypeとして送られ、ポリシーのAuthTypeと比較される。
	/// </summary>
	public enum AuthenticationType
	{
		Unknown,
		None = Unknown,
		SDL,
		SDL2,
		NTLM,
		Basic,
		Basic2,
		DeptID,
		COMMON_KEY,
	}
}
