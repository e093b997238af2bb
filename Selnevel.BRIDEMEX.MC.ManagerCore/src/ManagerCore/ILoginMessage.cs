/*
 * Contract returning login messages for a user in a given language.
 */
using NLog;

namespace Selnevel.BRIDEMEX.MC.ManagerCore
{
    public interface ILoginMessage
    {
        string[] GetMessage(string lang, string username);
    }


}
