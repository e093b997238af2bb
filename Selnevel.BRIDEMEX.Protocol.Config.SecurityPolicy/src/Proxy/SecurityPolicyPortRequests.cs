using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;

namespace Selnevel.BRIDEMEX.Protocol.Config.SecurityPolicy.Proxy
{
  /// <summary>AUTH_SEC_ADMIN の要求メッセージ</summary>
  [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
  [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
  [MessageContractAttribute(WrapperName = "AUTH_SEC_ADMIN", WrapperNamespace = "http://www.selnevel.com/ns/active/SecurityPolicy", IsWrapped = true)]
  [DebuggerStepThroughAttribute()]
  public class authSecAdminRequest
  {
    /// <summary>特権Adminパスワード</summary>
    [MessageBodyMemberAttribute(Namespace = "http://www.selnevel.com/ns/active/SecurityPolicy", Order = 0)]
    public string PASSWORD;

    public authSecAdminRequest()
    {
    }

    public authSecAdminRequest(string PASSWORD)
    {
      this.PASSWORD = PASSWORD;
    }
  }

  /// <summary>CHANGE_SEC_ADMIN_PASSWORD の要求メッセージ</summary>
  [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
  [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
  [MessageContractAttribute(WrapperName = "CHANGE_SEC_ADMIN_PASSWORD", WrapperNamespace = "http://www.selnevel.com/ns/active/SecurityPolicy", IsWrapped = true)]
  [DebuggerStepThroughAttribute()]
  public class changeSecAdminPasswordRequest
  {
    /// <summary>現在のパスワード</summary>
    [MessageBodyMemberAttribute(Namespace = "http://www.selnevel.com/ns/active/SecurityPolicy", Order = 0)]
    public string OLD_PASSWORD;

    /// <summary>新しいパスワード</summary>
    [MessageBodyMemberAttribute(Namespace = "http://www.selnevel.com/ns/active/SecurityPolicy", Order = 1)]
    public string NEW_PASSWORD;

    public changeSecAdminPasswordRequest()
    {
    }

    public changeSecAdminPasswordRequest(string OLD_PASSWORD, string NEW_PASSWORD)
    {
      this.OLD_PASSWORD = OLD_PASSWORD;
      this.NEW_PASSWORD = NEW_PASSWORD;
    }
  }

  /// <summary>GET_POLICY_VERSION の要求メッセージ</summary>
  [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
  [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
  [MessageContractAttribute(WrapperName = "GET_POLICY_VERSION", WrapperNamespace = "http://www.selnevel.com/ns/active/SecurityPolicy", IsWrapped = true)]
  [DebuggerStepThroughAttribute()]
  public class getPolicyVersionRequest
  {
  }

  /// <summary>GET_SUPPORT_POLICY_VERSION の要求メッセージ</summary>
  [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
  [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
  [MessageContractAttribute(WrapperName = "GET_SUPPORT_POLICY_VERSION", WrapperNamespace = "http://www.selnevel.com/ns/active/SecurityPolicy", IsWrapped = true)]
  [DebuggerStepThroughAttribute()]
  public class getSupportPolicyVersionRequest
  {
  }

  /// <summary>GET_POLICY_CHANGED_COUNT の要求メッセージ</summary>
  [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
  [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
  [MessageContractAttribute(WrapperName = "GET_POLICY_CHANGED_COUNT", WrapperNamespace = "http://www.selnevel.com/ns/active/SecurityPolicy", IsWrapped = true)]
  [DebuggerStepThroughAttribute()]
  public class getPolicyChangedCountRequest
  {
  }
}
