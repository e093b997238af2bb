// Stand-in for the constructor of System.IdentityModel.Tokens.SamlSecurityToken, which Mono's
// System.IdentityModel does not implement (every constructor and Id/ValidFrom/ValidTo/SecurityKeys
// throw NotImplementedException there). On .NET Framework the real constructor is used.
using System;
using System.Collections.ObjectModel;
using System.IdentityModel.Tokens;
using System.Reflection;
using System.Runtime.Serialization;

namespace Stubs.IdentityModel
{
    public static class SamlTokenFactory
    {
        public static SamlSecurityToken Create(SamlAssertion i_assertion)
        {
            try
            {
                return new SamlSecurityToken(i_assertion);
            }
            catch (NotImplementedException)
            {
                // Mono: build the token without running the unimplemented constructors and set the
                // assertion field that SamlSecurityToken.Assertion reads.
                var token = (MonoSamlSecurityToken)FormatterServices.GetUninitializedObject(typeof(MonoSamlSecurityToken));
                typeof(SamlSecurityToken).GetField("assertion", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(token, i_assertion);
                return token;
            }
        }

        private class MonoSamlSecurityToken : SamlSecurityToken
        {
            private MonoSamlSecurityToken() { }

            public override string Id => Assertion.AssertionId;

            public override DateTime ValidFrom => Assertion.Conditions != null ? Assertion.Conditions.NotBefore : Assertion.IssueInstant;

            public override DateTime ValidTo => Assertion.Conditions != null ? Assertion.Conditions.NotOnOrAfter : DateTime.MaxValue;

            public override ReadOnlyCollection<SecurityKey> SecurityKeys => new ReadOnlyCollection<SecurityKey>(new SecurityKey[0]);
        }
    }
}
