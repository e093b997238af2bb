using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;

namespace Selnevel.BRIDEMEX.Protocol.Config.Dcm.Proxy {

	/// <summary>getExportData の要求メッセージ</summary>
	[EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
	[GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
	[MessageContractAttribute(WrapperName="getExportData", WrapperNamespace="http://www.selnevel.com/ns/active/DCM", IsWrapped=true)]
	[DebuggerStepThroughAttribute()]
	public class getExportDataRequest {

		/// <summary>ジョブ番号</summary>
		[MessageBodyMemberAttribute(Namespace="http://www.selnevel.com/ns/active/DCM", Order=0)]
		public ushort jobNumber;
	}

	/// <summary>importDataA の要求メッセージ</summary>
	[EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
	[GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
	[MessageContractAttribute(IsWrapped=false)]
	[DebuggerStepThroughAttribute()]
	public class importDataARequest {

		/// <summary>importDataA 要素</summary>
		[MessageBodyMemberAttribute(Namespace="http://www.selnevel.com/ns/active/DCM", Order=0)]
		public importDataA importDataA;
	}

	/// <summary>getState の要求メッセージ</summary>
	[EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
	[GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
	[MessageContractAttribute(WrapperName="getState", WrapperNamespace="http://www.selnevel.com/ns/active/DCM", IsWrapped=true)]
	[DebuggerStepThroughAttribute()]
	public class getStateRequest {

		/// <summary>ジョブ番号</summary>
		[MessageBodyMemberAttribute(Namespace="http://www.selnevel.com/ns/active/DCM", Order=0)]
		public ushort jobNumber;
	}

	/// <summary>getDCMVersion の要求メッセージ</summary>
	[EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
	[GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
	[MessageContractAttribute(WrapperName="getDCMVersion", WrapperNamespace="http://www.selnevel.com/ns/active/DCM", IsWrapped=true)]
	[DebuggerStepThroughAttribute()]
	public class getDCMVersionRequest {
	}

	/// <summary>getSupportDCMCommandIDList の要求メッセージ</summary>
	[EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
	[GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
	[MessageContractAttribute(WrapperName="getSupportDCMCommandIDList", WrapperNamespace="http://www.selnevel.com/ns/active/DCM", IsWrapped=true)]
	[DebuggerStepThroughAttribute()]
	public class getSupportDCMCommandIDListRequest {
	}

	/// <summary>executeDynamicUpdate の要求メッセージ</summary>
	[EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
	[GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
	[MessageContractAttribute(WrapperName="executeDynamicUpdate", WrapperNamespace="http://www.selnevel.com/ns/active/DCM", IsWrapped=true)]
	[DebuggerStepThroughAttribute()]
	public class executeDynamicUpdateRequest {
	}
}
