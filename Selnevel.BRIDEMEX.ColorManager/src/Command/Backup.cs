using Selnevel.BRIDEMEX.ColorManager.Cpca;
using System;
using System.IO;
using System.Linq;
using System.Net;
using static Selnevel.BRIDEMEX.ColorManager.Program;

namespace Selnevel.BRIDEMEX.ColorManager.Command
{
    /// <summary>
    /// Saves every profile on the printer as a file in the destination folder.
    /// </summary>
    class Backup : ColorCommandBase
    {
        static NLog.Logger s_logger = NLog.LogManager.GetCurrentClassLogger();

        public override string Title => string.Format(string.Format(X("backup.title"), Host));
        string Destination { get; set; }
        public Backup(IPAddress target, string host, string user, string password,string dst) 
            : base(target, host, user, password)
        {
            this.Destination = dst;
        }
        public override bool ExecuteCommand()
        {
			s_logger.Debug("enter: {0}", this.CpcaInfo.Target);
            if (!Directory.Exists(Destination))
            {
                try { Directory.CreateDirectory(Destination); }
                catch
                {
                    ErrorOut($"{string.Format(X("backup.error.create-directory"), Destination)}"); return false;
                }
            }

            var area = new ResourceArea(CpcaInfo);
            // root ends with a separator so the prefix test below cannot match a sibling folder
            // such as "dir2" for "dir".
            var root = Path.GetFullPath(Destination);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            foreach (var profile in CpcaInfo.IccProfiles)
            {
                var data = area.AcquireResource(profile.Handle);
                if (!data.Any())
                {
                    ErrorOut($"{string.Format(X("backup.error.acquire"), profile.Name)}");
                    // An empty download stops the whole backup, yet the command still returns
                    // true.
                    break;
                }

                var path = Path.Combine(Destination, profile.InnerFileName);
                var fullPath = Path.GetFullPath(path);
                // InnerFileName comes from the printer; a name resolving outside the destination
                // folder is skipped rather than written.
                if (!fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                {
                    ErrorOut($"{string.Format(X("backup.error.acquire"), profile.Name)}");
                    continue;
                }
                File.WriteAllBytes(fullPath, data);
                Out($"{string.Format(X("backup.success.acquire"), profile.Name, path)}");
            }
            return true;
        }

        public static string Help = X("backup.help");
    }
}
