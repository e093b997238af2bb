/*
 * Signs and checks HTTP requests with an HMAC-SHA256 over the method and three fixed headers. The
 * signature travels as the Base64 parameter of an Authorization header with the SharedKeyHmac
 * scheme. Validate recomputes the HMAC from a known key, while Authenticate passes the text and
 * decoded signature to a check supplied by the caller.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Selnevel.BRIDEMEX.MC.Commons.CryptUtils
{
    public static class AgentAuth
    {
        public const string AuthScheme = "SharedKeyHmac";

        private static string[] HeaderNames = { "X-Selnevel-CCAID", "X-Selnevel-Date", "X-Selnevel-Src-IPAddress" };

        public static string MakeStringToSign(HttpMethod i_method, HttpRequestHeaders i_headers)
        {
            var message = new StringBuilder();
            // The text is the method name followed by one "name:value" line per header, in
            // HeaderNames order. A POST with none of the headers gives "POST\n" plus three lines
            // with empty values.
            message.Append(i_method.ToString()).Append('\n');
            foreach (string name in HeaderNames)
            {
                message.Append(name).Append(":").Append(GetHeaderValue(i_headers, name)).Append('\n');
            }
            return message.ToString();
        }

        private static string GetHeaderValue(HttpRequestHeaders i_headers, string i_name)
        {
            // Only the first value of a repeated header is signed, and a missing header counts as
            // empty, so signer and verifier must see the same header values.
            return i_headers.Contains(i_name) ? i_headers.GetValues(i_name).ElementAt(0) : "";
        }

        public static bool Authenticate(HttpMethod i_method, HttpRequestHeaders i_headers, Func<string, byte[], bool> i_validator)
        {
            if (i_headers.Authorization != null && i_headers.Authorization.Scheme == AuthScheme)
            {
                // A parameter that is not valid Base64 makes FromBase64String throw
                // FormatException instead of returning false.
                var signature = Convert.FromBase64String(i_headers.Authorization.Parameter);
                var stringToSign = AgentAuth.MakeStringToSign(i_method, i_headers);
                return i_validator(stringToSign, signature);
            }
            return false;
        }

        public static bool Validate(byte[] i_key, HttpMethod i_method, HttpRequestHeaders i_headers)
        {
            return i_headers.Authorization != null
                && i_headers.Authorization.Scheme == AuthScheme
                && BytesEqual(Convert.FromBase64String(i_headers.Authorization.Parameter), CryptHelper.ComputeHmacSha256(i_key, MakeStringToSign(i_method, i_headers)));
        }

        private static bool BytesEqual(byte[] i_a, byte[] i_b)
        {
            // Different lengths fail at once. For equal lengths, every byte is compared and the
            // differences are OR-ed together, so the loop takes the same steps wherever the first
            // mismatch lies.
            if (i_a.Length != i_b.Length)
            {
                return false;
            }
            int diff = 0;
            for (int i = 0; i < i_a.Length; i++)
            {
                diff |= i_a[i] ^ i_b[i];
            }
            return diff == 0;
        }

        public static string MakeAuthHeaderValue(byte[] i_key, HttpMethod i_method, HttpRequestHeaders i_headers)
        {
            return AuthScheme + " " + Convert.ToBase64String(CryptHelper.ComputeHmacSha256(i_key, MakeStringToSign(i_method, i_headers)));
        }
    }
}
