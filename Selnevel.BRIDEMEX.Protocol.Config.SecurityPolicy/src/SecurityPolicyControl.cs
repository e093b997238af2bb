using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Web.Services.Protocols;

using NLog;

using Selnevel.BRIDEMEX.Protocol.Config.Common.Data;
using Selnevel.BRIDEMEX.Protocol.Config.ServiceConfig;

namespace Selnevel.BRIDEMEX.Protocol.Config.SecurityPolicy
{
  /// <summary>
  /// セキュリティポリシー設定サービス制御を扱うクラス
  /// </summary>
  public class SecurityPolicyControl : AbsServiceControl
  {
    /// <summary>ロガー</summary>
    private static Logger s_logger = LogManager.GetCurrentClassLogger();

    /// <summary>セキュリティポリシー サービス名</summary>
    private const string SERVICE_NAME = "SecurityPolicy";

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="i_targetIp">対象IPアドレス</param>
    /// <param name="i_accessInfo">プロトコル接続情報</param>
    /// <param name="i_efiInfo">eFI情報クラス</param>
    /// <param name="i_deviceId">デバイスID</param>
    public SecurityPolicyControl(IPAddress i_targetIp, AccessInfo i_accessInfo, EfiInfo i_efiInfo, string i_deviceId)
      : base(i_targetIp, i_accessInfo, i_efiInfo, i_deviceId, s_logger)
    {
    }

    /// <summary>
    /// エンドポイントを取得する(SDS、見つからなければ MIB)
    /// </summary>
    /// <param name="o_endPoint">エンドポイント(out)</param>
    /// <param name="o_prefInfo">環境設定情報(out)</param>
    /// <returns>処理結果</returns>
    public SecurityPolicyResult GetEndPoint(out EndPointInfo o_endPoint, out PreferenceInfo o_prefInfo)
    {
      o_endPoint = null;
      o_prefInfo = null;

      try
      {
        this.CheckProperties(this.TargetIp, this.AccessInfo);
        try
        {
          string endPoint = ServiceSettingAccessor.GetUrlFromSds(SERVICE_NAME, this.TargetIp, this.AccessInfo.WsAccessInfo, this.EfiInfo, this.DeviceId);
          if (endPoint == null)
          {
            return SecurityPolicyResult.NotSupport;
          }

          o_endPoint = new EndPointInfo { ServiceType = ServiceType.SecurityPolicy, IsValid = true, Url = endPoint };
        }
        catch (WebException ex) when (
            (WebExceptionStatus.ProtocolError == ex.Status && HttpStatusCode.NotFound == ((HttpWebResponse)ex.Response).StatusCode)
            || (WebExceptionStatus.ReceiveFailure == ex.Status))
        {
          List<EndPointInfo> endPoints = this.GetEndPointFromMib(new Dictionary<string, ServiceType> { { SERVICE_NAME, ServiceType.SecurityPolicy } }, out o_prefInfo);
          if (endPoints == null || endPoints.Count == 0)
          {
            return SecurityPolicyResult.NotSupport;
          }

          o_endPoint = endPoints[0];
        }

        return SecurityPolicyResult.OK;
      }
      catch (TimeoutException ex)
      {
        s_logger.Warn(ex, $"[{this.DeviceId}] SecurityPolicyResult=[{SecurityPolicyResult.Timeout}]");
        return SecurityPolicyResult.Timeout;
      }
      catch (WebException ex) when (WebExceptionStatus.Timeout == ex.Status
          || (WebExceptionStatus.ConnectFailure == ex.Status && (ex.InnerException as SocketException)?.SocketErrorCode == SocketError.TimedOut))
      {
        s_logger.Warn(ex, $"[{this.DeviceId}] SecurityPolicyResult=[{SecurityPolicyResult.Timeout}]");
        return SecurityPolicyResult.Timeout;
      }
      catch (Exception ex) when (ex is WebException || ex is SoapException || ex is SocketException || ex is InvalidDataException)
      {
        s_logger.Error(ex, $"[{this.DeviceId}] SecurityPolicyResult=[{SecurityPolicyResult.NG}]");
        return SecurityPolicyResult.NG;
      }
      catch (ArgumentException ex)
      {
        s_logger.Warn(ex, $"[{this.DeviceId}] SecurityPolicyResult=[{SecurityPolicyResult.BadParam}]");
        return SecurityPolicyResult.BadParam;
      }
      catch (Exception ex)
      {
        s_logger.Fatal(ex, $"[{this.DeviceId}] SecurityPolicyResult=[{SecurityPolicyResult.SystemError}]");
        return SecurityPolicyResult.SystemError;
      }
    }
  }
}
