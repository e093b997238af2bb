/*
 * Names the SAML 1.1 and WSS SAML token profile items as XmlQualifiedName constants.
 * STSClientWrapper combines the namespace and name of SamlV11Token11QName as "namespace#name" to
 * fill the TokenType of Issue, Cancel and Renew requests. The Assertion and
 * AuthenticationStatement names reuse the namespace of SamlV11QName.
 */
using System.Xml;

namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.Security
{
    /// <summary>
    /// SAMLV11に関する情報をもつクラス
    /// </summary>
    public sealed class SamlV11Constants
    {
        // private constructor
        private SamlV11Constants() { }

        public static readonly XmlQualifiedName SamlV11ValueTypeQName   = new XmlQualifiedName("SAMLAssertionID", "http://docs.oasis-open.org/wss/oasis-wss-saml-token-profile-1.0");
        /// <summary>
        /// Only this name's Namespace and Name are used, joined by FORMAT_TOKEN into a single
        /// token-type string ending in "#SAMLV1.1".
        /// </summary>
        public static readonly XmlQualifiedName SamlV11Token11QName     = new XmlQualifiedName("SAMLV1.1", "http://docs.oasis-open.org/wss/oasis-wss-saml-token-profile-1.1");
        
        // samlv11            
        public static readonly XmlQualifiedName SamlV11QName            = new XmlQualifiedName("samlv11", "urn:oasis:names:tc:SAML:1.0:assertion");

        // samlv11:Assertion            
        public static readonly XmlQualifiedName SamlAssertionQName      = new XmlQualifiedName("Assertion", SamlV11QName.Namespace);
        /// <summary>
        /// Attribute names carry an empty namespace because SAML 1.1 assertion attributes are
        /// unqualified.
        /// </summary>
        public static readonly XmlQualifiedName SamlAssertionIdAttrQName   = new XmlQualifiedName("AssertionID", "");
        public static readonly XmlQualifiedName SamlAssertionMajorVersionAttrQName   = new XmlQualifiedName("MajorVersion", "");
        public static readonly XmlQualifiedName SamlAssertionMinorVersionAttrQName   = new XmlQualifiedName("MinorVersion", "");
        public static readonly XmlQualifiedName SamlAssertionIssueInstantAttrQName   = new XmlQualifiedName("IssueInstant", "");
        public static readonly XmlQualifiedName SamlAssertionIssuerAttrQName   = new XmlQualifiedName("Issuer", "");
        public static readonly XmlQualifiedName AuthnStatementQName     = new XmlQualifiedName("AuthenticationStatement", SamlV11QName.Namespace);
    }
}
