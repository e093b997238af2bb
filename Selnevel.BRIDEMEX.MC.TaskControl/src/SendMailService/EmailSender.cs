/*
 * Builds a mail from a JSON destination, a category and a priority, each set through chained
 * calls, then puts it on the shared SendEmailService queue instead of sending it directly.
 * WithDestination must be called before Send, because Send reads the stored destination.
 */
using System.Collections.Generic;
using System.Net.Mail;
using Selnevel.BRIDEMEX.MC.Manager.Mail.Model;
using Selnevel.BRIDEMEX.MC.Manager.Notice.NotificationSender;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.TaskControl.SendMailService
{
    public class EmailSender : Sender
    {
        private EmailDestination m_destination;
        private MailPriority m_priority;
        private string m_category;
        private const string DefaultTag = "Default_Tag";

        public override Sender WithDestination(string json)
        {
            try
            {
                // The JSON literal null gives a null result here, so reading Tag throws and the
                // catch below takes over as well.
                m_destination = JsonConvert.DeserializeObject<EmailDestination>(json);
                if (string.IsNullOrEmpty(m_destination.Tag))
                {
                    m_destination.Tag = DefaultTag;
                }
            }
            catch
            {
                // Any parse failure leaves a destination with no recipients and the default tag,
                // so Send still queues a mail.
                m_destination = new EmailDestination();
            }
            return this;
        }

        public override Sender WithCategory(string category)
        {
            m_category = category;
            return this;
        }

        public override Sender WithPriority(MailPriority priority)
        {
            m_priority = priority;
            return this;
        }

        public override void Send(string subject, string message)
        {
            var mail = new MailNotification
            {
                To = m_destination.Tos,
                Cc = m_destination.Ccs,
                Subject = subject,
                Body = message,
                Priority = m_priority,
                Category = m_category,
                Tag = m_destination.Tag,
                AttachmentFolders = new List<string>()
            };

            // Enqueue stores the mail and may start a worker thread; the actual sending happens
            // later on a worker.
            SendEmailService.Instance.Enqueue(mail);
        }
    }
}
