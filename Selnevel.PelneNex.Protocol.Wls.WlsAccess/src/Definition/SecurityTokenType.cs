namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.Definition
{
	/// <summary>
	/// ポリシーのProtectionTokenが示すトークン種別。名前はポリシー中の要素名として検索される。
	/// </summary>
	public enum SecurityTokenType
	{
		UnKnown,
		WssSamlV11Token11,
	}
}
