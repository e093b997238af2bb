using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.Commons
{
    /// <summary>
    /// Dcm Job Status And Result
    /// </summary>
    public class DcmJobStatusAndResult
    {
        /// <summary>
        /// need reboot
        /// </summary>
        public const ushort NeedReboot = 3;
        /// <summary>
        /// need dynamic update
        /// </summary>
        public const ushort NeedDynamicUpdate = 2;

        /// <summary>
        /// Job Status
        /// </summary>
        public DcmJobStatus DcmJobStatus { get; set; }

        /// <summary>
        /// Command Results
        /// </summary>
        public List<DcmDataDistributeTaskLog> Result { get; set; }

        /// <summary>
        /// Reboot Requit
        /// </summary>
        public ushort SettingsReflectionStatus { get; set; }
    }
}
