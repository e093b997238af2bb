using System.CodeDom.Compiler;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Selnevel.BRIDEMEX.Protocol.Config.Dcm.Proxy {

	/// <summary>DCM サービスのコントラクト</summary>
	/// @attention 応答は SOAPフォルト確認のため Message のまま受け取ります。
	[ServiceContract(Namespace="http://www.selnevel.com/ns/active/DCM", ConfigurationName="Selnevel.BRIDEMEX.Protocol.Config.Dcm.Proxy.DCMPort")]
	[GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
	public interface DCMPort {

		/// <summary>DCMデータ作成要求</summary>
		[OperationContract(Action="exportDataA", ReplyAction="*")]
		[XmlSerializerFormat()]
		Message exportDataA(exportDataARequest request);

		/// <summary>DCM出力ファイル取得要求</summary>
		[OperationContract(Action="getExportData", ReplyAction="*")]
		[XmlSerializerFormat()]
		Message getExportData(getExportDataRequest request);

		/// <summary>DCMデータ適用要求</summary>
		[OperationContract(Action="importDataA", ReplyAction="*")]
		[XmlSerializerFormat()]
		Message importDataA(importDataARequest request);

		/// <summary>処理結果取得要求</summary>
		[OperationContract(Action="getState", ReplyAction="*")]
		[XmlSerializerFormat()]
		Message getState(getStateRequest request);

		/// <summary>DCMバージョン取得要求</summary>
		[OperationContract(Action="getDCMVersion", ReplyAction="*")]
		[XmlSerializerFormat()]
		Message getDCMVersion(getDCMVersionRequest request);

		/// <summary>DCMコマンドID一覧取得要求</summary>
		[OperationContract(Action="getSupportDCMCommandIDList", ReplyAction="*")]
		[XmlSerializerFormat()]
		Message getSupportDCMCommandIDList(getSupportDCMCommandIDListRequest request);

		/// <summary>動的更新要求</summary>
		[OperationContract(Action="executeDynamicUpdate", ReplyAction="*")]
		[XmlSerializerFormat()]
		Message executeDynamicUpdate(executeDynamicUpdateRequest request);
	}
}
