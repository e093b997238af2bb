using Selnevel.BRIDEMEX.ColorManager.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using System;
using System.Linq;
using System.Net;
using static Selnevel.BRIDEMEX.ColorManager.Program;

namespace Selnevel.BRIDEMEX.ColorManager.Command
{
    /// <summary>
    /// Deletes profiles by file name, or lets the user pick them one at a time.
    /// </summary>
    class Delete : ColorCommandBase
    {
        static NLog.Logger s_logger = NLog.LogManager.GetCurrentClassLogger();

        public override string Title => string.Format(string.Format(X("delete.title"), Host));
        public bool Interactive { get; }
        public Delete(IPAddress target, string host, string user, string password, bool interactive)
            :base(target, host, user, password)
        {
            this.Interactive = interactive;
        }
        public override bool ExecuteCommand()
        {
            s_logger.Debug("enter: {0}", this.CpcaInfo.Target);
            if (Interactive)
            {
                return DeleteInteractive();
            }
            else
            {
                var i = 0;
                foreach (var arg in Arguments)
                {
                    if (RemoveColorResource(arg))
                    {
                        i++;
                        Output(string.Format(X("delete.deleted"), arg));
                    }
                }
                // Succeeds only if at least one named profile was deleted.
                return i > 0;
            }
        }

        bool RemoveColorResource(string resname)
        {
            s_logger.Debug("enter: {0}", resname);
            // A name must match exactly one profile; none or several are both refused, so an
            // ambiguous name never deletes anything.
            var cnt = CpcaInfo.IccProfiles.Count(p => p.FileName == resname);
            if (cnt == 0)
            {
                OutputError(string.Format(X("delete.resource-not-found"), resname));
                return false;
            }
            else if (cnt >= 2)
            {
                OutputError(string.Format(X("delete.has-many"), resname));
                return false;
            }
            var target = CpcaInfo.IccProfiles.FirstOrDefault(p => p.FileName == resname);
            var area = new ResourceArea(CpcaInfo);
            var ret = area.DeleteResource(target);
            switch (ret)
            {
                case CpcaID.StatusCode.OK:
                    return true;
                case CpcaID.StatusCode.READ_ONLY:
                    OutputError(string.Format(X("delete.read-only"), resname));
                    break;
                default:
                    OutputError(string.Format(X("delete.failed"), resname));
                    break;
            }
            return false;
        }

        bool DeleteInteractive()
        {
            s_logger.Debug("enter");
            var cnt = 0;
            ResourceArea area = new ResourceArea(CpcaInfo);
            // Loops until SelectOne returns null, which ends the session.
            while (true)
            {
                var target = this.SelectOne(CpcaInfo.IccProfiles, p => $"{p.Name}({p.InnerFileName})", X("delete.prompt"));
                if (target == null)
                    break;

                switch ( area.DeleteResource(target))
                {
                    case CpcaID.StatusCode.OK:
                        Output(string.Format(X("delete.deleted"), $"{target.Name}({target.InnerFileName})"));
                        cnt++;
                        break;
                    case CpcaID.StatusCode.READ_ONLY:
                        OutputError(string.Format(X("delete.read-only"), $"{target.Name}({target.InnerFileName})"));
                        break;
                    default:
                        OutputError(string.Format(X("delete.failed"), $"{target.Name}({target.InnerFileName})"));
                        break;
                }
                // The list is reloaded after every attempt, including failed ones, so the next
                // prompt shows the printer's current state.
                this.CpcaInfo.IccProfiles = area.GetIccProfiles();
            }
            return cnt > 0;
        }

        public static string Help = X("delete.help");
    }
}
