using System.Web.Http;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Controllers
{
    /// <summary>
    /// Facts about the Manager's machine that the account pages ask for.
    /// </summary>
    public class CommonsController : ApiController
    {
        /// <summary>
        /// The machine belongs to a directory domain (Windows integrated sign-in is possible).
        /// </summary>
        public static bool IsInDomain()
        {
            try
            {
                return System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain() != null;
            }
            catch
            {
                return false;
            }
        }
    }
}
