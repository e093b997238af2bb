using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Selnevel.BRIDEMEX.Protocol.Config.SecurityPolicy.Proxy
{
  /// <summary>SOAPフォルト詳細(authSecAdmin)</summary>
  [GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
  [SerializableAttribute()]
  [DebuggerStepThroughAttribute()]
  [DesignerCategoryAttribute("code")]
  [XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.selnevel.com/ns/active/SecurityPolicy")]
  public class authSecAdmin
  {
  }

  /// <summary>特権Admin認証の結果</summary>
  [GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
  [SerializableAttribute()]
  [DebuggerStepThroughAttribute()]
  [DesignerCategoryAttribute("code")]
  [XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.selnevel.com/ns/active/SecurityPolicy")]
  public class AUTH_SEC_ADMIN_RESULT
  {
    /// <summary>結果コード</summary>
    [XmlElementAttribute(Order = 0)]
    public string RESULT { get; set; }

    /// <summary>理由</summary>
    [XmlElementAttribute("REASON", Order = 1)]
    public string[] REASON { get; set; }
  }

  /// <summary>特権Adminパスワード変更の結果</summary>
  [GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
  [SerializableAttribute()]
  [DebuggerStepThroughAttribute()]
  [DesignerCategoryAttribute("code")]
  [XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.selnevel.com/ns/active/SecurityPolicy")]
  public class CHANGE_SEC_ADMIN_PASSWORD_RESULT
  {
    /// <summary>結果コード</summary>
    [XmlElementAttribute(Order = 0)]
    public string RESULT { get; set; }

    /// <summary>理由</summary>
    [XmlElementAttribute("REASON", Order = 1)]
    public string[] REASON { get; set; }
  }

  /// <summary>authSecAdmin の応答</summary>
  [GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
  [XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.selnevel.com/ns/active/SecurityPolicy")]
  public class authSecAdminResponse
  {
    [XmlElementAttribute(Order = 0)]
    public AUTH_SEC_ADMIN_RESULT AUTH_SEC_ADMIN_RESULT { get; set; }
  }

  /// <summary>changeSecAdminPassword の応答</summary>
  [GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
  [XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.selnevel.com/ns/active/SecurityPolicy")]
  public class changeSecAdminPasswordResponse
  {
    [XmlElementAttribute(Order = 0)]
    public CHANGE_SEC_ADMIN_PASSWORD_RESULT CHANGE_SEC_ADMIN_PASSWORD_RESULT { get; set; }
  }

  /// <summary>getPolicyVersion の応答</summary>
  [GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
  [XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.selnevel.com/ns/active/SecurityPolicy")]
  public class getPolicyVersionResponse
  {
    [XmlElementAttribute(Order = 0)]
    public string POLICY_VERSION { get; set; }
  }

  /// <summary>getSupportPolicyVersion の応答</summary>
  [GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
  [XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.selnevel.com/ns/active/SecurityPolicy")]
  public class getSupportPolicyVersionResponse
  {
    [XmlElementAttribute("POLICY_VERSION", Order = 0)]
    public string[] POLICY_VERSION { get; set; }
  }

  /// <summary>getPolicyChangedCount の応答</summary>
  [GeneratedCodeAttribute("svcutil", "4.6.1055.0")]
  [XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.selnevel.com/ns/active/SecurityPolicy")]
  public class getPolicyChangedCountResponse
  {
    [XmlElementAttribute(Order = 0)]
    public string POLICY_CHANGED_COUNT { get; set; }
  }
}
