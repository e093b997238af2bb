/*
 * Builds the single variable binding for an SNMP set from an OID and a typed value. An OID arrives
 * either as a uint array or as a string, which Utility.StringOidToUintArray converts. String data
 * is turned into bytes with the given Encoding and passed on as OCTETSTRING. Every constructor
 * ends in createVarBind, which checks the value's runtime type against the requested VarBindType
 * and creates the matching AbstractVarBind subclass. VarBind exposes that binding internally. A
 * mismatch throws during construction, so a finished instance always holds a built binding.
 */
using System;
using System.Net;
using System.Text;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;

namespace Selnevel.PelneNex.Protocol.Snmp
{
	public class SnmpSetRequest
	{
		/// <summary>
		/// VarBindTypeのEnum
		/// </summary>
		/// <remarks>AbstractVarBinblockのenumとかぶっているが、SDKとして完全独立にするために定義し直す。</remarks>
		public enum VarBindType
		{
			//VarBind用(AbstractVarBinblockにコピー)
			INTEGER = 0x02,
			/// <summary>
			/// The member values equal the SNMP BER type tags, for example INTEGER 0x02, OCTET
			/// STRING 0x04 and IpAddress 0x40.
			/// </summary>
			OCTETSTRING = 0x04,
			NULL = 0x05,
			OBJECTIDENTIFIRE = 0x06,
			IPADDRESS = 0x40,
			COUNTER32 = 0x41,
			GAUGE32 = 0x42,//Unsigned32と同等
			TIMETICKS = 0x43,
			OPAQUE = 0x44,
			COUNTER64 = 0x46
		}

		/// <summary>VarBind</summary>
		private AbstractVarBind m_varBind;


		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="i_objectIdentifier">ObjectIdentifier</param>
		/// <param name="i_varBindType">データタイプ</param>
		/// <param name="i_value">データ</param>
		/// <exception cref="System.ArgumentNullException">引数にnullが指定された場合</exception>
		/// <exception cref="System.ArgumentException">引数の形式が不正な場合</exception>
		public SnmpSetRequest(uint[] i_objectIdentifier, VarBindType i_varBindType, object i_value)
		{
			// All validation and type dispatch happen in createVarBind; if it throws, no instance
			// is produced.
			this.m_varBind = createVarBind(i_objectIdentifier, i_varBindType, i_value);
		}

		/// <summary>
		/// コンストラクタ(phyがOctetStringのみの場合に使いやすい)
		/// </summary>
		/// <param name="i_objectIdentifier">ObjectIdentifier</param>
		/// <param name="i_stringEncoding">文字コード</param>
		/// <param name="i_octetString">データ</param>
		public SnmpSetRequest(uint[] i_objectIdentifier, Encoding i_stringEncoding, string i_octetString)
			: this(i_objectIdentifier, VarBindType.OCTETSTRING, i_stringEncoding.GetBytes(i_octetString))
		{

		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="i_objectIdentifier">ObjectIdentifier</param>
		/// <param name="i_varBindType">データタイプ</param>
		/// <param name="i_value">データ</param>
		/// <exception cref="System.ArgumentNullException">引数にnullが指定された場合</exception>
		/// <exception cref="System.ArgumentException">引数の形式が不正な場合</exception>
		public SnmpSetRequest(string i_objectIdentifier, VarBindType i_varBindType, object i_value)
		{
			uint[] objectIdentifierUintArray;
			// A string that Utility.StringOidToUintArray cannot convert throws ArgumentException
			// here, before the value is examined.
			if(!Utility.StringOidToUintArray(i_objectIdentifier,out objectIdentifierUintArray))
			{
				throw new ArgumentException();
			}
			this.m_varBind = createVarBind(objectIdentifierUintArray, i_varBindType, i_value);
		}

		/// <summary>
		/// コンストラクタ(phyがOctetStringのみの場合に使いやすい)
		/// </summary>
		/// <param name="i_objectIdentifier">ObjectIdentifier</param>
		/// <param name="i_stringEncoding">文字コード</param>
		/// <param name="i_octetString">データ</param>
		public SnmpSetRequest(string i_objectIdentifier, Encoding i_stringEncoding, string i_octetString)
			: this(i_objectIdentifier, VarBindType.OCTETSTRING, i_stringEncoding.GetBytes(i_octetString))
		{

		}

		/// <value>Var-bindプロパティ</value>
		internal AbstractVarBind VarBind
		{
			get
			{
				return this.m_varBind;
			}
		}

		/// <summary>
		/// VarBind属性インスタンスを作成
		/// </summary>
		/// <param name="i_objectIdentifier">ObjectIdentifier</param>
		/// <param name="i_varBindType">データタイプ</param>
		/// <param name="i_value">データ</param>
		/// <returns>VarBind属性インスタンス</returns>
		/// <exception cref="System.ArgumentNullException">引数にnullが指定された場合</exception>
		/// <exception cref="System.ArgumentException">引数の形式が不正な場合</exception>
		/// <exception cref="System.NotSupportedException">Objectが未知の値の場合</exception>
		private AbstractVarBind createVarBind(uint[] i_objectIdentifier, VarBindType i_varBindType, object i_value)
		{
			// A null OID or a null value is rejected first. This also applies to VarBindType.NULL,
			// whose value is otherwise ignored, so callers must still pass some non-null object.
			if (i_objectIdentifier == null)
			{
				throw new ArgumentNullException();
			}
			if (i_value == null)
			{
				throw new ArgumentNullException();
			}
			AbstractVarBind template;
			switch (i_varBindType)
			{
				case VarBindType.INTEGER:
					// The is checks test the exact boxed type and apply no numeric conversion. For
					// example, a boxed long 5L fails here, and a boxed int 5 fails the uint checks
					// further down.
					if (!(i_value is int))
					{
						throw new ArgumentException();
					}
					template = new Integer(i_objectIdentifier, (int)i_value);
					break;
				case VarBindType.OCTETSTRING:
					if (!(i_value is Byte[]))
					{
						throw new ArgumentException();
					}
					template = new OctetString(i_objectIdentifier, (byte[])i_value);
					break;
				case VarBindType.NULL:
					// Only the OID is used; i_value passed the null check but is not read.
					template = new Null(i_objectIdentifier);
					break;
				case VarBindType.OBJECTIDENTIFIRE:
					// Two forms are accepted here: a uint array used directly, or a string
					// converted the same way as the string OID constructor converts its OID. Any
					// other type, or a string that fails to convert, throws ArgumentException.
					if (i_value is uint[])
					{
						template = new ObjectIdentifier(i_objectIdentifier, (uint[])i_value);
					}
					else if (i_value is string)
					{
						uint[] objectIdentifierUintArray;
						if(Utility.StringOidToUintArray((string)i_value,out objectIdentifierUintArray))
						{
							template = new ObjectIdentifier(i_objectIdentifier, objectIdentifierUintArray);
						}
						else
						{
							throw new ArgumentException();
						}
					}
					else
					{
						throw new ArgumentException();
					}
					break;
				case VarBindType.IPADDRESS:
					if (i_value is IPAddress)
					{
						template = new IpAddress(i_objectIdentifier, ((IPAddress)i_value).GetAddressBytes());
					}
					else
					{
						throw new ArgumentException();
					}
					break;
				// COUNTER32, GAUGE32 and TIMETICKS all require a boxed uint, and COUNTER64 below
				// requires a boxed ulong.
				case VarBindType.COUNTER32:
					if (!(i_value is uint))
					{
						throw new ArgumentException();
					}
					template = new Counter32(i_objectIdentifier, (uint)i_value);
					break;
				case VarBindType.GAUGE32:
					if (!(i_value is uint))
					{
						throw new ArgumentException();
					}
					template = new Gauge32(i_objectIdentifier, (uint)i_value);
					break;
				case VarBindType.TIMETICKS:
					if (!(i_value is uint))
					{
						throw new ArgumentException();
					}
					template = new TimeTicks(i_objectIdentifier, (uint)i_value);
					break;
				case VarBindType.OPAQUE:
					if (!(i_value is Byte[]))
					{
						throw new ArgumentException();
					}
					template = new Opaque(i_objectIdentifier, (byte[])i_value);
					break;
				case VarBindType.COUNTER64:
					if (!(i_value is ulong))
					{
						throw new ArgumentException();
					}
					template = new Counter64(i_objectIdentifier, (ulong)i_value);
					break;
				default:
					// This is reached by any VarBindType value outside the listed members, such as
					// (VarBindType)0x03 cast from an int.
					throw new NotSupportedException();

			}
			return template;
		}
	}
}
