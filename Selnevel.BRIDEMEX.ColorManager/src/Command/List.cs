using Selnevel.BRIDEMEX.ColorManager.Cpca;
using System.Net;
using static Selnevel.BRIDEMEX.ColorManager.Program;

namespace Selnevel.BRIDEMEX.ColorManager.Command
{
    /// <summary>
    /// Prints every profile read from the printer during the ability check.
    /// </summary>
    class List : ColorCommandBase
    {
        public override string Title =>  string.Format(string.Format(X("list.title"), Host));
        public List(IPAddress target, string host, string user, string password)
            : base(target, host, user, password)
        {
        }
        public override bool ExecuteCommand()
        {
            foreach (var profileInfo in CpcaInfo.IccProfiles)
            {
                Output(profileInfo.ToString() + "\n");
            }
            return true;
        }
        public static string Help = X("list.help");
    }

}
