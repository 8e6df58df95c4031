/*
 * Two abstract task-worker bases, one returning bool and one generic over result and progress,
 * keep the configurator view and read its helpers through it on every access. Cancelling either
 * one first cancels the running parameter batch, but only if this worker holds the batch
 * synchronizer's lock, and then runs the base cancellation. The generic base also cancels its
 * batch this way when it is set idle. Both drop the view in Dispose, after which every helper
 * property returns null.
 */
using SmartFrame.Basic;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using StatusBatchHelper = SmartFrame.Modules.DataPro.Commander.StatusBatchHelper;

namespace SmartFrame.Modules.View.TMEMConfigurator.AutoDetect.Worker
{
    public abstract class EasyModeTaskWorker : BaseTaskWorker<bool>
    {
        public static readonly int DelayAfterbatch = 500;

        protected View_TMEMConfigurator Master { get; private set; }
        protected CommunicationHelper ComHelper => Master?.communicationHelper;
        protected ParameterBatchHelper BatchHelper => Master?.BatchHelper;
        
        public bool IsIdle { get; set; }

        /// <summary>
        /// Becomes false as soon as either cancellation or IsIdle is set; in this class, setting
        /// IsIdle cancels nothing.
        /// </summary>
        protected bool IsOperating => !IsCancelled && !IsIdle;

        public EasyModeTaskWorker(View_TMEMConfigurator master)
        {
            Master = master;
        }

        public override bool Cancel()
        {
            // The comparison with true is needed because the null-conditional chain yields bool?.
            // A missing helper or synchronizer gives null, so no batch is cancelled and only the
            // base cancellation runs.
            if (BatchHelper?.Synchronizer?.HoldsLock(this) == true)
            {
                BatchHelper?.CancelBatch();
            }
            return base.Cancel();
        }

        protected override void Dispose(bool dispoing)
        {
            if(Master != null)
            {
                Master = null;
            }

            base.Dispose(dispoing);
        }
    }

    public abstract class EasyModeTaskWorker<TResult, TProgress> : BaseTaskWorker<TResult, TProgress>
    {
        # region Member Variables

        bool isIdle;

        # endregion Member Variables

        # region Properties

        protected View_TMEMConfigurator Master { get; private set; }
        protected CommunicationHelper ComHelper => Master?.communicationHelper;
        protected ParameterBatchHelper BatchHelper => Master?.BatchHelper;
        protected StatusBatchHelper StatusHelper => Master?.StatusHelper;

        protected TISFBatchHelper tisfBatchHelper => Master?.tisfBatchHelper;

        protected TISF.TISFSettings tisf => Master?.settings?.TISF;

        public bool IsIdle
        {
            get => isIdle;
            set
            {
                isIdle = value;

                // Assigning true cancels the batch only when this worker holds the synchronizer
                // lock, so a batch owned by another worker keeps running. Assigning false only
                // stores the value.
                if (IsIdle)
                {
                    if(BatchHelper?.Synchronizer?.HoldsLock(this) == true)
                    {
                        BatchHelper?.CancelBatch();
                    }
                }
            }
        }

        protected bool IsOperating => !IsCancelled && !IsIdle;

        # endregion Properties

        # region Constructor

        public EasyModeTaskWorker(View_TMEMConfigurator master)
        {
            Master = master;
        }

        # endregion Constructor

        # region IWorker

        public override bool Cancel()
        {
            if (BatchHelper?.Synchronizer?.HoldsLock(this) == true)
            {
                BatchHelper?.CancelBatch();
            }
            return base.Cancel();
        }

        protected override void Dispose(bool dispoing)
        {
            Master = null;

            base.Dispose(dispoing);
        }

        # endregion IWorker
    }
}
