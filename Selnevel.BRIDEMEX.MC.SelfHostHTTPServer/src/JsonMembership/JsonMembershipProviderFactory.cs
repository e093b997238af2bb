namespace Selnevel.BRIDEMEX.MC.SelfHostHTTPServer.JsonMembership
{
    /// <summary>
    /// The membership provider factory.
    /// </summary>
    public class JsonMembershipProviderFactory : IMembershipProviderFactory
    {
        /// <summary>
        /// This method create a instance of JsonMembershipProvider.
        /// </summary>
        /// <returns>A instance of JsonMembershipProvider.</returns>
        public IMembershipProvider CreateMembershipProvider()
        {
            // Each call returns a new instance, but every instance shares the static data loaded
            // once.
            return new JsonMembershipProvider();
        }
    }
}
