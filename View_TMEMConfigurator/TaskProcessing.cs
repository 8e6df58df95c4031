using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using SmartFrame.WPF.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// TaskProcessing class.
    /// </summary>
    public class TaskProcessing : TaskProcessingWindow
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public TaskProcessing()
            : base(new BackgroundWorker())
        {
            // Handlers are wired in the constructor so subclasses only override the virtual
            // methods.
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);

            // Both flags must be true, or ReportProgress and CancelAsync throw
            // InvalidOperationException.
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
        }
        /// <summary>
        /// Updates the progress bar
        /// </summary>
        protected virtual void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            UpdateProgress(e.ProgressPercentage);
        }
        /// <summary>
        /// Main work of the background worker
        /// </summary>
        protected virtual void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The default work does nothing and reports success; subclasses replace this with the
            // real task.
            e.Result = true;
        }
        /// <summary>
        /// terminates the work of the background worker
        /// </summary>
        protected virtual void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A successful run closes with DialogResult true; cancellation or an error closes
            // without one, so Start returns false, unless an override sets DialogResult first.
            if (DialogResult == null && !e.Cancelled && e.Error == null)
                DialogResult = true;
            else
                Close();
        }
    }
}
