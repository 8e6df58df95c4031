/*
 * Builds one non-wrapping row of controls for a file module and maps its properties onto them:
 * Activated onto the check box, ModuleName onto its text and FileName onto a label. Clicks on the
 * check box and the settings button are passed on as events whose sender is this control, not the
 * inner control. The file button gets its image from the constructor argument, but its click is
 * wired by the subclass. Subclasses write the state label and hide buttons through ShowButtons.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SmartFrame.App.Module;
using SmartFrame.App.Properties;

namespace SmartFrame.App.Forms.Controller
{
    /// <summary>
    /// One line of the Controller for a file module: activation check box with the module name,
    /// the file button, the settings button, the file name and the module's state.
    /// </summary>
    public class FileBaseControl : UserControl, IFileModule
    {
        /// <summary>
        /// Protected so that subclasses can wire btnFile, write lblState and enable or disable
        /// btnSettings.
        /// </summary>
        protected readonly CheckBox chkActivated = new CheckBox();
        protected readonly Button btnFile = new Button();
        protected readonly Button btnSettings = new Button();
        protected readonly Label lblFileName = new Label();
        protected readonly Label lblState = new Label();
        private readonly FlowLayoutPanel panel = new FlowLayoutPanel();

        public event EventHandler ActivationButtonPressed;
        public event EventHandler OpenSettingsButtonPressed;

        public FileBaseControl(Image fileButtonImage)
        {
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            panel.AutoSize = true;
            panel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // With wrapping off, the five controls stay on one line, and the panel and this
            // control grow or shrink to fit it.
            panel.WrapContents = false;
            chkActivated.AutoSize = false;
            // A fixed width keeps the buttons after the check box in the same place whatever the
            // length of the module name.
            chkActivated.Size = new Size(120, 24);
            // Click is raised by the user's click but not by setting Activated in code, so setting
            // Activated does not raise ActivationButtonPressed.
            chkActivated.Click += (s, e) => ActivationButtonPressed?.Invoke(this, EventArgs.Empty);
            btnFile.Size = new Size(24, 24);
            btnFile.Image = fileButtonImage;
            btnSettings.Size = new Size(24, 24);
            btnSettings.Image = Resources.Setting1616;
            btnSettings.Click += (s, e) => OpenSettingsButtonPressed?.Invoke(this, EventArgs.Empty);
            lblFileName.AutoSize = false;
            lblFileName.Size = new Size(200, 24);
            lblFileName.TextAlign = ContentAlignment.MiddleLeft;
            // The fixed 200 px label cuts a long file name and shows an ellipsis instead of
            // growing the row.
            lblFileName.AutoEllipsis = true;
            lblState.AutoSize = false;
            lblState.Size = new Size(100, 24);
            lblState.TextAlign = ContentAlignment.MiddleLeft;
            panel.Controls.AddRange(new Control[] { chkActivated, btnFile, btnSettings, lblFileName, lblState });
            Controls.Add(panel);
        }

        public bool Activated
        {
            get { return chkActivated.Checked; }
            set { chkActivated.Checked = value; }
        }

        public string ModuleName
        {
            get { return chkActivated.Text; }
            // The translated text is stored, so the getter returns the translation, not the value
            // that was given.
            set { chkActivated.Text = Brand.Translate(value); }
        }

        public string FileName
        {
            get { return lblFileName.Text; }
            set { lblFileName.Text = value; }
        }

        public SmartFrameModule SFModule { get; set; }

        public int FileLengthTime { get; set; }

        public long FileSize { get; set; }

        /// <summary>
        /// Null when SFModule is null or is not an IFileModule.
        /// </summary>
        public string[] FileExtensions => (SFModule as IFileModule)?.FileExtensions;

        /// <summary>
        /// Shows or hides the file and settings buttons.
        /// </summary>
        protected void ShowButtons(bool browsable)
        {
            // Changes only visibility; Enabled is left as it was.
            btnFile.Visible = browsable;
            btnSettings.Visible = browsable;
        }
    }
}
