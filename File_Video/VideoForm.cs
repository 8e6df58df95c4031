/*
 * Form that hosts a video view with two panels for callers: a control strip, hidden at first and
 * anchored to the top, and an overlay panel that fills the client area. It writes its location and
 * size into the assigned VideoSettings, but only after the form has been shown, because the store
 * flag stays false until Shown fires. Settings must be assigned before the form is moved or
 * resized after that point.
 */
using SmartFrame.App.Settings.Module.File;
using SmartFrame.App.View;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SmartFrame.Modules.File.Video
{
    public class VideoForm : SmartFrameForm
    {
        private VideoSettings settings;
        private IContainer components;
        private FlowLayoutPanel panelVideoCtrl;
        private Panel panelVideoOverlay;

        public VideoForm()
        {
            InitializeComponent();
            
            // With AllPaintingInWmPaint the background erase message is ignored and all painting
            // happens in the paint handler, which reduces flicker.
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);

            SizeChanged += VideoForm_SizeChanged;
            LocationChanged += VideoForm_LocationChanged;
            Shown += VideoForm_Shown;
            // Kept false so the layout during construction and the first placement are not written
            // into settings; VideoForm_Shown switches it on.
            StoreLocationAndSizeChanges = false;
        }

        private void VideoForm_Shown(object sender, EventArgs e)
        {
            AutoScaleMode = AutoScaleMode.Font;
            StoreLocationAndSizeChanges = true;
        }

        /// <summary>
        /// Store sizes changed if the videoform is visible
        /// </summary>
        public bool StoreLocationAndSizeChanges { get; set; }

        private void VideoForm_LocationChanged(object sender, EventArgs e)
        {
            if (StoreLocationAndSizeChanges)
            {
                settings.Location = Location;
            }
        }

        private void VideoForm_SizeChanged(object sender, EventArgs e)
        {
            if (StoreLocationAndSizeChanges)
            {
                settings.Size = Size;
            }
        }

        public object Settings 
        {
            get { return settings; }
            set 
            { 
                // A value that is not a VideoSettings throws InvalidCastException; null is
                // accepted.
                settings = (VideoSettings)value;
            }
        }

        public Panel PanelVideoSettings
        {
            get { return panelVideoCtrl; }
        }

        public Panel PanelVideoOverlay
        {
            get { return panelVideoOverlay; }
        }

        private void VideoForm_Load(object sender, EventArgs e)
        {
            Text = Properties.Resources.titleVideoForm;
        }

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Load is subscribed in InitializeComponent, so it is removed here together with
                // the handlers added in the constructor.
                Load -= VideoForm_Load;
                SizeChanged -= VideoForm_SizeChanged;
                LocationChanged -= VideoForm_LocationChanged;
                Shown -= VideoForm_Shown;

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(VideoForm));
            panelVideoCtrl = new FlowLayoutPanel();
            panelVideoOverlay = new Panel();
            SuspendLayout();
            // 
            // panelVideoCtrl
            // 
            panelVideoCtrl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            panelVideoCtrl.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            panelVideoCtrl.BackColor = Color.Transparent;
            panelVideoCtrl.Location = new Point(0, 0);
            panelVideoCtrl.Margin = new Padding(0);
            panelVideoCtrl.Name = "panelVideoCtrl";
            panelVideoCtrl.Padding = new Padding(6);
            panelVideoCtrl.Size = new Size(483, 30);
            panelVideoCtrl.TabIndex = 2;
            panelVideoCtrl.Visible = false;
            // 
            // panelVideoOverlay
            // 
            panelVideoOverlay.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            panelVideoOverlay.Location = new Point(0, 0);
            panelVideoOverlay.Name = "panelVideoOverlay";
            panelVideoOverlay.Size = new Size(484, 420);
            panelVideoOverlay.TabIndex = 3;
            // 
            // VideoForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(483, 420);
            Controls.Add(panelVideoCtrl);
            Controls.Add(panelVideoOverlay);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "VideoForm";
            Text = "VideoForm";
            Load += VideoForm_Load;
            ResumeLayout(false);
        }

        #endregion
    }
}
