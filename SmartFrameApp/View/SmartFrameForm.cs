using System;
using System.Windows.Forms;
using SmartFrame.Forms.Docking;
using SmartFrame.App.Properties;

namespace SmartFrame.App.View
{
    /// <summary>
    /// Base of the program's windows. FormIdentifierString names the window in the saved desktop.
    /// Forms with settings get a context menu item that raises ShowSettingsClicked.
    /// </summary>
    public class SmartFrameForm : DockContent
    {
        public event EventHandler ShowSettingsClicked;

        public string FormIdentifierString { get; set; } = string.Empty;

        /// <summary>
        /// Set while the view must not change its display, e.g. during a replay that does not
        /// run in real time.
        /// </summary>
        public bool Locked { get; set; }

        protected virtual bool hasSettings
        {
            get { return true; }
        }

        /// <summary>
        /// Called after DockState changed.
        /// </summary>
        protected virtual void DockStateChangeCustom()
        {
        }

        protected override void OnDockStateChanged(EventArgs e)
        {
            DockStateChangeCustom();
            base.OnDockStateChanged(e);
        }

        /// <summary>
        /// Closes the window when the program or its module ends.
        /// </summary>
        public virtual void CloseWindow()
        {
            Close();
        }

        /// <summary>
        /// Sets the window title (the text of its tab) from any thread.
        /// </summary>
        public void SetTitle(string title)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => Text = title));
            }
            else
            {
                Text = title;
            }
        }

        /// <summary>
        /// The window's context menu; it gets the Settings item when the window loads, and views
        /// add their own items to it.
        /// </summary>
        protected ContextMenuStrip cmsForm = new ContextMenuStrip();

        protected override void OnLoad(EventArgs e)
        {
            if (hasSettings)
            {
                // A form with a context menu of its own gets the item there.
                ContextMenuStrip = ContextMenuStrip ?? cmsForm;
                ContextMenuStrip.Items.Add(Resources.disp_Settings, null, (s, a) => ShowSettingsClicked?.Invoke(this, EventArgs.Empty));
            }
            if (string.IsNullOrEmpty(FormIdentifierString))
            {
                FormIdentifierString = GetType().FullName;
            }
            base.OnLoad(e);
        }
    }
}
