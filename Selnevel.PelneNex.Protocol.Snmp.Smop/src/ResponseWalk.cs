/*
 * Holds the result of a walk under one name as rows of ResponseOid. Find picks an entry from a row
 * by name, and ToString prints every row.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace Selnevel.PelneNex.Protocol.Snmp.Smop {
  /// <summary>Walk時に得られる情報を示すクラス。</summary>
  /// <seealso cref="T:Selnevel.PelneNex.Protocol.Snmp.Smop.ResponseOid" />
  [DataContract]
  [Serializable]
  public class ResponseWalk {
    /// <summary>Walkを実行したOIDの名前を取得する</summary>
    [DataMember]
    public string Name { get; set; }

    /// <summary>結果を取得する。2次元配列。</summary>
    [DataMember]
    public ResponseOid[][] Walk { get; set; }

    /// <summary>OID値の名前と一致するResponseOidを返す。</summary>
    /// <param name="i_oids"></param>
    /// <param name="i_string"></param>
    public static ResponseOid Find(ResponseOid[] i_oids, string i_string) {
      try {
        // First throws when nothing matches, and that becomes null here. If names are duplicated,
        // the earliest entry wins.
        return i_oids.First(o => o.Name == i_string);
      }
      catch (InvalidOperationException) {
        return null;
      }
    }

    /// <summary>ResponseOidクラスのインスタンスを表す文字列で、OIDを返す。</summary>
    /// <returns>ResponseOidクラスのインスタンスの表現を含んでいる文字列。</returns>
    public override string ToString() {
      var stringBuilder = new StringBuilder();
      stringBuilder.Append(Name).Append(":").Append(Environment.NewLine);
      var array = Walk;
      foreach (var rodarr in array) {
        // Each row is wrapped in brackets, and each entry goes on its own line after one space.
        stringBuilder.Append("[");
        foreach (var rod in rodarr) {
          stringBuilder.Append(" ").Append(rod.ToString()).Append(Environment.NewLine);
        }
        stringBuilder.Append("]").Append(Environment.NewLine);
      }
      return stringBuilder.ToString();
    }
  }
}
