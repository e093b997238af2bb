namespace Selnevel.BRIDEMEX.MC.Tasks {
    using System.Security.Principal;

    /// <summary>
    ///     The ITaskContentsValidator interface.
    /// </summary>    
    public interface ITaskContentsValidator {
        /// <summary>
        ///     The validate.
        /// </summary>
        /// <param name="contents">
        ///     The contents.
        /// </param>
        /// <param name="user">
        ///     The user.
        /// </param>
        void Validate(string contents, IPrincipal user);
    }
}
