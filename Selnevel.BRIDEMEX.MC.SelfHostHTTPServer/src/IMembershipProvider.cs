namespace Selnevel.BRIDEMEX.MC.SelfHostHTTPServer
{
    /// <summary>
    /// The membership the auth handlers ask for a user's roles.
    /// </summary>
    public interface IMembershipProvider
    {
        string[] GetRolesOfUser(string userName);
    }

    /// <summary>
    /// Creates the membership provider of a server configuration.
    /// </summary>
    public interface IMembershipProviderFactory
    {
        IMembershipProvider CreateMembershipProvider();
    }
}
