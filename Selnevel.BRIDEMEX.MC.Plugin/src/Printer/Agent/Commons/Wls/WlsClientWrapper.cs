using System.IdentityModel.Tokens;
using System.Net;
using Selnevel.PelneNex.Protocol.Wls.WlsAccess.Access;

namespace Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Wls
{
    /// <summary>
    /// WLS client (WlsAccess's WLSClient) of a device address and port.
    /// </summary>
    public class WlsClientWrapper
    {
        private readonly WLSClient m_client;

        public WlsClientWrapper(IPAddress i_address, int i_port)
        {
            m_client = new WLSClient(i_address.ToString(), i_port.ToString());
        }

        /// <summary>
        /// The policy of the given end point; the empty end point is the device's login policy.
        /// </summary>
        public WLSPolicyInfo GetPolicy(string i_endPoint = "")
        {
            return m_client.GetPolicy(i_endPoint);
        }

        public SecurityToken Authenticate(WLSCredential i_credential)
        {
            return m_client.Authenticate(i_credential);
        }

        public void RenewToken(SecurityToken i_token)
        {
            m_client.RenewToken(i_token);
        }

        public void CancelToken(SecurityToken i_token)
        {
            m_client.CancelToken(i_token);
        }
    }
}
