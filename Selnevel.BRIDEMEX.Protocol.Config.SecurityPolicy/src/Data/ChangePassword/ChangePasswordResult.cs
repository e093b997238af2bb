/*
 * Converts a status string returned by a privileged admin password change into this namespace's
 * own Result enum, which is separate from the authentication one, and keeps the reason strings.
 * Both values are set once in the constructor.
 */
namespace Selnevel.BRIDEMEX.Protocol.Config.SecurityPolicy.Data.ChangePassword
{
  public class ChangePasswordResult
  {
    public ChangePasswordResult(string result, string[] reason)
    {
      // Unlike authentication, a password-policy violation here is a failure
      // (NG_INVALID_PASSWORD_POLICY), and there is no no-password outcome; matching is exact and
      // case-sensitive.
      switch (result)
      {
        case "SEC_ADMIN_PASSWORD_CHANGE_OK":
          Result = Result.OK;
          break;
        case "SEC_ADMIN_PASSWORD_CHANGE_NG_INVALID_PASSWORD_POLICY":
          Result = Result.NG_INVALID_PASSWORD_POLICY;
          break;
        case "SEC_ADMIN_PASSWORD_CHANGE_NG_INVALID_PASSWORD":
          Result = Result.NG_INVALID_PASSWORD;
          break;
        case "SEC_ADMIN_PASSWORD_CHANGE_NG_INVALID_PARAMETER":
          Result = Result.NG_INVALID_PARAMETER;
          break;
        case "SEC_ADMIN_PASSWORD_CHANGE_NG_LOCKOUT":
          Result = Result.NG_LOCKOUT;
          break;
        // Unrecognised or null codes become OTHER.
        default:
          Result = Result.OTHER;
          break;
      }
      // Stored by reference, without a null check.
      Reason = reason;
    }

    public Result Result { get; private set; }
    public string[] Reason { get; private set; }
  }


  /// <summary>
  /// 特権Adminパスワード変更の結果を表す列挙体です。
  /// </summary>
  public enum Result
  {
    /// <summary>変更OKでパスワードポリシーOKの場合に戻る</summary>
    OK,
    /// <summary>変更NG(パスワードポリシーOKに該当しない)の場合に戻る</summary>
    NG_INVALID_PASSWORD_POLICY,
    /// <summary>変更NG(パスワードに誤りがある)の場合に戻る</summary>
    NG_INVALID_PASSWORD,
    /// <summary>変更NG(パラメータが不明瞭)の場合</summary>
    NG_INVALID_PARAMETER,
    /// <summary>変更NG(ロックアウト中)の場合</summary>
    NG_LOCKOUT,
    /// <summary>変更NG(その他)の場合</summary>
    OTHER
  }
}
