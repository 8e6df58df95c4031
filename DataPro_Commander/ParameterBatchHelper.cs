/*
 * Collects parameter read and write queries for devices on numbered buses into three pending sets
 * and sends them through a command data source, retiring each one as a matching reply arrives. The
 * sets are plain parameter queries keyed by a query ID, plus per (bus, device) batches for the
 * older UAT format and for UATv4. StartBatch arms two timers: the readout timer resends whatever
 * is still pending whenever the data source answers its queue check, and the timeout timer cancels
 * the batch when a whole interval passes in which none of the three sets changed size. The reply
 * handlers ParameterReceived, UATParameterReceived and UATV4ParameterReceived store values in
 * received dictionaries under their own locks, then retire matching queries and advance the
 * progress counters under sendReadOutLock. The wait methods poll IsActive until nothing is
 * pending, report missing or rejected parameters and reset the batch, and the getters read stored
 * values until ClearAllReceivedParameter.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Linq;
using System.ComponentModel;
using System.Data;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using SmartFrame.App.Controls;
using SmartFrame.App.Manager;
using SmartFrame.Basic;
using SmartFrame.Util;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Modules.View.RALBETOCommand.Batch;
using Commander_Properties = SmartFrame.Modules.View.SMSCommand.Properties.Resources;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using PositionUtils = SmartFrame.Modules.View.SMSCommand.CommandUtil;

namespace SmartFrame.Modules.DataPro.Commander
{
    public class ParameterBatchHelper : ParameterBatchHelperUtils
    {
        #region Properties

        #region Definition of delay times

        internal const long BaseCycleDelay = 3500;  // wait period between readouts and timeout checks for all parameters
        internal const long BaseCmdDelayHW = 500;   // wait period between the readout of two single parameters
        internal long ActualCycleDelay = BaseCycleDelay;
        internal long ActualCmdDelay = BaseCmdDelayHW;
        const long BaseCmdDelayVirtual = 100;       
        const long MinDelay = 500;
        #endregion
        // number of received parameter
        uint nofParametersReceived = 0; 
        // number of parameters to get
        uint nofParametersToGet = 0;                
        // the timer to read out the parameters sequentially 
        System.Timers.Timer timerReadOut = new System.Timers.Timer() { AutoReset = false }; 
        // a timer to trigger the missing parameter check 
        System.Timers.Timer timerTimeOut = new System.Timers.Timer();
        // dictionary with the parameters to be sent and to be read back 
        private Dictionary<long, ParameterQueryToSend> parameterQuerysToSend = new Dictionary<long, ParameterQueryToSend>();
        // a lock to sync received with OnEvent call of RALBETONetDLL
        private object receivedParameterLock = new object();  
        // dictionary with parameters values received via OnEvent call of RALBETONetDLL 
        private Dictionary<long, Object> receivedParameter = new System.Collections.Generic.Dictionary<long, Object>();
        // last number of parameter queries with which batch send was triggered
        private int lastParameterQueryCount = -1;
        // last number of parameter queries with which batch send timeout check was triggered
        private int parameterQueryCountForTimeOutCheck = -1;
        // the datasource interface with which to send the commands and receive the results
        private TDataSource<SFCommand> commandOutput = null;
        // an optional progress bar control to show progress
        private SFProgressBar progressBar = null;
        // a background worker object to show progress
        public BackgroundWorker Executor { get; set; }
        // start percentage value to manipulate the progress bars
        public int StartPercentage { get; set; }
        // end percentage value to manipulate the progress bars
        public int EndPercentage { get; set; }

        // the datasource interface with which to send the commands and receive the results
        public TDataSource<SFCommand> CommandOutput
        {
            get { return commandOutput; }
            set { commandOutput = value; }
        }

        // an optional progress bar control to show progress
        public SFProgressBar ProgressBar
        {
            get { return progressBar; }
            set { progressBar = value; }
        }

        /// <summary>
        /// Each time a reply retires a query, the ticks elapsed since that query's FirstSendTick
        /// are added here; ResetBatch clears the collection, so it only covers the current batch.
        /// </summary>
        StatisticsCollection<int> SendTimeStatistics { get; set; } = new StatisticsCollection<int>();

        /// <summary>
        /// Receives the SendAttemptsCount of every query retired by a reply, for example 1 for a
        /// query answered after its first send and 3 for one that needed two resends; cleared by
        /// ResetBatch.
        /// </summary>
        StatisticsCollection<int> SendAttemptsStatistics { get; set; } = new StatisticsCollection<int>();

        // optional parameters (action, parNr, busNr, deviceID), -1 for any bus or device
        private List<Tuple<int, int, int, int>> optionalParameters = new List<Tuple<int, int, int, int>>();
        /// <summary>
        /// Guards optionalParameters in ResetBatch, Dispose, isOptional and
        /// DefineOptionalParameter.
        /// </summary>
        private object optionalParametersLock = new object();

        // a lock to sync sending and reading out of the queries
        private object sendReadOutLock = new object();

        /// <summary>
        /// Reused event argument asking the data source to empty its transmit queue; ClearTXQueues
        /// resets ResultSuccess before each raise and then reads the SyncAwnser the data source
        /// leaves in it.
        /// </summary>
        private DataEventArgs clearTXQueueDataEventArgs = new DataEventArgs(null, SyncType.ClearTXQueue);
        /// <summary>
        /// Reused event argument for the queue check in CheckForQueueLength, which zeroes OutputLen
        /// and ResultSuccess before every raise so a previous answer is not read again.
        /// </summary>
        private DataEventArgs queueLengthDataEventArgs = new DataEventArgs(null, SyncType.CheckTXQueueLength);
        /// <summary>
        /// One command object serves every send: SendCommand clears and refills its Parameters list
        /// before each raise and takes the first entry of its Results list as the outcome, and
        /// StartBatch empties Results at the start of a batch.
        /// </summary>
        private SFCommand sfCommandToSend = new SFCommand(SFCommandSwitch.SendSMS);

        /// <summary>
        /// Default number of send attempts after which an optional query is pruned before the next
        /// resend pass.
        /// </summary>
        public const int DefBadConnectionThreashold = 2;
        /// <summary>
        /// Static, so a change applies to every helper in the process. With the value 2, an
        /// optional plain query that has been sent twice without a reply is removed at the start of
        /// the third pass and is then no longer waited for.
        /// </summary>
        public static int BadConnectionThreashold = DefBadConnectionThreashold;

        #region UAT handling

        // batches of UAT queries per bus and device
        private Dictionary<Tuple<int, int>, UATBatchToSend> UATBatches = new Dictionary<Tuple<int, int>, UATBatchToSend>();
        // last number of UAT queries with which batch send was triggered
        private int lastUATParameterQueryCount = -1;
        // last number of UAT queries with which batch send timeout check was triggered
        private int uatParameterQueryCountForTimeOutCheck = -1;
        // a lock to sync received with OnEvent call of RALBETONetDLL
        private object receivedUDTParameterLock = new object();
        // dictionary with parameters values received via OnEvent call of RALBETONetDLL 
        private Dictionary<UATResponse, object> receivedUATParameter = new Dictionary<UATResponse, object>();
        #endregion
        #region UATV4 handling

        /// <summary>
        /// UATv4 queries grouped per (bus, device) key; filled by AddUATv4ParameterQueryToSend,
        /// drained by UpdateUATv4Batch as replies arrive and by SendUATBatches for queries that
        /// expect no reply.
        /// </summary>
        private Dictionary<Tuple<int, int>, UATBatchToSend> UATv4Batches = new Dictionary<Tuple<int, int>, UATBatchToSend>();
        // last number of UATv4 queries with which batch send was triggered
        private int lastUATv4ParameterQueryCount = -1;
        // last number of UATv4 queries with which batch send timeout check was triggered
        private int uatv4ParameterQueryCountForTimeOutCheck = -1;
        /// <summary>
        /// Upper limit handed to CreateCommandQueue when a UAT batch is split into commands;
        /// ResetBatch sets it back to the default after every batch.
        /// </summary>
        private int MaxNumberOfCommandsPerBatch { get; set; } = CommandUtil.DefaultMaxNumberOfUATv4Commands;
        #endregion
        #region Batch locks

        /// <summary>
        /// One BatchLock per master device returned by GetMasterDeviceMapping, rebuilt at every
        /// StartBatch; UAT batches of devices mapped to the same master get the same lock object,
        /// and SendParameter only sends a batch while it holds its lock.
        /// </summary>
        private Dictionary<IDevice, BatchLock> BatchLocks = new Dictionary<IDevice, BatchLock>();
        /// <summary>
        /// Lock handed to every UAT batch whose device has no entry in the master mapping.
        /// </summary>
        private BatchLock GlobalUATBatchLock;
        #endregion
        #region Timer and events
        /// <summary>
        /// Interval in milliseconds that the readout timer is rearmed with after a pass; the first
        /// pass of a batch runs after 10 ms instead.
        /// </summary>
        public double TimerInterval { get; set; } = 500;
        /// <summary>
        /// in digits after the comma (negative value for no check: therefore -1 from HW: exact=0)
        /// </summary>
        public int DigitsToCheck { get; set; } = -1;
        //Cancellation token used in the async task wrapper class calls
        protected CancellationToken CancelToken { get; set; } = CancellationToken.None;
        /// <summary>
        /// Set while timerReadOut_Tick is sending; a tick that finds it set returns at once, and
        /// IsActive does not restart the readout timer while it is set, so two sending passes do
        /// not overlap.
        /// </summary>
        private bool inSendingQueries = false;
        /// <summary>
        /// When false, plain parameter queries handed to AddToBatch are only logged (if enabled)
        /// and discarded; the UAT paths ignore this flag.
        /// </summary>
        public bool AllowParProtocol { get; set; } = true;

        #endregion
        #endregion
        #region Construction and destruction
        /// <summary>
        /// Runs caller actions for DoBatch and DoBatchAsync.
        /// </summary>
        public ActionSynchronizer Synchronizer { get; private set; } = new ActionSynchronizer();
        /// <summary>
        /// The readout timer fires once per Start because AutoReset is false, and StartBatch
        /// replaces its 200 ms default; the timeout timer repeats with the base class
        /// DefaultTimeout, but its handler stops and restarts it itself.
        /// </summary>
        public ParameterBatchHelper()
        {
            timerReadOut.Interval = 200;
            timerReadOut.Elapsed += new System.Timers.ElapsedEventHandler(timerReadOut_Tick);

            timerTimeOut.Interval = ParameterBatchHelperUtils.DefaultTimeout;
            timerTimeOut.Elapsed += new System.Timers.ElapsedEventHandler(timerTimeOut_Elapsed);
        }

        /// <summary>
        /// ResetBatch runs first so timers stop and pending queries and locks are gone before
        /// anything is nulled; the worker is then asked to cancel, the timers are unhooked and
        /// disposed, and the collections are set to null.
        /// </summary>
        public virtual void Dispose()
        {
            ResetBatch();

            if (ProgressBar != null)
            {
                ProgressBar = null;
            }
            if (Executor != null)
            {
                Executor.CancelAsync();
                // Polls the worker about every 30 ms for roughly one second (34 rounds from 1000
                // down by 30) and stops waiting after that, dropping the reference either way.
                for (int i = 1000; i > 0; i -= 30)
                {
                    if (!Executor.IsBusy)
                        break;
                    Thread.Sleep(30);
                }
                Executor = null;
            }

            if (timerReadOut != null)
            {
                timerReadOut.Stop();
                timerReadOut.Elapsed -= timerReadOut_Tick;
                timerReadOut.Dispose();
                timerReadOut = null;
            }
            if (timerTimeOut != null)
            {
                timerTimeOut.Stop();
                timerTimeOut.Elapsed -= timerTimeOut_Elapsed;
                timerTimeOut.Dispose();
                timerTimeOut = null;
            }
            // Nulling these makes AddToBatch, AddUATParameterQueryToSend and
            // AddUATv4ParameterQueryToSend return early if they are still called after disposal.
            parameterQuerysToSend?.Clear();
            parameterQuerysToSend = null;
            ClearBatches(UATBatches);
            UATBatches = null;
            ClearBatches(UATv4Batches);
            UATv4Batches = null;

            lock(optionalParametersLock)
            {
                optionalParameters?.Clear();
                optionalParameters = null;
            }
        }

        /// <summary>
        /// Empties each batch's own contents before emptying the dictionary; a null dictionary, as
        /// left by Dispose, is accepted and ignored.
        /// </summary>
        private void ClearBatches(Dictionary<Tuple<int, int>, UATBatchToSend> batches)
        {
            if (batches == null)
            {
                return;
            }

            foreach (var batch in batches.Values)
            {
                batch.Clear();
            }

            batches.Clear();
        }
        #endregion

        #region Progress 
        /// <summary>
        /// Used to call UpdateProgressBar again on the progress bar's UI thread.
        /// </summary>
        private delegate void UpdateProgressBarDelegate();

        /// <summary>
        /// sets the progress bar with progress of send parameter
        /// </summary>
        public void UpdateProgressBar()
        {
            // The worker progress is updated on every call and on every thread, whether or not a
            // progress bar is attached.
            UpdateExecutor();

            if (progressBar == null)
            {
                return;
            }
            // Off the UI thread the method re-runs itself through a synchronous Invoke.
            // Monitor.TryEnter on the bar lets only one thread marshal at a time; a second thread
            // that finds the bar busy skips the update instead of queuing a blocked Invoke.
            if (progressBar.InvokeRequired)
            {
                if (!Monitor.TryEnter(progressBar))
                    return;
                try
                {
                    progressBar.Invoke(new UpdateProgressBarDelegate(UpdateProgressBar));
                }
                finally
                {
                    Monitor.Exit(progressBar);
                }
                return;
            }

            // The bar is used as a percentage scale, so a smaller maximum is raised to 100 first.
            if (progressBar.Maximum < 100)
                progressBar.Maximum = 100;

            if (nofParametersToGet > 0)
            {
                if (nofParametersReceived < nofParametersToGet)
                {
                    // Computed in unsigned arithmetic before the conversion: with 7 of 20 expected
                    // values received, 700 / 20 gives 35, and the bar text shows 7/20.
                    int value = Convert.ToInt32((nofParametersReceived * 100) / nofParametersToGet);
                    progressBar.Value = value > 100 ? 100 : value;
                    progressBar.BackColor = Color.Orange;
                    progressBar.ForeColor = Color.YellowGreen;
                    progressBar.Text = nofParametersReceived.ToString() + "/" + nofParametersToGet.ToString();
                }
                else if (nofParametersReceived >= nofParametersToGet)
                {
                    progressBar.Value = 100;
                    progressBar.ForeColor = Color.YellowGreen;
                }
                // When the expected count is reached it is zeroed, so later calls leave the bar as
                // it is and skip this block until new queries are counted; UpdateExecutor does the
                // same reset.
                if (nofParametersReceived == nofParametersToGet)
                {
                    nofParametersToGet = 0;
                }
            }

            progressBar.Invalidate();

            // A cancelled batch is marked by a red background regardless of the value shown.
            if (Canceled)
            {
                progressBar.BackColor = Color.Red;
            }
        }

        /// <summary>
        /// sets the progress value of the background worker thread
        /// </summary>
        public void UpdateExecutor()
        {
            if (Executor == null)
            {
                return;
            }

            // A cancellation requested through the worker cancels the whole batch here, which
            // empties all pending queries and makes IsActive return false, ending any wait loop.
            if (Executor.CancellationPending)
            {
                CancelBatch();
                return;
            }

            // Starts at 100 so a batch with no expected readbacks, or one already counted
            // complete, reports as finished.
            int value = 100;
            if (nofParametersToGet > 0)
            {
                if (nofParametersReceived < nofParametersToGet)
                {
                    value = Convert.ToInt32((nofParametersReceived * 100) / nofParametersToGet);
                    if(value > 100)
                    {
                        value = 100;
                    }
                }
                if (nofParametersReceived == nofParametersToGet)
                {
                    nofParametersToGet = 0;
                }
            }

            // The raw percentage is mapped into the caller's range: with StartPercentage 20,
            // EndPercentage 60 and 50 percent received, 20 + 40 * 50 / 100 reports 40. If
            // EndPercentage is below StartPercentage the raw value is reported unchanged.
            if (EndPercentage >= StartPercentage)
            {
                value = StartPercentage + (EndPercentage - StartPercentage) * value / 100;
            }

            // Zero is never reported, so a fresh batch does not push the worker back to 0.
            if (0 < value)
            {
                Executor.ReportProgress(value);
            }
        }
        #endregion

        #region Batch Transmissions 
        /// <summary>
        /// returns true if all parameters are received
        /// </summary>
        public bool IsActive
        {
            get
            {
                lock (sendReadOutLock)
                {
                    // Active means not cancelled and at least one query left in any of the three
                    // pending sets.
                    bool active = !Canceled && 0 != nofParameterQueries;
                    if (active)
                    {
                        // Reading IsActive also restarts the readout timer when it has stopped and
                        // no pass is running; a pass that found the data source unavailable does
                        // not rearm the timer, so the polling of the wait loops keeps such a batch
                        // being resent.
                        if ((false == inSendingQueries) && (timerReadOut?.Enabled == false))
                        {
                            timerReadOut?.Start();
                        }
                    }

                    return active;
                }
            }
        }

        /// <summary>
        /// is the receive canceled?
        /// </summary>
        public bool Canceled { get; private set; }

        /// <summary>
        /// cancels the send batch and removes all parameter queries
        /// </summary>
        public void CancelBatch()
        {
            // ResetBatch clears Canceled, so the flag must be set after it for the cancellation to
            // be visible to IsActive and the wait methods.
            ResetBatch();
            Canceled = true;
        }

        /// <summary>
        /// removes all parameters from the list and turns timer off
        /// </summary>
        public void ResetBatch()
        {
            // Stops both timers, zeroes the progress counters, drops optional definitions, batch
            // locks and all pending queries, and empties the statistics; any exception is
            // swallowed. The received value dictionaries are left untouched, so results stay
            // readable until ClearAllReceivedParameter.
            try
            {
                MaxNumberOfCommandsPerBatch = CommandUtil.DefaultMaxNumberOfUATv4Commands;
                timerTimeOut?.Stop();
                timerReadOut?.Stop();
                nofParametersToGet = 0;
                nofParametersReceived = 0;
                lock (optionalParametersLock)
                {
                    optionalParameters?.Clear();
                }
                // Locks are disposed before the batches are cleared; the sets are then emptied
                // under sendReadOutLock so a reply handler cannot be retiring a query at the same
                // moment.
                DisposeBatchLocks();
                lock (sendReadOutLock)
                {
                    parameterQuerysToSend?.Clear();
                    ClearBatches(UATBatches);
                    ClearBatches(UATv4Batches);
                }

                SendTimeStatistics.Clear();
                SendAttemptsStatistics.Clear();
                Canceled = false;
            }
            catch
            { }
        }


        /// <summary>
        /// starts the batch process and sends all the batched parameter sequentially
        /// </summary>
        /// <returns></returns>
        public bool StartBatch(bool forceFirstSend = true)
        {
            // With nothing queued, no timer is armed and false is returned.
            if (0 == nofParameterQueries)
            {
                return false;
            }

            sfCommandToSend.Results.Clear();
            Canceled = false;

            // The timeout snapshots and the last-sent counts are set to the present sizes; the
            // send methods only send while a count is unchanged since the previous pass, so equal
            // values here let the first pass send everything.
            updateParCountForTOCheck();
            updateLastParCount();

            updateUATCountForTOCheck();
            updateLastUATCount();

            updateUATv4CountForTOCheck();
            updateLastUATv4Count();
            // Locks are assigned here, after all queries were added, because SetBatchLocks walks
            // the batches that exist now.
            SetBatchLocks();

            // The result of the queue clearing is not checked; sending proceeds either way.
            ClearTXQueues();

            // start the timer to send the parameter
            timerReadOut.Interval = 10;
            // The timer is armed at 10 ms even when a forced send follows; if it fires during the
            // forced pass, inSendingQueries makes that tick return without sending.
            timerReadOut.Start();
            if (forceFirstSend)
            {
                // The forced pass runs synchronously on the caller's thread, so the first commands
                // are handed to the data source before StartBatch returns.
                this.timerReadOut_Tick(null, null);
            }

            // start the timer to check for missing parameter (instead of calling StartAndWaitForBatch())
            if (!Canceled)
            {
                // Stop before Start restarts the full timeout interval; the timeout is not armed
                // when the batch was cancelled during the forced pass.
                timerTimeOut.Stop();
                timerTimeOut.Start();
            }

            return true;
        }

        private bool ClearTXQueues()
        {
            // The data source reports through SyncAwnser and only ErrorOccured counts as failure.
            // Without a CommandOutput nothing is raised and the answer left from the previous use
            // is read.
            clearTXQueueDataEventArgs.ResultSuccess = false;
            CommandOutput?.RaiseNewDataEvent(clearTXQueueDataEventArgs);
            return SyncAwnserType.ErrorOccured != clearTXQueueDataEventArgs.SyncAwnser;
        }

        /// <summary>
        /// starts the batch process, waits for transmission and parameter acknowledge before returning
        /// </summary>
        /// <returns></returns>
        public bool StartAndWaitForBatch()
        {
            return StartAndWaitForBatch(null);
        }

        /// <summary>
        /// wrapper for async calls
        /// </summary>
        /// <returns></returns>
        public async Task<bool> StartAndWaitForBatchAsync()
        {
            return await StartAndWaitForBatchAsync(CancellationToken.None);
        }
        /// <summary>
        /// wrapper for async calls
        /// </summary>
        /// <returns></returns>
        public async Task<bool> StartAndWaitForBatchAsync(CancellationToken cancelToken)
        {
            // The token is kept in CancelToken, which the wait loop polls every 50 ms, so
            // cancelling during the run makes the loop return false rather than throw. Task.Run
            // throws TaskCanceledException only when the token is cancelled before the task
            // starts, and the batch is then cancelled here.
            CancelToken = cancelToken;
            bool success = false;

            try
            {
                success = await Task.Run(() => { return StartAndWaitForBatch(); }, cancelToken);
            }
            catch (TaskCanceledException)
            {
                CancelBatch();
            }

            // Reset so a later synchronous wait is not stopped by this call's token.
            CancelToken = CancellationToken.None;
            return success;
        }

        /// <summary>
        /// starts the batch process, waits for transmission and parameter acknowledge before returning
        /// </summary>
        /// <returns></returns>
        public bool StartAndWaitForBatch(BackgroundWorker bgw)
        {
            bool timeOutOccured;
            // An Executor set by the caller keeps its own percentage range and stays in place
            // after the call.
            if (Executor != null) //Executor is already external
                return StartAndWaitForBatchWithTimeOut(-1, out timeOutOccured);
            
			//Executor is local
            try
            {
                // Otherwise the passed worker is installed only for this call and gets the full 0
                // to 100 range; with a null worker only the progress bar shows progress.
                Executor = bgw;
                if (bgw != null)
                {
                    StartPercentage = 0;
                    EndPercentage = 100;
                }
                return StartAndWaitForBatchWithTimeOut(-1, out timeOutOccured);
            }
            finally
            {
                if (bgw != null)
                {
                    // The local worker always ends at EndPercentage, 100 here, even when the batch
                    // failed or was cancelled.
                    bgw.ReportProgress(this.EndPercentage);
                }
                Executor = null;
                StartPercentage = EndPercentage = 0;
            }
        }

        /// <summary>
        /// starts the batch process, waits for transmission and returns after receipt of all parameters
        /// or after timeout
        /// </summary>
        /// <returns></returns>
        public bool StartAndWaitForBatchWithTimeOut(int timeoutMS, out bool timeOutOccured)
        {
            // A zero or negative timeout waits without limit; StartAndWaitForBatch passes -1.
            timeOutOccured = false;

            if (0 == nofParameterQueries)
            {
                // An empty batch counts as success without starting anything.
                return true;
            }

            // Deadline as a tick count; ThreadUtils.TimeoutReached compares it with the present
            // tick count in each round.
            int endTickCount = Environment.TickCount + timeoutMS;

            try
            {
                // No forced first pass here: the readout timer sends after 10 ms while this thread
                // enters the wait loop.
                if (!StartBatch(false))
                {
                    return false;
                }

                // Each round checks worker cancellation, the token and the deadline, then sleeps
                // 50 ms and refreshes the progress. The loop ends when every pending query has
                // been retired or the batch was cancelled, for example by the timeout timer after
                // a silent interval.
                while (IsActive)
                {
                    if ((Executor != null) && Executor.CancellationPending)
                    {
                        return false;
                    }
                    if (CancelToken.IsCancellationRequested)
                    {
                        return false;
                    }
                    if ((timeoutMS > 0) && ThreadUtils.TimeoutReached(endTickCount))
                    {
                        timeOutOccured = true;
                        return false;
                    }

                    Thread.Sleep(50);
                    UpdateProgressBar();
                }

                // Even with every query retired, the call fails when the received dictionaries
                // hold not-found entries or final UAT error results for non-optional parameters;
                // those dictionaries also keep entries from earlier batches until
                // ClearAllReceivedParameter.
                if (CheckForMissingParameter())
                {
                    return false;
                }

                // False here means the batch was cancelled, by the timeout timer, the worker or
                // CancelBatch.
                return !Canceled;
            }
            catch
            { }
            finally
            {
                // Runs on every exit, including the early returns after cancellation or timeout,
                // so the pending queries and timers of the batch never outlive the call; received
                // values remain.
                ResetBatch();
            }

            // Only reached when an exception was swallowed above; that case is reported as a
            // timeout.
            timeOutOccured = true;
            return false;
        }

        /// <summary>
        /// Starts the batch without waiting
        /// </summary>
        public void StartAndFinalizeBatch()
        {
            // Waits like StartAndWaitForBatch, then discards the received values as well, so
            // nothing is left to read afterwards.
            try
            {
                StartAndWaitForBatch();
            }
            catch
            { }
            finally
            {
                ResetBatch();
                ClearAllReceivedParameter();
            }
        }

        /// <summary>
        /// resend the parameter query to the RALBETO-Nets
        /// </summary>
        private void timerTimeOut_Elapsed(Object sender, System.Timers.ElapsedEventArgs e)
        {
            // The timer repeats by default; stopping it first keeps a long handler from
            // overlapping the next elapse, and it is restarted at the end only while work remains.
            timerTimeOut.Stop();

            if (0 == nofParameterQueries)
            {
                return;
            }

            // Each None flag compares a set's present size with the snapshot from StartBatch or
            // the previous elapse. With 10 plain queries at the snapshot and still 10 now, and
            // both UAT totals unchanged, nothing was answered, removed or pruned in a whole
            // interval, so the batch is cancelled; had 10 become 7, the snapshot moves to 7 and
            // the timer is rearmed.
            if (NoneParReceived && NoneUATReceived && NoneUATv4Received)
            {
                CancelBatch();

                // the error text of the command view is logged in the culture of this module
                Commander_Properties.Culture = Properties.Resources.Culture;
                LogFileManager.Instance.WriteToLogFile(Commander_Properties.error_NoReplies, SwitchLevel.Info);

                return;
            }

            // New snapshots, so the next elapse measures progress within the next interval only.
            updateParCountForTOCheck();
            updateUATCountForTOCheck();
            updateUATv4CountForTOCheck();

            timerTimeOut.Start();
        }

        /// <summary>
        /// resend the parameter query to the RALBETO-Nets
        /// </summary>
        private void timerReadOut_Tick(Object sender, System.Timers.ElapsedEventArgs e)
        {
            // Read without a lock; an overlapping tick simply does nothing, and since the timer
            // does not repeat, it stays stopped until a later pass or IsActive restarts it.
            if (inSendingQueries)
            {
                return;
            }
            try
            {
                inSendingQueries = true;

                // A pass only runs when the data source answers the queue check without
                // ErrorOccured. The timer is stopped before sending so it cannot fire again during
                // a slow pass.
                if (CheckForQueueLength())
                {
                    // stop the timer
                    timerReadOut.Stop();

                    //remove and send all queries
                    bool parametersSent = SendAllParameterQuerys();

                    // The timer is only rearmed, at TimerInterval, when the data source still
                    // answers after the pass and the batch was not cancelled.
                    if (CheckForQueueLength())
                    {
                        if (false == Canceled)
                        {
                            // parametersSent is true whenever any pending set still holds queries
                            // after the pass, so resending continues at TimerInterval until
                            // replies have drained them.
                            if (parametersSent)
                            {
                                timerReadOut.Interval = TimerInterval;
                                timerReadOut.Start();
                            }
                            else //Version mismatch?, maybe nothing sent...
                            {
                                // With nothing left after the pass, or after a cancellation, the
                                // timeout timer is stopped so it cannot cancel a batch that has
                                // ended.
                                timerTimeOut?.Stop();
                            }
                        }
                        else
                        {
                            timerTimeOut?.Stop();
                        }
                    }
                }
            }
            finally
            {
                inSendingQueries = false;
            }
        }

        /// <summary>
        /// Prunes optional queries with at least threashold send attempts from the plain set and
        /// from both UAT batch sets.
        /// </summary>
        private void RemoveOptionalQueries(int threashold = DefBadConnectionThreashold)
        {
            removeOptionalParQueries(threashold);
            removeOptionalUATQueries(threashold);
            removeOptionalUATv4Queries(threashold);
        }


        /// <summary>
        /// sends all parameter queries to the DataSource for transmission
        /// </summary>
        private bool SendAllParameterQuerys()
        {
            // Pruning runs before sending so optional queries that reached the threshold are not
            // sent again.
            RemoveOptionalQueries(BadConnectionThreashold);

            // Each send method returns how many queries of its kind are still pending after its
            // pass, not how many commands went out.
            var numberOfSentQueriesForUATv1_3 = SendUATv1_3Batches();

            var numberOfSentQueriesForUATv4 = SendUATv4Batches();

            // The sum is therefore positive whenever anything remains pending, which is what
            // timerReadOut_Tick uses to rearm the readout timer.
            var numberOfSentQueriesForParameters = sendParameterQueries();

            // Publish remaining device related pending queries for monitoring
            PublishPendingQueries();

            // true if at least one parameter was sent
            return 0 < numberOfSentQueriesForParameters + numberOfSentQueriesForUATv1_3 + numberOfSentQueriesForUATv4;
        }

        private void PublishPendingQueries()
        {
            // Only plain parameter queries go into the snapshot, grouped by how often they have
            // been sent; the UAT pending sets are not included.
            var globalSnapshot = new PendingQueriesSnapshot("Parameters");

            globalSnapshot.AddQueries(ParPendingQueries);

            PublishPendingQueries(globalSnapshot);
        }

        private void PublishPendingQueries(PendingQueriesSnapshot snapshot)
        {
            if (snapshot == null)
                return;

            // Subscribers run synchronously on the thread of the sending pass, usually a timer
            // thread, and the pass continues only after they return.
            NewPendingQueries?.Invoke(this, snapshot);
        }

        public event EventHandler<PendingQueriesSnapshot> NewPendingQueries;
            

        /// <summary>
        /// checks in the DataSource for a queue with several commands, only sends commands if queue is empty
        /// </summary>
        /// <returns></returns>
        private bool CheckForQueueLength()
        {
            // Without a data source, no pass can run.
            if (CommandOutput == null)
                return false;

            queueLengthDataEventArgs.OutputLen = 0;
            queueLengthDataEventArgs.ResultSuccess = false;

            // The data source fills in OutputLen and SyncAwnser; only an ErrorOccured answer
            // blocks the pass, and the reported length is not evaluated here.
            CommandOutput.RaiseNewDataEvent(queueLengthDataEventArgs);

            return queueLengthDataEventArgs.SyncAwnser != SyncAwnserType.ErrorOccured;
        }

        /// <summary>
        /// sends the command on the data source but does not wait until data was sent, this is handled by the received updates
        /// </summary>
        private bool SendCommand(SmartFrame.Modules.View.SMSCommand.SMSCommand ralbetoCommandToSend, ParameterQueryToSend pqts)
        {
            if (CommandOutput == null)
                return false;

            sfCommandToSend.Parameters.Clear();
            sfCommandToSend.Parameters.Add(ralbetoCommandToSend);
            // A position query carries its dictionary of position values as a second command
            // parameter next to the command itself.
            if ((pqts != null) && (pqts.Value is Dictionary<PositionUtils.SensorPositionSetupValues, float>))
            {
                sfCommandToSend.Parameters.Add(pqts.Value);
            }
            CommandOutput.RaiseNewDataEvent(new DataEventArgs(sfCommandToSend));

            // The outcome is the first entry of the shared Results list cast to bool; an empty
            // list counts as failure.
            if (0 >= sfCommandToSend.Results.Count)
                return false;

            return ((bool)sfCommandToSend.Results[0]);
        }

        /// <summary>
        /// updates the value of nofCommandsReceived of the selected query in dictionary
        /// if all commands are acknowldeged the timer is stopped
        /// </summary>
        private void UpdateBatchReceive()
        {
            // Called by the reply handlers while they hold sendReadOutLock, right after a query
            // was retired.
            nofParametersReceived++;
            // When the last pending query of all three sets is gone, resending stops; the timeout
            // timer finds nothing pending at its next elapse and stays off.
            if (0 == nofParameterQueries)
            {
                timerReadOut.Stop();
            }
            UpdateExecutor();
        }

        /// <summary>
        /// clears received parameter dictionary
        /// </summary>
        public void ClearAllReceivedParameter()
        {
            // Empties both the plain and the UAT received dictionaries, leaving nothing for the
            // GetReceived methods or CheckForMissingParameter.
            clearReceivedParameterList();
            clearReceivedUDTParameterList();
        }

        #endregion // Batch Transmissions

        #region Query Handling 

        private bool NoneParReceived
        {
            get
            {
                // True when the plain set has the same size as at the last timeout snapshot.
                return parameterQueryCountForTimeOutCheck == parameterQuerysToSend.Count;
            }
        }

        /// <summary>
        /// Groups pending plain queries by send attempts: three queries sent once and one sent
        /// twice give {1: three queries, 2: one query}. Null once the set has been disposed.
        /// </summary>
        private Dictionary<int, IEnumerable<ParameterQueryToSend>> ParPendingQueries =>
            parameterQuerysToSend?.Values.GroupBy(a => a.SendAttemptsCount).ToDictionary(a => a.Key, b => b.AsEnumerable());

        private ParameterQueryToSend findParQuery(int busNr, int deviceID, int action, int parNr)
        {
            // Linear search by the four numbers; DefineOptionalParameter calls it while holding
            // sendReadOutLock.
            return parameterQuerysToSend.Values.FirstOrDefault(a => (a.Action == action) && (a.ParNr == parNr) && (a.BusNr == busNr) && (a.DeviceID == deviceID));
        }

        private List<long> getListOfNotFoundParameter()
        {
            lock (receivedParameterLock)
            {
                // Keys whose stored value prints as NotFoundString, that is replies that reported
                // the parameter as not found.
                return receivedParameter.Where(a => a.Value.ToString().Equals(NotFoundString)).Select(b => b.Key).ToList();
            }
        }

        public void clearReceivedParameterList()
        {
            lock (receivedParameterLock)
            {
                receivedParameter.Clear();
            }
        }

        private void checkForNoConnection()
        {
            lock (receivedParameterLock)
            {
                // Logs a warning when more than three readbacks were expected and none arrived;
                // with 5 expected and 0 received the warning is written, with 3 expected it is
                // not.
                if ((nofParametersToGet > 3) && (nofParametersReceived == 0))
                {
                    ErrorManager.Error(Commander_Properties.stringNoConnection, SwitchLevel.Warning);
                }
            }
        }

        private void updateLastParCount()
        {
            // Read by sendParameterQueries to decide whether the set was stable since the previous
            // pass.
            lastParameterQueryCount = parameterQuerysToSend?.Count ?? 0;
        }

        private void updateParCountForTOCheck()
        {
            // Snapshot for NoneParReceived.
            parameterQueryCountForTimeOutCheck = parameterQuerysToSend?.Count ?? 0;
        }

        private void removeOptionalParQueries(int threashold)
        {
            // Keys are collected into a list first because removing entries while enumerating a
            // Dictionary throws.
            var optionalQueryIDs = parameterQuerysToSend.Where(a => a.Value.IsOptional && (a.Value.SendAttemptsCount >= threashold)).Select(b => b.Key).ToList();
            foreach (var queryID in optionalQueryIDs)
            {
                parameterQuerysToSend.Remove(queryID);
            }
        }

        /// <summary>
        /// The dummy argument is not used. readOnly and noReadBack are folded into a mode by
        /// GetRWMode, and deviceID -1 is labelled by GetDeviceString.
        /// </summary>
        public void AddToBatch(int busNr, int deviceID, int action, int parNr, Object value, bool readOnly, string dummy,
                                bool noReadBack = false)
        {
            // A double is narrowed to float so that the data type becomes VirtualFloat. Any other
            // value is treated as Int.
            if (value is double)
            {
                value = (float)(double)value;
            }

            DataTypes type = (value is float) ? DataTypes.VirtualFloat : DataTypes.Int;

            AddToBatch(busNr, deviceID, action, parNr, value, GetRWMode(readOnly, noReadBack), type, CommandUtil.Bus(busNr), GetDeviceString(deviceID), noReadBack);
        }

        public void AddWriteToBatch(int busNr, int deviceID, int action, int parNr, int value)
        {
            // Queued as WriteRead, so a reply retires the query only when its read-back value
            // equals value.
            AddToBatch(busNr, deviceID, action, parNr, value, ReadWriteModes.WriteRead, DataTypes.Int, CommandUtil.Bus(busNr), deviceID.ToString(), false);
        }

        public void AddWriteToBatch(int busNr, int deviceID, int action, int parNr, float value)
        {
            // The value is rounded with CalcUtil.RoundTo2Decimals, and that rounded value is what
            // the read-back comparison uses.
            AddToBatch(busNr, deviceID, action, parNr, CalcUtil.RoundTo2Decimals(value), ReadWriteModes.WriteRead, DataTypes.VirtualFloat, CommandUtil.Bus(busNr), deviceID.ToString(), false);
        }

        public void AddToBatch(int busNr, int deviceID, int action, int parNr, int value,
                                ReadWriteModes mode)
        {
            // noReadBack is derived from the mode: only Write queries are sent once without
            // waiting for a reply.
            AddToBatch(busNr, deviceID, action, parNr, value, mode, DataTypes.Int, CommandUtil.Bus(busNr), deviceID.ToString(), (ReadWriteModes.Write == mode));
        }

        public void AddToBatch(int busNr, int deviceID, int action, int parNr, float value,
                                ReadWriteModes mode)
        {
            // Unlike the int overload, noReadBack is always false here, whatever the mode.
            AddToBatch(busNr, deviceID, action, parNr, CalcUtil.RoundTo2Decimals(value), mode, DataTypes.VirtualFloat, CommandUtil.Bus(busNr), deviceID.ToString(), false);
        }

        public void AddToBatch(int busNr, int deviceID, int action, int parNr, Object value,
                                ReadWriteModes rwMode, DataTypes parDataType, string busString, string deviceString, bool noReadBack)
        {
            ParameterQueryToSend pqts = new ParameterQueryToSend(busNr, deviceID, action, parNr, value, rwMode, parDataType, busString, deviceString, noReadBack);
            AddToBatch(pqts);
        }


        /// <summary>
        /// add Parameter to dictionary
        /// </summary>
        public void AddToBatch(ParameterQueryToSend pqts)
        {
            if (parameterQuerysToSend == null)
            {
                return;
            }

            // With the parameter protocol disabled the query is dropped here, so it is neither
            // sent nor counted.
            if (!AllowParProtocol)
            {
                if (CommandUtil.LogCmdAdd)
                {
                    string logString = String.Format("ParQueued              {3}, Dev{2}, Act{0}, Par {1}, Value: {5}, Query: 0x{4:X12} no more supported in Traffic UI", 
                                                pqts.Action.ToString().PadLeft(5), pqts.ParNr.ToString().PadLeft(3), 
                                                pqts.DeviceID.ToString().PadLeft(3), CommandUtil.Bus(pqts.BusNr).PadLeft(10),
                                                pqts.QueryID, pqts.Value);
                    LogFileManager.Instance.WriteToLogFile(logString, SwitchLevel.Verbose);
                }
                return;
            }

            // if par was not batched until now...
            if (!parameterQuerysToSend.ContainsKey(pqts.QueryID))
            {
                if (CommandUtil.LogCmdAdd)
                {
                    string logString = String.Format("ParQueued              {3}, Dev{2}, Act{0}, Par {1}, Value: {5}, Query: 0x{4:X12}", 
                                                pqts.Action.ToString().PadLeft(5), pqts.ParNr.ToString().PadLeft(3), 
                                                pqts.DeviceID.ToString().PadLeft(3), CommandUtil.Bus(pqts.BusNr).PadLeft(10),
                                                pqts.QueryID, pqts.Value);
                    LogFileManager.Instance.WriteToLogFile(logString, SwitchLevel.Verbose);
                }

                // A query ID is added only once per batch: queuing a write of 5 and then of 7 to
                // the same bus, device, action and parameter keeps the first query with 5 and
                // ignores the second.
                parameterQuerysToSend.Add(pqts.QueryID, pqts);

                // Only queries that expect a reply raise the expected count that drives progress
                // and the no-connection warning.
                if(ReadWriteModes.Write != pqts.ReadWriteMode)
                    nofParametersToGet++;
            }
        }

        /// <summary>
        /// Sends all queries from the internal list of all parameter queries that have to send and returns the number of queries
        /// </summary>
        private int sendParameterQueries()
        {
            // Cannot and need not send parameter queries if parameterQuerysToSend is null
            if (parameterQuerysToSend == null)
            {
                // The set is null after Dispose.
                return 0;
            }

            // send all query values only if the number of elements in the dictionary is unchanged, else do not send anything
            var queriesToSend = lastParameterQueryCount == parameterQuerysToSend.Count ? parameterQuerysToSend.Values.ToList<ParameterQueryToSend>() : new List<ParameterQueryToSend>();

            // The set is sent only if its size equals the count recorded at the end of the
            // previous pass. With 10 queued and a last count of 10, all 10 go out; if a reply then
            // retires 2, the next pass sees 8 against 10, sends nothing and records 8, and the
            // pass after that sends the remaining 8. Additions by a caller defer sending the same
            // way.
            int querysToSendCount = queriesToSend.Count;
            if (querysToSendCount > 0)
            {
                int sentCount = 0;
                List<long> notSentQueries = new List<long>();

                for (int i = 0; i < queriesToSend.Count; i++)
                {
                    if (Canceled)
                        break;
                    if (i < queriesToSend.Count)
                    {
                        var item = queriesToSend[i];
                    
                        // Queries that expect no reply are sent once and then removed after the
                        // loop, so they are never resent.
                        if (item.NoReadBack && !notSentQueries.Contains(item.QueryID))
                        {
                            notSentQueries.Add(item.QueryID);
                        }

                        // Unless CheckBusDeviceInactive is set (as in CommandUtil.InitUATMessages),
                        // a query whose bus fails the CAN check is dropped instead of sent, which
                        // keeps the batch from waiting forever on a dead bus.
                        if (!CommandUtil.CheckBusDeviceInactive && !ModuleManager.Instance.HWMonitor.CheckCAN(item.BusNr))
                        {
                            // queries with bus numbers from 555 on are not filtered out
                            if (item.BusNr < CommunicationUtils.VirtualChannel)
                            {
                                notSentQueries.Add(item.QueryID);
                                continue;
                            }
                        }

                        sentCount++;
                        item.SendAttemptsCount++;
                        // sendInBatchMode is false only when sentCount reaches the list size, that
                        // is for the final query when none before it was dropped; every other send
                        // is flagged as part of a batch.
                        sendParameter(item, (querysToSendCount != sentCount), false);
                    }
                    if (Canceled)
                        break;
                }

                // Removal happens under the lock because reply handlers remove entries from the
                // same dictionary on other threads.
                lock (sendReadOutLock)
                {
                    foreach (var queryID in notSentQueries)
                    {
                        parameterQuerysToSend.Remove(queryID);
                    }
                }
            }

            // update last count with the present value
            lastParameterQueryCount = parameterQuerysToSend?.Count ?? 0;

            // Returns the number of plain queries still pending, which is also the reference count
            // for the next pass.
            return lastParameterQueryCount;
        }

        /// <summary>
        /// generates the RALBETOCommand header and calls SendCommand afterwards
        /// </summary>
        bool sendParameter(ParameterQueryToSend pqts, bool sendInBatchMode, bool forceSendingPause)
        {
            // ToCommand builds the command from the query; the batch-mode and pause flags are
            // passed through unchanged.
            var cmdToSend = pqts.ToCommand(sendInBatchMode, forceSendingPause);
            if (CommandUtil.LogCmdSend)
            {
                pqts.WriteToLog();
            }

            if (0 == pqts.SendAttemptsCount)
            {
                pqts.FirstSendTick = Environment.TickCount;
            }
            return SendCommand(cmdToSend, pqts);
        }

        /// <summary>
        /// sends the commands of each UAT batch that holds (or gets) its lock; batches waiting for a lock are sent later
        /// </summary>
        void SendParameter(List<UATBatchToSend> batches, bool forceSendingPause)
        {
            // Sends one command per chunk that CreateCommandQueue cuts from each UAT batch.
            foreach (var batch in batches)
            {
                if (Canceled)
                    break;
                // A batch that neither holds its lock nor gets it from TryLock is skipped and
                // stays pending for a later pass.
                if (!batch.HasLock && !batch.TryLock())
                    continue;
                if (CommandUtil.LogCmdSend)
                    batch.WriteToLog();
                // Each item pairs a command with the queries it carries, at most
                // MaxNumberOfCommandsPerBatch per command; every carried query gets its first-send
                // tick on its first attempt and its attempt count raised.
                foreach (var commandAndQueries in batch.CreateCommandQueue(true, MaxNumberOfCommandsPerBatch))
                {
                    foreach (var query in commandAndQueries.Item2)
                    {
                        if (0 == query.SendAttemptsCount)
                            query.FirstSendTick = Environment.TickCount;
                        query.SendAttemptsCount++;
                    }
                    // Or-ed in, so a command that already asks for a sending pause keeps it.
                    commandAndQueries.Item1.ForceSendingPause |= forceSendingPause;
                    // One pending command is counted per command sent; UpdateUATBatch and
                    // UpdateUATv4Batch count it down per reply.
                    batch.PendingCommands++;
                    SendCommand(commandAndQueries.Item1, null);
                }
            }
        }

        /// <summary>
        /// position handling, a received position value is handled as parameter of the position query
        /// </summary>
        public void PositionReceived(int busNr, int deviceID, PositionUtils.SensorPositionSetupValues posValueType, float parFloatValue)
        {
            // A position reply is passed on as a found parameter reply on the fixed position
            // action and parameter numbers, with the position value type added to
            // POS_PARTYPE_MAGICOFFSET in parType, so it meets the queued PositionQueryToSend and
            // its value dictionary.
            ParameterReceived(busNr, deviceID, POS_ACTION_MAGICNUMBER, POS_PARNR_MAGICNUMBER, POS_PARTYPE_MAGICOFFSET + (int)posValueType, 0, parFloatValue, 1);
        }

        /// <summary>
        /// parameter handling, received parameter are stored in the dictionary with compression of query ID and set/reset pending flags
        /// </summary>
        public void ParameterReceived(int busNr, int deviceID, int action, int parNr,
                                      int parType, int parIntValue, float parFloatValue,
                                      int parFound)
        {
            // Built the same way as the key of the queued query, so the reply finds both its query
            // and its stored value under one ID.
            long queryID = ParameterQueryToSend.GetQueryID(busNr, deviceID, action, parNr);

            if (CommandUtil.LogCmdRead)
            {
                string logString = String.Format("Param received:        {3}, Dev{2}, Act{0}, Par{1}, Value{4} QueryID: 0x{5:X12}", 
                                                action.ToString().PadLeft(5), parNr.ToString().PadLeft(4), 
                                                deviceID.ToString().PadLeft(3), CommandUtil.Bus(busNr).PadLeft(10), 
                                                CommandUtil.GetValueString(parIntValue, parFloatValue).PadLeft(35),
                                                queryID);
                LogFileManager.Log(logString, SwitchLevel.Verbose);
            }

            // The value is stored first: not-found replies as NotFoundString, parType 2, 4 or 8 as
            // the int value, parType 3, 5, 9, 11 or 12 as the float value, anything else as
            // unknownTypeString. A repeated reply overwrites the earlier entry.
            lock (receivedParameterLock)
            {
                // no value found?
                if (0 == parFound)
                {
                    if (!receivedParameter.ContainsKey(queryID))
                    {
                        receivedParameter.Add(queryID, NotFoundString);
                    }
                    else
                    {
                        receivedParameter[queryID] = NotFoundString;
                    }
                }
                // finally store the value in the 'received dictionary'
                else if ((2 == parType) || (4 == parType) || (8 == parType))
                {
                    if (!receivedParameter.ContainsKey(queryID))
                    {
                        receivedParameter.Add(queryID, parIntValue);
                    }
                    else
                    {
                        receivedParameter[queryID] = parIntValue;
                    }
                }
                else if ((3 == parType) || (5 == parType) || (9 == parType) || (11 == parType) || (12 == parType))
                {
                    if (!receivedParameter.ContainsKey(queryID))
                    {
                        receivedParameter.Add(queryID, parFloatValue);
                    }
                    else
                    {
                        receivedParameter[queryID] = parFloatValue;
                    }
                }
                else
                {
                    if (!receivedParameter.ContainsKey(queryID))
                    {
                        receivedParameter.Add(queryID, unknownTypeString);
                    }
                    else
                    {
                        receivedParameter[queryID] = unknownTypeString;
                    }
                }
            }

            // Then the matching pending query is looked up and retired under the send lock.
            lock (sendReadOutLock)
            {
                long foundKey = -1;
                foreach (var key in parameterQuerysToSend.Keys)
                {
                    ParameterQueryToSend pqts = parameterQuerysToSend[key];
                    // Linear scan over the pending set, using each query's own ID test.
                    if (pqts.CheckQueryID(busNr, deviceID, action, parNr))
                    {
                        // RALBETOHwSrv does not support read-back of variability parameter (Bug 343) -> Avoid error "parameter not acknowledged"
                        if ((ReadWriteModes.WriteRead == pqts.ReadWriteMode) && (parFound != 0))
                        {
                            // A WriteRead query whose read-back does not match stays pending and
                            // is resent by the next pass; the stored value is replaced by its
                            // string form, which the getters treat as no valid value. Writing 5
                            // and reading 4 stores "4" and leaves the query queued.
                            if (!CheckValue(parType, pqts.Value, parIntValue, parFloatValue))
                            {
                                string recValue = receivedParameter[queryID].ToString();
                                receivedParameter[queryID] = recValue;
                                break;
                            }
                        }
                        // Any other reply retires the query, including reads and not-found
                        // replies; the not-found marker is reported later by
                        // CheckForMissingParameter.
                        foundKey = key;
                        break;
                    }
                }

                if (foundKey != -1)
                {
                    var queryToSend = parameterQuerysToSend[foundKey];
                    // Attempts and time since the first send are recorded before the query is
                    // removed.
                    SendAttemptsStatistics.Add(queryToSend.SendAttemptsCount);
                    SendTimeStatistics.Add(Environment.TickCount - queryToSend.FirstSendTick);
                    // remove query from dictionary if all received
                    parameterQuerysToSend.Remove(foundKey);

                    UpdateBatchReceive();
                }
            }
        }


        // get a value from the dictionary
        public bool GetReceivedParameterValue(int busNr, int deviceID, int action, int parNr,
                                              ref Object value)
        {
            bool notFound = false;
            return GetReceivedParameterValue(busNr, deviceID, action, parNr, ref value, ref notFound);
        }

        public bool GetReceivedParameterValue(int busNr, int deviceID, int action, int parNr,
                                              ref Object value, ref bool notFound)
        {
            // value is null when nothing was received, notFound is true only for the not-found
            // marker, and the return is true only for a non-string value.
            var queryID = ParameterQueryToSend.GetQueryID(busNr, deviceID, action, parNr);
            value = CheckIfParameterWasReceived(queryID) ? receivedParameter[queryID] : null;
            notFound = ((value as string) == NotFoundString);
            return isValidReceived(value);
        }

        public object GetReceivedParameterValue(int busNr, int deviceID, int action, int parNr)
        {
            return GetReceivedParameterValue(busNr, deviceID, action, parNr, false);
        }

        public object GetReceivedParameterValue(int busNr, int deviceID, int action, int parNr, bool avoidCheck)
        {
            var queryID = ParameterQueryToSend.GetQueryID(busNr, deviceID, action, parNr);
            // With avoidCheck the dictionary is indexed directly, which throws
            // KeyNotFoundException when no reply was stored.
            return avoidCheck ? receivedParameter[queryID] : GetReceivedParameterValue(queryID);
        }

        public object GetReceivedParameterValue(long queryID)
        {
            return CheckIfParameterWasReceived(queryID) ? receivedParameter[queryID] : null;
        }

        /// <summary>
        /// Null for no reply, for string markers and for values Convert.ToInt32 rejects; a received
        /// float is rounded to the nearest even integer, so 2.5 gives 2.
        /// </summary>
        public int? GetReceivedInt(int busNr, int deviceID, int action, int parNr)
        {
            try
            {
                var value = GetReceivedParameterValue(busNr, deviceID, action, parNr, false);
                if (isValidReceived(value))
                {
                    return Convert.ToInt32(value);
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// A negative received int makes Convert.ToUInt32 throw, which yields null; -1 therefore
        /// comes back as null, not 4294967295.
        /// </summary>
        public uint? GetReceivedUInt(int busNr, int deviceID, int action, int parNr)
        {
            try
            {
                var value = GetReceivedParameterValue(busNr, deviceID, action, parNr, false);
                if (isValidReceived(value))
                {
                    return Convert.ToUInt32(value);
                }
            }
            catch
            {
            }
            return null;
        }

        public float? GetReceivedFloat(int busNr, int deviceID, int action, int parNr)
        {
            try
            {
                var value = GetReceivedParameterValue(busNr, deviceID, action, parNr, false);
                if (isValidReceived(value))
                {
                    return Convert.ToSingle(value);
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// compatibility method for existing calls
        /// </summary>
        public bool SendSingleQuery(int busNr, int deviceID, int action, int parNr, int value,
                                    ReadWriteModes mode, ref Object returnValue)
        {
            // Waits for the batch, then reads the value and empties the received dictionaries. The
            // result only says whether a valid value came back; a Write mode query expects no
            // reply and so returns false.
            AddToBatch(busNr, deviceID, action, parNr, value, mode);
            StartAndWaitForBatch();

            bool success = false;
            success = GetReceivedParameterValue(busNr, deviceID, action, parNr, ref returnValue);

            ClearAllReceivedParameter();
            return success;
        }

        /// <summary>
        /// sends a single parameter and updates nofParametersToGet
        /// </summary>
        public bool SendSingleQuery(int busNr, int deviceID, int action, int parNr, int value,
                                    ReadWriteModes mode)
        {
            // Only the forced first pass inside StartBatch sends anything: the finally block
            // resets the batch at once, dropping the query and stopping the timers without waiting
            // for a reply.
            try
            {
                AddToBatch(busNr, deviceID, action, parNr, value, mode);

                return StartBatch();
            }
            finally
            {
                ResetBatch();
            }
        }

        #region Simplified SendSingleQuery and SendSingleAction

        /// <summary>
        /// calls batch for a single query
        /// </summary>
        public bool BatchSingleQuery(int busNr, int deviceID, int action, int parNr, Object parValue, ReadWriteModes mode, ref Object returnValue, bool isOptional = false)
        {
            // A double is narrowed to float so it is queued as VirtualFloat; every other value is
            // queued as Int.
            if (parValue is double)
            {
                parValue = (float)(double)parValue;
            }

            DataTypes type = (parValue is float) ? DataTypes.VirtualFloat : DataTypes.Int;

            AddToBatch(busNr, deviceID, action, parNr, parValue, mode, type, CommandUtil.Bus(busNr), deviceID.ToString(), (ReadWriteModes.Write == mode));
            // Marked optional after it is queued so DefineOptionalParameter finds the query and
            // flags it; it is then pruned after BadConnectionThreashold attempts and a missing
            // answer is not reported.
            if(isOptional)
            {
                DefineOptionalParameter(busNr, deviceID, action, parNr);
            }
            StartAndWaitForBatch(null);

            bool success = false;
            success = GetReceivedParameterValue(busNr, deviceID, action, parNr, ref returnValue);

            ClearAllReceivedParameter();
            return success;
        }

        /// <summary>
        /// calls batch for a single action
        /// </summary>
        public bool BatchSingleAction(int busNr, int deviceID, int action, int parNr, Object parValue, ReadWriteModes mode)
        {
            // Fire once like SendSingleQuery: StartBatch sends synchronously, then the batch is
            // reset.
            try
            {
                if (parValue is double)
                {
                    parValue = (float)(double)parValue;
                }

                DataTypes type = (parValue is float) ? DataTypes.VirtualFloat : DataTypes.Int;

                AddToBatch(busNr, deviceID, action, parNr, parValue, mode, type, CommandUtil.Bus(busNr), deviceID.ToString(), (ReadWriteModes.Write == mode));

                return StartBatch();
            }
            finally
            {
                ResetBatch();
            }
        }

        #endregion 

        public void signalSensorsToSendSerial(int busNr, bool start)
        {
            // Sent to device 255 in Write mode with noReadBack, so the query goes out once and is
            // removed, and the wait ends after that pass.
            AddToBatch(busNr, 255, 0, 40, start ? 0x2000: 0, ReadWriteModes.Write, DataTypes.Int, CommandUtil.Bus(busNr), "255", true);
            StartAndWaitForBatch();
        }

        public void signalSensorsToSendSerial(int busNr, int sensorID, bool start)
        {
            AddToBatch(busNr, sensorID, 0, 40, start ? 0x2000 : 0, ReadWriteModes.Write, DataTypes.Int, CommandUtil.Bus(busNr), sensorID.ToString(), true);
            StartAndWaitForBatch();
        }

        public void startSensorPositionOutput(int bus, int deviceID)
        {
            // Only queues: the first write goes through the object overload as WriteRead with
            // read-back, the second as Write without; the caller must start the batch.
            AddToBatch(bus, deviceID, 0, 40, 0x0200, false, "Activate WP");
            AddToBatch(bus, deviceID, 0, 42, 0x0002, ReadWriteModes.Write, DataTypes.Int, CommandUtil.Bus(bus), GetDeviceString(deviceID), false);
        }

        #region Position Set and Get

        public void AddWritePosChangeToBatch(int busNr, int deviceID, PositionUtils.SensorPositionSetupValues type, float value)
        {
            AddPositionChangeToBatch(type, CalcUtil.RoundTo2Decimals(value), ReadWriteModes.WriteRead, CommandUtil.Bus(busNr), busNr, deviceID.ToString(), deviceID);
        }

        public void AddPositionChangeToBatch(PositionUtils.SensorPositionSetupValues posValueType, float posValue, ReadWriteModes rwMode, string busString, int busNr, string deviceString, int deviceNr)
        {
            // All position values of one device share a single PositionQueryToSend under the fixed
            // position query ID; later calls only add values to its dictionary, and the query
            // counts once towards the expected replies.
            long queryID = ParameterQueryToSend.GetQueryID(busNr, deviceNr, POS_ACTION_MAGICNUMBER, POS_PARNR_MAGICNUMBER);
            if (!parameterQuerysToSend.ContainsKey(queryID))
            {
                parameterQuerysToSend.Add(queryID, new PositionQueryToSend(busNr, deviceNr, rwMode, busString, deviceString, ReadWriteModes.Write == rwMode));

                if(ReadWriteModes.Write != rwMode)
                    nofParametersToGet++;
            }

            // Setting two value types for device 3 on bus 1 yields one query holding two entries,
            // and CheckValue retires it only after both values were confirmed.
            SetPositionChangeQuery(parameterQuerysToSend[queryID] as PositionQueryToSend, posValueType, posValue);
        }

        private void SetPositionChangeQuery(PositionQueryToSend positionQueryToSend, PositionUtils.SensorPositionSetupValues posValueType, float posValue)
        {
            if (positionQueryToSend == null)
            {
                return;
            }
            positionQueryToSend.SetPositionValue(posValueType, posValue);
        }

        public bool AllSensorPositionsSet(int busNr, int deviceID)
        {
            // CheckValue removes each confirmed value from a position query's dictionary, so a
            // non-empty dictionary means some value is still unconfirmed. A query already retired
            // is no longer in the set and counts as set.
            lock (sendReadOutLock)
            {
                var posQueries4DevList = new List<ParameterQueryToSend>(parameterQuerysToSend.Values.Where(a => a is PositionQueryToSend));
                foreach (var pqts in posQueries4DevList)
                {
                    if (pqts.CheckQueryID(busNr, deviceID, POS_ACTION_MAGICNUMBER, POS_PARNR_MAGICNUMBER))
                    {
                        var posDict = pqts.Value as Dictionary<PositionUtils.SensorPositionSetupValues, float>;
                        if ((posDict != null) && (0 < posDict.Count))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        public bool AllPositionsSet
        {
            get
            {
                // Same test over the position queries of every device.
                lock (sendReadOutLock)
                {
                    var posQueries4DevList = parameterQuerysToSend.Values.Where(a => a is PositionQueryToSend);
                    foreach (var pqts in posQueries4DevList)
                    {
                        var posDict = pqts.Value as Dictionary<PositionUtils.SensorPositionSetupValues, float>;
                        if ((posDict != null) && (0 < posDict.Count))
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
        }

        #endregion

        /// <summary>
        /// checks if a paramater was already received
        /// </summary>
        public bool CheckIfParameterWasReceived(int busNr, int deviceID, int action, int parNr)
        {
            return CheckIfParameterWasReceived(ParameterQueryToSend.GetQueryID(busNr, deviceID, action, parNr));
        }
        public bool CheckIfParameterWasReceived(long queryID)
        {
            // True also for stored markers such as NotFoundString, so a received entry is not
            // necessarily a valid value.
            lock(receivedParameterLock)
            {
                return receivedParameter.ContainsKey(queryID);
            }
        }

        #region UAT V1.3
        /// <summary>
        /// Sums the queries of all v1.3 batches as long before the cast; zero when the dictionary
        /// has been disposed.
        /// </summary>
        private uint TotalUATQueries { get { return (uint)(UATBatches?.Values?.Sum(a => (long)a.NofQueries) ?? 0); } }

        private bool NoneUATReceived
        {
            get
            {
                // Same no-progress test as NoneParReceived, over the total of the v1.3 batches.
                return uatParameterQueryCountForTimeOutCheck == TotalUATQueries;
            }
        }

        private void updateUATCountForTOCheck()
        {
            uatParameterQueryCountForTimeOutCheck = Convert.ToInt32(TotalUATQueries);
        }

        private void updateLastUATCount()
        {
            lastUATParameterQueryCount = Convert.ToInt32(TotalUATQueries);
        }
        private void removeOptionalUATQueries(int threashold)
        {
            // Iterates over a copy because empty batches are removed from the dictionary inside
            // the loop; their lock is released as they go.
            foreach (var batch in UATBatches.Values.ToList<UATBatchToSend>())
            {
                batch.RemoveOptionalQueries(threashold);

                if (0 == batch.NofQueries)
                {
                    if(batch.HasLock)
                    {
                        batch.Release();
                    }
                    UATBatches.Remove(batch.Key);
                }
            }
        }

        private void SetUATBatchLocks()
        {
            // Assigns each existing v1.3 batch its master lock or the global one.
            foreach (var batch in UATBatches.Values)
            {
                SetBatchLock(batch);
            }
        }

        /// <summary>
        /// Static, so one object is passed to the global BatchLock of every helper instance.
        /// </summary>
        private static readonly object GlobalMasterDevice = new object();

        private ParameterQueryToSend findUATQuery(int busNr, int deviceID, int action, int parNr)
        {
            // Finds the batch of the bus and device and asks it for the query with this action and
            // parameter number.
            return UATBatches.FirstOrDefault(a => (a.Key.Item1 == busNr) && (a.Key.Item2 == deviceID)).Value?.GetQuery(action, parNr);
        }

        #region UAT V1.3 UI updates

        /// <summary>
        /// Merges the pending groups of all v1.3 batches into one dictionary; ToDictionary throws
        /// ArgumentException if two batches report the same key.
        /// </summary>
        private Dictionary<int, IEnumerable<UATParameterQueryToSend>> UATPendingQueries =>
            UATBatches.Values.SelectMany(a => a.PendingQueries).ToDictionary(a => a.Key, a => a.Value);
                

        #endregion
        #endregion UAT V1.3

        /// <summary>
        /// add parameter to dictionary
        /// </summary>
        public void AddUATToBatch(int busNr, int deviceID, int action, int parNr, int value, bool readOnly, bool noReadBack)
        {
            // GetRWMode gives ReadOnly precedence over noReadBack.
            AddUATToBatch(busNr, deviceID, action, parNr, value, GetRWMode(readOnly, noReadBack), DataTypes.Int, CommandUtil.Bus(busNr), GetDeviceString(deviceID), noReadBack);
        }

        public void AddUATToBatch(int busNr, int deviceID, int action, int parNr, int value, ReadWriteModes mode)
        {
            AddUATToBatch(busNr, deviceID, action, parNr, value, mode, DataTypes.Int, CommandUtil.Bus(busNr), deviceID.ToString(), (ReadWriteModes.Write == mode));
        }

        public void AddUATToBatch(int busNr, int deviceID, int action, int parNr, float value, ReadWriteModes mode)
        {
            // Floats go to the UAT path as IEEE754Float after rounding to two decimals, unlike
            // plain parameters, which use VirtualFloat.
            AddUATToBatch(busNr, deviceID, action, parNr, CalcUtil.RoundTo2Decimals(value), mode, DataTypes.IEEE754Float, CommandUtil.Bus(busNr), deviceID.ToString(), (ReadWriteModes.Write == mode));
        }

        /// <summary>
        /// Adds a query that is supposed to write data, thus do not read back and handles the queue and progress bar
        /// </summary>
        public void AddWriteUATToBatch(int busNr, int deviceID, int action, int parNr, int value)
        {
            // Queued as WriteRead with noReadBack false, so the read-back is compared against
            // value before the query is retired.
            AddUATToBatch(busNr, deviceID, action, parNr, value, ReadWriteModes.WriteRead, DataTypes.Int, CommandUtil.Bus(busNr), deviceID.ToString(), false);
        }

        /// <summary>
        /// Adds a query that is supposed to write data, thus do not read back and handles the queue and progress bar
        /// </summary>
        public void AddWriteUATToBatch(int busNr, int deviceID, int action, int parNr, float value)
        {
            AddUATToBatch(busNr, deviceID, action, parNr, CalcUtil.RoundTo2Decimals(value), ReadWriteModes.WriteRead, DataTypes.IEEE754Float, CommandUtil.Bus(busNr), deviceID.ToString(), false);
        }

        public void AddUATToBatch(int busNr, int deviceID, int action, int parNr, Object value,
                                    ReadWriteModes rwMode, DataTypes parDataType, string busString,
                                    string deviceString, bool noReadBack)
        {
            // Every non-indexed v1.3 overload ends here.
            var uatPQTS = new UATParameterQueryToSend(busNr, deviceID, action, parNr, value, rwMode, parDataType, busString, deviceString, noReadBack);
            AddUATParameterQueryToSend(uatPQTS);
        }

        #region Variant with Index

        public void AddUATToBatch(int busNr, int deviceID, int action, int parNr, int value, bool readOnly, bool noReadBack, ushort index1, ushort index2, ushort index3, ushort index4)
        {
            // The four indices become part of the query, so queries on the same action and
            // parameter with different indices are distinct.
            AddUATToBatch(busNr, deviceID, action, parNr, value, GetRWMode(readOnly, noReadBack), DataTypes.Int, CommandUtil.Bus(busNr), GetDeviceString(deviceID), noReadBack, index1, index2, index3, index4);
        }
        public void AddUATToBatch(int busNr, int deviceID, int action, int parNr, int value, ReadWriteModes mode, ushort index1, ushort index2, ushort index3, ushort index4)
        {
            AddUATToBatch(busNr, deviceID, action, parNr, value, mode, DataTypes.Int, CommandUtil.Bus(busNr), deviceID.ToString(), (ReadWriteModes.Write == mode), index1, index2, index3, index4);
        }
        public void AddUATToBatch(int busNr, int deviceID, int action, int parNr, float value, ReadWriteModes mode, ushort index1, ushort index2, ushort index3, ushort index4)
        {
            // Unlike the non-indexed float overload, this one passes value on without rounding.
            AddUATToBatch(busNr, deviceID, action, parNr, value, mode, DataTypes.IEEE754Float, CommandUtil.Bus(busNr), deviceID.ToString(), (ReadWriteModes.Write == mode), index1, index2, index3, index4);
        }
        /// <summary>
        /// Adds a query that is supposed to write data, thus do not read back and handles the queue and progress bar
        /// </summary>
        public void AddWriteUATToBatch(int busNr, int deviceID, int action, int parNr, int value, ushort index1, ushort index2, ushort index3, ushort index4)
        {
            AddUATToBatch(busNr, deviceID, action, parNr, value, ReadWriteModes.WriteRead, DataTypes.Int, CommandUtil.Bus(busNr), deviceID.ToString(), false, index1, index2, index3, index4);
        }

        public void AddUATToBatch(int busNr, int deviceID, int action, int parNr, Object value, ReadWriteModes rwMode, DataTypes parDataType, string busString, string deviceString, bool noReadBack, ushort index1, ushort index2, ushort index3, ushort index4)
        {
            var uatPQTS = new UATParameterQueryToSend(busNr, deviceID, action, parNr, value, rwMode, parDataType, busString, deviceString, noReadBack, index1, index2, index3, index4);
            AddUATParameterQueryToSend(uatPQTS);
        }

        public void AddUATToBatch(int busNr, int deviceID, int action, int parNr, Object value, ReadWriteModes rwMode, DataTypes parDataType, string busString, string deviceString, bool noReadBack, ushort index1, ushort index2, ushort index3, ushort index4, ushort index5, ushort index6, ushort index7, ushort index8)
        {
            // Variant with eight indices.
            var uatPQTS = new UATParameterQueryToSend(busNr, deviceID, action, parNr, value, rwMode, parDataType, busString, deviceString, noReadBack, index1, index2, index3, index4, index5, index6, index7, index8);
            AddUATParameterQueryToSend(uatPQTS);
        }

        #endregion Variant with Index

        #region UAT only

        public void AddUATParameterQueryToSend(UATParameterQueryToSend uatPQTS)
        {
            // Cannot and need not send UAT parameter queries if UATBatches is null
            if (UATBatches == null)
            {
                return;
            }

            // Batches are keyed by bus and device, so all v1.3 queries of one device travel in one
            // batch.
            Tuple<int, int> key = ParameterBatchToSend<UATParameterQueryToSend>.CreateKey(uatPQTS);

            bool queryAdded = false;
            // The first query creates the batch; later ones go through the batch's AddQuery, and
            // only a true result counts the query.
            if (!UATBatches.ContainsKey(key))
            {
                UATBatches[key] = new UATv1_3BatchToSend(uatPQTS);
                queryAdded = true;
            }
            else
            {
                queryAdded = UATBatches[key].AddQuery(uatPQTS);
            }

            // Only added queries are logged and, unless Write, counted as expected replies.
            if (queryAdded)
            {
                if (CommandUtil.LogCmdAdd)
                {
                    string logString = String.Format("UATQueued    {3}, Dev{2}, Act{0}, Par {1}, Value: {5}, Query: 0x{4:X12}",
                                                    uatPQTS.Action.ToString().PadLeft(5), uatPQTS.ParNr.ToString().PadLeft(3),
                                                    uatPQTS.DeviceID.ToString().PadLeft(3), CommandUtil.Bus(uatPQTS.BusNr).PadLeft(6),
                                                    uatPQTS.QueryID, uatPQTS.Value);
                    LogFileManager.Instance.WriteToLogFile(logString, SwitchLevel.Verbose);
                }

                // if par was not batched until now...

                if (ReadWriteModes.Write != uatPQTS.ReadWriteMode)
                    nofParametersToGet++;
            }
        }

        private int SendUATv1_3Batches()
        {
            // Same stable-count rule as sendParameterQueries: the batches are sent only when their
            // total equals the total after the previous pass; the returned value is the total
            // still pending.
            if (lastUATParameterQueryCount == TotalUATQueries)
            {
                SendUATBatches(UATBatches);
            }

            lastUATParameterQueryCount = Convert.ToInt32(TotalUATQueries);
            return lastUATParameterQueryCount;
        }

        private void UpdateUATBatch(Tuple<int, int> key, UATResponse receivedUATResponse,
            int parType, int parIntValue, float parFloatValue)
        {
            // Called by UATParameterReceived under sendReadOutLock after it checked that the key
            // exists.
            var batchToSend = UATBatches[key];
            
            // Every reply counts one pending command down, whether or not it matches a query.
            batchToSend.PendingCommands--;

            var uatqts = batchToSend.GetQuery(receivedUATResponse) as UATParameterQueryToSend;
            if (uatqts == null)
            {
                return;
            }

            // Only when the response marks a retry as reasonable can a non-OK result, or a
            // WriteRead read-back differing from the sent value, keep the query pending for the
            // next pass; otherwise any reply retires it and a bad result is reported later from
            // the stored responses.
            if (receivedUATResponse.RetryReasonable)
            { 
                if ((receivedUATResponse.Result != SMSInterfaceUtils.UATResultCode.OK) ||
                    ((ReadWriteModes.WriteRead == uatqts.ReadWriteMode) && !CheckValue(parType, uatqts.Value, parIntValue, parFloatValue)))
                {
                    //Resent query
                    return;
                }
            }

            SendAttemptsStatistics.Add(uatqts.SendAttemptsCount);
            SendTimeStatistics.Add(Environment.TickCount - uatqts.FirstSendTick);

            batchToSend.RemoveQuery(uatqts);

            // The emptied batch is removed and its lock released, followed by a 50 ms pause taken
            // while sendReadOutLock is still held.
            if (0 == batchToSend.NofQueries)
            {
                UATBatches.Remove(key);
                if (batchToSend.HasLock)
                {
                    batchToSend.Release();
                    Thread.Sleep(50);
                }
            }

            UpdateBatchReceive();
        }

        // get a value from the dictionary
        public bool GetReceivedUATParameterValue(int busNr, int deviceID, int action, int parNr,
                                                ref Object value)
        {
            // Looks the value up as a UAT version 1 response with all indices zero.
            return GetReceivedUATParameterValue(busNr, deviceID, action, parNr, ref value, 1, 0, 0, 0, 0, 0, 0, 0, 0);
        }
        // get a value from the dictionary
        public bool GetReceivedUATParameterValue(int busNr, int deviceID, int action, int parNr,
                                                ref Object value, ushort idx1, ushort idx2, ushort idx3, ushort idx4)
        {
            // Looks the value up as a UAT version 2 response with four indices.
            return GetReceivedUATParameterValue(busNr, deviceID, action, parNr, ref value, 2, idx1, idx2, idx3, idx4, 0, 0, 0, 0);
        }
        
        // get a value from the dictionary
        public bool GetReceivedUATParameterValue(int busNr, int deviceID, int action, int parNr,
                                                ref Object value, int uatVersion, ushort idx1, ushort idx2, ushort idx3, ushort idx4, ushort idx5, ushort idx6, ushort idx7, ushort idx8)
        {
            // Builds a lookup key with the given version and indices; the stored value is found
            // only if this key equals a stored response key.
            var receivedUATResponse = UATResponse.Create(busNr, deviceID, action, parNr, -1, uatVersion, idx1, idx2, idx3, idx4, idx5, idx6, idx7, idx8);
            return GetReceivedUATParameterValue(receivedUATResponse, ref value);
        }

        public int? GetReceivedUATInt(int busNr, int deviceID, int action, int parNr, int uatVersion, ushort idx1 = 0, ushort idx2 = 0, ushort idx3 = 0, ushort idx4 = 0, ushort idx5 = 0, ushort idx6 = 0, ushort idx7 = 0, ushort idx8 = 0)
        {
            try
            {
                var value = GetReceivedUATParameterValue(UATResponse.Create(busNr, deviceID, action, parNr, -1, uatVersion, idx1, idx2, idx3, idx4, idx5, idx6, idx7, idx8));
                if (isValidReceived(value))
                {
                    // Masks to the low 32 bits before the unchecked cast: a stored 4294967295
                    // becomes -1.
                    return unchecked((int)(Convert.ToInt64(value) & 0x00000000ffffffff));
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// compatibility method for existing calls
        /// </summary>
        public bool SendSingleUATQuery(int busNr, int deviceID, int action, int parNr, int value,
                                        ReadWriteModes mode)
        {
            // Fire once: the forced first pass sends, then the batch is reset without waiting for
            // a reply.
            try
            {
                //we should not need long query's...
                AddUATToBatch(busNr, deviceID, action, parNr, value, mode);

                return StartBatch();
            }
            finally
            {
                ResetBatch();
            }
        }

        /// <summary>
        /// compatibility method for existing calls
        /// </summary>
        public bool SendSingleUATQuery(int busNr, int deviceID, int action, int parNr, int value,
                                        ReadWriteModes mode, ref Object returnValue)
        {
            //we should not need long query's...
            AddUATToBatch(busNr, deviceID, action, parNr, value, mode);
            // Waits for the batch and reads the value once, without the polling the MessageType
            // overloads do.
            StartAndWaitForBatch();

            bool success = GetReceivedUATParameterValue(busNr, deviceID, action, parNr, ref returnValue);

            ClearAllReceivedParameter();

            return success;
        }

        /// <summary>
        /// compatibility method for existing calls
        /// </summary>
        public bool SendSingleUATQuery(int busNr, int deviceID, int action, int parNr, int value,
                                        ReadWriteModes mode, ref Object returnValue, ushort index1, ushort index2, ushort index3, ushort index4)
        {
            AddUATToBatch(busNr, deviceID, action, parNr, value, mode, index1, index2, index3, index4);
            StartAndWaitForBatch();

            bool success = GetReceivedUATParameterValue(busNr, deviceID, action, parNr, ref returnValue, index1, index2, index3, index4);

            ClearAllReceivedParameter();

            return success;
        }

        #region Simplified  SendSingleUATQuery and SendSingleUATAction

        /// <summary>
        /// calls batch for a single action
        /// </summary>
        public bool BatchSingleUATAction(int busNr, int deviceID, int action, int parNr, Object parValue, ReadWriteModes mode)
        {
            try
            {
                if (parValue is double)
                {
                    parValue = (float)(double)parValue;
                }

                // Here floats are queued as VirtualFloat, whereas the typed float overloads of
                // AddUATToBatch use IEEE754Float.
                DataTypes type = (parValue is float) ? DataTypes.VirtualFloat : DataTypes.Int;
                AddUATToBatch(busNr, deviceID, action, parNr, parValue, mode, type, CommandUtil.Bus(busNr), deviceID.ToString(), (ReadWriteModes.Write == mode));

                return StartBatch();
            }
            finally
            {
                ResetBatch();
            }
        }

        /// <summary>
        /// calls batch for a single query
        /// </summary>
        public bool BatchSingleUATQuery(int busNr, int deviceID, int action, int parNr, Object parValue, ReadWriteModes mode, ref Object returnValue, bool isOptional = false)
        {
            // Same sequence as BatchSingleQuery on the v1.3 UAT path.
            if (parValue is double)
            {
                parValue = (float)(double)parValue;
            }

            DataTypes type = (parValue is float) ? DataTypes.VirtualFloat : DataTypes.Int;

            AddUATToBatch(busNr, deviceID, action, parNr, parValue, mode, type, CommandUtil.Bus(busNr), deviceID.ToString(), (ReadWriteModes.Write == mode));
            if(isOptional)
            {
                DefineOptionalParameter(busNr, deviceID, action, parNr);
            }
            StartAndWaitForBatch(null);

            bool success = GetReceivedUATParameterValue(busNr, deviceID, action, parNr, ref returnValue);

            ClearAllReceivedParameter();
            return success;
        }

        /// <summary>
        /// calls batch (without waiting) for a single action
        /// </summary>
        public bool BatchSingleUATAction(int busNr, int deviceID, int action, int parNr, Object parValue, ReadWriteModes mode, ushort index1, ushort index2, ushort index3, ushort index4)
        {
            try
            {
                if (parValue is double)
                {
                    parValue = (float)(double)parValue;
                }

                DataTypes type = (parValue is float) ? DataTypes.VirtualFloat : DataTypes.Int;
                AddUATToBatch(busNr, deviceID, action, parNr, parValue, mode, type, CommandUtil.Bus(busNr), deviceID.ToString(), (ReadWriteModes.Write == mode), index1, index2, index3, index4);

                return StartBatch();
            }
            finally
            {
                ResetBatch();
            }
        }

        /// <summary>
        /// calls batch for a single query
        /// </summary>
        public bool BatchSingleUATQuery(int busNr, int deviceID, int action, int parNr, Object parValue, ReadWriteModes mode, ref Object returnValue, ushort index1, ushort index2, ushort index3, ushort index4, bool isOptional = false)
        {
            // Indexed variant; the read-back lookup uses version 2 with the same four indices.
            if (parValue is double)
            {
                parValue = (float)(double)parValue;
            }
            DataTypes type = (parValue is float) ? DataTypes.VirtualFloat : DataTypes.Int;
            AddUATToBatch(busNr, deviceID, action, parNr, parValue, mode, type, CommandUtil.Bus(busNr), deviceID.ToString(), (ReadWriteModes.Write == mode), index1, index2, index3, index4);
            if(isOptional)
            {
                DefineOptionalParameter(busNr, deviceID, action, parNr);
            }
            StartAndWaitForBatch(null);

            bool success = GetReceivedUATParameterValue(busNr, deviceID, action, parNr, ref returnValue, index1, index2, index3, index4);

            ClearAllReceivedParameter();
            return success;
        }

        #endregion 

        /// <summary>
        /// Queues six UATv4 reads of parameters 50 to 55 of action 2000 for the device; the 0f
        /// argument selects the float overload, so each is typed IEEE754Float. The caller starts
        /// the batch.
        /// </summary>
        public void startSensorPositionOutputV2(int bus, int deviceID, IDeviceSWInfo device,
            int fromVersion, SMSInterfaceUtils.InterfaceID ifcID)
        {
            //UAT V4
            AddUATToBatch(bus, deviceID, 2000, 50, 0f, MessageType.ParameterRead, device, fromVersion, ifcID);
            AddUATToBatch(bus, deviceID, 2000, 51, 0f, MessageType.ParameterRead, device, fromVersion, ifcID);
            AddUATToBatch(bus, deviceID, 2000, 52, 0f, MessageType.ParameterRead, device, fromVersion, ifcID);
            AddUATToBatch(bus, deviceID, 2000, 53, 0f, MessageType.ParameterRead, device, fromVersion, ifcID);
            AddUATToBatch(bus, deviceID, 2000, 54, 0f, MessageType.ParameterRead, device, fromVersion, ifcID);
            AddUATToBatch(bus, deviceID, 2000, 55, 0f, MessageType.ParameterRead, device, fromVersion, ifcID);
        }

        /// <summary>
        /// readOnly wins over noReadBack: (true, true) gives ReadOnly, (false, true) Write, (false,
        /// false) WriteRead.
        /// </summary>
        ReadWriteModes GetRWMode(bool readOnly, bool noReadBack)
        {
            if (readOnly)
            {
                return ReadWriteModes.ReadOnly;
            }
            if (noReadBack)
            {
                return ReadWriteModes.Write;
            }
            return ReadWriteModes.WriteRead;
        }

        /// <summary>
        /// Device -1 gets a fixed text instead of its number.
        /// </summary>
        string GetDeviceString(int deviceID)
        {
            if(-1 == deviceID)
                return "TrackingController";
            return deviceID.ToString();
        }

        #endregion // UAT only

        #endregion // Query Handling

        #region UAT V3/V4 

        /// <summary>
        /// Same summing as TotalUATQueries over the v4 batches.
        /// </summary>
        private uint TotalUATv4Queries { get { return (uint)(UATv4Batches?.Values?.Sum(a => (long)a.NofQueries) ?? 0); } }
        private bool NoneUATv4Received
        {
            get
            {
                // Same no-progress test over the v4 batches.
                return uatv4ParameterQueryCountForTimeOutCheck == TotalUATv4Queries;
            }
        }
        private void clearReceivedUDTParameterList()
        {
            lock (receivedUDTParameterLock)
            {
                receivedUATParameter.Clear();
            }
        }

        private void updateUATv4CountForTOCheck()
        {
            uatv4ParameterQueryCountForTimeOutCheck = Convert.ToInt32(TotalUATv4Queries);
        }

        private void updateLastUATv4Count()
        {
            lastUATv4ParameterQueryCount = Convert.ToInt32(TotalUATv4Queries);
        }

        private void removeOptionalUATv4Queries(int threashold)
        {
            // Runs under the send lock; batches left empty after pruning are removed and their
            // locks released.
            lock (sendReadOutLock)
            {
                foreach (var batch in UATv4Batches.Values.ToList<UATBatchToSend>())
                {
                    batch?.RemoveOptionalQueries(1);

                    if ((null != batch) && 0 == batch.NofQueries)
                    {
                        if (batch.HasLock)
                        {
                            batch.Release();
                        }
                        UATv4Batches.Remove(batch.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Same lookup as findUATQuery on the v4 batches.
        /// </summary>
        private ParameterQueryToSend findUATv4Query(int busNr, int deviceID, int action, int parNr)
        {
            return UATv4Batches.FirstOrDefault(a => (a.Key.Item1 == busNr) && (a.Key.Item2 == deviceID)).Value?.GetQuery(action, parNr);
        }

        #region UAT V3/V4 UI updates

        /// <summary>
        /// Same merge as UATPendingQueries for the v4 batches.
        /// </summary>
        private Dictionary<int, IEnumerable<UATParameterQueryToSend>> UATv4PendingQueries =>
            UATv4Batches.Values.SelectMany(a => a.PendingQueries).ToDictionary(a => a.Key, a => a.Value);

        #endregion
        /// <summary>
        /// Assigns locks to the existing v4 batches.
        /// </summary>
        private void SetUATv4BatchLocks()
        {
            foreach(var batch in UATv4Batches.Values)
            {
                SetBatchLock(batch);
            }
        }

        /// <summary>
        /// Adds a query to UAT v3.0 command queue; params index1, index2 are not used currently
        /// </summary>
        /// <param name="busNr"></param>
        /// <param name="deviceID"></param>
        /// <param name="action"></param>
        /// <param name="parNr"></param>
        /// <param name="value"></param>
        /// <param name="messageType"> Read, Write or Call </param>
        public void AddUATToBatch(int busNr, int deviceID, int action, int parNr, int value, MessageType messageType, IDeviceSWInfo device, int fromVersion, SMSInterfaceUtils.InterfaceID ifcID)
        {
            // Both indices are zero; the typed overloads here only pick the data type and bus and
            // device strings before calling the full overload.
            AddUATToBatch(busNr, deviceID, action, parNr, value, messageType, DataTypes.Int, CommandUtil.Bus(busNr), deviceID.ToString(), 0, 0, device, fromVersion, ifcID);
        }

        /// <summary>
        /// Adds a query to UAT v3.0 command queue
        /// </summary>
        /// <param name="busNr"></param>
        /// <param name="deviceID"></param>
        /// <param name="action"></param>
        /// <param name="parNr"></param>
        /// <param name="value"></param>
        /// <param name="messageType"> Read, Write or Call </param>
        public void AddUATToBatch(int busNr, int deviceID, int action, int parNr, int value, MessageType messageType, ushort index1, ushort index2, IDeviceSWInfo device, int fromVersion, SMSInterfaceUtils.InterfaceID ifcID)
        {
            AddUATToBatch(busNr, deviceID, action, parNr, value, messageType, DataTypes.Int, CommandUtil.Bus(busNr), deviceID.ToString(), index1, index2, device, fromVersion, ifcID);
        }

        public void AddUATToBatch(int busNr, int deviceID, int action, int parNr, uint value, MessageType messageType, IDeviceSWInfo device, int fromVersion, SMSInterfaceUtils.InterfaceID ifcID)
        {
            // uint values are typed uint32.
            AddUATToBatch(busNr, deviceID, action, parNr, value, messageType, DataTypes.uint32, CommandUtil.Bus(busNr), deviceID.ToString(), 0, 0, device, fromVersion, ifcID);
        }

        /// <summary>
        /// Adds a query to UAT v3.0 command queue
        /// </summary>
        /// <param name="busNr"></param>
        /// <param name="deviceID"></param>
        /// <param name="action"></param>
        /// <param name="parNr"></param>
        /// <param name="value"></param>
        /// <param name="messageType"> Read, Write or Call </param>
        public void AddUATToBatch(int busNr, int deviceID, int action, int parNr, uint value, MessageType messageType, ushort index1, ushort index2, IDeviceSWInfo device, int fromVersion, SMSInterfaceUtils.InterfaceID ifcID)
        {
            AddUATToBatch(busNr, deviceID, action, parNr, value, messageType, DataTypes.uint32, CommandUtil.Bus(busNr), deviceID.ToString(), index1, index2, device, fromVersion, ifcID);
        }

        public void AddUATToBatch(int busNr, int deviceID, int action, int parNr, float value, MessageType messageType, IDeviceSWInfo device, int fromVersion, SMSInterfaceUtils.InterfaceID ifcID)
        {
            // float values are typed IEEE754Float.
            AddUATToBatch(busNr, deviceID, action, parNr, value, messageType, DataTypes.IEEE754Float, CommandUtil.Bus(busNr), deviceID.ToString(), 0, 0, device, fromVersion, ifcID);
        }

        public void AddUATToBatch(int busNr, int deviceID, int action, int parNr, float value, MessageType messageType, ushort index1, ushort index2, IDeviceSWInfo device, int fromVersion, SMSInterfaceUtils.InterfaceID ifcID)
        {
            AddUATToBatch(busNr, deviceID, action, parNr, value, messageType, DataTypes.IEEE754Float, CommandUtil.Bus(busNr), deviceID.ToString(), index1, index2, device, fromVersion, ifcID);
        }

        public void AddWriteUATToBatch(int busNr, int deviceID, int action, int parNr, int value, ushort index1, ushort index2, IDeviceSWInfo device, int fromVersion, SMSInterfaceUtils.InterfaceID ifcID)
        {
            // Fixed to ParameterWrite.
            AddUATToBatch(busNr, deviceID, action, parNr, value, MessageType.ParameterWrite, index1, index2, device, fromVersion, ifcID);
        }

        /// <summary>
        /// Adds a query to UAT v3.0 command queue
        /// </summary>
        /// <param name="busNr"></param>
        /// <param name="deviceID"></param>
        /// <param name="action"></param>
        /// <param name="parNr"></param>
        /// <param name="value"></param>
        /// <param name="messageType"> Read, Write or Call </param>
        /// <param name="parDataType"> data type of value parameter </param>
        /// <param name="busString"> bus string for GUI </param>
        /// <param name="deviceString"> device string for GUI</param>
        public void AddUATToBatch(int busNr, int deviceID, int action, int parNr, Object value,
                            MessageType messageType, DataTypes parDataType, string busString,
                            string deviceString, ushort index1, ushort index2, IDeviceSWInfo device, int fromVersion, SMSInterfaceUtils.InterfaceID ifcID)
        {
            // An undefined interface is taken from the device; the device must implement
            // IVersionDevice, otherwise the cast throws.
            if ((SMSInterfaceUtils.InterfaceID.ifcUndefined == ifcID) && (device != null))
            {
                ifcID = (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value;
            }

            // The caller's data type is kept so AdjustParameterType can convert the value from it
            // to the type the mapping chooses.
            var requestedParDataType = parDataType;
            // The value is adjusted first, using the action and parameter number as the caller
            // gave them.
            value = CommandVersionUtils.AdjustParameterValueToSend(action, parNr, value, ifcID, fromVersion, device);
            // The mapping may rewrite action, parameter number, message type, data type and both
            // indices for this interface and version. When it refuses, the query is only logged
            // (if enabled) and not queued, so it is neither sent nor counted.
            if (!CommandVersionUtils.AdjustParCallParameter(ref action, ref parNr, ref messageType, ref parDataType, ref index1, ref index2, ifcID, fromVersion, device))
            {
                if (CommandUtil.LogCmdAdd)
                {
                    LogManager.Log(new UATParameterQueryToSend(busNr, deviceID, action, parNr, CommandVersionUtils.AdjustParameterType(value, requestedParDataType, parDataType), messageType, parDataType,
                                busString, deviceString, index1, index2).GetSkippedLogString(ifcID, device != null ? VersionUtil.VersionMM((IVersionDevice)device) : fromVersion));
                }
                return;
            }

            var query = new UATParameterQueryToSend(busNr, deviceID, action, parNr, CommandVersionUtils.AdjustParameterType(value, requestedParDataType, parDataType), messageType, parDataType,
                                busString, deviceString, index1, index2);

            // Device and interface are passed on because AddUATv4ParameterQueryToSend checks
            // support once more with the mapped numbers.
            AddUATv4ParameterQueryToSend(query, device, ifcID);
        }

        public bool CheckParameter(int busNr, int deviceID, int action, int parNr, object value,
            SmartFrame.Modules.View.SMSCommand.MessageType messageType,
            ushort index1, ushort index2, IDeviceSWInfo device, int fromVersion, SMSInterfaceUtils.InterfaceID ifcID)
        {
            // Runs the same mapping as AddUATToBatch with an Int data type but queues nothing; the
            // result says whether the mapped call is supported.
            if ((SMSInterfaceUtils.InterfaceID.ifcUndefined == ifcID) && (device != null))
            {
                ifcID = (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value;
            }

            DataTypes parDataType = DataTypes.Int;
            DataTypes requestedParDataType = DataTypes.Int;

            value = CommandVersionUtils.AdjustParameterValueToSend(action, parNr, value, ifcID, fromVersion, device);
            if (!CommandVersionUtils.AdjustParCallParameter(ref action, ref parNr, ref messageType, ref parDataType, ref index1, ref index2, ifcID, fromVersion, device))
            {
                if (CommandUtil.LogCmdAdd)
                {
                    LogManager.Log(new UATParameterQueryToSend(busNr, deviceID, action, parNr, CommandVersionUtils.AdjustParameterType(value, requestedParDataType, parDataType), messageType, parDataType,
                                CommandUtil.Bus(busNr), deviceID.ToString(), index1, index2).GetSkippedLogString(ifcID, device != null ? VersionUtil.VersionMM((IVersionDevice)device) : fromVersion));
                }
                return false;
            }

            var query = new UATParameterQueryToSend(busNr, deviceID, action, parNr, CommandVersionUtils.AdjustParameterType(value, requestedParDataType, parDataType), messageType, parDataType,
                                CommandUtil.Bus(busNr), deviceID.ToString(), index1, index2);

            return CommandVersionUtils.CheckCallParameter(query.Action, query.ParNr, query.UATv2Index1, query.UATv2Index2, ifcID, device);
        }

        /// <summary>
        /// Adds a query to UAT v4.0 command queue; params index1, index2 are not used currently
        /// </summary>
        /// <param name="busNr"></param>
        /// <param name="deviceID"></param>
        /// <param name="action"></param>
        /// <param name="parNr"></param>
        /// <param name="value"></param>
        /// <param name="messageType"> Read, Write or Call </param>
        public void AddUATToBatch(int busNr, int deviceID, int action, int parNr, object value,
            SmartFrame.Modules.View.SMSCommand.MessageType messageType, DataTypes parDataType, uint signature, byte dimension,
            ushort index1, ushort index2)
        {
            // No version mapping here: signature and dimension are set on the query, and the
            // support check runs without device or interface.
            var query = new UATParameterQueryToSend(busNr, deviceID, action, parNr, value, messageType, parDataType, CommandUtil.Bus(busNr), deviceID.ToString(), index1, index2)
            {
                Signature = signature,
                Dimension = dimension
            };

            AddUATv4ParameterQueryToSend(query, null, SMSInterfaceUtils.InterfaceID.ifcUndefined);
        }

        public void AddUATv4ParameterQueryToSend(UATParameterQueryToSend query, IDeviceSWInfo device, SMSInterfaceUtils.InterfaceID ifcID)
        {
            // Cannot and need not send UAT parameter queries if UATv4Batches is null
            if (UATv4Batches == null)
            {
                return;
            }
            // Unsupported calls are only logged, with version 0 when no device is known.
            if (!CommandVersionUtils.CheckCallParameter(query.Action, query.ParNr, query.UATv2Index1, query.UATv2Index2, ifcID, device))
            {
                if (CommandUtil.LogCmdAdd)
                {
                    LogManager.Log(query.GetSkippedLogString(ifcID, device != null ? VersionUtil.VersionMM((IVersionDevice)device) : 0));
                }
                return;
            }

            Tuple<int, int> key = ParameterBatchToSend<UATParameterQueryToSend>.CreateKey(query);

            bool queryAdded = false;

            // Creating or extending a batch and counting it happen under the send lock, the same
            // lock the reply handlers and the sending pass use for these batches.
            lock (sendReadOutLock)
            {
                if (!UATv4Batches.ContainsKey(key))
                {
                    UATv4Batches[key] = new UATv4BatchToSend(query);
                    queryAdded = true;
                }
                else
                {
                    queryAdded = UATv4Batches[key].AddQuery(query);
                }

                if (queryAdded)
                {
                    if (CommandUtil.LogCmdAdd)
                    {
                        LogManager.Log(query.GetQueryLogString());
                    }

                    // if par was not batched until now...
                    if (ReadWriteModes.Write != query.ReadWriteMode)
                        nofParametersToGet++;
                }
            }
        }

        /// <summary>
        /// Answers only whether the mapping accepts the call; type is copied into a local so the
        /// ref call works on a copy of the argument.
        /// </summary>
        public static bool IsSupported(int action, int parNr, Object value, SmartFrame.Modules.View.SMSCommand.MessageType messageType,
            DataTypes parDataType, ushort index1, ushort index2, IDeviceSWInfo device, int fromVersion, SMSInterfaceUtils.InterfaceID ifcID)
        {
            if ((SMSInterfaceUtils.InterfaceID.ifcUndefined == ifcID) && (device != null))
            {
                ifcID = (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value;
            }

            var type = parDataType;
            return CommandVersionUtils.AdjustParCallParameter(ref action, ref parNr, ref messageType, ref type, ref index1, ref index2, ifcID, fromVersion, device);
        }
        #region Sending UATv4 query

        /// <summary>
        /// Sends all queries from the internal list of all UATv4 queries that have to send and returns the number of queries
        /// </summary>
        private int SendUATv4Batches()
        {
            // Same stable-count rule as SendUATv1_3Batches, applied to the v4 batches.
            if (lastUATv4ParameterQueryCount == TotalUATv4Queries)
            {
                SendUATBatches(UATv4Batches);
            }

            lastUATv4ParameterQueryCount = Convert.ToInt32(TotalUATv4Queries);
            return lastUATv4ParameterQueryCount;
        }

        private void SendUATBatches(Dictionary<Tuple<int, int>, UATBatchToSend> batches)
        {
            if(batches == null)
            {
                return;
            }
            // A copy of the batch list is sent, so removals in the dictionary cannot disturb the
            // sending loop; the same method serves v1.3 and v4 batches.
            var uatv4Batches = batches.Values.ToList();
            SendParameter(uatv4Batches, false);

            // After sending, queries that expect no reply are dropped, and batches left empty are
            // removed with their lock released and a 50 ms pause.
            lock (sendReadOutLock)
            {
                foreach (var uatBatch in uatv4Batches)
                {
                    uatBatch.RemoveNoReadBackQueries();
                    if (0 == uatBatch.NofQueries)
                    {
                        batches.Remove(uatBatch.Key);
                        if (uatBatch.HasLock)
                        {
                            uatBatch.Release();
                            Thread.Sleep(50);
                        }
                    }
                }
            }
        }
        #endregion
        #region Comparing UATv4 responses/requests

        /// <summary>
        /// parameter handling, received parameter are stored in the dictionary with theire compressed query ID and set/reset pending flags 
        /// (compatibility with UAT1.3)
        /// </summary>
        /// <param name="busNr"></param>
        /// <param name="deviceID"></param>
        /// <param name="action"></param>
        /// <param name="parNr"></param>
        /// <param name="parType"></param>
        /// <param name="parIntValue"></param>
        /// <param name="parFloatValue"></param>
        /// <param name="result"></param>
        /// <param name="crc"></param>
        /// <param name="uatVersion"></param>
        /// <param name="index1"></param>
        /// <param name="index2"></param>
        /// <param name="index3"></param>
        /// <param name="index4"></param>
        /// <param name="index5"></param>
        /// <param name="index6"></param>
        /// <param name="index7"></param>
        /// <param name="index8"></param>
        public void UATParameterReceived(int busNr, int deviceID, int action, int parNr,
                                            int parType, int parIntValue, float parFloatValue, int result, int crc, int uatVersion,
                                            ushort index1, ushort index2, ushort index3, ushort index4, ushort index5, ushort index6, ushort index7, ushort index8)
        {
            // Responses that cannot be built are ignored: nothing is stored and no batch is
            // touched.
            var uatResponse = UATResponse.CreateReceived(busNr, deviceID, action, parNr, parType, parIntValue, parFloatValue, result, crc, uatVersion, index1, index2, index3, index4, index5, index6, index7, index8);
            if (null == uatResponse)
            {
                return;
            }

            // The response object itself is the key; a repeated response for the same key
            // overwrites the stored value.
            lock (receivedUDTParameterLock)
            {
                if (!CheckIfUATParameterWasReceived(uatResponse))
                {
                    receivedUATParameter.Add(uatResponse, null);
                }

                receivedUATParameter[uatResponse] = uatResponse.ResponseValue(parType, parIntValue, parFloatValue);
            }

            lock (sendReadOutLock)
            {
                Tuple<int, int> key = ParameterBatchToSend<UATParameterQueryToSend>.CreateKey(busNr, deviceID);
                // Responses older than v4 update the v1.3 batch of the device if one exists; v4
                // responses, and older ones for devices without a v1.3 batch, go to the v4 batch.
                // A device with neither is ignored after storage.
                if ((uatResponse.UATVersionAsEnum < UATFormatVersions.UATv4) && UATBatches.ContainsKey(key))
                {
                    UpdateUATBatch(key, uatResponse, parType, parIntValue, parFloatValue);
                    return;
                }
                else if(UATv4Batches.ContainsKey(key))
                {
                    UpdateUATv4Batch(key, uatResponse);
                }
            }
        }

        public void UATV4ParameterReceived(int busNr, int deviceID, ushort action, ushort parNr, 
            SMSInterfaceUtils.UATDataTypes type, object value,
            SMSInterfaceUtils.UATResultCode result, int crc,
            ushort index1, ushort index2)
        {
            var uatResponse = UATResponse.CreateReceived(busNr, deviceID, action, parNr, type, value, (int)result, crc, index1, index2);
            if (null == uatResponse)
            {
                return;
            }

            lock (receivedUDTParameterLock)
            {
                if (!CheckIfUATParameterWasReceived(uatResponse))
                {
                    receivedUATParameter.Add(uatResponse, null);
                }

                var resultAsString = uatResponse.ResultResponse();
                // A non-blank result text is stored as the value, which the getters treat as
                // invalid; otherwise the value itself for types CheckValidType accepts, or
                // unknownTypeString for any other type.
                receivedUATParameter[uatResponse] = string.IsNullOrWhiteSpace(resultAsString) ? (CheckValidType(type) ? value : unknownTypeString) : resultAsString;
            }

            lock (sendReadOutLock)
            {
                Tuple<int, int> key = ParameterBatchToSend<UATParameterQueryToSend>.CreateKey(busNr, deviceID);
                // Replies for a device without a v4 batch are stored but change no pending query.
                if(!UATv4Batches.ContainsKey(key))
                {
                    return;
                }

                UpdateUATv4Batch(key, uatResponse);
            }
        }

        private static bool CheckValidType(SMSInterfaceUtils.UATDataTypes type)
        {
            // Types not listed, such as f64, int64 or uint64, make the received value be stored as
            // unknownTypeString.
            switch(type)
            {
                case SMSInterfaceUtils.UATDataTypes.Int:
                case SMSInterfaceUtils.UATDataTypes.IEEE754Float:
                case SMSInterfaceUtils.UATDataTypes.int8:
                case SMSInterfaceUtils.UATDataTypes.uint8:
                case SMSInterfaceUtils.UATDataTypes.int16:
                case SMSInterfaceUtils.UATDataTypes.uint16:
                case SMSInterfaceUtils.UATDataTypes.uint32:
                    {
                        return true;
                    }
                default:
                    {
                        return false;
                    }
            }
        }

        private void UpdateUATv4Batch(Tuple<int, int> key, UATResponse receivedUATResponse)
        {
            // A batch that is not a UATv4BatchToSend is ignored without counting down its pending
            // commands.
            var batchToSend = UATv4Batches[key] as UATv4BatchToSend;
            if(null == batchToSend)
            {
                return;
            }
            batchToSend.PendingCommands--;

            var uatqts = batchToSend.GetQuery(receivedUATResponse) as UATParameterQueryToSend;
            if (uatqts == null)
            {
                return;
            }

            // With a reasonable retry, a non-OK result or a ParameterWrite whose stored read-back
            // differs keeps the query pending for the next pass.
            if (receivedUATResponse.RetryReasonable)
            {
                if (receivedUATResponse.Result != SMSInterfaceUtils.UATResultCode.OK)
                {
                    //Resent query
                    return;
                }

                // The value compared is the one the caller stored just before under this response
                // key.
                object receivedValue = null;
                lock (receivedUDTParameterLock)
                {
                    receivedValue = receivedUATParameter[receivedUATResponse];
                }

                if (!CheckValue(uatqts.MessageType, uatqts.DataType, uatqts.Value, receivedValue))
                {

                    //Resent query
                    return;
                }
            }


            SendAttemptsStatistics.Add(uatqts.SendAttemptsCount);

            SendTimeStatistics.Add(Environment.TickCount - uatqts.FirstSendTick);

            // Otherwise the query is retired with its statistics, and an emptied batch is removed
            // and its lock released.
            batchToSend.RemoveQuery(uatqts);

            if (0 == batchToSend.NofQueries)
            {
                UATv4Batches.Remove(key);
                if (batchToSend.HasLock)
                {
                    batchToSend.Release();
                    Thread.Sleep(50);
                }
            }

            UpdateBatchReceive();
        }
        #endregion
        #region Generic access
        private bool CheckIfUATParameterWasReceived(UATResponse uatResponseToCheck)
        {
            lock(receivedUDTParameterLock)
            {
                // A null response is never found; callers may already hold the lock, which Monitor
                // allows again on the same thread.
                return null != uatResponseToCheck && receivedUATParameter.ContainsKey(uatResponseToCheck);
            }
        }

        private bool isValidReceived(object value)
        {
            // Strings are used for markers and for rejected values, so only non-null, non-string
            // values count as received.
            return (null != value) && !(value is string);
        }

        public bool GetReceivedUATParameterValue(object UATID, ref object value)
        {
            value = GetReceivedUATParameterValue(UATID);
            return isValidReceived(value);
        }

        /// <summary>
        /// A key that is not a UATResponse is treated as not received.
        /// </summary>
        public object GetReceivedUATParameterValue(object UATID)
        {
            lock(receivedUDTParameterLock)
            {
                var uatResponse = UATID as UATResponse;
                return CheckIfUATParameterWasReceived(uatResponse) ? receivedUATParameter[uatResponse] : null;
            }
        }

        public bool GetReceivedUATParameterValue(int busNr, int deviceID, int action, int parNr, ref Object value,
            ushort idx1, ushort idx2, IDeviceSWInfo device, int fromVersion, SMSInterfaceUtils.InterfaceID ifcID)
        {
            // The same mapping as when queuing is applied so the lookup uses the action, parameter
            // number and indices the call was sent with; an unsupported call returns false.
            bool filtered = CommandVersionUtils.AdjustParCallParameter(ref action, ref parNr, ref idx1, ref idx2, ifcID, fromVersion, device);
            if (!filtered)
            {
                return false;
            }

            var uatFormatVersion = default(UATFormatVersions);

            // The stored key depends on the format the device can use: v4 responses carry two
            // indices, older formats a version number and eight indices.
            if (!DeviceBatch.TryToCompatibleUATVersion(UATFormatVersions.UATv4, device, ref uatFormatVersion))
            {
                return false;
            }

            var response = (UATFormatVersions.UATv4 == uatFormatVersion) ?
                    UATResponse.Create(busNr, deviceID, action, parNr, -1, idx1, idx2) :
                    UATResponse.Create(busNr, deviceID, action, parNr, -1, CommandUtil.ConvertUATVersionEnum2Int(uatFormatVersion), idx1, idx2, 0, 0, 0, 0, 0, 0);

            bool found = GetReceivedUATParameterValue(response, ref value);
            if (found)
            {
                // A found value is converted back for the caller's interface and version.
                value = CommandVersionUtils.AdjustParameterValueReceived(action, parNr, value, ifcID, fromVersion, device);
            }
            return found;
        }

        public int? GetReceivedUATInt(int busNr, int deviceID, int action, int parNr, ushort idx1, ushort idx2, IDeviceSWInfo device, int fromVersion, SMSInterfaceUtils.InterfaceID ifcID)
        {
            try
            {
                Object value = null;
                if (GetReceivedUATParameterValue(busNr, deviceID, action, parNr, ref value, idx1, idx2, device, fromVersion, ifcID))
                {
                    return unchecked((int)(Convert.ToInt64(value) & 0x00000000ffffffff));
                }
            }
            catch
            {
            }
            return null;
        }

        public uint? GetReceivedUATUInt(int busNr, int deviceID, int action, int parNr, ushort idx1, ushort idx2, IDeviceSWInfo device, int fromVersion, SMSInterfaceUtils.InterfaceID ifcID)
        {
            try
            {
                Object value = null;
                if (GetReceivedUATParameterValue(busNr, deviceID, action, parNr, ref value, idx1, idx2, device, fromVersion, ifcID))
                {
                    // The low 32 bits are taken first, so a stored -1 gives 4294967295 instead of
                    // an overflow.
                    return Convert.ToUInt32(Convert.ToInt64(value) & 0x00000000ffffffff);
                }
            }
            catch
            {
            }
            return null;
        }

        public float? GetReceivedUATFloat(int busNr, int deviceID, int action, int parNr, ushort idx1, ushort idx2, IDeviceSWInfo device, int fromVersion, SMSInterfaceUtils.InterfaceID ifcID)
        {
            try
            {
                Object value = null;
                if (GetReceivedUATParameterValue(busNr, deviceID, action, parNr, ref value, idx1, idx2, device, fromVersion, ifcID))
                {
                    return Convert.ToSingle(value);
                }
            }
            catch
            {
            }
            return null;
        }

        public short? GetReceivedUATInt16(int busNr, int deviceID, int action, int parNr, ushort idx1, ushort idx2, IDeviceSWInfo device, int fromVersion, SMSInterfaceUtils.InterfaceID ifcID)
        {
            try
            {
                Object value = null;
                if (GetReceivedUATParameterValue(busNr, deviceID, action, parNr, ref value, idx1, idx2, device, fromVersion, ifcID))
                {
                    // Keeps the low 16 bits: 65535 becomes -1.
                    return unchecked((short)(Convert.ToInt64(value) & 0x000000000000ffff));
                }
            }
            catch
            {
            }
            return null;
        }
        public ushort? GetReceivedUATUInt16(int busNr, int deviceID, int action, int parNr, ushort idx1, ushort idx2, IDeviceSWInfo device, int fromVersion, SMSInterfaceUtils.InterfaceID ifcID)
        {
            try
            {
                Object value = null;
                if (GetReceivedUATParameterValue(busNr, deviceID, action, parNr, ref value, idx1, idx2, device, fromVersion, ifcID))
                {
                    // Keeps the low 16 bits: -1 becomes 65535.
                    return Convert.ToUInt16(Convert.ToInt64(value) & 0x000000000000ffff);
                }
            }
            catch
            {
            }
            return null;
        }

        public sbyte? GetReceivedUATInt8(int busNr, int deviceID, int action, int parNr, ushort idx1, ushort idx2, IDeviceSWInfo device, int fromVersion, SMSInterfaceUtils.InterfaceID ifcID)
        {
            try
            {
                Object value = null;
                if (GetReceivedUATParameterValue(busNr, deviceID, action, parNr, ref value, idx1, idx2, device, fromVersion, ifcID))
                {
                    // Keeps the low 8 bits: 255 becomes -1.
                    return unchecked((sbyte)(Convert.ToInt64(value) & 0x0000000000000000ff));
                }
            }
            catch
            {
            }
            return null;
        }

        public byte? GetReceivedUATUInt8(int busNr, int deviceID, int action, int parNr, ushort idx1, ushort idx2, IDeviceSWInfo device, int fromVersion, SMSInterfaceUtils.InterfaceID ifcID)
        {
            try
            {
                Object value = null;
                if (GetReceivedUATParameterValue(busNr, deviceID, action, parNr, ref value, idx1, idx2, device, fromVersion, ifcID))
                {
                    // Keeps the low 8 bits: -1 becomes 255.
                    return Convert.ToByte(Convert.ToInt64(value) & 0x0000000000000000ff);
                }
            }
            catch
            {
            }
            return null;
        }

        public bool? GetReceivedUATUBool(int busNr, int deviceID, int action, int parNr, ushort idx1, ushort idx2, IDeviceSWInfo device, int fromVersion, SMSInterfaceUtils.InterfaceID ifcID)
        {
            try
            {
                Object value = null;
                if (GetReceivedUATParameterValue(busNr, deviceID, action, parNr, ref value, idx1, idx2, device, fromVersion, ifcID))
                {
                    // True for any non-zero low 32 bits; 4294967296 has zero low bits and gives
                    // false.
                    return (Convert.ToInt64(value) & 0x00000000ffffffff) != 0;
                }
            }
            catch
            {
            }
            return null;
        }


        /// <summary>
        /// compatibility method for existing calls
        /// </summary>
        public bool SendSingleUATQuery(int busNr, int deviceID, int action, int parNr, int value, MessageType messageType, ref Object returnValue, ushort i1, ushort i2,
            IDeviceSWInfo device, int fromVersion, SMSInterfaceUtils.InterfaceID ifcID)
        {
            //we should not need long query's...
            AddUATToBatch(busNr, deviceID, action, parNr, value, messageType, i1, i2, device, fromVersion, ifcID);
            // After the wait, the received dictionary is polled every 20 ms for up to about 500 ms
            // before giving up.
            StartAndWaitForBatch();

            bool success = false;
            long tick = Environment.TickCount + 500;
            while (!success && (Environment.TickCount < tick))
            {
                success = GetReceivedUATParameterValue(busNr, deviceID, action, parNr,
                            ref returnValue, i1, i2, device, fromVersion, ifcID);
                Thread.Sleep(20);
            }

            ClearAllReceivedParameter();

            return success;
        }

        /// <summary>
        /// compatibility method for existing calls
        /// </summary>
        public bool SendSingleUATQuery(int busNr, int deviceID, int action, int parNr, int value, MessageType messageType, ushort i1, ushort i2,
            IDeviceSWInfo device, int fromVersion, SMSInterfaceUtils.InterfaceID ifcID)
        {
            //we should not need long query's...
            AddUATToBatch(busNr, deviceID, action, parNr, value, messageType, i1, i2, device, fromVersion, ifcID);
            // Same as the previous overload, but the value is discarded and only whether it
            // arrived is returned.
            StartAndWaitForBatch();

            Object returnValue = null;
            bool success = false;
            long tick = Environment.TickCount + 500;
            while (!success && (Environment.TickCount < tick))
            {
                success = GetReceivedUATParameterValue(busNr, deviceID, action, parNr, ref returnValue, i1, i2, device, fromVersion, ifcID);
                Thread.Sleep(20);
            }

            ClearAllReceivedParameter();

            return success;
        }
        #region Simplified  SendSingleUATQuery and SendSingleUATAction

        /// <summary>
        /// calls batch for a single action
        /// </summary>
        public bool BatchSingleUATAction(int busNr, int deviceID, int action, int parNr, Object parValue, MessageType type, ushort index1, ushort index2,
            IDeviceSWInfo device, int fromVersion, SMSInterfaceUtils.InterfaceID ifcID)
        {
            try
            {
                // A double is not narrowed here and is queued as Int; only a float gets
                // VirtualFloat.
                DataTypes parType = (parValue is float) ? DataTypes.VirtualFloat : DataTypes.Int;

                AddUATToBatch(busNr, deviceID, action, parNr, parValue, type, parType, CommandUtil.Bus(busNr), deviceID.ToString(), index1, index2, device, fromVersion, ifcID);

                return StartBatch();
            }
            finally
            {
                ResetBatch();
            }
        }

        /// <summary>
        /// calls batch for a single query
        /// </summary>
        public bool BatchSingleUATQuery(int busNr, int deviceID, int action, int parNr, Object parValue, MessageType type, ref Object returnValue, ushort index1, ushort index2,
            IDeviceSWInfo device, int fromVersion, SMSInterfaceUtils.InterfaceID ifcID, bool isOptional = false)
        {
            if (parValue is double)
            {
                parValue = (float)(double)parValue;
            }

            DataTypes parType = (parValue is float) ? DataTypes.IEEE754Float : DataTypes.Int;
            var requestedParType = parType;
            // The mapping runs here once; because action, parNr, type and both indices are passed
            // by reference, the later queuing, optional marking and lookup all use the mapped
            // numbers, with null device and undefined interface so they are not mapped a second
            // time.
            parValue = CommandVersionUtils.AdjustParameterValueToSend(action, parNr, parValue, ifcID, fromVersion, device);
            if (!CommandVersionUtils.AdjustParCallParameter(ref action, ref parNr, ref type, ref parType, ref index1, ref index2, ifcID, fromVersion, device))
            {
                if (CommandUtil.LogCmdAdd)
                {
                    LogManager.Log(new UATParameterQueryToSend(busNr, deviceID, action, parNr, CommandVersionUtils.AdjustParameterType(parValue, requestedParType, parType), type, parType, 
                                CommandUtil.Bus(busNr), deviceID.ToString(), index1, index2).GetSkippedLogString(ifcID, device != null ? VersionUtil.VersionMM((IVersionDevice)device) : fromVersion));
                }
                return false;
            }

            AddUATToBatch(busNr, deviceID, action, parNr, CommandVersionUtils.AdjustParameterType(parValue, requestedParType, parType), type, parType, CommandUtil.Bus(busNr), deviceID.ToString(), index1, index2,
                null, 0, SMSInterfaceUtils.InterfaceID.ifcUndefined);
            if(isOptional)
            {
                DefineOptionalParameter(busNr, deviceID, action, parNr);
            }
            StartAndWaitForBatch(null);

            bool success = false;
            // Polls for up to about 500 ms, then converts a found value back once for the caller's
            // interface and version.
            long tick = Environment.TickCount + 500;
            while (!success && (Environment.TickCount < tick))
            {
                success = GetReceivedUATParameterValue(busNr, deviceID, action, parNr, ref returnValue, index1, index2,
                            null, 0, SMSInterfaceUtils.InterfaceID.ifcUndefined);
                Thread.Sleep(20);
            }
            if (success)
            {
                returnValue = CommandVersionUtils.AdjustParameterValueReceived(action, parNr, returnValue, ifcID, fromVersion, device);
            }
            ClearAllReceivedParameter();
            return success;
        }
        #endregion 

        /// <summary>
        /// adds Free command which will not be transmitted immediately but stored in command queue and sent in StartBatch
        /// </summary>
        public void AddFreeToBatch(int busNr, int deviceID, int ident, string busString, string deviceString, params byte[] data)
        {
            // A free command is queued in the v1.3 batch of its bus and device; it is not counted
            // as an expected reply.
            UATParameterQueryToSend uatPQTS = new UATParameterQueryToSend(busNr, deviceID, ident, busString, deviceString, data);

            Tuple<int, int> key = ParameterBatchToSend<UATParameterQueryToSend>.CreateKey(busNr, deviceID);
            bool queryAdded = false;
            if (!UATBatches.ContainsKey(key))
            {
                UATBatches[key] = new UATv1_3BatchToSend(uatPQTS);
                queryAdded = true;
            }
            else
            {
                queryAdded = UATBatches[key].AddQuery(uatPQTS);
            }

            if (queryAdded)
            {
                if (CommandUtil.LogCmdAdd)
                {
                    string logString = String.Format("FreeQueued   {2}, Dev{1}, Ident{0},       Query: 0x{3:X12}", 
                                                    uatPQTS.Value.ToString().PadLeft(5), 
                                                    uatPQTS.DeviceID.ToString().PadLeft(3), CommandUtil.Bus(uatPQTS.BusNr).PadLeft(6),
                                                    uatPQTS.QueryID);
                    LogFileManager.Instance.WriteToLogFile(logString, SwitchLevel.Verbose);
                }
            }
        }

        #endregion // Generic access

        #endregion // UAT V3/V4
        
        #region Overall Checks (combining parameter/UAT V1.3/UAT V3
        private uint nofParameterQueries
        {
            // Total of pending plain queries and both UAT batch totals; IsActive, StartBatch and
            // the timeout handler test it against zero.
            get { return (uint) (parameterQuerysToSend?.Count ?? 0) + TotalUATQueries + TotalUATv4Queries; }
        }

        /// <summary>
        /// adds the compatible queries of a device batch and its optional parameters
        /// </summary>
        public void AddDeviceBatch(DeviceBatch batch)
        {
            if(batch == null)
            {
                return;
            }    
            IEnumerable<ParameterQueryToSend> queries = null;
            try
            {
                // Only queries the device batch reports as compatible are taken; each goes to the
                // v4, v1.3 or plain set by its type and version, v4 ones with the device's
                // interface when it is defined.
                queries = batch.GetCompatibleQueries();
                if (queries == null)
                {
                    return;
                }

                foreach (var query in queries)
                {
                    if (query is UATParameterQueryToSend)
                    {
                        var uatQuery = query as UATParameterQueryToSend;
                        if(uatQuery.UATVersionAsEnum == UATFormatVersions.UATv4)
                        {
                            AddUATv4ParameterQueryToSend(uatQuery, batch.Device, ((IVersionDevice)batch.Device)?.UserIfcID.IsDefined == true ? (SMSInterfaceUtils.InterfaceID)((IVersionDevice)batch.Device).UserIfcID.Value : SMSInterfaceUtils.InterfaceID.ifcUndefined);
                        }
                        else
                        {
                            AddUATParameterQueryToSend(uatQuery);
                        }
                    }
                    else
                    {
                        AddToBatch(query);
                    }
                }

                // These tuples only affect missing-parameter reporting; unlike
                // DefineOptionalParameter they do not flag queued queries as optional, so those
                // are not pruned. Any exception is swallowed, leaving the queries added so far
                // queued.
                optionalParameters?.AddRange(batch.GetOptionalParameters());
            }
            catch
            {
            }
        }
        #endregion

        #region Value checks

        /// <summary>
        /// checks the read back value of a parameter or a position value against the value that was set
        /// </summary>
        private bool CheckValue(int parType, object setValue, int recvParIntValue, float recvParFloatValue)
        {
            // DecodeParameterType derives mode and data type from parType. Below 32, a readable
            // mode compares by data type; every other case goes to the position check.
            ReadWriteModes mode = ReadWriteModes.ReadOnly;
            DataTypes dataType = DataTypes.Int;
            CommandUtil.DecodeParameterType(parType, ref mode, ref dataType);
            if (parType < 32)
            {
                if ((ReadWriteModes.ReadOnly == mode) || (ReadWriteModes.WriteRead == mode))
                {
                    return CheckValue(dataType, setValue, recvParIntValue, recvParFloatValue);
                }
            }

            // Anything but a position dictionary has nothing to compare here and counts as
            // matching.
            var positionValues = setValue as Dictionary<PositionUtils.SensorPositionSetupValues, float>;
            if (positionValues == null)
            {
                return true;
            }

            // Values of 32 and above select the position value type that came back.
            var posValueType = (PositionUtils.SensorPositionSetupValues)(parType - 32);
            if (!positionValues.ContainsKey(posValueType))
            {
                return false;
            }

            // A Store entry is removed whatever value came back; other entries only within
            // tolerance.
            if (PositionUtils.SensorPositionSetupValues.Store == posValueType)
            {
                positionValues.Remove(posValueType);
            }
            else
            {
                float expectedValue = positionValues[posValueType];
                // Without DigitsToCheck the tolerance is 0.001. With DigitsToCheck 2, expecting
                // 1.25 and receiving 1.254 rounds the difference to 0 and matches, while receiving
                // 1.26 leaves 0.01 and does not.
                if (DigitsToCheck < 0)
                {
                    if (Math.Abs(expectedValue - recvParFloatValue) < 0.001f)
                    {
                        positionValues.Remove(posValueType);
                    }
                }
                else
                {
                    double difference = Math.Abs(Convert.ToDouble(expectedValue) - Convert.ToDouble(recvParFloatValue));
                    difference = Math.Round(difference, DigitsToCheck);
                    if (difference.Equals(0d))
                    {
                        positionValues.Remove(posValueType);
                    }
                }
            }

            // The query counts as confirmed only once every value in its dictionary has been
            // removed; until then it stays pending and is resent.
            return positionValues.Count == 0;
        }

        private bool CheckValue(DataTypes parDataType, object setValue, int recvParIntValue, float recvParFloatValue)
        {
            try
            {
                switch (parDataType)
                {
                    case DataTypes.Int:
                        // A string set value is parsed by HMIConverter with 0 as fallback; only
                        // the low 32 bits are compared, so a set value of 4294967295 matches a
                        // received -1.
                        long setIntValue = (setValue is string) ? HMIConverter.getInt64(setValue as string, 0L) : Convert.ToInt64(setValue);
                        return (setIntValue & 0x00000000ffffffff) == (Convert.ToInt64(recvParIntValue) & 0x00000000ffffffff);
                    case DataTypes.VirtualFloat:
                    case DataTypes.IEEE754Float:
                        // Float types compare through AreEqual; any other data type, or a
                        // conversion exception, gives false.
                        return AreEqual(setValue, Convert.ToDouble(recvParFloatValue), DigitsToCheck);
                }
            }
            catch
            {
            }
            return false;
        }

        public bool CheckValue(MessageType messageType, SMSInterfaceUtils.UATDataTypes dataType, object setValue, object receivedValue)
        {
            // Only ParameterWrite replies are verified; reads and calls always match.
            if (MessageType.ParameterWrite != messageType)
            {
                return true;
            }

            try
            {
                switch (dataType)
                {
                    case SMSInterfaceUtils.UATDataTypes.VirtualFloat:
                    case SMSInterfaceUtils.UATDataTypes.IEEE754Float:
                    case SMSInterfaceUtils.UATDataTypes.f64:
                        return AreEqual(setValue, Convert.ToDouble(receivedValue), DigitsToCheck);
                    case SMSInterfaceUtils.UATDataTypes.uint64:
                        // 64-bit unsigned values are compared in full.
                        return ((setValue is string) ? HMIConverter.getUInt64(setValue as string, 0UL) : Convert.ToUInt64(setValue)) == Convert.ToUInt64(receivedValue);
                    case SMSInterfaceUtils.UATDataTypes.Int:
                    case SMSInterfaceUtils.UATDataTypes.int8:
                    case SMSInterfaceUtils.UATDataTypes.uint8:
                    case SMSInterfaceUtils.UATDataTypes.int16:
                    case SMSInterfaceUtils.UATDataTypes.uint16:
                    case SMSInterfaceUtils.UATDataTypes.uint32:
                    case SMSInterfaceUtils.UATDataTypes.int64:
                        // Integer types are compared on their own width: for int8 and uint8 only
                        // the low 8 bits, so a set value of 255 matches a received -1.
                        long setIntValue = (setValue is string) ? HMIConverter.getInt64(setValue as string, 0L) : Convert.ToInt64(setValue);
                        switch (dataType)
                        {
                            case SMSInterfaceUtils.UATDataTypes.int8:
                            case SMSInterfaceUtils.UATDataTypes.uint8:
                                return (setIntValue & 0xff) == (Convert.ToInt64(receivedValue) & 0xff);
                            case SMSInterfaceUtils.UATDataTypes.int16:
                            case SMSInterfaceUtils.UATDataTypes.uint16:
                                return (setIntValue & 0xffff) == (Convert.ToInt64(receivedValue) & 0xffff);
                            case SMSInterfaceUtils.UATDataTypes.Int:
                            case SMSInterfaceUtils.UATDataTypes.uint32:
                                return (setIntValue & 0x00000000ffffffff) == (Convert.ToInt64(receivedValue) & 0x00000000ffffffff);
                            case SMSInterfaceUtils.UATDataTypes.int64:
                                return setIntValue == Convert.ToInt64(receivedValue);
                        }
                        // Types without a case fall through to false.
                        break;
                }
            }
            catch
            {
            }
            return false;
        }

        private static bool AreEqual(object setValue, double value, int digitsToCheck)
        {
            // A string set value that HMIConverter cannot parse falls back to double.MaxValue, so
            // it never matches.
            double difference = Math.Abs(((setValue is string) ? HMIConverter.getDouble(setValue as string, double.MaxValue) : Convert.ToDouble(setValue)) - value);
            // Without DigitsToCheck the tolerance is 0.00001. With DigitsToCheck 1, setting 2.0
            // and receiving 2.04 rounds the difference to 0.0 and matches; receiving 2.06 rounds
            // to 0.1 and does not.
            if (digitsToCheck < 0)
            {
                return difference <= 0.00001f;
            }

            difference = Math.Round(difference, digitsToCheck);
            return difference.Equals(0d);
        }
        #endregion

        #region Optional parameters and missing parameter check

        private bool isOptional(int busNr, int id, int action, int parNr)
        {
            if (optionalParameters != null)
            {
                lock (optionalParametersLock)
                {
                    foreach (var optionalParameter in optionalParameters)
                    {
                        // Tuples hold action, parameter number, bus and device in that order, and
                        // -1 as bus or device matches any: (5, 10, -1, 3) matches action 5,
                        // parameter 10 of device 3 on every bus.
                        if ((action == optionalParameter.Item1) && (parNr == optionalParameter.Item2)
                            && ((-1 == optionalParameter.Item3) || (busNr == optionalParameter.Item3))
                            && ((-1 == optionalParameter.Item4) || (id == optionalParameter.Item4)))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// marks a parameter as optional, thus a missing answer is not reported
        /// </summary>
        public void DefineOptionalParameter(int busNr, int id, int action, int parNr)
        {
            lock (optionalParametersLock)
            {
                // Stored as action, parNr, bus, device, the order isOptional expects.
                optionalParameters?.Add(new Tuple<int, int, int, int>(action, parNr, busNr, id));
            }

            lock (sendReadOutLock)
            {
                // A query already queued in any set is flagged so pruning applies to it; a query
                // added later is not flagged, but its missing answer is still not reported.
                var query = findQuery(busNr, id, action, parNr);
                if (query != null)
                {
                    query.IsOptional = true;
                }
            }
        }

        private ParameterQueryToSend findQuery(int busNr, int deviceID, int action, int parNr)
        {
            // Searches the plain set first, then the v1.3 and the v4 batches, and returns the
            // first hit.
            return findParQuery(busNr, deviceID, action, parNr) ?? findUATQuery(busNr, deviceID, action, parNr) ?? findUATv4Query(busNr, deviceID, action, parNr);
        }

        /// <summary>
        /// logs all parameters that were not found or rejected and returns true if there are any
        /// </summary>
        public bool CheckForMissingParameter()
        {
            // Works on everything in the received dictionaries, so it must run before they are
            // cleared.
            checkForNoConnection();
            List<long> notFoundParameters = getListOfNotFoundParameter();
            UATResponse[] uatResponses;
            lock (receivedUDTParameterLock)
            {
                uatResponses = receivedUATParameter.Keys.ToArray();
            }

            // Nothing to report when no parameter came back as not found and every stored UAT
            // response is OK.
            if ((notFoundParameters.Count == 0) && (uatResponses.Count(a => a.Result != SMSInterfaceUtils.UATResultCode.OK) == 0))
            {
                return false;
            }

            string message = string.Empty;
            // Not-found query IDs are decoded back into their four numbers; optional ones are left
            // out.
            foreach (var queryID in notFoundParameters)
            {
                int busNr, deviceID, action, parNr;
                ParameterQueryToSend.GetActionAndParNrFromQueryID(queryID, out busNr, out deviceID, out action, out parNr);
                if (!isOptional(busNr, deviceID, action, parNr))
                {
                    message += string.Format(" Act: {0}, Par: {1}, Dev: {2}, Bus: {3}\n\r", action, parNr, deviceID, busNr);
                }
            }

            if (!string.IsNullOrEmpty(message))
            {
                message = Commander_Properties.error_ParameterMissing + Environment.NewLine + message;
            }

            foreach (SMSInterfaceUtils.UATResultCode result in Enum.GetValues(typeof(SMSInterfaceUtils.UATResultCode)))
            {
                // Only result codes that UATResponse.ResultIsFinal accepts are listed, one group
                // per code under its localized name.
                if (!UATResponse.ResultIsFinal(result))
                {
                    continue;
                }

                var responses = uatResponses.Where(a => a.Result == result).ToList();
                if (responses.Count == 0)
                {
                    continue;
                }

                string resultMessage = string.Empty;
                foreach (var response in responses)
                {
                    int busNr, deviceID, action, parNr;
                    ParameterQueryToSend.GetActionAndParNrFromQueryID(response.QueryID, out busNr, out deviceID, out action, out parNr);
                    if (!isOptional(busNr, deviceID, action, parNr))
                    {
                        resultMessage += Environment.NewLine + string.Format(" Query: {5} ({6} {7} {8} {9}) {3}, Dev{2}, Act{0}, Par{1} {4}",
                                            response.Action.ToString().PadLeft(5), response.ParNr.ToString().PadLeft(4),
                                            response.DeviceID.ToString().PadLeft(3), CommunicationUtils.CANNumberString(response.BusNr).PadLeft(6),
                                            CommandUtil.GetUATIndexString(response.UATVersion, response.UATv2Index1, response.UATv2Index2, response.UATv2Index3, response.UATv2Index4,
                                                response.UATv3Index5, response.UATv3Index6, response.UATv3Index7, response.UATv3Index8),
                                            response.QueryID, action, parNr, deviceID, busNr);
                    }
                }

                if (!string.IsNullOrEmpty(resultMessage))
                {
                    // A blank line separates a group from the text before it.
                    message += string.IsNullOrEmpty(message) ? string.Empty : Environment.NewLine + Environment.NewLine;
                    message = message + LocalizationUtil.GetLocalizedString(result) + resultMessage;
                }
            }

            // When every problem concerned optional parameters, nothing is logged and false is
            // returned.
            if (string.IsNullOrEmpty(message))
            {
                return false;
            }

            LogFileManager.Instance.WriteToLogFile(message, SwitchLevel.Info);
            return true;
        }
        #endregion

        #region Batch locks and synchronization

        private Dictionary<IDevice, IDevice> MasterDeviceMapping { get; set; }

        /// <summary>
        /// Called at every StartBatch to fetch the device to master mapping the batch locks are
        /// built from.
        /// </summary>
        public Func<Dictionary<IDevice, IDevice>> GetMasterDeviceMapping { get; set; }

        private IDevice GetMasterDevice(int bus, int deviceID)
        {
            // Keys are cast to IBusDevice; returns the master of the first device matching bus and
            // number, or null when unmapped.
            return MasterDeviceMapping?.FirstOrDefault(a => (((IBusDevice)a.Key).BusNr == bus) && (((IBusDevice)a.Key).DeviceID == deviceID)).Value;
        }

        private void SetBatchLocks()
        {
            // Old locks are disposed and a new global lock is created; each distinct master gets
            // one lock, so devices 1 and 2 both mapped to master M share M's lock.
            DisposeBatchLocks();
            MasterDeviceMapping = GetMasterDeviceMapping?.Invoke();
            GlobalUATBatchLock = new BatchLock(GlobalMasterDevice);

            if (MasterDeviceMapping != null)
            {
                foreach (var masterDevice in MasterDeviceMapping.Values)
                {
                    if (!BatchLocks.ContainsKey(masterDevice))
                    {
                        BatchLocks[masterDevice] = new BatchLock(masterDevice);
                    }
                }
            }

            SetUATBatchLocks();
            SetUATv4BatchLocks();
        }

        private void SetBatchLock(UATBatchToSend batch)
        {
            // A batch uses its master's lock when the master has one, otherwise the global lock.
            var masterDevice = GetMasterDevice(batch.BusNr, batch.DeviceID);
            if ((masterDevice != null) && BatchLocks.ContainsKey(masterDevice))
            {
                batch.Lock = BatchLocks[masterDevice];
                return;
            }

            batch.Lock = GlobalUATBatchLock;
        }

        private void DisposeBatchLocks()
        {
            // Disposes the per-master locks and the global lock; called at every StartBatch and
            // ResetBatch.
            foreach (var batchLock in BatchLocks.Values)
            {
                batchLock.Dispose();
            }
            BatchLocks.Clear();

            GlobalUATBatchLock?.Dispose();
            GlobalUATBatchLock = null;
        }

        public async Task<bool> DoBatchAsync(object caller, Action batchAction, int timeout = -1, CancellationToken cancelToken = default(CancellationToken), [CallerMemberName] string callerName = null)
        {
            // Forwards to Synchronizer; CallerMemberName supplies the calling member's name when
            // the caller does not pass one.
            return await Synchronizer.DoActionAsync(caller, batchAction, timeout, cancelToken, callerName);
        }

        public bool DoBatch(object caller, Action batchAction, int timeout = -1, [CallerMemberName] string callerName = null)
        {
            return Synchronizer.DoAction(caller, batchAction, timeout, callerName);
        }
        #endregion
    }
}
