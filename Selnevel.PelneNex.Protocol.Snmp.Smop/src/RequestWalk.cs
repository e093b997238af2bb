using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace Selnevel.PelneNex.Protocol.Snmp.Smop {
  /// <summary>Walk(またはGetNext)で使用するOIDの組を表現するクラス。</summary>
  /// <remarks>Oidsの各OIDが表の列になり、応答はNameで引くResponseWalk(ResponseNext)になる。</remarks>
  /// <seealso cref="T:Selnevel.PelneNex.Protocol.Snmp.Smop.ResponseWalk" />
  [DataContract]
  public class RequestWalk {
    /// <summary>Walkの名前を取得または設定する。</summary>
    [DataMember]
    public string Name { get; set; }

    /// <summary>Walkする列のOIDを取得または設定する。</summary>
    [DataMember]
    public IList<RequestOid> Oids { get; set; }

    /// <summary>RequestWalkクラスの新しいインスタンスを初期化する。</summary>
    public RequestWalk() : this(null) {}

    /// <summary>指定した名前で、OIDを持たないRequestWalkクラスの新しいインスタンスを初期化する。</summary>
    /// <param name="i_name"></param>
    public RequestWalk(string i_name) {
      Name = i_name;
      Oids = new List<RequestOid>();
    }

    /// <summary>各OID中に存在する参照を抽出する。</summary>
    internal List<string> GetReferences() {
      var val = new List<string>();
      foreach (var oid in Oids) {
        val.AddRange(oid.GetReferences());
      }
      return val;
    }

    /// <summary>各OIDに、使用する参照と参照先の値を設定する。</summary>
    internal void SetRefValue(string i_ref, string i_val) {
      foreach (var oid in Oids) {
        oid.SetRefValue(i_ref, i_val);
      }
    }

    /// <summary>RequestWalkクラスのインスタンスを表す文字列で、名前とOIDを返す。</summary>
    public override string ToString() {
      var sb = new StringBuilder();
      sb.Append(Name).Append(":").Append(Environment.NewLine);
      foreach (var oid in Oids) {
        sb.Append(" ").Append(oid.ToString()).Append(Environment.NewLine);
      }
      return sb.ToString();
    }
  }
}
