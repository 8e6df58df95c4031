using SmartFrame.App.Module.IO;
using SmartFrame.App.View;

namespace SmartFrame.App.Module
{
    /// <summary>
    /// Module that shows its data in a form. The module manager docks the form in the main
    /// window; UpdateView hands new data to UpdateUI on the form's thread.
    /// </summary>
    public abstract class ViewModule : IOModule
    {
        protected SmartFrameForm window;

        public ViewModule(SmartFrameForm form)
        {
            window = form;
            if (form != null)
            {
                // The Settings item of the window's context menu opens the module's settings.
                form.ShowSettingsClicked += (sender, e) => Manager.ModuleManager.Instance.ShowPropertyGridDialog(this);
            }
        }

        public SmartFrameForm Window { get => window; protected set => window = value; }

        protected abstract void UpdateUI(object sender, DataEventArgs e);

        /// <summary>
        /// True while the form is there to draw on: created, not disposed and visible.
        /// </summary>
        protected bool showAllowed => window != null && !window.IsDisposed && window.Visible;

        /// <summary>
        /// Lets every update through; otherwise an update from another thread is dropped while an
        /// earlier one still waits for the form's thread.
        /// </summary>
        public bool ForceDoUpdate { get; set; }

        /// <summary>
        /// True while the view takes updates: its form is shown.
        /// </summary>
        public bool DoUpdate => showAllowed;

        private int updatePending;

        protected void UpdateView(object sender, DataEventArgs e)
        {
            if (window == null || window.IsDisposed)
            {
                return;
            }
            if (window.InvokeRequired)
            {
                if (window.IsHandleCreated && (ForceDoUpdate || System.Threading.Interlocked.Exchange(ref updatePending, 1) == 0))
                {
                    window.BeginInvoke(new NewDataEventHandler(UpdateUIPending), sender, e);
                }
                return;
            }
            UpdateUI(sender, e);
        }

        /// <summary>
        /// Called by the controller's view update timer: the view draws what came in since.
        /// </summary>
        public virtual void UpdateView()
        {
            UpdateView(this, new DataEventArgs(null));
        }

        /// <summary>
        /// Writes the window's place, size and state into the settings; called before the desktop
        /// is saved.
        /// </summary>
        public virtual void UpdateWindowSettings()
        {
            Settings.ViewSettings viewSettings = Settings as Settings.ViewSettings;
            if (viewSettings != null && window != null && !window.IsDisposed)
            {
                viewSettings.WindowState = window.WindowState;
                if (window.WindowState == System.Windows.Forms.FormWindowState.Normal)
                {
                    viewSettings.Location = window.Location;
                    viewSettings.Size = window.Size;
                }
                viewSettings.FormIdentifierString = window.FormIdentifierString;
            }
        }

        private void UpdateUIPending(object sender, DataEventArgs e)
        {
            updatePending = 0;
            UpdateUI(sender, e);
        }
    }
}
