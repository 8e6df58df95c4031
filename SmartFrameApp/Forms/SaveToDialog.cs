/*
 * A fixed-size dialog with one text box that EnteredName fills and reads. The caller sets the
 * name, shows the dialog modally and reads EnteredName after OK. The buttons close the dialog
 * through their DialogResult, and Enter and Escape press them.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SmartFrame.App.Forms
{
    /// <summary>
    /// Asks for the name an entry is saved under; EnteredName holds the name shown first and,
    /// after OK, the one entered.
    /// </summary>
    public class SaveToDialog : Form
    {
        private readonly TextBox txtName = new TextBox();

        /// <summary>
        /// No copy of the name is kept: the value is the box's current text, which can still be
        /// read after ShowDialog returns.
        /// </summary>
        public string EnteredName
        {
            get { return txtName.Text; }
            set { txtName.Text = value; }
        }

        public SaveToDialog()
        {
            Text = "Save to...";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(260, 66);
            txtName.SetBounds(8, 8, 244, 20);
            Button btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK };
            btnOK.SetBounds(96, 36, 75, 23);
            Button btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            btnCancel.SetBounds(177, 36, 75, 23);
            Controls.AddRange(new Control[] { txtName, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }
    }
}
