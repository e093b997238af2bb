/*
 * Extracts the authentication entries and the protection token type from a WLS Policy. It then
 * answers whether a given authentication type, NTLM domain or token type is allowed. The
 * constructor reads the first child of two policy XML fragments into one shared list, and the
 * matching methods search only that list and m_tokenType. XPath queries use local-name(), so
 * namespace prefixes in the policy make no difference.
 */
using System;
using System.Collections;
using System.Xml;

using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Definition;

namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.Access
{
	/// <summary>
	/// WLS Policy Check Class
	/// </summary>
	public class WLSPolicyInfo
	{
		#region Public Const

		public static readonly string	TAG_AUTH_INFO			= "AuthInfo";
		public static readonly string	TAG_INFO				= "Info";
		public static readonly string	TAG_SUB_INFO			= "SubInfo";
		public static readonly string	TAG_AUTH_TYPE			= "AuthType";
		public static readonly string	TAG_PROTECTION_TOKEN	= "ProtectionToken";

		#endregion

		#region Private Const

		/// <summary>
		/// The current-context form finds only direct children; the recursive-descent form finds
		/// matches at any depth below the node.
		/// </summary>
		private static readonly string	FORMAT_XPATH_CURRENT_CONTEXT	= "./*[local-name()='{0}']";
		private static readonly string	FORMAT_XPATH_RECURSIVE_DESCENT	= ".//*[local-name()='{0}']";

		#endregion

		#region Private Field

		private Policy				m_policy;
		private ArrayList			m_authInfoList;

		/// <summary>
		/// Set to WssSamlV11Token11 when either fragment has that element under ProtectionToken.
		/// Nothing resets it, so the second fragment cannot clear a type found in the first.
		/// </summary>
		private SecurityTokenType	m_tokenType = SecurityTokenType.UnKnown;

		#endregion

		#region Private Constructor

		private WLSPolicyInfo()
		{
		}

		#endregion

		#region Public Constructor

		/// <summary>
		/// Both fragments feed the same list, so entries from the login app custom policy come
		/// before those of the WS-Security 1.1 policy. A fragment with no child node is skipped.
		/// </summary>
		public WLSPolicyInfo(Policy i_policy)
		{
			this.m_policy = i_policy;
			this.m_authInfoList = new ArrayList();

			readPolicy(m_policy.LoginAppCustomPolicy.FirstChild);
			readPolicy(m_policy.WsSecurity11LoginAppPolicy.FirstChild);
		}

		#endregion

		#region Public Property

		#region Policy

		public Policy Policy
		{
			get
			{
				return m_policy;
			}
		}

		#endregion

		#region AuthInfoList

		public ArrayList AuthInfoList
		{
			get
			{
				return m_authInfoList;
			}
		}

		#endregion

		#region TokenType

		public SecurityTokenType TokenType
		{
			get
			{
				return m_tokenType;
			}
		}

		#endregion

		#endregion

		#region Public Method

		/// <summary>
		/// マッチング認証種別確認
		/// </summary>
		/// <param name="i_authType">マッチング認証種別</param>
		/// <returns>確認結果</returns>
		public bool MatchAuthType(AuthenticationType i_authType)
		{
			// Compares the enum name, e.g. "NTLM", with each entry's AuthType text
			// case-sensitively; entries without AuthType never match.
			bool bResult = false;
			foreach (WLSAuthInfo element in m_authInfoList)
			{
				// 認証方式確認
				if (String.Compare(i_authType.ToString(), element.AuthType) == 0)
				{
					bResult = true;
					break;
				}
			}
			return bResult;
		}

		/// <summary>
		/// True when some entry with AuthType "NTLM" has either given name as its Info or among its
		/// SubInfo texts, ignoring case.
		/// </summary>
		public bool MatchNtlmDomainInfo(string i_netBIOS, string i_domainName)
		{
			bool bResult = false;
			foreach (WLSAuthInfo element in m_authInfoList)
			{
				// 認証方式確認
				if (String.Compare(element.AuthType, AuthenticationType.NTLM.ToString()) == 0 &&
					matchDomainInfo(element, i_netBIOS, i_domainName))
				{
					bResult = true;
					break;
				}
			}
			return bResult;
		}

		/// <summary>
		/// マッチングトークン種別
		/// </summary>
		/// <param name="i_tokenType">マッチングトークン種別</param>
		/// <returns>IN:マッチングトークン種別場合true、OUT:異なる場合 false</returns>
		public bool MatchTokenType(SecurityTokenType i_tokenType)
		{
			// When no known token was found, m_tokenType is still UnKnown, so asking for UnKnown
			// returns true.
			bool	bResult	= false;

			// マッチング（トークン）
			if ( m_tokenType == i_tokenType )
			{
				bResult = true;
			}
			return bResult;
		}

		#endregion

		#region Private Method

		private void readPolicy(XmlNode i_node)
		{
			if (i_node != null)
			{

				// Every AuthInfo at any depth below the fragment is read as a candidate entry.
				XmlNodeList nodeList = i_node.SelectNodes(string.Format( FORMAT_XPATH_RECURSIVE_DESCENT , TAG_AUTH_INFO));
				if (nodeList != null)
				{
					foreach (XmlNode item in nodeList)
					{
						readAuthInfo(item);
					}
				}
				XmlNode node;
				// Only the first ProtectionToken found is examined.
				node = i_node.SelectSingleNode(string.Format( FORMAT_XPATH_RECURSIVE_DESCENT , TAG_PROTECTION_TOKEN));
				if (node != null)
				{
					readTokenType(node);
				}
			}

		}

		/// <summary>
		/// 認証種別をWLSAuthInfoにセットする
		/// </summary>
		/// <param name="node">AuthInfoノード</param>
		private void readAuthInfo(XmlNode i_authInfoNode)
		{
			// Reads only direct children, and only the first Info and the first AuthType child
			// count. An AuthInfo with none of the three kinds of child adds nothing to the list.
			bool extractedData = false;
			WLSAuthInfo info = new WLSAuthInfo();

			XmlNode allVerifyNode = i_authInfoNode.SelectSingleNode(string.Format( FORMAT_XPATH_CURRENT_CONTEXT , TAG_INFO));
			if (allVerifyNode != null)
			{
				info.Info = allVerifyNode.InnerText;
				extractedData = true;
			}

			XmlNodeList nodeList = i_authInfoNode.SelectNodes(string.Format(FORMAT_XPATH_CURRENT_CONTEXT, TAG_SUB_INFO));
			foreach (XmlNode verifyNode in nodeList)
			{
				info.SubInfoList.Add(verifyNode.InnerText);
				extractedData = true;
			}

			XmlNode authTypeNode = i_authInfoNode.SelectSingleNode(string.Format(FORMAT_XPATH_CURRENT_CONTEXT, TAG_AUTH_TYPE));
			if (authTypeNode != null)
			{
				info.AuthType = authTypeNode.InnerText;
				extractedData = true;
			}

			if (extractedData)
			{
				m_authInfoList.Add(info);
			}

		}

		/// <summary>
		/// トークンタイプ
		/// </summary>
		/// <param name="node">ProtectionTokenノード</param>
		private void readTokenType(XmlNode i_node)
		{
			XmlNode tokenTypeNode;
			// Searches for an element named after the enum member; any other token element leaves
			// m_tokenType unchanged.
			tokenTypeNode = i_node.SelectSingleNode(string.Format( FORMAT_XPATH_RECURSIVE_DESCENT , SecurityTokenType.WssSamlV11Token11.ToString()));
			if (tokenTypeNode != null)
			{
				m_tokenType = SecurityTokenType.WssSamlV11Token11;
			}
			return;
		}

		/// <summary>
		/// マッチング情報（小分類）
		/// </summary>
		/// <param name="i_element">認証検証のUIElement</param>
		/// <param name="i_info">ドメイン情報（NetBIOS優先）</param>
		/// <returns>確認結果</returns>
		private bool matchDomainInfo(WLSAuthInfo i_authInfo, String i_netBIOS, String i_domainName)
		{
			// Info is checked first, then each SubInfo in order. String.Compare treats two nulls
			// as equal, so an entry without Info matches when a null name is passed.
			bool returnMatched = false;

			// マッチング
			if (String.Compare(i_authInfo.Info, i_netBIOS, StringComparison.OrdinalIgnoreCase) == 0 ||
				String.Compare(i_authInfo.Info, i_domainName, StringComparison.OrdinalIgnoreCase) == 0 )
			{
				returnMatched = true;
			}
			else
			{
				foreach (string subInfo in i_authInfo.SubInfoList)
				{
					if (string.Compare(subInfo, i_netBIOS, StringComparison.OrdinalIgnoreCase) == 0 ||
						string.Compare(subInfo, i_domainName, StringComparison.OrdinalIgnoreCase) == 0)
					{
						returnMatched = true;
						break;
					}
				}
			}
			return returnMatched;
		}

		#endregion
	}
}
