/*
 * Reads WlsSetting.config from the application base directory with a forward-only XmlReader,
 * opening the file anew on each call. GetSettingData fills a WSSetting from the first element
 * named after a service and falls back to built-in Policy and STS values when the file is absent.
 * GetValueData returns the value attribute of the first element with a given name and lets a
 * missing file propagate. Element names are matched ignoring case; attribute names must match
 * exactly.
 */
using System;
using System.IO;
using System.Xml;


namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.Access
{
	/// <summary>
	/// WLSConfigFileの取得を行うクラス。
	/// </summary>
	internal class WLSConfigFileAccesser
	{
		#region Private Member

		private const string	CONFIG_FILE			= "WlsSetting.config";

		private const string	CONFIG_URL			= "url";
		private const string	CONFIG_PORT			= "port";
		private const string	CONFIG_TIMEOUT		= "timeout";
		private const string	CONFIG_PROXY		= "proxy";
		private const string	CONFIG_VALUE		= "value";

		/// <summary>
		/// Used only when the config file is missing. Policy and STS share port 8000 but differ in
		/// path and timeout (180000 and 200000 ms).
		/// </summary>
		private const string	DEFAULT_POLICYSERVICE_NAME	= "Policy";
		private const string	DEFAULT_POLICYSERVICE_URL	= "/wls/WLSPolicyService.actv";
		private const string	DEFAULT_POLICYSERVICE_PORT	= "8000";
		private const int		DEFAULT_POLICYSERVICE_TIMEOUT = 180000;
		private const string	DEFAULT_STSSERVICE_NAME		= "STS";
		private const string	DEFAULT_STSSERVICE_URL		= "/wls/STSServer.actv";
		private const string	DEFAULT_STSSERVICE_PORT		= "8000";
		private const int		DEFAULT_STSSERVICE_TIMEOUT = 200000;

		private string			m_settingFilePath;

		#endregion

		#region Public Constructor

		public WLSConfigFileAccesser()
		{
			this.m_settingFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CONFIG_FILE);
		}

		#endregion

		#region Public Method

		/// <summary>
		/// 中間サーバ接続用情報を取得する。
		/// </summary>
		/// <returns>WSSettingクラス</returns>
		public WSSetting GetSettingData(string i_serviceName)
		{
			// If no element matches, this object is returned with only the service name supplied.
			WSSetting returnData = new WSSetting(i_serviceName);

			try
			{
				using (XmlReader reader = XmlReader.Create(m_settingFilePath))
				{
					bool foundData = false;
					// 各ノード（要素、属性、テキスト、コメント等）ごとに処理する。
					while (reader.Read())
					{
						// ノードが要素ならば走査する
						if (reader.NodeType == XmlNodeType.Element &&
							String.Compare(reader.Name, i_serviceName, StringComparison.OrdinalIgnoreCase) == 0)
						{
							// A matching element without a url attribute, or with an empty one,
							// ends the call with an exception.
							returnData.Url = reader.GetAttribute(CONFIG_URL);
							if (string.IsNullOrEmpty(returnData.Url))
							{
								throw new Exception("URL is invalid data.");
							}
							string sPort = reader.GetAttribute(CONFIG_PORT);
							if (sPort != null && sPort.Length != 0)
							{
								// Parsed and re-formatted, so "08000" becomes "8000"; a
								// non-numeric value throws FormatException and the whole call
								// fails.
								returnData.Port = Int32.Parse(sPort).ToString();
							}
							string sTimeout = reader.GetAttribute(CONFIG_TIMEOUT);
							if (sTimeout != null && sTimeout.Length != 0)
							{
								returnData.Timeout = Int32.Parse(sTimeout);
							}
							string sProxy = reader.GetAttribute(CONFIG_PROXY);
							if (sProxy != null && sProxy.Length != 0)
							{
								// Boolean.Parse accepts only true or false, in any letter case.
								returnData.ProxyFlg = Boolean.Parse(sProxy);
							}
							foundData = true;
						}
						// Stops at the first match, so later elements with the same name are
						// ignored.
						if (foundData)
						{
							break;
						}
					}
					return returnData;
				}
			}
			catch (FileNotFoundException ex)
			{
				// Service names other than Policy and STS get a WSSetting with only its name when
				// the file is missing.
				if (String.Compare(DEFAULT_POLICYSERVICE_NAME, i_serviceName, StringComparison.OrdinalIgnoreCase) == 0)
				{
					returnData.Url = DEFAULT_POLICYSERVICE_URL;
					returnData.Port = DEFAULT_POLICYSERVICE_PORT;
					returnData.Timeout = DEFAULT_POLICYSERVICE_TIMEOUT;
					returnData.ProxyFlg = false;
				}
				if (String.Compare(DEFAULT_STSSERVICE_NAME, i_serviceName, StringComparison.OrdinalIgnoreCase) == 0)
				{
					returnData.Url = DEFAULT_STSSERVICE_URL;
					returnData.Port = DEFAULT_STSSERVICE_PORT;
					returnData.Timeout = DEFAULT_STSSERVICE_TIMEOUT;
					returnData.ProxyFlg = false;
				}
				return returnData;
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		/// <summary>
		/// 設定ファイルから指定項目の値を取得する。
		/// </summary>
		/// <returns>value属性の値</returns>
		public string GetValueData(string i_getPropertyName)
		{
			try
			{
				String returnValue = String.Empty;
				using (XmlReader reader = XmlReader.Create(m_settingFilePath))
				{
					bool foundData = false;
					// 各ノード（要素、属性、テキスト、コメント等）ごとに処理する。
					while (reader.Read())
					{
						// ノードが要素ならば走査する
						if (reader.NodeType == XmlNodeType.Element &&
							String.Compare(reader.Name, i_getPropertyName, StringComparison.OrdinalIgnoreCase) == 0)
						{
							// GetAttribute gives null when the element has no value attribute;
							// when no element matches, the result stays String.Empty.
							returnValue = reader.GetAttribute(CONFIG_VALUE);
							foundData = true;
						}
						if (foundData)
						{
							break;
						}
					}
					return returnValue;
				}
			}
			catch (FileNotFoundException ex)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw;
			}
		}
		#endregion
	}
}
