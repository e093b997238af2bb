/*
 * Holds one authentication data element that is passed between a security context and the server.
 * Both the getter and the setter clone the element, so callers never share the stored instance.
 */
using System.Xml;

namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.MSCtx
{
    /// <summary>
    /// セキュリティコンテキストを生成するための各種の認証データ。
    /// </summary>
    public class MEAPSecCtxData
    {
        private XmlElement m_authDataXml;

        public MEAPSecCtxData()
        {
        }

        public XmlElement AuthDataXml
        {
            get
            {
                if (null == m_authDataXml)
                {
                    return null;
                }
                // Each read returns a new deep copy, so editing the result does not change the
                // stored element, and two reads give two distinct objects.
                return (XmlElement)m_authDataXml.Clone();
            }
            set
            {
                // Assigning null clears the stored element, and the getter then returns null.
                if (null == value)
                {
                    m_authDataXml = null;
                }
                else
                {
                    m_authDataXml = (XmlElement)value.Clone();
                }
            }
        }
    }
}
