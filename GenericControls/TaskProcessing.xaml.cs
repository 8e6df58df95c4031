/*
 * Modal window that runs a BackgroundWorker, shows its progress and closes itself when the work
 * completes. Start launches the worker and then blocks in ShowDialog, returning the dialog result,
 * or false when that result is null. Subclasses override the virtual worker handlers to do real
 * work, since the base DoWork only sets Result to true. The Cancel button merely requests
 * cancellation, which only takes effect if DoWork checks for it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// Interaction logic for TaskProcessing.xaml
    /// </summary>
    public partial class TaskProcessing : Window
    {
        protected BackgroundWorker worker = new BackgroundWorker();

        public TaskProcessing()
        {
            InitializeComponent();
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;         
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Extends the glass frame 5 pixels into each edge and gives the grid
                // half-transparent white (alpha 128) so the frame shows through. If the native
                // library is missing, the application's main window gets a WhiteSmoke background
                // instead.
                NonClientRegionAPI.MARGINS margins = new NonClientRegionAPI.MARGINS(5, 5, 5, 5);
                NonClientRegionAPI.ExtendFrameIntoClientArea(this, ref margins);
                this.masterGrid.Background = new SolidColorBrush(Color.FromArgb(128, 255, 255, 255));
            }
            catch (System.DllNotFoundException)
            {
                Application.Current.MainWindow.Background = System.Windows.Media.Brushes.WhiteSmoke;
            }
        }

        public bool Start()
        {
            this.worker.RunWorkerAsync();
            bool? ret = this.ShowDialog();
            if (!ret.HasValue)
            {
                return false;
            }
            return ret.Value;
        }

        protected virtual void setWindowPosition()
        {
        }

        protected virtual void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.Progress.Bar.Value = e.ProgressPercentage;
        }

        protected virtual void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = true;
        }

        protected virtual void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            worker.CancelAsync();
        }
    }
}
