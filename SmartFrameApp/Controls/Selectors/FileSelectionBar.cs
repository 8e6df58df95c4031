using System;
using System.Windows.Forms;

namespace SmartFrame.App.Controls.Selectors
{
    /// <summary>
    /// A file path box with a browse button. SelectedFileChanged is raised when the user picks a
    /// file or leaves the edited box, not when SelectedFile is set from code.
    /// </summary>
    public class FileSelectionBar : UserControl
    {
        private readonly TextBox txtFile = new TextBox();
        private readonly Button btnBrowse = new Button();

        public event EventHandler SelectedFileChanged;

        public FileSelectionBar()
        {
            btnBrowse.Text = "...";
            btnBrowse.Width = 30;
            btnBrowse.Dock = DockStyle.Right;
            txtFile.Dock = DockStyle.Fill;
            Controls.Add(txtFile);
            Controls.Add(btnBrowse);
            btnBrowse.Click += btnBrowse_Click;
            txtFile.Leave += txtFile_Leave;
        }

        /// <summary>
        /// Filter of the open file dialog, e.g. "Images|*.png;*.bmp".
        /// </summary>
        public string Filter { get; set; }

        public string SelectedFile
        {
            get { return txtFile.Text; }
            set { txtFile.Text = value ?? string.Empty; lastFile = txtFile.Text; }
        }
        private string lastFile = string.Empty;

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = string.IsNullOrEmpty(Filter) ? "*.*|*.*" : Filter;
                dialog.FileName = SelectedFile;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    txtFile.Text = dialog.FileName;
                    txtFile_Leave(sender, e);
                }
            }
        }

        private void txtFile_Leave(object sender, EventArgs e)
        {
            if (txtFile.Text != lastFile)
            {
                lastFile = txtFile.Text;
                SelectedFileChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
