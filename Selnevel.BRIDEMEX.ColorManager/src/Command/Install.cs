using Selnevel.BRIDEMEX.ColorManager.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using System;
using System.Linq;
using System.Net;
using Selnevel.BRIDEMEX.ColorManager.Color.IccProfile;
using System.IO;
using static Selnevel.BRIDEMEX.ColorManager.Program;

namespace Selnevel.BRIDEMEX.ColorManager.Command
{
    /// <summary>
    /// Installs local profiles on a printer under one use taken from the "usage" option.
    /// </summary>
    class Install : ColorCommandBase
    {
        static NLog.Logger s_logger = NLog.LogManager.GetCurrentClassLogger();

        public override string Title => string.Format(string.Format(X("install.title"), Host));
        public bool Overwrite { get; }
        IccProfileInfo.ProfileUse Use { get; }
        public Install(IPAddress target, string host, string user, string password, bool overwrite, string use)
            : base(target, host, user, password)
        {
            this.Overwrite = overwrite;
            this.Use = IccProfileInfo.Str2ProfileUse(use);
        }

        public override bool ExecuteCommand()
        {
            s_logger.Debug("enter: {0}, {1}", CpcaInfo.Target);
            // The whole install is refused if the printer does not support the requested use.
            if( !CpcaInfo.SupportedUse.Contains(Use))
            {
                OutputError(string.Format(X("install.no-use"), Use));
                return false;
            }

            foreach (var arg in Arguments)
            {
                var icc = new IccProfile();
                if (!icc.Import(arg))
                {
                    ErrorOut($"{string.Format(X("install.iccprofile.error.format"), arg)}");
                    continue;
                }

                // Profiles with an unsupported colour space or device class are skipped before any
                // contact with the printer.
                if (icc.D_ColorSpace == DeviceColorSpace.DEICC_N)
                {
                    ErrorOut($"{string.Format(X("install.iccprofile.error.colorspace"), arg)}");
                    continue;
                }
                if (icc.D_Class == DeviceClass.DEICC_CLASS_NT)
                {
                    ErrorOut($"{string.Format(X("install.iccprofile.error.class"), icc.Class)}");
                    continue;
                }

                try
                {
                    InstallResourceToPrinter(icc);
                }
                catch (Exception ex)
                {
                    s_logger.Error(ex);
                    this.OutputError(string.Format(X("install.exception-thrown"), ex.Message, arg));
                }
                // Reloaded after each file so duplicate checks for later files see earlier
                // installs.
                CpcaInfo.IccProfiles = new ResourceArea(CpcaInfo).GetIccProfiles();
            }
            return true;
        }

        void InstallResourceToPrinter(IccProfile iccProfile)
        {
            s_logger.Debug("enter: {0}", iccProfile.Name);
            // Duplicates are matched on the inner file name, not the profile name.
            var dup = CpcaInfo.IccProfiles.FirstOrDefault(p => p.InnerFileName == iccProfile.D_InnerFileName);
            if(dup != null && !Overwrite)
            {
                this.OutputError(string.Format(X("install.exists"), dup.Name, dup.InnerFileName));
                return;
            }

            var area = new ResourceArea(CpcaInfo);

            if (dup != null &&  Overwrite)
            {
                // Overwrite only replaces a profile of the same use; a different use is left
                // untouched.
                if (dup.Use != Use)
                {
                    OutputError(string.Format(X("delete.exists.use"), dup.Use));
                    return;
                }
                // 既に存在する同名プロファイルを削除
                var ret = area.DeleteResource(dup);
                // The old profile must be removed before installing; if deletion fails the new one
                // is not installed.
                if ( ret != CpcaID.StatusCode.OK)
                {
                    if (ret == CpcaID.StatusCode.READ_ONLY)
                    {
                        this.OutputError(string.Format(X("delete.read-only"), dup.InnerFileName));
                        return;
                    }
                    this.OutputError(string.Format(X("delete.failed"), dup.InnerFileName));
                    return;
                }
            }

            // プロファイルをインストール
            var installRet = area.InstallResource(iccProfile, File.ReadAllBytes(iccProfile.FullPath), Use);
            // A null result means the printer did not accept the profile.
            if(installRet != null)
            {
                this.Output(string.Format(X("install.installed"), installRet.Name, installRet.InnerFileName));
                return;
            }
            this.OutputError(string.Format(X("install.failed"), iccProfile.FullPath, iccProfile.Name));
        }

        public static string Help = X("install.help");
    }
}
