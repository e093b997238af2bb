/*
 * Supplies the stop-application specifics to DamTaskRunnerBase: the subtask payload taken from the
 * task contents and a fixed owner tag.
 */
using NLog;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.Commons;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDamPlugin.Manager.ApplicationStop
{
    public class DamApplicationStopTaskRunner : DamTaskRunnerBase<ApplicationStartStopTaskContents>
    {
        private const string OWNERCLASS = "DamApplicationStop";

        protected override string GetSubtaskContent(ScheduledTask task)
        {
            // Only ApplicationSettings is re-serialized as the subtask content; other fields of
            // the task contents are not passed on.
            var contents = JsonConvert.DeserializeObject<ApplicationStartStopTaskContents>(task.Contents);
            return JsonConvert.SerializeObject(contents.ApplicationSettings);
        }

        protected override string GetOwnerKlass()
        {
            return OWNERCLASS;
        }
    }
}
