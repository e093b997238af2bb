/*
 * Holds one variable from a reply: its name, dotted OID, numeric type tag, content bytes and error
 * status. One internal constructor unpacks an AbstractVarBind by keeping the last TLV component it
 * yields and stripping that component's tag and length. The other constructor stores the given
 * fields as they are. GetValue turns Data back into an object chosen by the tag, and
 * GetValueAsString and ToString build text on top of it. GetLastOid and GetLastSecondOid are
 * static helpers that read elements from a dotted OID string.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;
using Selnevel.PelneNex.Protocol.Snmp.Tlv;
using ObjectIdentifier = Selnevel.PelneNex.Protocol.Snmp.Tlv.ObjectIdentifier;
using Selnevel.PelneNex.Protocol.Snmp.Tlv.Factory;
using Selnevel.PelneNex.Protocol.Snmp.Tlv.Utility;

namespace Selnevel.PelneNex.Protocol.Snmp.Smop {
  /// <summary>レスポンスで使用するOIDを表現するクラス。</summary>
  /// <remarks>
  /// データ型により、得られるオブジェクトを参照。
  /// GEtはTypeにより以下のようなオブジェクトを返す。
  /// Responseinteger -> int
  /// Responseoctetstring -> string
  /// Responseobjectidentifier -> uint[]
  /// Responsenull -> null
  /// ResponseCounter32 -> uint
  /// ResponseGauge32 -> uint
  /// ResponseTimetics -> uint
  /// ResponseCounter64 -> ulong
  /// ResponseIpAddress -> IPAddress
  /// ResponseOpaque -> Object </remarks>
  [DataContract]
  [Serializable]
  public class ResponseOid {
    internal ResponseOid(string i_name, AbstractVarBind i_varbind) {
      Name = i_name;
      Oid = string.Join(".", _convert(i_varbind.Oid));
      ITlvComponent lastData = null;
      // Only the last component yielded by ToTlv is kept, and it supplies both Type and Data.
      foreach (var component in i_varbind.ToTlv()) {
        lastData = component;
      }
      if (lastData != null) {
        Type = lastData.GetDataType();
        var dataByte = lastData.ToByteArray();
        uint liByteSize;
        // The encoding is read as a one-byte tag at index 0, followed by a length field from index
        // 1. LengthToUInt32 returns the content length and reports in liByteSize how many bytes
        // the field took, so the content starts at 1 + liByteSize. For bytes 02 01 05, the length
        // is 1, the field takes one byte, and Data becomes {05}.
        var ldwDataSize = new TlvFactory().LengthToUInt32(dataByte, 1u, out liByteSize);
        Data = new byte[ldwDataSize];
        Array.Copy(dataByte, 1 + liByteSize, Data, 0, ldwDataSize);
      }
      else {
        throw new InvalidOperationException("varbinds contains no data.");
      }
      Status = SmopResponse.ErrorStatus.NoError;
    }

    internal ResponseOid(string i_name, string i_oid, int i_type, byte[] i_data, SmopResponse.ErrorStatus i_status) {
      Name = i_name;
      Oid = i_oid;
      Type = i_type;
      Data = i_data;
      Status = i_status;
    }

    /// <summary>Typeが[-1]の場合に設定される。</summary>
    public const int TypeOfNoSuchName = -1;

    /// <summary>応答の例外値(noSuchObject, noSuchInstance, endOfMibView)を表すTypeの値(タグ)。</summary>
    public const int NOSUCH = (int)Tlv.Constants.TagId.NOSUCHOBJECT;
    public const int NOSUCH_INSTANCE = (int)Tlv.Constants.TagId.NOSUCHINSTANCE;
    public const int END_OF_MIB_VIEW = (int)Tlv.Constants.TagId.ENDOFMIBVIEW;

    /// <summary>OIDの名前を取得する。</summary>
    [DataMember]
    public string Name { get; set; }

    /// <summary>OIDを取得する。演算子(+,-)を含んだ式で戻すことがある。</summary>
    [DataMember]
    public string Oid { get; set; }

    /// <summary>OIDのタイプを取得する。</summary>
    [DataMember]
    public int Type { get; set; }

    /// <summary>OIDに対する値を取得する。</summary>
    [DataMember]
    public byte[] Data { get; set; }

    /// <summary>OIDにより取得した結果を示すステータスを取得する。</summary>
    [DataMember]
    public SmopResponse.ErrorStatus Status { get; set; }

    private string[] _convert(uint[] i_data) {
      var val = new List<string>();
      var array = i_data;
      foreach (var ui in array) {
        val.Add(Convert.ToString(ui));
      }
      return val.ToArray();
    }

    /// <summary>Type及びDataにより定義されたオブジェクトを取得する。</summary>
    /// <returns>Typeにより異なるオブジェクトを返す。 Type==6(objectidentifier)の場合はuint[]。</returns>
    public object GetValue() {
      // The cases are SNMP tag numbers: 2 INTEGER, 4 OCTET STRING, 5 NULL, 6 OBJECT IDENTIFIER, 64
      // IpAddress, 65 Counter32, 66 Gauge32, 67 TimeTicks, 68 Opaque and 70 Counter64. Any other
      // Type, including -1, yields an empty string.
      switch (Type) {
      case 2:
        // Numeric values are decoded from the whole of Data by the shared converter.
        return converter.ToInt32(Data, 0u, (uint) Data.Length);
      case 6:
        return new ObjectIdentifier(Data, 0u, (uint) Data.Length).ValueArray;
      case 66:
      case 67:
      case 65:
        return converter.ToUInt32(Data, 0u, (uint) Data.Length);
      case 70:
        return converter.ToUInt64(Data, 0u, (uint) Data.Length);
      case 4:
        return Encoding.UTF8.GetString(Data);
      case 64:
        // IPAddress accepts only 4 or 16 bytes, and other lengths throw.
        return new IPAddress(Data);
      case 68:
        // Opaque returns Data itself, not a copy.
        return Data;
      case 5:
        // NULL is reported as the text "null", not as a null reference.
        return "null";
      default:
        return string.Empty;
      }
    }

    /// <summary>Type及びDataにより定義されたオブジェクトを文字表現で返す。</summary>
    /// <returns>Type==6(objectidentifier)の場合は文字列に変換して返す。</returns>
    public string GetValueAsString() {
      if (Type == 6) {
        // Object identifiers are joined with dots, so {1,3,6} gives "1.3.6". Other types fall back
        // to ToString, so Opaque prints as the array's type name.
        return string.Join(".", _convert((uint[]) GetValue()));
      }
      return GetValue().ToString();
    }

    /// <summary>OID値の最後の要素を返します。</summary>
    /// <param name="i_oid"></param>
    /// <returns></returns>
    public static uint GetLastOid(string i_oid) {
      var oidArr = SnmpRequester.StringOidToUnitOid(i_oid);
      var num = oidArr.Length;
      if (num == 0) {
        return 0u;
      }
      return oidArr[num - 1];
    }

    /// <summary> OID値の最後から2番目の要素を取得します。</summary>
    /// <param name="i_oid"></param>
    /// <returns></returns>
    public static uint GetLastSecondOid(string i_oid) {
      var oidArr = SnmpRequester.StringOidToUnitOid(i_oid);
      var num = oidArr.Length;
      if (num < 2) {
        return 0u;
      }
      return oidArr[num - 2];
    }

    /// <summary>ResponseOidクラスのインスタンスを表す文字列で、OIDを返す。</summary>
    /// <returns>ResponseOidクラスのインスタンスの表現を含んでいる文字列。</returns>
    public override string ToString() {
      var stringBuilder = new StringBuilder();
      stringBuilder.Append(Name).Append(":");
      stringBuilder.Append(Oid);
      stringBuilder.Append("(").Append(Type).Append(")=");
      stringBuilder.Append(GetValueAsString());
      return stringBuilder.ToString();
    }

    /// <summary>
    /// One converter is shared by all instances.
    /// </summary>
    private static TlvBitConverter converter = new TlvBitConverter();
  }
}
