/*
 * Converts a status string returned by privileged admin authentication into the Result enum and
 * keeps the reason strings that came with it. Both values are set once in the constructor and are
 * read-only afterwards.
 */
namespace Selnevel.BRIDEMEX.Protocol.Config.SecurityPolicy.Data.AuthAdmin
{
  public class AuthAdminResult
  {
    public AuthAdminResult(string result, string[] reason)
    {
      // Only these five exact, case-sensitive strings map to a specific outcome; for example
      // "SEC_ADMIN_AUTH_NG_LOCKOUT" yields NG_LOCKOUT.
      switch (result)
      {
        case "SEC_ADMIN_AUTH_OK":
          Result = Result.OK;
          break;
        case "SEC_ADMIN_AUTH_OK_INVALID_PASSWORD_POLICY":
          Result = Result.OK_INVALID_PASSWORD_POLICY;
          break;
        case "SEC_ADMIN_AUTH_NG_INVALID_PASSWORD":
          Result = Result.NG_INVALID_PASSWORD;
          break;
        case "SEC_ADMIN_AUTH_NG_LOCKOUT":
          Result = Result.NG_LOCKOUT;
          break;
        case "SEC_ADMIN_AUTH_OK_NO_PASSWORD":
          Result = Result.OK_NO_PASSWORD;
          break;
        // Any other text, including null or a code in different letter case, falls back to OTHER.
        default:
          Result = Result.OTHER;
          break;
      }
      // The array reference is kept as given, with no null check.
      Reason = reason;
    }

    public Result Result { get; private set; }
    public string[] Reason { get; private set; }
  }

  /// <summary>
  /// 特権Admin認証の結果を表す列挙体です。
  /// </summary>
  public enum Result
  {
    /// <summary>認証OKでパスワードポリシーOKの場合に戻る</summary>
    OK,
    /// <summary>認証OKパスワードポリシーNGの場合に戻る</summary>
    OK_INVALID_PASSWORD_POLICY,
    /// <summary>認証NG(パスワードに誤りがある)の場合に戻る</summary>
    NG_INVALID_PASSWORD,
    /// <summary>認証NG(ロックアウト中)の場合に戻る</summary>
    NG_LOCKOUT,
    /// <summary>認証OKでパスワード未設定の場合</summary>
    OK_NO_PASSWORD,
    /// <summary>認証NG(その他)の場合</summary>
    OTHER
  }
}
