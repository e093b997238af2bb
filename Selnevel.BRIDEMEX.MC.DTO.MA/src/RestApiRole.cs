/*
 * Holds role names as constants; each compound value is a comma-separated list drawn from Admin,
 * Manager, User, API and CCA.
 */
namespace Selnevel.BRIDEMEX.MC.DTO.MA
{
    public static class RestApiRole
    {
        public const string User = "User";
        /// <summary>
        /// The "OrAbove" lists name each higher role explicitly, so adding a rank means editing
        /// every list that should include it.
        /// </summary>
        public const string UserOrAbove = "Admin, Manager, User";
        public const string UserOrAboveAndApi = "Admin, Manager, User, API";
        public const string Manager = "Manager";
        public const string ManagerOrAbove = "Admin, Manager";
        public const string ManagerOrAboveAndApi = "Admin, Manager, API";
        public const string ManagerOrAboveAndCca = "Admin, Manager, CCA";
        public const string ManagerOrAboveAndApiAndCca = "Admin, Manager, API, CCA";
        public const string Admin = "Admin";
        public const string AdminAndApi = "Admin, API";
        public const string AdminAndApiAndCca = "Admin, API, CCA";
        public const string Api = "API";
        public const string ApiAndCca = "API, CCA";
        public const string Cca = "CCA";
    }
}
