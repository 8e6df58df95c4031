using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace SmartFrame.App.Forms
{
    /// <summary>
    /// Windows Forms twin of CodeRequest_TrafficUI: shows a registration code request that can be
    /// mailed or copied.
    /// </summary>
    public class CodeRequestForm : Form
    {
        /// <summary>
        /// The request text stays editable, and Copy and Mail read whatever it holds when clicked.
        /// </summary>
        private readonly TextBox txtRequest = new TextBox();
        private readonly string mailTo;

        /// <param name="intro">dialog headline</param>
        /// <param name="body">request body (intended as mail body)</param>
        /// <param name="to">mail recipient</param>
        public CodeRequestForm(string intro, string body = "", string to = "")
        {
            mailTo = to;
            Text = "Registration Code Request";
            ClientSize = new Size(560, 320);
            StartPosition = FormStartPosition.CenterParent;
            Label textIntro = new Label { Text = intro, Dock = DockStyle.Top, Height = 60 };
            txtRequest.Multiline = true;
            txtRequest.ScrollBars = ScrollBars.Vertical;
            txtRequest.Dock = DockStyle.Fill;
            txtRequest.Text = body;
            // RightToLeft places the first-added button at the right, so Cancel is rightmost and
            // Mail leftmost.
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
            Button btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            Button btnCopy = new Button { Text = "Copy" };
            Button btnMail = new Button { Text = "Mail" };
            btnCopy.Click += btnCopy_Click;
            btnMail.Click += btnMail_Click;
            buttons.Controls.AddRange(new Control[] { btnCancel, btnCopy, btnMail });
            // The Fill text box is added first, so it is docked last and gets only the space the
            // bottom buttons and top label leave.
            Controls.Add(txtRequest);
            Controls.Add(buttons);
            Controls.Add(textIntro);
            CancelButton = btnCancel;
        }

        private void btnCopy_Click(object sender, EventArgs e)
        {
            try
            {
                // CRLF is turned into LF first, then every LF into CRLF, so lone LFs and CRLF
                // pairs both become one CRLF; e.g. "a\nb\r\nc" becomes "a\r\nb\r\nc".
                Clipboard.SetText(txtRequest.Text.Replace("\r\n", "\n").Replace("\n", "\r\n"));
            }
            catch { }
        }

        private void btnMail_Click(object sender, EventArgs e)
        {
            try
            {
                // Each line break becomes an encoded CR LF pair in the mailto body; other
                // characters go in as they stand.
                string body = txtRequest.Text.Replace("\r\n", "\n").Replace("\n", "%0d%0A");
                Process.Start(string.Format("mailto:{0}?subject=Registration Code Request&body={1}", mailTo, body));
            }
            catch { }
        }
    }
}
