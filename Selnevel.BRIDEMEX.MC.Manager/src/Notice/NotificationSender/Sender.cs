/*
 * Abstract notification sender: each With method configures and returns a Sender, so calls can be
 * chained before Send.
 */
using System.Net.Mail;

namespace Selnevel.BRIDEMEX.MC.Manager.Notice.NotificationSender
{
    public abstract class Sender
    {
        public const string NotificationSenderPostfix = "Sender";

        public abstract Sender WithDestination(string json);

        public abstract Sender WithCategory(string category);

        public abstract Sender WithPriority(MailPriority priority);

        public abstract void Send(string subject, string message);
    }
}
