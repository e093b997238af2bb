/*
 * SMTP settings read from JSON by MailSender's constructor; each property maps to the camel-case
 * key in its attribute, with the password under "_password". A null Port leaves the client's
 * default port.
 */
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.Mail
{
    public class MailSettings
    {
        [JsonProperty(PropertyName = "fromAddress")]
        public string FromAddress { get; set; }

        [JsonProperty(PropertyName = "server")]
        public string Server { get; set; }

        [JsonProperty(PropertyName = "useSSL")]
        public bool UseSSL { get; set; }

        [JsonProperty(PropertyName = "port")]
        public int? Port { get; set; }

        [JsonProperty(PropertyName = "useAuth")]
        public bool UseAuth { get; set; }

        [JsonProperty(PropertyName = "userName")]
        public string UserName { get; set; }

        [JsonProperty(PropertyName = "_password")]
        public string Password { get; set; }
    }
}
