namespace Selnevel.PelneNex.Protocol.Wls.WlsAccess.Access
{
	/// <summary>
	/// WlsSetting.configの1サービス分（Policy, STS）の接続設定。
	/// </summary>
	internal class WSSetting
	{
		private string m_serviceName;

		public WSSetting(string i_serviceName)
		{
			m_serviceName = i_serviceName;
		}

		public string Url { get; set; }

		public string Port { get; set; } = string.Empty;

		public int Timeout { get; set; } = 60000;

		public bool ProxyFlg { get; set; }
	}
}
