using System;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Security
{
    /// <summary>
    /// メッセージに埋め込まれたスコープPDUの構造を表すインターフェイス
    /// (暗号化していないScopedPdu、または暗号化したEncryptedPdu)
    /// </summary>
    public interface IScopedPduData : ITlvConvertable, ICloneable
    {
    }
}
