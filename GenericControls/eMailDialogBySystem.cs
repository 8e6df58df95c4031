/*
 * Builds a MailMessage from the public properties and saves it as an .eml file in the temp folder
 * through MailUtility.Save. It then opens that file with Process.Start so the system's mail
 * program can show it. Show returns true when every step succeeds and false if any step throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Web;
using System.Diagnostics;

namespace SmartFrame.WPF.Controls
{
    public class eMailDialogBySystem
    {
        public string Subject { get; set; }

        public string FromName { get; set; }

        public string To { get; set; }

        public string ToName { get; set; }

        public string Message { get; set; }

        public string MessageHtml { get; set; }

        public string InfoText { get; set; }

        public string From { get; set; } = "no@reply";

        public List<string> Attachments { get; set; }

        public bool Show()
        {
            try
            {
                var msg = new MailMessage();

                msg.From = new MailAddress(this.From, FromName);
                msg.To.Add(new MailAddress(To, ToName));

                // Attachments must be set before Show is called: a null list throws here, and Show
                // returns false. Each entry is a file path.
                foreach (var attachment in Attachments)
                {
                    msg.Attachments.Add(new System.Net.Mail.Attachment(attachment));
                }

                msg.Subject = Subject;

                msg.IsBodyHtml = true;

                // Plain-text Message wins whenever it has non-whitespace content. Otherwise
                // MessageHtml is inserted without conversion.
                string msgHtml = string.IsNullOrWhiteSpace(Message) ? MessageHtml : Txt2Html(Message);
                msg.Body = string.Format(@"<span style='font-size: 12pt; color: darkblue;'>{0}</span>", msgHtml);

                // The file name is fixed, so each call overwrites the previous message file.
                string tempPath = System.IO.Path.GetTempPath() + "/SMS-Message2TMTeam.eml";
                MailUtility.Save(msg, tempPath, true);
                Process.Start(tempPath);

                return true;
            }
            catch
            { }

            // Every exception is swallowed, so callers only learn success or failure.
            return false;
        }

        private static string Txt2Html(string txt)
        {
            // Encode first so the <br> and &nbsp; inserted below stay markup. Encoding after the
            // replacement would escape them too.
            string html = HttpUtility.HtmlEncode(txt);
            // For example, "a\tb\nc" becomes "a&nbsp;&nbsp;b<br>c". A "\r" is left as it is.
            Dictionary<string, string> x = new Dictionary<string, string>
            {
              {"\n", "<br>"},
              {"\t", "&nbsp;&nbsp;"}
            };

            foreach (var v in x.Keys)
            {
                html = html.Replace(v, x[v]);
            }

            return html;
        }
    }
}
