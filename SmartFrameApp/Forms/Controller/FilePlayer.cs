/*
 * Fills the base row for a file source: its file button has the open-file image and raises
 * OpenFileButtonPressed. The state label shows ReplayState. The other properties only hold values
 * and do not touch the controls.
 */
using System;
using SmartFrame.App.Module;
using SmartFrame.App.Properties;
using SmartFrame.App.Settings.Module.File;

namespace SmartFrame.App.Forms.Controller
{
    /// <summary>
    /// The Controller's line for a file source module.
    /// </summary>
    public class FilePlayer : FileBaseControl, IFilePlayer
    {
        private ReplayStates replayState;

        public event EventHandler OpenFileButtonPressed;

        public FilePlayer()
            : base(Resources.fileopen1616)
        {
            // The base class leaves the file button unwired, so each subclass gives it its own
            // event.
            btnFile.Click += (s, e) => OpenFileButtonPressed?.Invoke(this, EventArgs.Empty);
        }

        public ReplayStates ReplayState
        {
            get { return replayState; }
            set
            {
                replayState = value;
                // The label shows the enum member's name. The constructor sets no text, so the
                // label stays empty until the first assignment.
                lblState.Text = value.ToString();
            }
        }

        public bool DataPTU { get; set; }

        public bool DataDoppler { get; set; }

        public int FileCurrentTime { get; set; }

        public SmartFrameModule FileSourceModule { get; set; }

        public FileSourceSettings FileSourceSettings { get; set; }

        public void UpdateFilePlayerButton(bool browsable)
        {
            ShowButtons(browsable);
        }
    }
}
