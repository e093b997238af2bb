/*
 * Carries an authentication type together with a security token and a user name and password.
 */
namespace Selnevel.BRIDEMEX.Protocol.Config.Common.Data
{
    using System.IdentityModel.Tokens;

    public class AuthInfo
    {
        public AuthType Type { get; set; }

        public SecurityToken Token { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
