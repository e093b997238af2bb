using System;
using System.ServiceModel;

using Selnevel.BRIDEMEX.Protocol.Config.Common.Data;
using Selnevel.BRIDEMEX.Protocol.Config.SecurityPolicy.Data.AuthAdmin;
using Selnevel.BRIDEMEX.Protocol.Config.SecurityPolicy.Data.ChangePassword;
using Selnevel.BRIDEMEX.Protocol.Config.SecurityPolicy.Proxy;
using Selnevel.BRIDEMEX.Protocol.Config.Swa;

namespace Selnevel.BRIDEMEX.Protocol.Config.SecurityPolicy
{
  /// <summary>
  /// クライアント側セキュリティポリシーサービスを扱うクラスです。
  /// </summary>
  public class SecurityPolicyClient : IDisposable
  {
    /// <summary>サービスクライアント</summary>
    private SecurityPolicyPortClient Service { get; set; }

    /// <summary>
    /// フィールドを初期化します。
    /// </summary>
    /// <param name="i_endPoint">エンドポイント</param>
    /// <param name="i_wsAccessInfo">WS接続設定情報</param>
    /// <param name="i_authInfo">認証情報</param>
    /// <param name="i_deviceId">デバイスID</param>
    public SecurityPolicyClient(EndPointInfo i_endPoint, WsAccessInfo i_wsAccessInfo, AuthInfo i_authInfo, string i_deviceId)
    {
      if (i_endPoint == null)
      {
        throw new ArgumentNullException(nameof(i_endPoint));
      }

      this.Service = SwaClientFactory.CreateClient<SecurityPolicyPortClient, SecurityPolicyPort>(i_endPoint.Url, i_wsAccessInfo, i_authInfo, i_deviceId ?? string.Empty);
    }

    /// <summary>
    /// 特権Admin認証を行います。
    /// </summary>
    /// <param name="i_password">特権Adminパスワード</param>
    /// <returns>認証結果</returns>
    public AuthAdminResult AuthSecAdmin(string i_password)
    {
      using (new OperationContextScope(this.Service.InnerChannel))
      {
        AUTH_SEC_ADMIN_RESULT result = this.Service.authSecAdmin(i_password);
        return new AuthAdminResult(result?.RESULT, result?.REASON);
      }
    }

    /// <summary>
    /// 特権Adminパスワードを変更します。
    /// </summary>
    /// <param name="i_oldPassword">現在のパスワード</param>
    /// <param name="i_newPassword">新しいパスワード</param>
    /// <returns>変更結果</returns>
    public ChangePasswordResult ChangeSecAdminPassword(string i_oldPassword, string i_newPassword)
    {
      using (new OperationContextScope(this.Service.InnerChannel))
      {
        CHANGE_SEC_ADMIN_PASSWORD_RESULT result = this.Service.changeSecAdminPassword(i_oldPassword, i_newPassword);
        return new ChangePasswordResult(result?.RESULT, result?.REASON);
      }
    }

    /// <summary>
    /// ポリシーバージョンを取得します。
    /// </summary>
    /// <returns>ポリシーバージョン</returns>
    public string GetPolicyVersion()
    {
      using (new OperationContextScope(this.Service.InnerChannel))
      {
        return this.Service.getPolicyVersion();
      }
    }

    /// <summary>
    /// リソースを解放します。
    /// </summary>
    public void Dispose()
    {
      if (this.Service != null)
      {
        try
        {
          this.Service.Close();
        }
        catch (Exception)
        {
          this.Service.Abort();
        }
        this.Service = null;
      }
    }
  }
}
