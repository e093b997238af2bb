/*
 * Holds the wls namespace, prefix and element names used to build authentication XML.
 * MEAPSecCtxBasic2 uses them for the basic-auth payload, and STSClientWrapper uses them to wrap
 * challenges.
 */
namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.Security
{
    /// <summary>
    /// WS-TRUSTに関わる要素を定義するクラス
    /// </summary>
    public abstract class WSTrustElementNames
    {
        /// <summary>
        /// With the class abstract and this constructor protected, the names can be reached only
        /// statically or from a subclass.
        /// </summary>
        protected WSTrustElementNames() { }

        public static readonly string XMLNS                             = "xmlns:";
        public static readonly string WLS_NS                            = "http://www.selnevel.com/ns/active/meap/login";
        public static readonly string WLS_PREFIX                        = "wls";

        /// <summary>
        /// The parent name under which STSClientWrapper wraps the service's challenge text before
        /// passing it to the security context.
        /// </summary>
        public static readonly string WS_TRUST_AUTH_DATA_PARENT_ELEMENT_KEY    = "AuthenticationData";
        public static readonly string WLS_BASIC2_ELEMENT_KEY            = "BasicAuthenticationData";
        public static readonly string WLS_BASIC_ELEMENT_KEY_ID          = "Id";
        public static readonly string WLS_BASIC_ELEMENT_KEY_PASSWORD    = "Password";
        public static readonly string WLS_BASIC_ELEMENT_KEY_DOMAIN      = "Domain";
    }
}
