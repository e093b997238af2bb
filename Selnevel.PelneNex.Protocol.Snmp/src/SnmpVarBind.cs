/*
 * Wraps one variable binding and lets callers read its value as a specific SNMP type without
 * knowing its concrete class. Each TryParse method tests the wrapped object's runtime type with an
 * as cast. On a match it returns the value, with arrays as clones, and true. On a mismatch or a
 * null value array it returns false together with the matching PARSEFAILED constant. The string
 * and OID-string variants build on the array variants, and OID text is produced by
 * Utility.UintArrayToOidString, while VarBindToString picks a rendering by testing the types in a
 * fixed order.
 */
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;
using System;
using System.Net;
using System.Text;

namespace Selnevel.PelneNex.Protocol.Snmp
{
    /// <summary>
    /// SNMPの変数バインド部計算クラス
    /// </summary>
    public class SnmpVarBind
    {
        /// <summary>
        /// パースに失敗した時に戻り値として使用する。
        /// </summary>
        public const int PARSEFAILED_INT = 0;
        /// <summary>
        /// パースに失敗した時に戻り値として使用する。
        /// </summary>
        public const uint PARSEFAILED_UINT = 0;
        /// <summary>
        /// パースに失敗した時に戻り値として使用する。
        /// </summary>
        public const ulong PARSEFAILED_ULONG = 0;
        /// <summary>
        /// パースに失敗した時に戻り値として使用する。
        /// </summary>
        public const string PARSEFAILED_STRING = "";
        /// <summary>
        /// パースに失敗した時に戻り値として使用する。
        /// </summary>
        public const byte[] PARSEFAILED_BYTEARRAY = null;
        /// <summary>
        /// パースに失敗した時に戻り値として使用する。
        /// </summary>
        public const uint[] PARSEFAILED_UINTARRAY = null;
        /// <summary>
        /// パースに失敗した時に戻り値として使用する。
        /// </summary>
        public const System.Net.IPAddress PARSEFAILED_IPADDRESS = null;


        // VarBindのクローンを参照するフィールド
        private AbstractVarBind m_varBind;


        // 内部用コンストラクタ
        internal SnmpVarBind(AbstractVarBind i_varBind)
        {
            // Keeps the reference as given, with no copy made here, so changes to the passed
            // object are visible through this wrapper. The constructor is internal, so only code
            // in this assembly creates wrappers.
            m_varBind = i_varBind;
        }


        /// <summary>
        /// SnmpVarBindをIntegerとみなしてパースする
        /// </summary>
        /// <param name="o_value">パースした結果</param>
        /// <returns>パースできた場合: true, 失敗した場合:false</returns>
        public bool TryParseIntegerToInt(out int o_value)
        {
            // An as cast yields null instead of throwing when the bind is another type, and that
            // null is what sends a mismatch to the false branch.
            var varBindToParse = m_varBind as Integer;
            if (varBindToParse != null)
            {
                o_value = varBindToParse.Value;
                return true;
            }
            else
            {
                // The out parameter must be assigned on every path, and 0 is also a valid Integer,
                // so callers must check the returned bool rather than the value.
                o_value = PARSEFAILED_INT;
                return false;
            }
        }


        /// <summary>
        /// SnmpVarBindをOctetStringとみなしてパースする
        /// </summary>
        /// <param name="o_value">パースした結果</param>
        /// <returns>パースできた場合: true, 失敗した場合:false</returns>
        public bool TryParseOctetStringToByteArray(out byte[] o_value)
        {
            // Only an OctetString bind succeeds here; an Opaque bind also holds bytes but fails,
            // and is read with TryParseOpaqueToByteArray instead.
            var varBindToParse = m_varBind as OctetString;
            if (varBindToParse != null)
            {
                var dummyValue = varBindToParse.ValueArray;
                // A bind of the right type whose value array is null still counts as a failure and
                // yields null.
                if (dummyValue != null)
                {
                    // The clone lets the caller modify the returned bytes without changing the
                    // data held by the bind.
                    o_value = (byte[])dummyValue.Clone();
                    return true;
                }
                else
                {
                    o_value = PARSEFAILED_BYTEARRAY;
                    return false;
                }
            }
            else
            {
                o_value = PARSEFAILED_BYTEARRAY;
                return false;
            }
        }


        /// <summary>
        /// SnmpVarBindをOctetStringとみなしてパースする
        /// </summary>
        /// <param name="i_stringEncoding">バイト列を文字列に変換する時のエンコーディング指定</param>
        /// <param name="o_value">パースした結果</param>
        /// <returns>パースできた場合: true, 失敗した場合:false</returns>
        public bool TryParseOctetStringToString(System.Text.Encoding i_stringEncoding, out string o_value)
        {
            byte[] tempByteArray;
            // Reuses the byte-array parse, so a type mismatch and a null value array both end in
            // the empty-string failure below.
            if (this.TryParseOctetStringToByteArray(out tempByteArray))
            {
                if (tempByteArray != null)
                {
                    // The encoding decides the text, and a null encoding throws
                    // NullReferenceException here; for example, bytes 0x68 0x69 decoded as ASCII
                    // give "hi".
                    o_value = i_stringEncoding.GetString(tempByteArray);
                    return true;
                }
                else
                {
                    o_value = PARSEFAILED_STRING;
                    return false;
                }
            }
            else
            {
                o_value = PARSEFAILED_STRING;
                return false;
            }
        }


        /// <summary>
        /// SnmpVarBindをObjectIdentifierとみなしてパースする
        /// </summary>
        /// <param name="o_value">パースした結果</param>
        /// <returns>パースできた場合: true, 失敗した場合:false</returns>
        public bool TryParseObjectIdentifierToUintArray(out uint[] o_value)
        {
            var varBindToParse = m_varBind as ObjectIdentifier;
            if (varBindToParse != null)
            {
                var dummyValue = varBindToParse.ValueArray;
                if (dummyValue != null)
                {
                    // Cloned for the same reason as the byte arrays, so callers get an OID array
                    // they can change freely.
                    o_value = (uint[])dummyValue.Clone();
                    return true;
                }
                else
                {
                    o_value = PARSEFAILED_UINTARRAY;
                    return false;
                }
            }
            else
            {
                o_value = PARSEFAILED_UINTARRAY;
                return false;
            }
        }


        /// <summary>
        /// SnmpVarBindをObjectIdentifierとみなしてパースする
        /// </summary>
        /// <param name="o_value">パースした結果</param>
        /// <returns>パースできた場合: true, 失敗した場合:false</returns>
        public bool TryParseObjectIdentifierToString(out string o_value)
        {
            uint[] tempArray;
            // The text form is built from the cloned array, so any failure of the array parse
            // falls through to the empty-string branch.
            if (this.TryParseObjectIdentifierToUintArray(out tempArray))
            {
                if (tempArray != null)
                {
                    return Utility.UintArrayToOidString(tempArray, out o_value);
                }
                else
                {
                    o_value = PARSEFAILED_STRING;
                    return false;
                }
            }
            else
            {
                o_value = PARSEFAILED_STRING;
                return false;
            }
        }


        /// <summary>
        /// SnmpVarBindをIpAddressとみなしてパースする
        /// </summary>
        /// <param name="o_value">パースした結果</param>
        /// <returns>パースできた場合: true, 失敗した場合:false</returns>
        public bool TryParseIpAddressToIPAddress(out System.Net.IPAddress o_value)
        {
            var varBindToParse = m_varBind as IpAddress;
            if (varBindToParse != null)
            {
                var dummyValue = varBindToParse.ValueArray;
                if (dummyValue != null)
                {
                    // IPAddress accepts 4 bytes as IPv4 and 16 bytes as IPv6, and throws
                    // ArgumentException for other lengths; for example {192, 168, 0, 1} gives
                    // 192.168.0.1.
                    o_value = new System.Net.IPAddress(dummyValue);
                    return true;
                }
                else
                {
                    o_value = PARSEFAILED_IPADDRESS;
                    return false;
                }
            }
            else
            {
                o_value = PARSEFAILED_IPADDRESS;
                return false;
            }
        }


        /// <summary>
        /// SnmpVarBindをCounter32とみなしてパースする
        /// </summary>
        /// <param name="o_value">パースした結果</param>
        /// <returns>パースできた場合: true, 失敗した場合:false</returns>
        public bool TryParseCounter32ToUint(out uint o_value)
        {
            // Counter32, Gauge32 and TimeTicks all carry a uint but are distinct types here, so
            // each method succeeds only for its own type; a Gauge32 bind fails this method.
            var varBindToParse = m_varBind as Counter32;
            if (varBindToParse != null)
            {
                o_value = varBindToParse.Value;
                return true;
            }
            else
            {
                o_value = PARSEFAILED_UINT;
                return false;
            }
        }


        /// <summary>
        /// SnmpVarBindをGauge32とみなしてパースする
        /// </summary>
        /// <param name="o_value">パースした結果</param>
        /// <returns>パースできた場合: true, 失敗した場合:false</returns>
        public bool TryParseGauge32ToUint(out uint o_value)
        {
            var varBindToParse = m_varBind as Gauge32;
            if (varBindToParse != null)
            {
                o_value = varBindToParse.Value;
                return true;
            }
            else
            {
                o_value = PARSEFAILED_UINT;
                return false;
            }
        }


        /// <summary>
        /// SnmpVarBindをTimeTicksとみなしてパースする
        /// </summary>
        /// <param name="o_value">パースした結果</param>
        /// <returns>パースできた場合: true, 失敗した場合:false</returns>
        public bool TryParseTimeTicksToUint(out uint o_value)
        {
            var varBindToParse = m_varBind as TimeTicks;
            if (varBindToParse != null)
            {
                o_value = varBindToParse.Value;
                return true;
            }
            else
            {
                o_value = PARSEFAILED_UINT;
                return false;
            }
        }


        /// <summary>
        /// SnmpVarBindをOpaqueとみなしてパースする
        /// </summary>
        /// <param name="o_value">パースした結果</param>
        /// <returns>パースできた場合: true, 失敗した場合:false</returns>
        public bool TryParseOpaqueToByteArray(out byte[] o_value)
        {
            var varBindToParse = m_varBind as Opaque;
            if (varBindToParse != null)
            {
                var dummyValue = varBindToParse.ValueArray;
                if (dummyValue != null)
                {
                    o_value = (byte[])dummyValue.Clone();
                    return true;
                }
                else
                {
                    o_value = PARSEFAILED_BYTEARRAY;
                    return false;
                }
            }
            else
            {
                o_value = PARSEFAILED_BYTEARRAY;
                return false;
            }
        }


        /// <summary>
        /// SnmpVarBindをCounter64とみなしてパースする
        /// </summary>
        /// <param name="o_value">パースした結果</param>
        /// <returns>パースできた場合: true, 失敗した場合:false</returns>
        public bool TryParseCounter64ToUlong(out ulong o_value)
        {
            // Counter64 is the only type read as a 64-bit value; a Counter32 bind fails here
            // rather than being widened.
            var varBindToParse = m_varBind as Counter64;
            if (varBindToParse != null)
            {
                o_value = varBindToParse.Value;
                return true;
            }
            else
            {
                o_value = PARSEFAILED_ULONG;
                return false;
            }
        }


        /// <summary>
        /// 変数バインドの内容を文字列に変換して取得する
        /// </summary>
        /// <param name="i_encoding">OctetString型の場合に必要なエンコーディング</param>
        /// <returns>変数バインドの内容を表す文字列</returns>
        public string VarBindToString(System.Text.Encoding i_encoding)
        {
            // All nine casts are taken up front. The if chain below then tests them in a fixed
            // order and returns the rendering for the first one that is non-null.
            var tempInteger = m_varBind as Integer;
            var tempOctetString = m_varBind as OctetString;
            var tempObjectIdentifier = m_varBind as ObjectIdentifier;
            var tempIpAddress = m_varBind as IpAddress;
            var tempCounter32 = m_varBind as Counter32;
            var tempGauge32 = m_varBind as Gauge32;
            var tempTimeTicks = m_varBind as TimeTicks;
            var tempOpaque = m_varBind as Opaque;
            var tempCounter64 = m_varBind as Counter64;

            // -----
            // Integer
            if (tempInteger != null)
            {
                // Integer and the counter types use plain decimal ToString, so a negative Integer
                // keeps its minus sign.
                return tempInteger.Value.ToString();
            }
            // -----
            // OctetString
            else if (tempOctetString != null)
            {
                // The text and the hex dump come from the same bytes; for example 0x41 0x42 with
                // ASCII gives "AB(41-42)", because BitConverter.ToString writes uppercase hex
                // pairs joined by hyphens.
                var text = i_encoding.GetString(tempOctetString.ValueArray);
                var hex = BitConverter.ToString(tempOctetString.ValueArray);
                return text + "(" + hex + ")";
            }
            // -----
            // ObjectIdentifier
            else if (tempObjectIdentifier != null)
            {
                string tempString;
                // A null or empty OID array fails conversion and is shown as an empty string
                // rather than raising an error.
                if (Utility.UintArrayToOidString(tempObjectIdentifier.ValueArray, out tempString))
                {
                    return tempString;
                }
                else
                {
                    return "";
                }
            }
            // -----
            // IpAddress
            else if (tempIpAddress != null)
            {
                // The same IPAddress rules apply as in TryParseIpAddressToIPAddress, so a 4-byte
                // value prints in dotted form such as 10.0.0.1.
                return (new System.Net.IPAddress(tempIpAddress.ValueArray)).ToString();
            }
            // -----
            // Counter32
            else if (tempCounter32 != null)
            {
                return tempCounter32.Value.ToString();
            }
            // -----
            // Gauge32
            else if (tempGauge32 != null)
            {
                return tempGauge32.Value.ToString();
            }
            // -----
            // TimeTicks
            else if (tempTimeTicks != null)
            {
                // The raw tick count is printed as a number, with no conversion to a duration.
                return tempTimeTicks.Value.ToString();
            }
            // -----
            // Opaque
            else if (tempOpaque != null)
            {
                // 16進ダンプ
                return BitConverter.ToString(tempOpaque.ValueArray);
            }
            // -----
            // Counter64
            else if (tempCounter64 != null)
            {
                return tempCounter64.Value.ToString();
            }
            // -----
            else
            {
                // Any bind that matches none of the nine casts renders as an empty string, whereas
                // an empty OctetString renders as "()".
                return "";
            }
        }


        /// <summary>
        /// OID_文字列形式で取得
        /// </summary>
        public string OidString
        {
            get
            {
                string tempString;
                // OID text uses the same conversion as an ObjectIdentifier value, so an empty OID
                // yields "" rather than throwing.
                if (Utility.UintArrayToOidString(m_varBind.Oid, out tempString))
                {
                    return tempString;
                }
                else
                {
                    return "";
                }
            }
        }


        /// <summary>
        /// OID部をuint配列形式で取得
        /// </summary>
        public uint[] OidUIntArray
        {
            // Returns a clone, so callers cannot alter the OID held by the bind through this
            // array.
            get { return (uint[])m_varBind.Oid.Clone(); }
        }


        /// <summary>
        /// 値部をobject型で取得
        /// </summary>
        public object Value
        {
            // Unlike the TryParse methods, this passes the value object through as the bind
            // returns it, with no type check or copy here.
            get { return m_varBind.ValueObject; }
        }

    }
}
