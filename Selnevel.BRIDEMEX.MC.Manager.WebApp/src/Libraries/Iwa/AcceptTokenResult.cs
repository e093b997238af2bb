/*
 * Carries the outcome of one Negotiate handshake step: the SSPI status, the server context and the
 * token to send back. IntegratedWindowsAuthenticate maps a finished handshake to an account by the
 * context's user name.
 */
using Selnevel.BRIDEMEX.MC.Account;
using Selnevel.BRIDEMEX.MC.Account.Model;
using NSspi;
using NSspi.Contexts;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries.Iwa
{
    internal class AcceptTokenResult
    {
        public byte[] NextToken { get; set; }
        public SecurityStatus Status { get; set; }
        public ServerContext Context { get; set; }

        public AcceptTokenResult()
        { }

        public AcceptTokenResult(SecurityStatus status)
        {
            Status = status;
        }

        public User IntegratedWindowsAuthenticate()
        {
            // Only a completed handshake that has a context is looked up. An exception from the
            // account lookup is swallowed and, like every other case, yields null.
            if (Status == SecurityStatus.OK && Context != null)
            {
                using (var accountProvider = new AccountProvider())
                {
                    try
                    {
                        return accountProvider.IntegratedWindowsAuth(Context.ContextUserName);
                    }
                    catch { }
                }
            }
            return null;
        }
    }
}
