using System.ComponentModel;

namespace SmartFrame.App.Module
{
    /// <summary>
    /// Module with data pins and one background worker. RunBGW starts the worker when it is not
    /// running; the worker loop in backgroundWorker1_DoWork ends when IsBGWCancelled turns true.
    /// </summary>
    public abstract class DataIOModule : IOModule
    {
        private readonly BackgroundWorker backgroundWorker1;

        public DataIOModule()
        {
            backgroundWorker1 = new BackgroundWorker();
            backgroundWorker1.WorkerSupportsCancellation = true;
            backgroundWorker1.DoWork += backgroundWorker1_DoWork;
        }

        protected bool IsBGWCancelled => backgroundWorker1.CancellationPending;

        protected void RunBGW()
        {
            if (!backgroundWorker1.IsBusy)
            {
                backgroundWorker1.RunWorkerAsync();
            }
        }

        protected abstract void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e);

        public override void Dispose()
        {
            if (backgroundWorker1.IsBusy)
            {
                backgroundWorker1.CancelAsync();
            }
            backgroundWorker1.DoWork -= backgroundWorker1_DoWork;
            base.Dispose();
        }
    }
}
