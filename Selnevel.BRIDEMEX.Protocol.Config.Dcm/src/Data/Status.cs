using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.Protocol.Config.Dcm.Data {

	/// <summary>DCM 処理結果</summary>
	public class Status {
		/// <summary>ジョブ状態</summary>
		public string JobStatus { get; set; }

		/// <summary>設定ごとの結果</summary>
		public List<EachSettingsStatus> EachSettingsStatusList { get; set; }

		/// <summary>設定反映状態(未指定は null)</summary>
		public ushort? SettingsReflectionStatus { get; set; }

		/// <summary>実行時間(未指定は null)</summary>
		public ulong? ExecutionTime { get; set; }
	}

	/// <summary>設定ごとの処理結果</summary>
	public class EachSettingsStatus {
		/// <summary>DCMコマンドID</summary>
		public string CommandId { get; set; }

		/// <summary>結果</summary>
		public string Result { get; set; }
	}
}
