/*
 * Fills the base row for a file sink: its file button has the save image and raises
 * SaveAsButtonPressed. RecordState is shown in the state label from construction on. The settings
 * button can be enabled or disabled apart from the visibility set through
 * UpdateFileRecorderButton.
 */
using System;
using SmartFrame.App.Module;
using SmartFrame.App.Properties;
using SmartFrame.App.Settings.Module.File;

namespace SmartFrame.App.Forms.Controller
{
    /// <summary>
    /// The Controller's line for a file sink module.
    /// </summary>
    public class FileRecorder : FileBaseControl, IFileRecorder
    {
        /// <summary>
        /// Starts as Closed, and the constructor shows that state at once.
        /// </summary>
        private RecordStates recordState = RecordStates.Closed;

        public event EventHandler SaveAsButtonPressed;

        public FileRecorder()
            : base(Resources.save16x16)
        {
            btnFile.Click += (s, e) => SaveAsButtonPressed?.Invoke(this, EventArgs.Empty);
            lblState.Text = recordState.ToString();
        }

        public RecordStates RecordState
        {
            get { return recordState; }
            set
            {
                recordState = value;
                lblState.Text = value.ToString();
            }
        }

        public SmartFrameModule FileSinkModule { get; set; }

        public FileSinkSettings FileSinkSettings { get; set; }

        /// <summary>
        /// The recorder's own settings can be changed only while activated.
        /// </summary>
        public void ActivateSettings(bool activate)
        {
            // Only Enabled changes here, so a button hidden by UpdateFileRecorderButton stays
            // hidden either way.
            btnSettings.Enabled = activate;
        }

        public void UpdateFileRecorderButton(bool browsable)
        {
            ShowButtons(browsable);
        }
    }
}
