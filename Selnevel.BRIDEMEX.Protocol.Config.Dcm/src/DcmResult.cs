namespace Selnevel.BRIDEMEX.Protocol.Config.Dcm {

	/// <summary>DCM サービスの呼出しが成功したかどうかを表す列挙子です</summary>
	public enum DcmResult {
		/// <summary>要求成功の場合</summary>
		OK,
		/// <summary>要求失敗の場合</summary>
		NG,
		/// <summary>機能非対応の場合</summary>
		NotSupport,
		/// <summary>通信タイムアウトの場合</summary>
		Timeout,
		/// <summary>システムエラーの場合</summary>
		SystemError,
		/// <summary>引数の指定が不正な場合</summary>
		BadParam
	}
}
