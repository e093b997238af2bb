namespace Selnevel.BRIDEMEX.Protocol.Config.Common.Data
{
    /// <summary>
    /// Authentication type
    /// </summary>
    public enum AuthType
    {
        /// <summary>
        /// No authentication
        /// </summary>
        NoAuth = 0,

        /// <summary>
        /// WLS authentication type
        /// </summary>
        WLS = 1,

        /// <summary>
        /// Basic authentication type
        /// </summary>
        Basic = 2,
    }
}
