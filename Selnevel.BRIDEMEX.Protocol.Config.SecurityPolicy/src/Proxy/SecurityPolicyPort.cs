using System.CodeDom.Compiler;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Selnevel.BRIDEMEX.Protocol.Config.SecurityPolicy.Proxy
{
  /// <summary>
  /// Config v1.8: SecurityPolicy (WebPage) v2.0：「セキュリティポリシー機能 Ver 2.0 Webサービス仕様書」5．5．2．1
  /// </summary>
  [ServiceContract(Namespace = "http://www.selnevel.com/ns/active/SecurityPolicy", ConfigurationName = "Selnevel.BRIDEMEX.Protocol.Config.Proxy.SecurityPolicyPort")]
  [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
  public interface SecurityPolicyPort
  {
    /// <summary>
    /// 認証の取得要求 Ver 1.0
    /// </summary>
    /// <param name="request">AUTH_SEC_ADMIN</param>
    [OperationContract(Action = "authSecAdmin", ReplyAction = "*")]
    [FaultContract(typeof(authSecAdmin), Action = "authSecAdmin", Name = "authSecAdmin")]
    [XmlSerializerFormat()]
    [return: MessageParameter(Name = "AUTH_SEC_ADMIN_RESULT")]
    System.ServiceModel.Channels.Message authSecAdmin(authSecAdminRequest request);

    /// <summary>
    /// パスワード変更要求 Ver 1.0
    /// </summary>
    /// <param name="request">CHANGE_SEC_ADMIN_PASSWORD</param>
    [OperationContract(Action = "changeSecAdminPassword", ReplyAction = "*")]
    [FaultContract(typeof(authSecAdmin), Action = "changeSecAdminPassword", Name = "authSecAdmin")]
    [XmlSerializerFormat()]
    [return: MessageParameter(Name = "CHANGE_SEC_ADMIN_PASSWORD_RESULT")]
    System.ServiceModel.Channels.Message changeSecAdminPassword(changeSecAdminPasswordRequest request);

    /// <summary>
    /// ポリシーバージョン取得要求 Ver 1.0
    /// </summary>
    /// <param name="request">GET_POLICY_VERSION</param>
    [OperationContract(Action = "getPolicyVersion", ReplyAction = "*")]
    [FaultContract(typeof(authSecAdmin), Action = "getPolicyVersion", Name = "authSecAdmin")]
    [XmlSerializerFormat()]
    [return: MessageParameter(Name = "POLICY_VERSION")]
    System.ServiceModel.Channels.Message getPolicyVersion(getPolicyVersionRequest request);

    /// <summary>
    /// サポートポリシーバージョン取得要求 Ver 1.0
    /// </summary>
    /// <param name="request">GET_SUPPORT_POLICY_VERSION</param>
    [OperationContract(Action = "getSupportPolicyVersion", ReplyAction = "*")]
    [FaultContract(typeof(authSecAdmin), Action = "getSupportPolicyVersion", Name = "authSecAdmin")]
    [XmlSerializerFormat()]
    [return: MessageParameter(Name = "POLICY_VERSION")]
    System.ServiceModel.Channels.Message getSupportPolicyVersion(getSupportPolicyVersionRequest request);

    /// <summary>
    /// ポリシー変更回数取得要求 Ver 2.0
    /// </summary>
    /// <param name="request">GET_POLICY_CHANGED_COUNT</param>
    [OperationContract(Action = "getPolicyChangedCount", ReplyAction = "*")]
    [FaultContract(typeof(authSecAdmin), Action = "getPolicyChangedCount", Name = "authSecAdmin")]
    [XmlSerializerFormat()]
    [return: MessageParameter(Name = "POLICY_CHANGED_COUNT")]
    System.ServiceModel.Channels.Message getPolicyChangedCount(getPolicyChangedCountRequest request);
  }
}
