namespace Selnevel.BRIDEMEX.MC.Dashboard.ManageRequestPanel
{
    /// <summary>
    /// An enum that indicates what kind of log a user can request for.
    /// </summary>
    public enum RequestType
    {
        /// <summary>User authority, records all the commands that needs processing by users before continuing.</summary>
        UserAuthority = 0,

        /// <summary>Status code, records all the jobs that doesn't successfully process.</summary>
        StatusCode = 1,
    }
}
