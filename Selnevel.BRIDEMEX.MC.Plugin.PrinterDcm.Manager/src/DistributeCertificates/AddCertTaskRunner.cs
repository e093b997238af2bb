/*
 * Holds the add-certificates hooker and runner. The hooker returns each subtask instance
 * unchanged. The runner, whose owner class is "AddCertificates", reuses the shared
 * certificate-distribution flow and changes two steps: validation that needs at least one
 * certificate to add, and target devices that go through FilterTargetDevices.
 */
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DistributeCertificates;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Tasks.ScheduleTaskRunner;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DistributeCertificates
{
    public class AddCertificatesSubtaskHooker : SubtaskHooker
    {
        public override global::Selnevel.BRIDEMEX.MC.DTO.MA.SubtaskInstanceDTO Hook(global::Selnevel.BRIDEMEX.MC.DTO.MA.SubtaskInstanceDTO i_in)
        {
            return i_in;
        }
    }

    public class AddCertificatesTaskRunner : DistributeCertificatesTaskRunner
    {
        protected override string GetOwnerKlass()
        {
            return "AddCertificates";
        }

        /// <inheritdoc />
        public override void ValidateTaskContents()
        {
            base.ValidateTaskContents();

            DistributeCertificatesTaskDto taskContents = JsonConvert.DeserializeObject<DistributeCertificatesTaskDto>(ScheduledTask.Contents);
            // Contents are first filled by FillWithCerts, and validation fails when the filled add
            // list has no ids.
            if (!FillWithCerts(taskContents).AddIds.Any())
            {
                throw new ScheduleTaskValidateException("no certs to add.");
            }
        }

        /// <inheritdoc />
        public override System.Collections.Generic.ICollection<global::Selnevel.BRIDEMEX.MC.Node.Model.DeviceBase> GetTargetDevices()
        {
            // Targets are the base class's devices, narrowed by FilterTargetDevices.
            return FilterTargetDevices(base.GetTargetDevices());
        }
    }
}
