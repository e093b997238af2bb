/*
 * Hands each subtask instance back unchanged: Hook returns the same object it receives, so this
 * hooker adds no change to the subtask.
 */
namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Manager.DistributeCertificates
{
    /// <summary>
    /// AddCertKeysSubtaskHooker class
    /// </summary>
    public class AddCertKeysSubtaskHooker : global::Selnevel.BRIDEMEX.MC.TaskControl.SubtaskHooker
    {
        /// <inheritdoc/>
        public override global::Selnevel.BRIDEMEX.MC.DTO.MA.SubtaskInstanceDTO Hook(
            global::Selnevel.BRIDEMEX.MC.DTO.MA.SubtaskInstanceDTO i_in)
        {
            return i_in;
        }
    }
}
