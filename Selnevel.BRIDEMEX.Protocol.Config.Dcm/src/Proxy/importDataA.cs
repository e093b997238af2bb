using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Selnevel.BRIDEMEX.Protocol.Config.Dcm.Proxy {

	/// <summary>importDataAを表す Proxy Class</summary>
	[GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
	[SerializableAttribute()]
	[DebuggerStepThroughAttribute()]
	[DesignerCategoryAttribute("code")]
	[XmlTypeAttribute(AnonymousType=true, Namespace="http://www.selnevel.com/ns/active/DCM")]
	public class importDataA {

		private string[] dCMCommandIDListField;

		private string passwordField;

		private DCMFile dCMFileField;

		private ushort createReportFileField;

		private bool createReportFileFieldSpecified;

		/// <summary>DCMCommandIDListを取得または設定します。</summary>
		/// <value>DCMコマンドIDリスト</value>
		[XmlArrayAttribute(Order=0)]
		[XmlArrayItemAttribute("DCMCommandID", IsNullable=false)]
		public string[] DCMCommandIDList {
			get {
				return this.dCMCommandIDListField;
			}
			set {
				this.dCMCommandIDListField = value;
			}
		}

		/// <summary>passwordを取得または設定します。</summary>
		/// <value>パスワード</value>
		[XmlElementAttribute(Order=1)]
		public string password {
			get {
				return this.passwordField;
			}
			set {
				this.passwordField = value;
			}
		}

		/// <summary>DCMFileを取得または設定します。</summary>
		/// <value>DCMファイル情報</value>
		[XmlElementAttribute(Order=2)]
		public DCMFile DCMFile {
			get {
				return this.dCMFileField;
			}
			set {
				this.dCMFileField = value;
			}
		}

		/// <summary>createReportFileを取得または設定します。</summary>
		/// <value>レポートファイル作成指定</value>
		[XmlElementAttribute(Order=3)]
		public ushort createReportFile {
			get {
				return this.createReportFileField;
			}
			set {
				this.createReportFileField = value;
			}
		}

		/// <summary>createReportFileの指定有無を取得または設定します。</summary>
		/// <value>指定有無</value>
		[XmlIgnoreAttribute()]
		public bool createReportFileSpecified {
			get {
				return this.createReportFileFieldSpecified;
			}
			set {
				this.createReportFileFieldSpecified = value;
			}
		}
	}
}
