/*
 * Base class for the WLS service accessors. It holds the endpoint URL and the timeout, proxy and
 * MTOM flags, loads per-service settings from the config file, and rewrites the URL for redirects
 * and SSL. Subclasses call GetSetting and then CreateURL in their constructors. SetRedirectUri,
 * SetSSLPort and ResetSSLPort all parse the current Url, so it must already be absolute or the Uri
 * constructor throws.
 */
using System;

namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.Access
{
	/// <summary>
	/// WLS Accessor Basis Class.
	/// </summary>
	internal class WLSAccesser
	{
		#region Const Private/Protectied

		private const string URL_FORMAT			= "http://{0}:{1}{2}";
		private const string URL_SSL_FORMAT		= "https://{0}:{1}{2}";

        #endregion

        #region Private/Protected Field

        private bool m_proxy = false;
		private bool m_mtom = false;
		private string m_url = string.Empty;
		/// <summary>
		/// Default of 60000 ms, overwritten by the configured timeout in subclass constructors.
		/// </summary>
		private int m_timeout = 60000;

		#endregion

        #region Public Constructor

        public WLSAccesser()
		{
			m_url = string.Empty;
		}

        #endregion

        #region Public Set/Get Valoue Definition

        public void SetRedirectUri(string i_location)
		{
			Uri uriNow = new Uri(m_url);
			Uri uri = new Uri(i_location);
			this.m_url = uri.GetLeftPart(System.UriPartial.Authority) + uriNow.LocalPath;
		}

		/// <summary>
		/// Rebuilds the URL as https on the given port, keeping host and path; ResetSSLPort does
		/// the same with http.
		/// </summary>
		public void SetSSLPort(int i_port)
		{
			Uri uriNow = new Uri(m_url);
			CreateURL(uriNow.Host, i_port.ToString(), uriNow.LocalPath, true);
		}

		public void ResetSSLPort(int i_port)
		{
			Uri uriNow = new Uri(m_url);
			CreateURL(uriNow.Host, i_port.ToString(), uriNow.LocalPath, false);
		}

		#endregion

		#region Protected Method
		/// <summary>
		/// Gets WLS Configuration data.
		/// </summary>
		/// <param name="i_serviceName">Service Name</param>
		/// <returns>WLS Configration data.</returns>
		protected WSSetting GetSetting(string i_serviceName)
		{
			// A new config reader opens the file on each call; any failure from it reaches the
			// subclass constructor unchanged.
			try
			{
				WLSConfigFileAccesser xmlAccessor = new WLSConfigFileAccesser();
				return xmlAccessor.GetSettingData(i_serviceName);
			}
			catch (Exception)
			{
				throw;
			}
		}		

		protected void CreateURL(string i_ipAddress, string i_port, string i_url, bool i_requireSsl)
		{
			if (i_requireSsl == false)
			{
				m_url = string.Format(URL_FORMAT, i_ipAddress, i_port, i_url);
			}
			else
			{
				m_url = string.Format(URL_SSL_FORMAT, i_ipAddress, i_port, i_url);
			}
		}

		#endregion

		#region Public Property

		#region URL

		/// <summary>
		/// Assigning directly bypasses CreateURL, so the value must be absolute before any redirect
		/// or SSL port change.
		/// </summary>
		public string Url
		{
			get
			{
				return m_url;
			}
			set
			{
				m_url = value;
			}
		}

		#endregion
		#region TimeOut

		public int Timeout
		{
			get
			{
				return m_timeout;
			}

			set
			{
				m_timeout = value;
			}
		}

		#endregion

		#region Proxy

		public bool Proxy
		{
			get
			{
				return m_proxy;
			}
			set
			{
				m_proxy = value;
			}
		}

		#endregion
		#region mtom

		public bool Mtom
		{
			get
			{
				return m_mtom;
			}
			set
			{
				m_mtom = value;
			}
		}

		#endregion

		#endregion

	}
}
