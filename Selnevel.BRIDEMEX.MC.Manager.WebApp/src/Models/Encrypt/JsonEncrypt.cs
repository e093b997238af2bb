/*
 * Exposes the Commons JsonEncrypt under this namespace, passing the input to the base constructor
 * unchanged.
 */
using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Encrypt
{
    public class JsonEncrypt : Commons.CustomJsonConverter.JsonEncrypt
    {
        public JsonEncrypt(string input) : base(input)
        {
        }
    }
}
