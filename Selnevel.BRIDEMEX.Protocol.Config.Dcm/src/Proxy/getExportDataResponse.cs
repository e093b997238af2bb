namespace Selnevel.BRIDEMEX.Protocol.Config.Dcm.Proxy {
    using System.Xml.Serialization;

    /// <summary>getExportData の応答</summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.selnevel.com/ns/active/DCM")]
    public class getExportDataResponse {
        
        private DCMFile dCMFileField;
        
        /// <summary>DCMFileを取得または設定します。</summary>
        /// <value>DCMファイル情報</value>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public DCMFile DCMFile {
            get {
                return this.dCMFileField;
            }
            set {
                this.dCMFileField = value;
            }
        }

        /// <summary>DCMファイルを取得または設定します。</summary>
        /// <value>DCMファイルのデータ</value>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public byte[] DCMFileData { get; set; }
    }
}
