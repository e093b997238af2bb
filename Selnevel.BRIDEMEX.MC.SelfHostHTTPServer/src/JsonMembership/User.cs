namespace Selnevel.BRIDEMEX.MC.SelfHostHTTPServer.JsonMembership
{
    public partial class User
    {
        /// <summary>
        /// Change the password when the old one validates.
        /// </summary>
        /// <param name="oldPassword">The current password.</param>
        /// <param name="newPassword">The new password.</param>
        /// <returns>True when changed, false when the old password is wrong.</returns>
        public bool ChangePassword(string oldPassword, string newPassword)
        {
            if (!Validate(oldPassword))
            {
                return false;
            }
            SetPassword(newPassword);
            return true;
        }
    }
}
