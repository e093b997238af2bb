using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using System.ServiceModel;

namespace Selnevel.BRIDEMEX.Protocol.Config.Dcm.Proxy {
    /// <summary>exportDataA の要求メッセージ</summary>
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="exportDataA", WrapperNamespace="http://www.selnevel.com/ns/active/DCM", IsWrapped=true)]
    [DebuggerStepThroughAttribute()]
    public class exportDataARequest {

        /// <summary>DCMCommandIDを取得または設定します。</summary>
        /// <value>DCMコマンドIDリスト</value>
        [XmlArrayItemAttribute("DCMCommandID", IsNullable=false)]
        [MessageBodyMemberAttribute(Namespace="http://www.selnevel.com/ns/active/DCM", Order=0)]
        public string[] DCMCommandIDList;
        
        /// <summary>パスワードを取得または設定します。</summary>
        /// <value>パスワード</value>
        [MessageBodyMemberAttribute(Namespace="http://www.selnevel.com/ns/active/DCM", Order=1)]
        public string password;

        /// <summary>オプションを取得または設定します。</summary>
        /// <value>オプション</value>
        [XmlArrayItemAttribute("option", IsNullable=false)]
        [MessageBodyMemberAttribute(Namespace="http://www.selnevel.com/ns/active/DCM", Order=2)]
        public string[] optionList;

        /// <summary>アプリ連携を取得または設定します。</summary>
        /// <value>アプリ連携</value>
        [MessageBodyMemberAttribute(Namespace="http://www.selnevel.com/ns/active/DCM", Order=3)]
        public string applicationOptionFile;

        /// <summary>初期化を行います。</summary>
        public exportDataARequest() {
        }

        /// <summary>初期化を行います。</summary>
        /// <param name="DCMCommandIDList">DCMCommandIDListを設定します。</param>
        /// <param name="password">パスワードを設定します。</param>
        public exportDataARequest(string[] DCMCommandIDList, string password) {
            this.DCMCommandIDList = DCMCommandIDList;
            this.password = password;
        }
    }
}
