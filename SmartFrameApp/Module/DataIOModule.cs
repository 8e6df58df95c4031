using System.ComponentModel;

namespace SmartFrame.App.Module
{
    /// <summary>
    /// Module with data pins and one background worker. RunBGW starts the worker when it is not
    /// running; the worker loop in backgroundWorker1_DoWork ends when IsBGWCancelled turns true.
    /// </summary>
    public abstract class DataIOModule : IOModule
    {
        private BackgroundWorker backgroundWorker1;

        public DataIOModule()
        {
            InitializeBackgoundWorker();
        }

        /// <summary>
        /// Puts a new worker in place, e.g. when the old one was cancelled but has not ended yet.
        /// </summary>
        protected void InitializeBackgoundWorker()
        {
            backgroundWorker1 = new BackgroundWorker();
            backgroundWorker1.WorkerSupportsCancellation = true;
            backgroundWorker1.DoWork += backgroundWorker1_DoWork;
        }

        protected bool IsBGWBusy => backgroundWorker1.IsBusy;

        protected bool IsBGWCancelled => backgroundWorker1.CancellationPending;

        protected void RunBGW()
        {
            if (!backgroundWorker1.IsBusy)
            {
                backgroundWorker1.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Asks the worker loop to end (IsBGWCancelled turns true).
        /// </summary>
        protected void BGWCancelAsync()
        {
            backgroundWorker1.CancelAsync();
        }

        /// <summary>
        /// Waits while the worker still runs, at most tries times 100 ms.
        /// </summary>
        protected void WaitForWorker(int tries)
        {
            for (int i = 0; i < tries && backgroundWorker1.IsBusy; i++)
            {
                System.Threading.Thread.Sleep(100);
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
