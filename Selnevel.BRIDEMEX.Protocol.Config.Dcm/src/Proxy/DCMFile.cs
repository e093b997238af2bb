using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Selnevel.BRIDEMEX.Protocol.Config.Dcm.Proxy {

	/// <summary>DCMFileを表す Proxy Class</summary>
	[SerializableAttribute()]
	[GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
	[DebuggerStepThroughAttribute()]
	[DesignerCategoryAttribute("code")]
	[XmlTypeAttribute(AnonymousType=true, Namespace="http://www.selnevel.com/ns/active/DCM")]
	public class DCMFile {

		private string hrefField;

		/// <summary>hrefを取得または設定します。</summary>
		/// <value>添付ファイルの参照先</value>
		[XmlAttributeAttribute(DataType="anyURI")]
		public string href {
			get {
				return this.hrefField;
			}
			set {
				this.hrefField = value;
			}
		}
	}
}
