using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Wls;
using Selnevel.BRIDEMEX.Protocol.Config.Abm;
using Selnevel.BRIDEMEX.Protocol.Config.Common.Data;
using Timer = System.Timers.Timer;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbm.Agent.Commons.Abm
{
    /// <summary>
    /// The address-book SOAP client (Protocol.Config.Abm) of one device for one delivery: WLS with the token when one is
    /// given, else Basic with the user name and password. While it lives the token is renewed every five
    /// minutes, as DcmClientWrapper does.
    /// </summary>
    public sealed class AbmClientWrapper : IDisposable
    {
        private const int RENEW_TOKEN_INTERVAL = 300000;

        private readonly Timer m_timer;

        public AbmClient AbmClient { get; }

        public AbmClientWrapper(string i_deviceAddr, List<EndPointInfo> i_endPoints, SecurityToken i_token,
            Tuple<string, string> i_userPassword, WlsClientWrapper i_wlsClient)
        {
            var authInfo = i_token != null
                ? new AuthInfo { Type = AuthType.WLS, Token = i_token }
                : new AuthInfo { Type = AuthType.Basic, UserName = i_userPassword?.Item1, Password = i_userPassword?.Item2 };
            AbmClient = new AbmClient(i_endPoints, new WsAccessInfo(), authInfo, i_deviceAddr);
            if (i_token != null && i_wlsClient != null)
            {
                m_timer = new Timer(RENEW_TOKEN_INTERVAL) { AutoReset = true };
                m_timer.Elapsed += (sender, e) =>
                {
                    i_wlsClient.RenewToken(i_token);
                    AbmClient.ChangeToken(i_token);
                };
                m_timer.Enabled = true;
            }
        }

        public void Dispose()
        {
            m_timer?.Dispose();
            AbmClient.Dispose();
        }
    }
}
