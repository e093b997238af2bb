/*
 * Holds one SSPI Negotiate server context per session id so that a multi-leg handshake can
 * continue across requests. AcceptToken first drops expired contexts, then finds or creates the
 * session's context under the lock. It feeds the client token to that context outside the lock,
 * and forgets the context once the status is anything but ContinueNeeded. Callers get an
 * AcceptTokenResult whose NextToken goes back to the client. If creating the context or the token
 * step throws, the result is Unsupported with no context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NSspi;
using NSspi.Contexts;
using NSspi.Credentials;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries.Iwa
{
    internal static class Negotiator
    {
        private static IDictionary<string, NegotiateContext> s_contexts
            = new Dictionary<string, NegotiateContext>();
        private static object s_locker = new object();

        public static AcceptTokenResult AcceptToken(string sessionId, byte[] clientToken)
        {
            RemoveExpires();

            NegotiateContext negotiateContext;
            lock (s_locker)
            {
                if (!s_contexts.TryGetValue(sessionId, out negotiateContext))
                {
                    try
                    {
                        negotiateContext = new NegotiateContext()
                        {
                            Context = new ServerContext(
                                new ServerCurrentCredential(PackageNames.Negotiate),
                                ContextAttrib.AcceptIntegrity |
                                ContextAttrib.ReplayDetect | ContextAttrib.SequenceDetect |
                                ContextAttrib.MutualAuth | ContextAttrib.Delegate |
                                ContextAttrib.Confidentiality,
                                false)
                        };
                        s_contexts.Add(sessionId, negotiateContext);
                    }
                    catch
                    {
                        // A failure to acquire credentials or build the context is reported as
                        // Unsupported, and nothing is stored for the session.
                        return new AcceptTokenResult(SecurityStatus.Unsupported);
                    }
                }
            }

            try
            {
                var r = negotiateContext.Context.AcceptToken(clientToken, out byte[] t);

                // OK and every error status end the handshake, so the entry is removed. The
                // returned result still holds the context for IntegratedWindowsAuthenticate.
                if (r != SecurityStatus.ContinueNeeded)
                {
                    lock (s_locker)
                    {
                        s_contexts.Remove(sessionId);
                    }
                }

                return new AcceptTokenResult()
                {
                    Status = r,
                    Context = negotiateContext.Context,
                    NextToken = t
                };
            }
            catch { }

            // An exception from AcceptToken leaves the session's entry stored until it expires.
            return new AcceptTokenResult(SecurityStatus.Unsupported);
        }

        private static void RemoveExpires()
        {
            lock (s_locker)
            {
                // The keys are copied with ToList because removing entries while enumerating the
                // live key collection would throw.
                foreach (var sessionId in s_contexts.Keys.ToList())
                {
                    if (s_contexts[sessionId].Expires < DateTime.UtcNow)
                    {
                        s_contexts.Remove(sessionId);
                    }
                }
            }
        }
    }
}
