/*
 * Extension method that writes a MailMessage to a file in the form MailMessage produces when
 * sending, optionally preceded by an X-Unsent: 1 header line. It reaches the non-public MailWriter
 * type and MailMessage.Send through reflection and hands the writer the open file stream.
 */
using System;
using System.Net.Mail;
using System.Reflection;
using System.IO;

namespace SmartFrame.WPF.Controls
{
    public static class MailUtility
    {
        #region Method

        /// <summary>
        /// Für die Test / TraceMail --> es wird ein Email lokal abgelegt
        /// </summary>
        /// <param name="message"></param>
        /// <param name="filename"></param>
        /// <param name="addUnsentHeader"></param>
        public static void Save(this MailMessage message, string filename, bool addUnsentHeader = true)
        {
            // FileMode.Create overwrites an existing file.
            using (var filestream = File.Open(filename, FileMode.Create))
            {
                var binaryWriter = new BinaryWriter(filestream);
                if (addUnsentHeader)
                {
                    // Written before the message so this header comes first in the file.
                    binaryWriter.Write(System.Text.Encoding.UTF8.GetBytes("X-Unsent: 1" + Environment.NewLine));
                }

                var assembly = typeof(SmtpClient).Assembly;
                var mailWriterType = assembly.GetType("System.Net.Mail.MailWriter");

                var mailWriterContructor = mailWriterType.GetConstructor(
                    BindingFlags.Instance | BindingFlags.NonPublic,
                    null,
                    new[] { typeof(Stream) },
                    null);

                var mailWriter = mailWriterContructor.Invoke(new object[] { filestream });

                var sendMethod = typeof(MailMessage).GetMethod(
                    "Send",
                    BindingFlags.Instance | BindingFlags.NonPublic);

                sendMethod.Invoke(message, BindingFlags.Instance | BindingFlags.NonPublic, null,
                    new[] { mailWriter, true, true },
                    null);

                var closeMethod = mailWriter.GetType().GetMethod(
                    "Close",
                    BindingFlags.Instance | BindingFlags.NonPublic);
                // The writer is closed while the file stream is still open. If the runtime lacks
                // any of these non-public members, a lookup returns null and the call throws.
                closeMethod.Invoke(mailWriter, BindingFlags.Instance | BindingFlags.NonPublic, null, Array.Empty<object>(), null);
            }
        }

        #endregion Method
    }
}
