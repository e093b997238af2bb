/*
 * Holds one GetResponse without changing it. The constructor copies the source address, error
 * status, error index and variable bindings into readonly fields, and the properties only read
 * them back. The bindings are exposed as a read-only view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;

namespace Selnevel.PelneNex.Protocol.Snmp
{
	/// <summary>
	/// GetResponse
	/// </summary>
	public class SnmpGetResponse
	{
		/// <summary>GetResponse受信元IPアドレス</summary>
		private readonly IPAddress m_responseSource;
		/// <summary>GetResponseのError-Status</summary>
		private readonly Constants.SnmpErrorStatus m_errorStatus;
		/// <summary>GetResponseのError-Index</summary>
		private readonly int m_errorIndex;

		/// <summary>GetResponseのVar-Bind-List</summary>
		private readonly List<SnmpVarBind> m_varBindList;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="i_responseSource">GetResponse受信元IPアドレス</param>
		/// <param name="i_errorStatus">GetResponseのError-Status</param>
		/// <param name="i_errorIndex">GetResponseのError-Index</param>
		/// <param name="i_varBindList">GetResponseのVar-Bind-List</param>
		/// <exception cref="ArgumentNullException">引数にnullが指定された場合</exception>
		/// <remarks>
		/// コンストラクタは破棄されることを想定している<br></br>
		/// 現状、i_errorStatus、i_errorIndexは未使用であるがAPI変更で使用する可能性があるため残す<br></br>
		/// i_responseSourceは現状{0.0.0.0}であるため、将来的に見直しがあるかもしれない<br></br>
		/// また、返却の型をIListにして、ReadOnlyでラップしているが最終的に破棄されることありきの設計のため問題ない
		/// </remarks>
		internal SnmpGetResponse(IPAddress i_responseSource, Constants.SnmpErrorStatus i_errorStatus, int i_errorIndex, List<SnmpVarBind> i_varBindList)
		{
			this.m_responseSource = i_responseSource;
			this.m_errorStatus = i_errorStatus;
			this.m_errorIndex = i_errorIndex;
			// The list is copied, so later changes to the caller's List do not show up here. The
			// SnmpVarBind objects themselves are shared with the caller. A null list makes the
			// List constructor throw ArgumentNullException.
			this.m_varBindList = new List<SnmpVarBind>(i_varBindList);
		}

		/// <summary>
		/// 応答元IPアドレス
		///</summary>
		/// <remarks>unicast通信の場合は必ず{0.0.0.0}を返却する</remarks>
		public IPAddress ResponseSource
		{
			get
			{
				return m_responseSource;
			}
		} 
		/// <summary>GetResponseのError-Status</summary>
		/// <remarks>現状使用していないプロパティ</remarks>
		public Constants.SnmpErrorStatus ErrorStatus
		{
			get
			{
				return m_errorStatus;
			}
		}
		/// <summary>GetResponseのError-Index</summary>
		/// <remarks>現状使用していないプロパティ</remarks>
		public int ErrorIndex
		{
			get
			{
				return m_errorIndex;
			}
		}
		/// <summary>GetResponseのVar-Bind-List</summary>
		public IList<SnmpVarBind> VarBindList
		{
			get
			{
				// A new wrapper is built on every get. It is a live view over the private list,
				// and calling Add or Remove through the returned IList throws
				// NotSupportedException, so callers cannot change the stored bindings.
				ReadOnlyCollection<SnmpVarBind> getResponseVarBindContent	= new ReadOnlyCollection<SnmpVarBind>(this.m_varBindList);
				return getResponseVarBindContent;
			}
		}
	}
}
