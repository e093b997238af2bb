/*
 * Holds one AuthInfo entry read from a WLS policy: its Info text, the texts of its SubInfo
 * children in document order, and the AuthType text that WLSPolicyInfo compares with
 * authentication type names.
 */
using System.Collections;

namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.Access
{
	/// <summary>
	/// 認証権限格納クラス
	/// </summary>
	public class WLSAuthInfo
	{
		#region フィールド

		private string		m_info;
		/// <summary>
		/// Starts empty; WLSPolicyInfo appends strings to it and enumerates it when matching
		/// domains.
		/// </summary>
		private ArrayList	m_subInfoList;
		private string		m_authType;

		#endregion

		#region コンストラクタ

		/// <summary>
		/// デフォルトコンストラクタ
		/// </summary>
		public WLSAuthInfo()
		{
			this.m_subInfoList = new ArrayList();
		}

		#endregion

		#region プロパティ

        #region Info

        /// <summary>
		/// 権限親情報
		/// </summary>
		public string Info
		{
			get
			{
				return m_info;
			}

			set
			{
				m_info = value;
			}
		}

		#endregion

        #region SubInfoList

        /// <summary>
		/// 権限子情報
		/// </summary>
		public ArrayList SubInfoList
		{
			get
			{
				return m_subInfoList;
			}

			set
			{
				m_subInfoList = value;
			}
		}

		#endregion

        #region AuthType

        /// <summary>
		/// ログインアプリのAuthTypeタグの内容
		/// </summary>
		public string AuthType
		{
			get
			{
				return m_authType;
			}

			set
			{
				m_authType = value;
			}
		}

		#endregion

		#endregion
	}
}
