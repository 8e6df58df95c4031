/*
 * Builds a fixed-size modal form on each call, with one text box and OK and Cancel buttons, and
 * centres it on the owner. It returns whether OK closed the form, together with the box's text.
 * The form is disposed when the using block ends.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SmartFrame.App.Forms.Helper
{
    /// <summary>
    /// Asks for one line of text.
    /// </summary>
    public static class InputDialog
    {
        /// <summary>
        /// Shows the prompt with the default text; gives whether OK was pressed and the text.
        /// </summary>
        public static Tuple<bool, string> ShowDialog(IWin32Window owner, string prompt, string defaultText)
        {
            using (Form form = new Form())
            {
                form.Text = prompt;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterParent;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.ShowInTaskbar = false;
                form.ClientSize = new Size(300, 66);
                TextBox txtInput = new TextBox { Text = defaultText };
                txtInput.SetBounds(8, 8, 284, 20);
                Button btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK };
                btnOK.SetBounds(136, 36, 75, 23);
                Button btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                btnCancel.SetBounds(217, 36, 75, 23);
                form.Controls.AddRange(new Control[] { txtInput, btnOK, btnCancel });
                form.AcceptButton = btnOK;
                form.CancelButton = btnCancel;
                // The buttons' DialogResult closes the modal form, and Enter and Escape press OK
                // and Cancel; closing by the title bar also counts as not OK.
                bool ok = form.ShowDialog(owner) == DialogResult.OK;
                // The text is returned even after Cancel, and it is read before the form is
                // disposed.
                return new Tuple<bool, string>(ok, txtInput.Text);
            }
        }
    }
}
