/*
 * Collects recipient addresses for Send. Send copies them and the attachment paths into unmanaged
 * arrays and passes a Simple MAPI message to MAPISendMail, allowing the logon and compose dialogs.
 * It then turns the return code into a result string and completion arguments. The unmanaged
 * memory is freed before SendCompleted is raised. Recipients stay in the list after Send, so a
 * later Send addresses them again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.Mail;
using System.Runtime.InteropServices;

namespace SmartFrame.Basic
{
    /// <summary>
    /// Hands a mail to the user's default mail program through Simple MAPI (MAPISendMail), which
    /// opens it for the user to check and send. The outcome is reported through SendCompleted.
    /// </summary>
    public class MAPI : IMailHelper
    {
        /// <summary>
        /// Simple MAPI flags: MAPI_LOGON_UI lets a logon dialog appear, and MAPI_DIALOG shows the
        /// compose window. MAPI_TO marks a primary recipient.
        /// </summary>
        private const int MAPI_LOGON_UI = 0x1;
        private const int MAPI_DIALOG = 0x8;
        private const int MAPI_TO = 1;
        private const int SUCCESS_SUCCESS = 0;
        private const int MAPI_USER_ABORT = 1;

        private readonly List<string> recipients = new List<string>();

        public event SendCompletedEventHandler SendCompleted;

        public bool AddRecipientTo(string email)
        {
            if (string.IsNullOrEmpty(email))
                return false;

            recipients.Add(email);
            return true;
        }

        /// <summary>
        /// Returns null when the mail program took the mail, otherwise the reason. SendCompleted is
        /// raised in every case; closing the mail program's window without sending cancels.
        /// </summary>
        public string Send(string subject, string body, List<string> attachements)
        {
            var allocated = new List<Tuple<IntPtr, Type, int>>();
            AsyncCompletedEventArgs args;
            string result = null;
            try
            {
                // Each address serves as the display name and, with the SMTP: prefix, as the typed
                // address.
                var recips = recipients.ConvertAll(r => new MapiRecipDesc { recipClass = MAPI_TO, name = r, address = "SMTP:" + r });
                // Position -1 keeps the attachment out of the body text, and only the file name is
                // shown as its name.
                var files = (attachements ?? new List<string>()).ConvertAll(f => new MapiFileDesc { position = -1, path = f, name = Path.GetFileName(f) });

                var msg = new MapiMessage();
                msg.subject = subject;
                msg.noteText = body;
                msg.recipCount = recips.Count;
                // An empty list yields IntPtr.Zero with a count of 0.
                msg.recips = toUnmanaged(recips, allocated);
                msg.fileCount = files.Count;
                msg.files = toUnmanaged(files, allocated);

                // No session and no parent window are passed.
                int error = MAPISendMail(IntPtr.Zero, IntPtr.Zero, msg, MAPI_LOGON_UI | MAPI_DIALOG, 0);
                if (error == SUCCESS_SUCCESS)
                {
                    args = new AsyncCompletedEventArgs(null, false, null);
                }
                else if (error == MAPI_USER_ABORT)
                {
                    result = "cancelled";
                    args = new AsyncCompletedEventArgs(null, true, null);
                }
                else
                {
                    result = "MAPISendMail error " + error;
                    args = new AsyncCompletedEventArgs(new Exception(result), false, null);
                }
            }
            catch (Exception ex)
            {
                result = ex.Message;
                args = new AsyncCompletedEventArgs(ex, false, null);
            }
            finally
            {
                // DestroyStructure frees the unmanaged string copies that StructureToPtr made for
                // each element, and then the block itself is freed.
                foreach (var block in allocated)
                {
                    int size = Marshal.SizeOf(block.Item2);
                    for (int i = 0; i < block.Item3; i++)
                        Marshal.DestroyStructure(block.Item1 + i * size, block.Item2);
                    Marshal.FreeHGlobal(block.Item1);
                }
            }

            // Raised outside the try, so an exception thrown by a handler reaches the caller of
            // Send.
            SendCompleted?.Invoke(this, args);
            return result;
        }

        /// <summary>
        /// Copies the structures into one unmanaged block, as MAPI expects its arrays.
        /// </summary>
        private static IntPtr toUnmanaged<T>(List<T> items, List<Tuple<IntPtr, Type, int>> allocated)
        {
            if (items.Count == 0)
                return IntPtr.Zero;

            int size = Marshal.SizeOf(typeof(T));
            // One contiguous block of count times the struct size: three recipients of size s take
            // 3s bytes, with element i at block + i*s.
            IntPtr block = Marshal.AllocHGlobal(size * items.Count);
            for (int i = 0; i < items.Count; i++)
                Marshal.StructureToPtr(items[i], block + i * size, false);
            // The type and count tell the cleanup in Send how many structures of which size to
            // destroy.
            allocated.Add(Tuple.Create(block, typeof(T), items.Count));
            return block;
        }

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);

        /// <summary>
        /// A class with sequential layout, so passing it by value to MAPISendMail marshals a
        /// pointer to it. Field order must match the native MapiMessage, and the fields left unset
        /// go over as zero or null.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessage
        {
            public int reserved;
            public string subject;
            public string noteText;
            public string messageType;
            public string dateReceived;
            public string conversationID;
            public int flags;
            public IntPtr originator;
            public int recipCount;
            public IntPtr recips;
            public int fileCount;
            public IntPtr files;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MapiRecipDesc
        {
            public int reserved;
            public int recipClass;
            public string name;
            public string address;
            public int eIDSize;
            public IntPtr entryID;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MapiFileDesc
        {
            public int reserved;
            public int flags;
            public int position;
            public string path;
            public string name;
            public IntPtr fileType;
        }
    }
}
