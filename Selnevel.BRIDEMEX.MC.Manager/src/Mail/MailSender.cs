/*
 * Sends mail over SMTP using settings read from local configuration. The constructor loads
 * MailSettings for an owner and key and builds an SmtpClient from them; when no settings are found
 * the client stays null and every Send returns false without trying. Send builds the message with
 * CreateMessage, applies SetPriority and returns a boolean, logging send failures; errors while
 * building the message, such as a malformed address or a missing attachment file, are not caught.
 * The async methods run Send on the thread pool, and Dispose releases the client.
 */
using Selnevel.BRIDEMEX.MC.LocalConfig;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Runtime.ConstrainedExecution;
using System.Text;
using System.Threading.Tasks;

namespace Selnevel.BRIDEMEX.MC.Manager.Mail
{
    public class MailSender : IDisposable
    {
        /// <summary>
        /// Header name and values written by SetPriority in addition to MailMessage.Priority.
        /// </summary>
        const string X_MSMail_Priority = "X-MSMail-Priority";
        const string X_MSMail_Priority_High = "High";
        const string X_MSMail_Priority_Low = "Low";

        /// <summary>
        /// Owner and key used by the shorter constructors to choose the settings entry.
        /// </summary>
        public const string DefaultOwner = "base";
        public const string DefaultKey = "$mail$$";

        private readonly SmtpClient m_client;
        private readonly MailSettings m_settings;

        public SmtpClient Client
        {
            get { return m_client; }
        }

        public MailSettings Settings
        {
            get { return m_settings; }
        }

        public MailSender(string owner, string key)
        {
            using (var provider = new LocalConfigProvider())
            {
                m_settings = provider.GetConfigJ<MailSettings>(owner, key);
                // Without settings, m_client stays null and Send returns false.
                if (m_settings != null)
                {
                    m_client = new SmtpClient(m_settings.Server);
                    m_client.EnableSsl = m_settings.UseSSL;
                    // Without a configured port the SmtpClient keeps its own default.
                    if (m_settings.Port.HasValue)
                        m_client.Port = m_settings.Port.Value;
                    // set the security credentail
                    if (m_settings.UseAuth && !string.IsNullOrEmpty(m_settings.UserName) && !string.IsNullOrEmpty(m_settings.Password))
                    {
                        // Credentials are set only when UseAuth is true and both the user name and
                        // password are non-empty; otherwise the client sends without them.
                        m_client.Credentials = new NetworkCredential(m_settings.UserName, m_settings.Password);
                    }
                }
            }

        }

        public MailSender() : this(DefaultOwner, DefaultKey) { }

        public MailSender(string owner) : this(owner, DefaultKey) { }


        /// <summary>
        /// Sends at Normal priority; attachments are optional.
        /// </summary>
        public bool Send(ICollection<string> to, ICollection<string> cc, string subject, string body, ICollection<string> attachmentFiles = null)
        {
            return Send(to, cc, subject, body, attachmentFiles, MailPriority.Normal);
        }

        private static Logger s_logger = LogManager.GetCurrentClassLogger();


        public bool Send(ICollection<string> to, ICollection<string> cc, string subject, string body, ICollection<string> attachmentFiles, MailPriority priority)
        {
            // Both are null together or set together, so this guard covers a missing
            // configuration.
            if (m_client != null && m_settings != null)
            {
                // Disposing the message also disposes its attachments, closing the attachment
                // files after sending.
                using (var msg = CreateMessage(to, cc, subject, body, attachmentFiles))
                {
                    SetPriority(msg, priority);

                    try
                    {
                        m_client.Send(msg);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // Only the subject and error text are logged; the caller sees false.
                        s_logger.Warn("unexpect error when sending mail. mail subject: {0}, error: {1}", subject, ex.Message);
                        return false;
                    }
                }
            }

            return false;
        }

        public async Task<bool> SendAsync(ICollection<string> to, ICollection<string> cc, string subject, string body, ICollection<string> attachmentFiles)
        {
            // Passes Normal priority.
            return await SendAsync(to, cc, subject, body, attachmentFiles, MailPriority.Normal);
        }

        public async Task<bool> SendAsync(ICollection<string> to, ICollection<string> cc, string subject, string body, ICollection<string> attachmentFiles, MailPriority priority)
        {
            // The blocking Send runs on a thread-pool thread; all calls still share the one
            // SmtpClient.
            return await Task.Run(() =>
            {
                return Send(to, cc, subject, body, attachmentFiles, priority);
            });
        }

        /// <summary>
        /// Each non-empty string in to and cc is added as is, and the collection parses it, so one
        /// string may hold several comma-separated addresses. The From address is set only when
        /// configured.
        /// </summary>
        private MailMessage CreateMessage(ICollection<string> to, ICollection<string> cc, string subject, string body, ICollection<string> attachmentFiles)
        {
            var msg = new MailMessage();
            if (!string.IsNullOrEmpty(m_settings.FromAddress))
            {
                msg.From = new MailAddress(m_settings.FromAddress);
            }
            
            // UTF-8 for subject, body and headers keeps non-ASCII text intact.
            msg.SubjectEncoding = new System.Text.UTF8Encoding();
            msg.BodyEncoding = new System.Text.UTF8Encoding();
            msg.HeadersEncoding = new System.Text.UTF8Encoding();

            if (to != null)
            {
                foreach (var item in to.Where(s => !string.IsNullOrEmpty(s)))
                {
                    msg.To.Add(item);
                }
            }
            if (cc != null)
            {
                foreach (var item in cc.Where(s => !string.IsNullOrEmpty(s)))
                {
                    msg.CC.Add(item);
                }
            }

            if (attachmentFiles != null)
            {
                foreach (var file in attachmentFiles)
                {
                    // The attachment opens the file by path, so a missing file throws here,
                    // outside Send's try.
                    msg.Attachments.Add(new Attachment(file));
                }
            }

            msg.Subject = subject;
            msg.Body = body;
            return msg;
        }

        private void SetPriority(MailMessage message, MailPriority priority)
        {
            switch (priority)
            {
                case MailPriority.Low:
                    message.Priority = MailPriority.Low;
                    message.Headers.Add(X_MSMail_Priority, X_MSMail_Priority_Low);
                    break;
                case MailPriority.High:
                    message.Priority = MailPriority.High;
                    message.Headers.Add(X_MSMail_Priority, X_MSMail_Priority_High);
                    break;
                // Normal and any other value leave the message defaults and add no header.
                default:
                    break;
            }
        }

        #region IDisposable Support

        /// <summary>
        /// Makes repeated Dispose calls harmless.
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// With disposing false nothing is released; this class declares no finalizer, so only
        /// Dispose() reaches here with true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    m_client?.Dispose();
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
