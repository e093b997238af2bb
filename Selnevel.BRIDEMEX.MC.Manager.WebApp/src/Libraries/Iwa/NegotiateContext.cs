/*
 * Pairs an in-progress server context with its expiry, which is set one minute after creation and
 * never extended by later handshake steps.
 */
using System;
using NSspi.Contexts;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries.Iwa
{
    internal class NegotiateContext
    {
        public static readonly TimeSpan Expire = TimeSpan.FromMinutes(1);

        public ServerContext Context { get; set; }

        public DateTime Expires { get; set; } = DateTime.UtcNow + Expire;
    }
}
