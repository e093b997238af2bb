using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Selnevel.BRIDEMEX.Protocol.Config.Dcm.Proxy {

	/// <summary>exportDataA の応答</summary>
	[GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
	[SerializableAttribute()]
	[DebuggerStepThroughAttribute()]
	[DesignerCategoryAttribute("code")]
	[XmlTypeAttribute(AnonymousType=true, Namespace="http://www.selnevel.com/ns/active/DCM")]
	public class exportDataAResponse {

		/// <summary>ジョブ番号</summary>
		[XmlElementAttribute(Order=0)]
		public ushort jobNumber { get; set; }
	}

	/// <summary>importDataA の応答</summary>
	[GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
	[SerializableAttribute()]
	[DebuggerStepThroughAttribute()]
	[DesignerCategoryAttribute("code")]
	[XmlTypeAttribute(AnonymousType=true, Namespace="http://www.selnevel.com/ns/active/DCM")]
	public class importDataAResponse {

		/// <summary>ジョブ番号</summary>
		[XmlElementAttribute(Order=0)]
		public ushort jobNumber { get; set; }
	}

	/// <summary>getState の応答</summary>
	[GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
	[SerializableAttribute()]
	[DebuggerStepThroughAttribute()]
	[DesignerCategoryAttribute("code")]
	[XmlTypeAttribute(AnonymousType=true, Namespace="http://www.selnevel.com/ns/active/DCM")]
	public class getStateResponse {

		/// <summary>処理結果</summary>
		[XmlElementAttribute(Order=0)]
		public status status { get; set; }
	}

	/// <summary>処理結果を表す Proxy Class</summary>
	[GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
	[SerializableAttribute()]
	[DebuggerStepThroughAttribute()]
	[DesignerCategoryAttribute("code")]
	[XmlTypeAttribute(AnonymousType=true, Namespace="http://www.selnevel.com/ns/active/DCM")]
	public class status {

		/// <summary>ジョブ状態</summary>
		[XmlElementAttribute(Order=0)]
		public string jobStatus { get; set; }

		/// <summary>設定ごとの結果</summary>
		[XmlElementAttribute("eachSettingsStatus", Order=1)]
		public eachSettingsStatusType[] eachSettingsStatus { get; set; }

		/// <summary>設定反映状態</summary>
		[XmlElementAttribute(Order=2)]
		public ushort settingsReflectionStatus { get; set; }

		/// <summary>settingsReflectionStatusの指定有無</summary>
		[XmlIgnoreAttribute()]
		public bool settingsReflectionStatusSpecified { get; set; }

		/// <summary>実行時間</summary>
		[XmlElementAttribute(Order=3)]
		public ulong executionTime { get; set; }

		/// <summary>executionTimeの指定有無</summary>
		[XmlIgnoreAttribute()]
		public bool executionTimeSpecified { get; set; }
	}

	/// <summary>設定ごとの結果を表す Proxy Class</summary>
	[GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
	[SerializableAttribute()]
	[DebuggerStepThroughAttribute()]
	[DesignerCategoryAttribute("code")]
	[XmlTypeAttribute(Namespace="http://www.selnevel.com/ns/active/DCM")]
	public class eachSettingsStatusType {

		/// <summary>DCMコマンドID</summary>
		[XmlAttributeAttribute()]
		public string CmdID { get; set; }

		/// <summary>結果</summary>
		[XmlTextAttribute()]
		public string Value { get; set; }
	}

	/// <summary>getDCMVersion の応答</summary>
	[GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
	[SerializableAttribute()]
	[DebuggerStepThroughAttribute()]
	[DesignerCategoryAttribute("code")]
	[XmlTypeAttribute(AnonymousType=true, Namespace="http://www.selnevel.com/ns/active/DCM")]
	public class getDCMVersionResponse {

		/// <summary>DCMバージョン</summary>
		[XmlElementAttribute(Order=0)]
		public string DCMVersion { get; set; }
	}

	/// <summary>getSupportDCMCommandIDList の応答</summary>
	[GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
	[SerializableAttribute()]
	[DebuggerStepThroughAttribute()]
	[DesignerCategoryAttribute("code")]
	[XmlTypeAttribute(AnonymousType=true, Namespace="http://www.selnevel.com/ns/active/DCM")]
	public class getSupportDCMCommandIDListResponse {

		/// <summary>DCMコマンドIDリスト</summary>
		[XmlArrayAttribute(Order=0)]
		[XmlArrayItemAttribute("DCMCommandID", IsNullable=false)]
		public string[] DCMCommandIDList { get; set; }
	}
}
