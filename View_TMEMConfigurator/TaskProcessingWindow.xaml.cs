using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SmartFrame.WPF.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// TaskProcessingWindow
    /// </summary>
    public partial class TaskProcessingWindow : Window, InfoOutput
    {
        /// <summary>
        /// the observed background worker
        /// </summary>
        protected System.ComponentModel.BackgroundWorker worker;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="worker">(BackgroundWorker) progress worker to be observed</param>
        public TaskProcessingWindow(System.ComponentModel.BackgroundWorker worker)
        {
            // The worker must be set before the dialog opens, because Start runs it and the abort
            // button cancels it.
            this.worker = worker;
            InitializeComponent();
        }
        /// <summary>
        /// starts the progress
        /// </summary>
        /// <returns>(bool) true = task done, false = task aborted</returns>
        public bool Start()
        {
            return Start(null);
        }
        /// <summary>
        /// Starts the progress
        /// </summary>
        /// <param name="o">object to be used</param>
        /// <returns>(bool) true = task done, false = task aborted</returns>
        public bool Start(object o)
        {
            if (worker == null)
                return false;
            // The worker is started before ShowDialog blocks, so DoWork already runs while the
            // dialog opens; completion must close the window for Start to return.
            worker.RunWorkerAsync(o);
            System.Nullable<bool> result = ShowDialog();
            // A dialog closed without setting DialogResult returns false here, so a plain Close
            // counts as aborted.
            if (!result.HasValue)
                return false;
            return (bool)result;
        }
        /// <summary>
        /// Updates a progress
        /// </summary>
        /// <param name="progress">(int) progress from 0 to 100</param>
        public void UpdateProgress(int progress)
        {
            this.Progress.Value = progress;
        }
        /// <summary>
        /// Message of the progress
        /// </summary>
        public string Message
        {
            set { lbTitle.Text = value; }
            get { return lbTitle.Text; }
        }
        /// <summary>
        /// Info (if present) below the progress bar
        /// </summary>
        public string Info
        {
            set { 
                // Info may be set from the worker thread, so the label update is marshalled to the
                // UI thread; Message has no such dispatch and must be set on the UI thread.
                lbInfo.Dispatcher.Invoke(new Action(() => 
                                                    {
                                                        lbInfo.Content = value;
                                                    }));
            }
            get { return lbInfo.Content as string; }
        }
        /// <summary>
        /// does the finite work after the dialog has been opened
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Empty title or info rows are collapsed so SizeToContent does not leave blank
                // space.
                if (String.IsNullOrEmpty(lbTitle.Text))
                    lbTitle.Visibility = Visibility.Collapsed;
                if (String.IsNullOrEmpty(lbInfo.Content as string))
                    lbInfo.Visibility = Visibility.Collapsed;
                // Half-transparent white background (alpha 128 of 255).
                masterGrid.Background = new SolidColorBrush(Color.FromArgb(128, 255, 255, 255));

                // Layout and positioning failures are swallowed so the dialog still shows.
                setWindowPosition();

            }
            catch { }
        }
        /// <summary>
        /// Per default the window is centered in the parent window or the main screen.
        /// </summary>
        protected virtual void setWindowPosition()
        { }
        /// <summary>
        /// Reacts on a abort click
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Cancellation is only requested; the DoWork handler has to check CancellationPending
            // itself.
            if (worker != null && worker.IsBusy)
                worker.CancelAsync();
        }
    }
}
