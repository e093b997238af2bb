/*
 * Builds a WCF binding whose channel stack is a custom text message encoder over an HTTP or HTTPS
 * transport. The constructor only records the SSL, Keep-Alive and proxy flags, and
 * CreateBindingElements reads them each time a channel stack is built, so the flags cannot change
 * after construction.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Selnevel.BRIDEMEX.MC.CdsService.ServiceModel
{
    /// <summary>
    /// カスタムBinding
    /// </summary>
    public class CustomHttpBinding : WSHttpBinding
    {
        private readonly bool m_ssl;
        private readonly bool m_keepalive;
        private readonly bool m_useProxy;
        
        /// <summary>
        /// 引数付きコンストラクタ
        /// </summary>
        public CustomHttpBinding(bool ssl, bool keepalive, bool useProxy)
            : base(SecurityMode.None)
        {
            m_ssl = ssl;
            m_keepalive = keepalive;
            m_useProxy = useProxy;
        }

        public override BindingElementCollection CreateBindingElements()
        {

            BindingElementCollection c = new BindingElementCollection();

            //　トランスポートバインディング要素の作成
            HttpTransportBindingElement transportElem = null;

            // The SSL flag selects the HTTPS element, which derives from the HTTP one, so the
            // Keep-Alive and proxy settings below apply to either transport.
            if (!m_ssl)
            {
                transportElem = new HttpTransportBindingElement();
            }
            else
            {
                transportElem = new HttpsTransportBindingElement();
            }
            //Keep-Aliveを使用するか？
            transportElem.KeepAliveEnabled = this.m_keepalive;
            //System.Net.WebClientを使用するブラウザにつなげたい時に有効にする。
            transportElem.UseDefaultWebProxy = this.m_useProxy;

            //　カスタムテキスト メッセージ バインディング要素の作成
            CustomTextMessageBindingElement encodingElem = new CustomTextMessageBindingElement();

            // The encoder goes in before the transport because WCF requires the transport element
            // to be last in the collection.
            c.Add(encodingElem);
            c.Add(transportElem);

            return c;
        }
    }
}
