/*
 * Wraps a WPF download control in a WinForms form, hosted through the element host built in the
 * designer part. Callers reach the control only through this form: queries pass straight through,
 * while the start and end hooks run on the WPF dispatcher and return its bool. An assigned
 * settings object renames the window and forwards its property changes to the control. Showing and
 * loading ask the control to refresh, ignoring any exception.
 */
using SmartFrame.App.Settings.Module.View;
using System.ComponentModel;
using SmartFrame.Modules.View.RALBETODownload;

namespace SmartFrame.Modules.View.SMSDownload
{
    public partial class WPFDownloadForm : App.View.SmartFrameForm
    {
        private App.Settings.Module.View.SMSDownloadSettings settings;


        /// <summary>
        /// Any value that is not SMSDownloadSettings is stored as null, which clears the
        /// subscription but leaves the window title unchanged.
        /// </summary>
        public object Settings {
            set {

                App.Settings.Module.View.SMSDownloadSettings new_settings = value as App.Settings.Module.View.SMSDownloadSettings;
                // The previous object is unhooked first so it stops forwarding changes to this
                // form once it has been replaced.
                if (settings != null)
                {
                    settings.PropertyChanged -= Settings_PropertyChanged;
                }

                settings = new_settings;
                if (settings != null)
                {
                    this.Text = App.Properties.Brand.Translate(settings.Name);
                    settings.PropertyChanged += Settings_PropertyChanged;
                    // Tells the control that the whole settings object changed, not a single
                    // property.
                    wpfControl?.NotifyPropertyChanged(this, "Settings");

                }
            }

            get {
                return settings;
            }

        }

        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            wpfControl?.NotifyPropertyChanged(sender, e.PropertyName);
        }



        public WPFDownloadForm()
        {
            InitializeComponent();

        }

        protected override void OnVisibleChanged(System.EventArgs e)
        {
            base.OnVisibleChanged(e);
            try
            {
                // Refreshes each time the form is shown or hidden; any failure is swallowed.
                wpfControl?.onNeedUpdate(null, null);
            }
            catch
            {
            }
        }

        protected override void OnLoad(System.EventArgs e)
        {
            try
            {
                // Refreshing before base.OnLoad lets Load event handlers see the updated control.
                wpfControl?.onNeedUpdate(null, null);
            }
            catch
            {

            }

            base.OnLoad(e);
        }


        internal System.Collections.ICollection getDestinationObjects()
        {
            // Without a control an empty list is returned, so callers never get null.
            return wpfControl?.getDestinationObjects() ?? (System.Collections.ICollection)new System.Collections.Generic.List<object>();
        }

        internal DownloadDevice getSelectedDevice()
        {
            return wpfControl?.getSelectedDevice();
        }

        internal void CheckButtons()
        {
            wpfControl?.CheckButtons();
        }

        internal void OnProgressChanged_Dialog(object sender, ProgressChangedEventArgs e)
        {
            wpfControl?.OnProgressChanged_Dialog(sender, e);
        }

        internal void Init(View_RALBETODownload master)
        {
            wpfControl.Init(master);
        }

        internal void Deinit()
        {
            wpfControl.Deinit();
        }

        internal bool onStartDL()
        {
            // Invoke runs the handler synchronously on the control's UI thread and hands back its
            // bool, so this can be called from another thread.
            return wpfControl.Dispatcher.Invoke(wpfControl.onStartDL);
        }

        internal bool onDownloadStart()
        {
            return wpfControl.Dispatcher.Invoke(wpfControl.onDownloadStart);
        }

        internal bool onDownloadEnd()
        {
            return wpfControl.Dispatcher.Invoke(wpfControl.onDownloadEnd);
        }

        protected override void Dispose(bool disposing)
        {
            var child = elementHost?.Child as System.Windows.FrameworkElement;
            if (child != null)
            {
                // The host's own size handler is found by name through reflection and removed, so
                // the child no longer references the host.
                var handler = (System.Windows.SizeChangedEventHandler)System.Delegate.CreateDelegate(typeof(System.Windows.SizeChangedEventHandler), elementHost, "childFrameworkElement_SizeChanged");
                child.SizeChanged -= handler;
            }
            if (elementHost != null) elementHost.Child = null;

            if (disposing)
            {
                if (settings != null) settings.PropertyChanged -= Settings_PropertyChanged;
                // After this, the pass-through calls that use ?. do nothing.
                wpfControl = null;
                components?.Dispose();
            }
            base.Dispose(disposing);
            if (elementHost != null)
            {
                elementHost.Dispose();
                elementHost.Parent = null;
                elementHost = null;
            }
        }
    }
}
