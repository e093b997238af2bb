namespace Selnevel.BRIDEMEX.MC.CdsService.Model
{
    /// <summary>
    /// Unknown is 0 and is described as all divisions, so a default value means no specific family.
    /// </summary>
    public enum FamilyKind : int
    {
        /// <summary>
        /// All division
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Official
        /// </summary>
        Official = 1,

        /// <summary>
        /// Individual
        /// </summary>
        Individual = 2,

        /// <summary>
        /// Custom
        /// </summary>
        Custom = 3,

        /// <summary>
        /// CC authentication
        /// </summary>
        CcAuthentication = 4,

        /// <summary>
        /// Other
        /// </summary>
        Other = 5,

    }
}
