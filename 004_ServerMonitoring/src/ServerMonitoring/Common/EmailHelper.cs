/*
 * Builds and sends one HTML email. The sender, the added subject and body text, and the SMTP
 * server all come from SmtpConfig.Current, and the message and the client are disposed after the
 * single send.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;

namespace ServerMonitoring.Common
{
    internal static class EmailHelper
    {
        /// <summary>
        /// Sends an HTML email through the SMTP server of SmtpConfig.Current to one or more
        /// addresses separated by ';' or ','. An empty subject takes the configured one.
        /// </summary>
        internal static void SendEmailMessage(string to, string body, string footerHtml, string subject, List<string> attachments)
        {
            SmtpConfig config = SmtpConfig.Current;
            using (MailMessage message = new MailMessage())
            {
                message.From = new MailAddress(config.EmailSender, config.SenderDisplayName);
                // Doubled separators or a trailing separator give no empty entries, and Trim
                // removes the spaces around each address.
                foreach (string address in to.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    message.To.Add(address.Trim());
                }

                message.Subject = string.IsNullOrEmpty(subject) ? config.CustomSubject : subject;
                // The configured body text always sits between the caller's body and the footer.
                message.Body = body + config.CustomBodyText + footerHtml;
                message.IsBodyHtml = true;
                // A null attachments list means no attachments.
                foreach (string attachment in attachments ?? new List<string>())
                {
                    message.Attachments.Add(new Attachment(attachment));
                }

                using (SmtpClient client = new SmtpClient(config.SmtpHost, config.SmtpPort) { EnableSsl = config.SmtpUseSsl })
                {
                    // Credentials are set only when a user name is configured; otherwise the
                    // client sends without them.
                    if (!string.IsNullOrEmpty(config.SmtpUsername))
                    {
                        client.Credentials = new NetworkCredential(config.SmtpUsername, config.SmtpPassword);
                    }

                    client.Send(message);
                }
            }
        }
    }
}
