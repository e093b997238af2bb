/*
 * Declares how a mail notification is built from a task instance.
 */
using Selnevel.BRIDEMEX.MC.Manager.Mail.Model;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;

namespace Selnevel.BRIDEMEX.MC.TaskControl
{
    public interface ITaskNotifier
    {
        #region 22.x
        MailNotification CreateMailNotifiaction(TaskInstance taskInstance);
        #endregion
    }
}
