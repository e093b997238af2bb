using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Account
{
    /// <summary>
    /// The sign-in form posted to api/v1/accounts/validate.
    /// </summary>
    public class SignInDTO
    {
        [JsonProperty(PropertyName = "username")]
        public string Username { get; set; }

        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }

        [JsonProperty(PropertyName = "rememberMe")]
        public bool RememberMe { get; set; }

        [JsonProperty(PropertyName = "returnUrl")]
        public string returnUrl { get; set; }
    }

    /// <summary>
    /// The password change posted to api/v1/accounts/passwd.
    /// </summary>
    public class ChangePasswordDTO
    {
        [JsonProperty(PropertyName = "currentPassword")]
        public string CurrentPassword { get; set; }

        [JsonProperty(PropertyName = "newPassword")]
        public string NewPassword { get; set; }
    }

    /// <summary>
    /// The new password and the reset ticket posted to api/v1/accounts/resetpassword/{id}.
    /// </summary>
    public class ForgotPasswordDTO
    {
        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }

        [JsonProperty(PropertyName = "ticket")]
        public string Ticket { get; set; }
    }
}
