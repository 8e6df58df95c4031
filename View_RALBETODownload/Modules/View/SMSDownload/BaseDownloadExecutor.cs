using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Basic.Download;
using SmartFrame.Modules.View.SMSDownload.Properties;
using System;
using System.Threading;
using System.Threading.Tasks;
using SmartFrame.Modules.View.RALBETODownload;
using DownloadFile = SmartFrame.Basic.Download.DownloadFile;

namespace SmartFrame.Modules.View.SMSDownload
{
    abstract class BaseDownloadExecutor : IDownloadExecutor
    {
        /// <summary>
        /// Gets or sets the device id.
        /// </summary>
        /// <value>
        /// The device id.
        /// </value>
        public int DeviceID { get; set; }

        /// <summary>
        /// Gets or sets the bus.
        /// </summary>
        /// <value>
        /// The bus.
        /// </value>
        public int Bus { get; set; }

        /// <summary>
        /// Gets the Unit.
        /// </summary>
        public UnitType DeviceType { get; set; }

        /// <summary>
        /// Gets or sets the New Nr of the Download
        /// </summary>
        /// <value>
        /// The New Nr.
        /// </value>
        public int DownloadNr { get; set; }
        /// <summary>
        /// Gets or sets the settings.
        /// </summary>
        /// <value>
        /// The download parameters to use.
        /// </value>
        public DownloadParameter DownloadParametersToUse { get; set; }

        /// <summary>
        /// Gets or sets the Device to download to.
        /// </summary>
        public DownloadDevice Device { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [is cancled].
        /// </summary>
        /// <value>
        ///   <see langword="true"/> if [is cancled]; otherwise, <see langword="false"/>.
        /// </value>
        private bool isCanceled;
        /// <summary>
        /// Derived classes may override this, for example to combine it with their own state; the
        /// wait loops read it through this property.
        /// </summary>
        public virtual bool IsCanceled { get => isCanceled; protected set => isCanceled = value; }

        /// <summary>
        /// Gets or sets the send indicator.
        /// </summary>
        /// <value>
        /// The send indicator.
        /// </value>
        protected ushort SendindDataPercentage { get; set; } = 85;

        /// <summary>
        /// Gets the command handler.
        /// </summary>
        /// <value>
        /// The command handler.
        /// </value>
        protected CommandHelper CommandHelper { get; set; }

        /// <summary>
        /// Occurs when progress has changed.
        /// </summary>
        public event EventHandler<Tuple<int, string>> ProgressChanged;
        /// <summary>
        /// Occurs when [new CAN data].
        /// </summary>
        public event EventHandler<SFDataItem> NewCanData;
        /// <summary>
        /// Occurs when [new command].
        /// </summary>
        public event EventHandler<SFCommand> NewCommand;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseDownloadExecutor"/> class.
        /// </summary>
        public BaseDownloadExecutor(CommandHelper handler)
        {
            this.CommandHelper = handler;
        }

        /// <summary>
        /// Inits the Downoad Executer
        /// </summary>
        public virtual void Init(SMSDownloadSettings settings)
        {
            // This clears a cancel from an earlier run, so the same executor can be used again
            // after Init.
            this.IsCanceled = false;
        }

        /// <summary>
        /// Prepares download.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns></returns>
        public virtual bool PrepareDownload(DownloadFile file)
        {
            this.RaiseProgressChanged(0, Resources.inf_DownloadExecutor_Prepare);
            // When already cancelled, the check is short-circuited and never runs, so no metadata
            // verification or exception happens.
            return !this.IsCanceled && this.check(file);
        }

        /// <summary>
        /// Downloads the specified file.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns></returns>
        public virtual bool Download(DownloadFile file)
        {
            // This returns false rather than throwing, so callers must check the result.
            if (file == null || this.IsCanceled)
            {
                return false;
            }

            this.RaiseProgressChanged(10, Resources.DLStatus_SendingData);
            
            return true;
        }

        /// <summary>
        /// Finishes the download.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns></returns>
        public virtual bool FinishDownload(DownloadFile file)
        {
            this.RaiseProgressChanged(100, Resources.DLStatus_DLSuccessfull);
            return true;
        }

        /// <summary>
        /// Cancels the donwload.
        /// </summary>
        public virtual void Cancel()
        {
            // This only sets the flag. The wait loops and the next step observe it; nothing is
            // interrupted here.
            this.IsCanceled = true;
        }

        /// <summary>
        /// Receives the CAN data.
        /// </summary>
        /// <param name="stramData">The stram data.</param>
        public virtual void ReceiveCANData(SFDataItem stramData)
        {
        }

        /// <summary>
        /// Receives an SFCommand.
        /// </summary> 
        /// <param name="command"></param>
        public virtual void ReceiveSFCommand(SFCommand command)
        {
        }

        /// <summary>
        /// Called on Executor Dispose
        /// </summary>
        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Raises the progress changed.
        /// </summary>
        /// <param name="progress">The progress.</param>
        /// <param name="message">The message.</param>
        protected void RaiseProgressChanged(int progress, string message = null)
        {
            ProgressChanged?.Invoke(this, new Tuple<int, string>(progress, message));
        }

        /// <summary>
        /// Raises the new command.
        /// </summary>
        /// <param name="command">The command.</param>
        protected void RaiseNewCommand(SFCommand command)
        {
            NewCommand?.Invoke(this, command);
        }

        /// <summary>
        /// Raises the new CAN data.
        /// </summary>
        /// <param name="data">The data.</param>
        protected void RaiseNewCANData(CANData data)
        {
            NewCanData?.Invoke(this, data);
        }

        /// <summary>
        /// Throws the error.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <param name="message">The message.</param>
        /// <exception cref="DownloadException"></exception>
        protected void ThrowError(DownloadSteps step, string message)
        {
            // Progress is reported as 0 with the error text before the throw, so listeners see the
            // message even if the exception is caught elsewhere.
            this.RaiseProgressChanged(0, message);
            throw new DownloadException(step, message);
        }

        /// <summary>
        /// Checks the specified file.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns></returns>
        /// <exception cref="DownloadException">
        /// </exception>
        protected virtual bool check(DownloadFile file)
        {

            if (file == null)
            {
                // ThrowError always throws, so execution never continues here with a null file.
                this.ThrowError(DownloadSteps.PrepareDownload, Resources.str_UDS_InvalidDownloadFile);
            }


            // Without a Device the metadata check is skipped and any file passes.
            if (this.Device != null)
            {

                if (file is UpdateContainerFile updateFile)
                {
                    RaiseProgressChanged(1, Resources.inf_DownloadExecutor_VerifyingMetaData);
                    string ret = View_RALBETODownload.VerifyMetafile(this.Device, CommandHelper, updateFile.Container.MetaFile);
                    // VerifyMetafile signals a mismatch by returning a non-blank message; that
                    // text becomes the exception message.
                    if (!string.IsNullOrWhiteSpace(ret))
                    {
                        ThrowError(DownloadSteps.PrepareDownload, ret);
                    }
                }

            }

            return true;
        }


        /// <summary>
        /// Starts the wait for restarted. Coul be used for start a Task an read Wait for restarted
        /// </summary>
        protected virtual void StartWaitForRestarted()
        { }        

        /// <summary>
        /// Determines whether this instance is restarted.
        /// </summary>
        /// <returns>
        ///   A positive value if this instance is restarted, a negative value on failure; otherwise 0.
        /// </returns>
        protected virtual int IsRestarted()
        {
            return 0;
        }

        /// <summary>
        /// Waits for restarted.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="WaitTime">The wait time.</param>
        /// <returns></returns>
        protected bool waitForRestarted(DownloadFile file, long WaitTime = 15 * 60 * 1000)
        {
            if (!(file is UpdateContainerFile))
                return true;

            // The deadline is measured in milliseconds on Environment.TickCount, and the default
            // WaitTime is 15 * 60 * 1000 = 900000, i.e. 15 minutes. Files that are not
            // UpdateContainerFile return true at once without waiting.
            long endTime = Environment.TickCount + WaitTime;
            int ret = 0;

            // The hook runs before polling starts, so a derived class can begin listening for the
            // restart before the first IsRestarted call.
            this.StartWaitForRestarted();

            RaiseProgressChanged(this.SendindDataPercentage + 20, Resources.inf_DownloadExecutor_WaitForRestart);

            while (Environment.TickCount < endTime && !this.IsCanceled)
            {
                // A positive result ends the wait with success. A negative result does not stop
                // the loop; it keeps polling until the deadline or a cancel.
                ret = this.IsRestarted();

                if (0 < ret)
                {
                    return true;
                }

                // DoEvents keeps the Windows Forms message loop running while this thread sleeps,
                // so UI events, including a Cancel, can still be handled between polls.
                System.Windows.Forms.Application.DoEvents();
                // With SendindDataPercentage at 85 the expression starts at 105 and falls linearly
                // towards 95 as the wait runs out (105 + (75 - 85) * elapsed / WaitTime). Math.Min
                // then holds the reported value at 95 for the whole loop.
                RaiseProgressChanged(Math.Min(95, Convert.ToInt32(this.SendindDataPercentage + 20 + ((75d - this.SendindDataPercentage) * (Environment.TickCount - endTime + WaitTime)) / WaitTime)), null);
                Thread.Sleep(200);
            }

            // On timeout the last poll decides: 0 (restarted, no CAN message) passes, -1 fails.
            // A cancel always returns false.
            return 0 <= ret && !this.IsCanceled;
        }

        /// <summary>
        /// Waits for reset.
        /// </summary>
        /// <param name="file">The file.</param>
        protected void waitForReset(DownloadFile file)
        {
            if (!(file is UpdateContainerFile))
                return;

            long WaitTime = 60 * 1000;
            long endTime = Environment.TickCount + WaitTime;

            RaiseProgressChanged(this.SendindDataPercentage + 10, Resources.inf_DownloadExecutor_WaitForRestart);

            // There is no early exit. The reset wait always lasts the full 60 seconds unless
            // IsCanceled becomes true.
            while (Environment.TickCount < endTime && !this.IsCanceled)
            {
                System.Windows.Forms.Application.DoEvents();
                // With 85 the progress rises from 95 to 105 over the minute; at 30 seconds it is
                // 85 + 10 + 10 * 30000 / 60000 = 100. Math.Min caps it at SendindDataPercentage +
                // 20.
                RaiseProgressChanged(Math.Min(this.SendindDataPercentage + 20, Convert.ToInt32(this.SendindDataPercentage + 10 + ((10) * (Environment.TickCount - endTime + WaitTime)) / WaitTime)), null);
                Thread.Sleep(200);
            }
        }


    }
}
