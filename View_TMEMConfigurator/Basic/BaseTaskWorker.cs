using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace SmartFrame.Basic
{
    /// <summary>
    /// Runs DoWorkAsync on a task until it ends or is cancelled, then WorkFinishedAsync.
    /// Progress reports go to the synchronization context the worker was created on.
    /// </summary>
    public abstract class BaseTaskWorker<TResult, TProgress> : IWorker, IDisposable
    {
        private CancellationTokenSource cancelSource = new CancellationTokenSource();
        private Task task;

        public Progress<TProgress> Progress { get; } = new Progress<TProgress>();

        protected CancellationToken CancelToken => cancelSource.Token;

        public TResult Result { get; private set; }

        public bool IsBusy => task != null && !task.IsCompleted;

        public bool IsCancelled => cancelSource.IsCancellationRequested;

        protected abstract Task<TResult> DoWorkAsync();

        protected virtual Task WorkFinishedAsync()
        {
            return Task.CompletedTask;
        }

        public virtual bool Start()
        {
            if (IsBusy)
                return false;
            if (IsCancelled)
                cancelSource = new CancellationTokenSource();
            task = Task.Run(async () =>
            {
                try
                {
                    Result = await DoWorkAsync();
                }
                finally
                {
                    await WorkFinishedAsync();
                }
            });
            return true;
        }

        public virtual bool Cancel()
        {
            cancelSource.Cancel();
            return IsBusy;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                cancelSource.Cancel();
        }
    }

    /// <summary>
    /// Task worker without progress reports.
    /// </summary>
    public abstract class BaseTaskWorker<TResult> : BaseTaskWorker<TResult, object>
    {
    }

    /// <summary>
    /// BackgroundWorker base of the workers that stop by their own flags.
    /// </summary>
    public abstract class BaseBackgroundWorker : BackgroundWorker
    {
    }
}
