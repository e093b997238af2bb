using Selnevel.BRIDEMEX.ColorManager.Cpca;
using System.Net;
using static Selnevel.BRIDEMEX.ColorManager.Program;

namespace Selnevel.BRIDEMEX.ColorManager.Command
{
    /// <summary>
    /// Base for every printer command: CheckAbility must succeed before ExecuteCommand, since it is
    /// what fills CpcaInfo.
    /// </summary>
    abstract class ColorCommandBase : ResourceManagement.Commons.Command.CommandBase
    {
        protected static string X(string key) => Program.X(key);
        private ColorAbilityCheck Checker;
        protected ColorDeviceCpcaInfo CpcaInfo { get; set; }
        public ColorCommandBase(IPAddress target, string host, string user, string password)
            :base(host)
        {
            this.Checker = new ColorAbilityCheck(target, user, password);
        }

        /// <summary>
        /// Order matters: credentials first, then file box attributes and operations; supported
        /// uses and the profile list are read only once the printer is known to allow it.
        /// </summary>
        public override bool CheckAbility()
        {
            if (!Checker.CheckUserPassword())
            {
                WriteError(X("cmdbase.auth-error"));
                return false;
            }
            if (!Checker.HasFileBoxAttributes() || !Checker.HasNecessaryOperations())
            {
                WriteError(X("cmdbase.no-ability"));
                return false;
            }
            Checker.CpcaInfo.SupportedUse = Checker.GetSupportedUse();

            ResourceArea area = new ResourceArea(Checker.CpcaInfo);
            Checker.CpcaInfo.IccProfiles = area.GetIccProfiles();
            // Published only on success, so CpcaInfo stays null after a failed check.
            CpcaInfo = Checker.CpcaInfo;
            return true;
        }
        void WriteError(string error) { PrintErrorMessage(error); }
        public static string Help = X("cmdbase.help");
    }
}
