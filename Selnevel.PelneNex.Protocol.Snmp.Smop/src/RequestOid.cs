/*
 * Describes one variable of an outgoing request: a name, a dotted OID that may hold bracketed
 * references, a type string and the value already packed into bytes. The constructor stores Type
 * first and then calls SetValue, which picks the packing by comparing Type with the SmopRequest
 * constants. Inside the assembly, HasReference and GetReferences find the bracketed names in Oid,
 * and SetRefValue replaces each one with a dotted numeric value that CheckValue has accepted.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using Selnevel.PelneNex.Protocol.Snmp.Tlv;

namespace Selnevel.PelneNex.Protocol.Snmp.Smop {
  /// <summary>リクエストで使用するOIDを表現するクラス。</summary>
  /// <remarks>データ型により、バイト配列へ格納する方法が異なります。
  /// Requestinteger -> [0-3]
  /// Requestoctetstring -> [string]
  /// Requestobjectidentifier -> [oid1.oid2.oid3.oidN]
  /// Requestnull -> なし
  /// RequestCounter32 -> [0-3]
  /// RequestGauge32 -> [0-3]
  /// RequestTimetics -> [0-3]
  /// RequestCounter64 -> [0-7]
  /// RequestIpAddress -> [0-3]
  /// RequestOpaque -> [data]</remarks>
  /// <seealso cref="T:Selnevel.PelneNex.Protocol.Snmp.Smop.ResponseOid" />
  [DataContract]
  public class RequestOid {
    /// <summary>OIDに対する名前を取得または設定する。</summary>
    [DataMember]
    public string Name { get; set; }

    /// <summary>OIDを取得または設定する。[1].2.3.4のように []で囲まれた要素は参照。参照は[RequestA]結果を使う。</summary>
    [DataMember]
    public string Oid { get; set; }

    /// <summary>OIDのタイプを取得または設定する。使用できるタイプは[integer][octetstring][objectidentifier][null][counter][gauge][timetics][counter64][ipaddress]。</summary>
    [DataMember]
    public string Type { get; set; }

    /// <summary>OID対するデータを取得または設定する。データのタイプにより格納方法が異なる。</summary>
    [DataMember]
    public byte[] Data { get; set; }

    /// <summary>RequestOidクラスの新しいインスタンスを初期化する。</summary>
    public RequestOid() {}

    /// <summary>指定した情報が書き込まれた、RequestOidクラスの新しいインスタンスを初期化する。</summary>
    /// <param name="i_name"></param>
    /// <param name="i_oid"></param>
    /// <param name="i_type"></param>
    /// <param name="i_data"></param>
    public RequestOid(string i_name, string i_oid, string i_type = null, object i_data = null) {
      Name = i_name;
      Oid = i_oid;
      // SetValue reads Type, so Type must be assigned before Data is packed.
      Type = i_type;
      Data = SetValue(i_data);
    }

    /// <summary>指定した情報をバイト配列に格納する。</summary>
    /// <param name="i_data"></param>
    /// <returns></returns>
    public byte[] SetValue(object i_data) {
      // Type is compared with ==, so it must equal a constant exactly. A Type that matches no
      // branch, such as null, leaves the result null. Each cast needs i_data to hold exactly the
      // matching runtime type, for example a boxed int for INTEGER, or the cast throws.
      byte[] binData = null;
      if (Type == SmopRequest.INTEGER) {
        // BitConverter writes in the host's byte order. For example, 1 becomes 01 00 00 00 on a
        // little-endian machine.
        binData = BitConverter.GetBytes((int) i_data);
      }
      else if (Type == SmopRequest.OCTETSTRING) {
        binData = Encoding.UTF8.GetBytes((string) i_data);
      }
      else if (Type == SmopRequest.OBJECTIDENTIFIRE) {
        var objectIo = new ObjectIdentifier((uint[]) i_data);
        binData = objectIo.ToByteArray();
      }
      else if (Type == SmopRequest.COUNTER32 || Type == SmopRequest.GAUGE32 || Type == SmopRequest.TIMETICKS) {
        binData = BitConverter.GetBytes((uint) i_data);
      }
      else if (Type == SmopRequest.COUNTER64) {
        binData = BitConverter.GetBytes((ulong) i_data);
      }
      else if (Type == SmopRequest.IPADDRESS) {
        var ip = (IPAddress) i_data;
        binData = ip.GetAddressBytes();
      }
      else if (Type == SmopRequest.OPAQUE) {
        // The caller's array itself is stored, not a copy.
        binData = (byte[]) i_data;
      }
      return binData;
    }

    /// <summary>OID中に存在する参照を抽出する。</summary>
    /// <returns></returns>
    internal List<string> GetReferences() {
      var val = new List<string>();
      // The repeated outer group lets one match span consecutive references, and group 1 keeps one
      // capture per repetition. For "[A].2.[B].3" the captures are A and B, and a repeated name is
      // returned each time it appears.
      var match = RegexMatchRefs.Match(Oid);
      if (match.Success) {
        for (var i = 1; i < match.Groups.Count; i++) {
          var captures = match.Groups[i].Captures;
          for (var i2 = 0; i2 < captures.Count; i2++) {
            val.Add(captures[i2].Value);
          }
        }
      }
      return val;
    }

    /// <summary>参照が含まれているかどうかを取得する。</summary>
    /// <returns></returns>
    internal bool HasReference() {
      return RegexMatchRefs.IsMatch(Oid);
    }

    /// <summary>使用する参照と、参照先の値を設定する。</summary>
    /// <param name="i_ref"></param>
    /// <param name="i_val"></param>
    /// <exception cref="T:System.ArgumentException"></exception>
    internal void SetRefValue(string i_ref, string i_val) {
      // The value is checked before Oid changes, so a rejected value leaves Oid untouched.
      if (!CheckValue(i_val)) {
        throw new ArgumentException();
      }
      // Every occurrence is replaced. With Oid "[A].5.[A]" and i_val "1.3", the result is
      // "1.3.5.1.3".
      Oid = Oid.Replace("[" + i_ref + "]", i_val);
    }

    /// <summary>OIDにあるべき ”x.x.x.x.x” の形式かどうかを検証する。</summary>
    /// <param name="i_val"></param>
    /// <returns></returns>
    internal static bool CheckValue(string i_val) {
      return RegexCheckValue.IsMatch(i_val);
    }

    /// <summary>RequestOidクラスのインスタンスを表す文字列で、OIDを返す。</summary>
    /// <returns>OID」。</returns>
    public override string ToString() {
      var sb = new StringBuilder();
      sb.Append(Name).Append(":").Append(Oid);
      return sb.ToString();
    }

    private static readonly Regex RegexMatchRefs = new Regex("(?:[^\\[]*\\[([^\\]]+)\\])+", RegexOptions.Compiled);
    private static readonly Regex RegexCheckValue = new Regex("^(\\d+)(.(\\d+))*$", RegexOptions.Compiled);
  }
}
