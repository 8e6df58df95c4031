/*
 * Sends mail through SmtpClient from a fixed sender to one recipient string, either blocking or
 * asynchronously. Both modes report the outcome through this class's SendCompleted event: blocking
 * sends raise it themselves and also return null or the error message, while async completions
 * from Client are forwarded by OnSendCompleted. The static SMTP defaults are read only when the
 * two-argument constructor runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.ComponentModel;

namespace SmartFrame.Basic
{
    public class MailSMTP : IMailHelper
    {
        /// <summary>
        /// Public and mutable; a change affects only instances created afterwards.
        /// </summary>
        public static string SMTP_SERVER = "127.0.0.1";
        public static int SMTP_PORT = 25;
        public static string EMAILADRESS_FROM_TMPL = "mail@example.com";

        public string from { get; private set; }
        public string to { get; private set; }

        public SmtpClient Client { get; set; }

        public event SendCompletedEventHandler SendCompleted;


        public MailSMTP(string from, string to) : this(from, to, SMTP_SERVER, SMTP_PORT)
        {
            
        }

        public MailSMTP(string from, string to, string smtp, int port)
        {
            // Client uses the current Windows user's default credentials, and its completion event
            // is hooked once here for the object's lifetime.
            Client = new SmtpClient(smtp, port);
            Client.UseDefaultCredentials = true;
            Client.SendCompleted += OnSendCompleted;

            this.from = from;
            this.to = to;
        }

        public bool AddRecipientTo(string email)
        {
            // Sets the recipient only when none is set yet; an existing recipient is kept and
            // false is returned.
            if (!string.IsNullOrEmpty(this.to))
                return false;

            this.to = email;
            return true;
        }

        public bool bSetRecipientTo(string strRecipient)
        {
            // Unlike AddRecipientTo, this replaces any existing recipient; only null or empty
            // input is refused.
            if (string.IsNullOrEmpty(strRecipient))
                return false;

            to = strRecipient;
            return true;
        }

        public string Send(string subject, string body, List<Attachment> attachements)
        {
            // Blocking send: returns null on success or the exception's message, and raises
            // SendCompleted either way with a null user state. Disposing the message also disposes
            // the caller's Attachment objects, so they cannot be reused afterwards.
            MailMessage mailMessage = null;
            try
            {
                mailMessage = new MailMessage(from, to);
                mailMessage.Subject = subject;
                mailMessage.Body = body;

                if (attachements != null)
                {
                    foreach (Attachment attach in attachements)
                        mailMessage.Attachments.Add(attach);
                }

                Client.Send(mailMessage);
                if (SendCompleted != null)
                    SendCompleted.Invoke(this, new AsyncCompletedEventArgs(null, false, null));
                return null;
            }
            catch (Exception ex)
            {
                if (SendCompleted != null)
                    SendCompleted.Invoke(this, new AsyncCompletedEventArgs(ex, false, null));

                return ex.Message;
            }
            finally
            {
                if (mailMessage != null)
                    mailMessage.Dispose();
            }

        }

        public string Send(string subject, string body, List<string> attachements)
        {
            MailMessage mailMessage = null;
            try
            {
                mailMessage = new MailMessage(from, to);
                mailMessage.Subject = subject;
                mailMessage.Body = body;

                if (attachements != null)
                {
                    // One Attachment is created per file path; a missing file throws while the
                    // message is built and is reported like a failed send.
                    foreach (var strFile in attachements)
                        mailMessage.Attachments.Add(new Attachment(strFile));
                }

                Client.Send(mailMessage);
                if (SendCompleted != null)
                    SendCompleted.Invoke(this, new AsyncCompletedEventArgs(null, false, null));
                return null;
            }
            catch (Exception ex)
            {
                if (SendCompleted != null)
                    SendCompleted.Invoke(this, new AsyncCompletedEventArgs(ex, false, null));

                return ex.Message;
            }
            finally
            {
                if (mailMessage != null)
                    mailMessage.Dispose();
            }

        }

        private void OnSendCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Re-raises Client's async completion to this class's subscribers, with the SmtpClient
            // as sender and the caller's userToken in e.UserState.
            if (SendCompleted != null)
                SendCompleted.Invoke(sender, e);
        }

        /// <param name="userToken">the distinguisher to be used in 'SendCompleted' event</param>
        public void SendAsync(string subject, string body, List<Attachment> attachements, object userToken)
        {
            // The message must live until the async send completes. So it is disposed here only
            // when starting the send fails, and that failure is reported through SendCompleted.
            MailMessage mailMessage = null;
            try
            {
                mailMessage = new MailMessage(from, to);
                mailMessage.Subject = subject;
                mailMessage.Body = body;

                if (attachements != null)
                {
                    foreach (Attachment attach in attachements)
                        mailMessage.Attachments.Add(attach);
                }

                Client.SendAsync(mailMessage, userToken);
            }
            catch (Exception ex)
            {
                if (mailMessage != null)
                    mailMessage.Dispose();
                if (SendCompleted != null)
                    SendCompleted.Invoke(this, new AsyncCompletedEventArgs(ex, false, userToken));
            }

        }

        /// <param name="userToken">the distinguisher to be used in 'SendCompleted' event</param>
        public void SendAsync(string subject, string body, List<string> attachements, object userToken)
        {
            MailMessage mailMessage = null;
            SendCompletedEventHandler release = null;
            try
            {
                mailMessage = new MailMessage(from, to);
                mailMessage.Subject = subject;
                mailMessage.Body = body;

                if (attachements != null)
                {
                    foreach (var strFile in attachements)
                        mailMessage.Attachments.Add(new Attachment(strFile));
                }

                // Added after OnSendCompleted, so subscribers see the completion before the
                // message and its file attachments are disposed. It is attached before SendAsync
                // starts, so no completion is missed, and it removes itself so it runs for this
                // send only.
                release = (s, e) => { Client.SendCompleted -= release; mailMessage.Dispose(); };
                Client.SendCompleted += release;
                Client.SendAsync(mailMessage, userToken);
            }
            catch (Exception ex)
            {
                // If starting the send fails, no completion event will come, so the handler is
                // removed and the message disposed here.
                if (release != null)
                    Client.SendCompleted -= release;
                if (mailMessage != null)
                    mailMessage.Dispose();
                if (SendCompleted != null)
                    SendCompleted.Invoke(this, new AsyncCompletedEventArgs(ex, false, userToken));
            }

        }

        public void SendAsyncCancel()
        {
            // Cancels the pending async send; SmtpClient then raises its completion with Cancelled
            // set, which reaches SendCompleted and, for the file-path overload, releases the
            // message.
            Client.SendAsyncCancel();
        }


    }
}
