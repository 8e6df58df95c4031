/*
 * Runs a sequence of batch delegates on one BackgroundWorker, each followed by a parameter batch
 * that the master's batch helper starts and waits for, then an optional final delegate and a
 * completion callback. BGWArguments carries the delegates, their info texts, their progress start
 * percentages, the callbacks and an optional owner window. BGWDelegateArguments holds the batch
 * devices and filters them into sensor or TMIB lists and keys. Run starts the worker directly, or
 * hands it to a TaskProcessingWindow placed relative to the owner. The first non-empty result
 * string ends the run and becomes the error text given to OnWorkCompleted; an empty string means
 * success.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SFW = SmartFrame.WPF;
using SFWC = SmartFrame.WPF.Controls;
using TISF = SmartFrame.Modules.View.TMEMConfigurator.TISF;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    #region BGW wrapper classes
    //A class for specific arguments required for this Configurator
    public class BGWDelegateArguments
    {
        /// <summary>
        /// BatchDevices stays null here, and the filtering properties below enumerate it directly,
        /// so it must be assigned before any of them is read.
        /// </summary>
        public BGWDelegateArguments() { BatchDevices = null; }
        public object[] BatchDevices;
        /// <summary>
        /// Wraps a single device in a one-element array, so the filtering properties treat it as a
        /// batch of one.
        /// </summary>
        public BGWDelegateArguments(object Device) : this(new object[] { Device }) { }
        public BGWDelegateArguments(object[] Devices) { BatchDevices = Devices; }
        /// <summary>
        /// Builds a new list on every read, keeping only the SensorSettings entries of BatchDevices
        /// in array order; an array with no sensors gives an empty list.
        /// </summary>
        public List<TISF.SensorSettings> Sensors
        {
            get
            {
                List<TISF.SensorSettings> sensors = new List<TISF.SensorSettings>();
                foreach (object o in BatchDevices)
                {
                    if (o is TISF.SensorSettings)
                        sensors.Add(o as TISF.SensorSettings);
                }
                return sensors;
            }
        }
        /// <summary>
        /// Same filtering as Sensors but for TMIBSettings entries; an array {sensor, tmib, sensor}
        /// yields one TMIB here and two sensors above.
        /// </summary>
        public List<TISF.TMIBSettings> TMIBs
        {
            get
            {
                List<TISF.TMIBSettings> tmibs = new List<TISF.TMIBSettings>();
                foreach (object o in BatchDevices)
                {
                    if (o is TISF.TMIBSettings)
                        tmibs.Add(o as TISF.TMIBSettings);
                }
                return tmibs;
            }
        }
        /// <summary>
        /// Returns the Key of each SensorSettings entry in array order.
        /// </summary>
        public virtual List<int> SensorKeys
        {
            get
            {
                List<int> result = new List<int>();
                foreach (object o in BatchDevices)
                {
                    if (o is TISF.SensorSettings)
                        result.Add((o as TISF.SensorSettings).Key);
                }
                return result;
            }
        }

        /// <summary>
        /// Returns the Key of each TMIBSettings entry in array order.
        /// </summary>
        public virtual List<int> TMIBKeys
        {
            get
            {
                List<int> result = new List<int>();
                foreach (object o in BatchDevices)
                {
                    if (o is TISF.TMIBSettings)
                        result.Add((o as TISF.TMIBSettings).Key);
                }
                return result;
            }
        }
        public ulong TestRelayMask { get; set; }
    }

    //A class for preparing the BGW call
    public class BGWArguments
    {
        /// <summary>
        /// Run in index order by the worker; a null entry counts as success and starts no batch.
        /// </summary>
        public BGWDelegate[] Functions;
        /// <summary>
        /// One info text per delegate, shown on InfoOutput just before that delegate runs; element
        /// 0 is also the dialog's first Info text in Run.
        /// </summary>
        public string[] FunctionsInfo;
        /// <summary>
        /// Each delegate's progress range starts at its entry and ends at the next one, or at 100
        /// for the last one; the last entry is also the start for OnFinalBatch. With {5, 80} and
        /// one delegate, the delegate gets 5..80 and the final batch 80..100.
        /// </summary>
        public int[] FunctionsStartPercentage;
        public InfoOutput InfoOutput;
        public BGWDelegateArguments Context;
        /// <summary>
        /// Runs after all delegates succeed, with no batch started after it; its return string
        /// becomes Result.
        /// </summary>
        public BGWDelegate OnFinalBatch;
        /// <summary>
        /// Called on every progress report; returning true cancels the worker.
        /// </summary>
        public BGWProgressDelegate OnProgress;
        public BGWOWFDelegate OnWorkCompleted;
        public string FinalBatchInfo = Properties.Resources.bgw_OnFinalBatchInfo;
        /// <summary>
        /// When not blank, this text is reported as an error in place of the exception message if a
        /// step throws.
        /// </summary>
        public string ErrorMessage = string.Empty;
        /// <summary>
        /// Filled by the worker with the first non-empty step result or the exception message;
        /// empty means success.
        /// </summary>
        public string Result = string.Empty;
        public System.Windows.Window Owner = null;
        /// <summary>
        /// Dialog offset and size relative to Owner; applied only when Owner is set and the rect is
        /// not empty.
        /// </summary>
        public System.Windows.Rect DlgPosition = System.Windows.Rect.Empty;
        /// <summary>
        /// Set by Run, so progress handling can reach the master view and cancel the worker.
        /// </summary>
        public BatchBackgroundWorker Master;

        internal TaskProcessingWindow _dialog = null;
        public BGWArguments(BGWDelegate[] batchfunctions, BGWDelegateArguments c)
        {
            this.Functions = batchfunctions;
            Context = c;
        }

        internal TaskProcessingWindow Dialog
        {
            get { return this._dialog; }
            set
            {
                this._dialog = value;
                // Positioning waits for Loaded, so the owner-relative placement is applied after
                // the window has loaded.
                this._dialog.Loaded += _dialog_Loaded;
            }
        }

        void _dialog_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.Owner != null && !this.DlgPosition.IsEmpty)
            {
                this._dialog.Left = this.Owner.Left + DlgPosition.Left;
                this._dialog.Top = this.Owner.Top + DlgPosition.Top;
                this._dialog.Width = DlgPosition.Width;
                this._dialog.Height = DlgPosition.Height;
            }
        }

        /// <summary>
        /// Attached to the worker in Run and detached on completion, so it only serves the current
        /// run. The dialog update is marshalled onto the dialog's own dispatcher.
        /// </summary>
        internal void worker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            if (this.OnProgress != null && this.OnProgress.Invoke(Master.Master, Context, e))
                Master.Cancel();

            if (this.Dialog != null)
                this.Dialog.Dispatcher.Invoke(new Action<int>(this.Dialog.UpdateProgress), e.ProgressPercentage);
        }
    }

    /// <summary>
    /// Wraps one BackgroundWorker with progress and cancellation enabled. It runs one job at a
    /// time, and a null worker reference marks it as disposed.
    /// </summary>
    public class BatchBackgroundWorker : IDisposable
    {
        internal View_TMEMConfigurator Master;
        /// <summary>
        /// Yields null once Dispose has cleared Master.
        /// </summary>
        internal SmartFrame.Modules.DataPro.Commander.ParameterBatchHelper BatchHelper { get { return Master?.BatchHelper; } }
        public BatchBackgroundWorker(View_TMEMConfigurator Master)
        {
            this.Master = Master;
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
        }

        BackgroundWorker worker = new BackgroundWorker();
        /// <summary>
        /// Issues up to 10 cancel requests 50 ms apart (about half a second) while a job runs, then
        /// unhooks the handlers and disposes the worker. Exceptions are swallowed, and worker and
        /// Master are always nulled, which makes IsDisposed true.
        /// </summary>
        public void Dispose()
        {
            try
            {
                int i = 10;
                while (i > 0 && IsBusy)
                {
                    this.Cancel();
                    --i;
                    System.Threading.Thread.Sleep(50);
                }

                worker.DoWork -= new DoWorkEventHandler(worker_DoWork);
                worker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                worker.ProgressChanged -= new ProgressChangedEventHandler(worker_ProgressChanged);
                worker.Dispose();
            }
            catch { }
            finally
            {
                worker = null;
                Master = null;
            }
        }

        public bool Run(BGWArguments UserState)
        {
            return Run(UserState, false);
        }

        /// <summary>
        /// When busy and returnWhenBusy is set, returns true without starting anything; otherwise
        /// it waits for the previous job and returns false if that job is still running or the
        /// object is disposed.
        /// </summary>
        public bool Run(BGWArguments UserState, bool returnWhenBusy)
        {
            if (IsBusy & returnWhenBusy)
                return true;

            SmartFrame.App.Forms.Controller.Controller.Instance.EnsureMonitoring();
            // Waits up to 200 rounds of 25 ms (about 5 s) and starts cancelling after round 100
            // (about 2.5 s); DoEvents keeps messages flowing so the previous job can complete.
            for (int i = 0; i < 200 && IsBusy; ++i)
            {
                if (i > 100)
                    Cancel();
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(25);
            }
            if (IsDisposed || IsBusy)
                return false;

            // Links the arguments to this worker before the start, so progress callbacks can reach
            // Master and Cancel.
            UserState.Master = this;
            worker.ProgressChanged += UserState.worker_ProgressChanged;
            // Without an owner window, the job runs with no dialog and Run reports true at once.
            if (UserState.Owner == null)
            {
                worker.RunWorkerAsync(UserState);
                return true;
            }
            else
            {
                // With an owner, the dialog gets the worker and the arguments, and its Start
                // result is returned; the wait cursor set here is reset in finally even if setup
                // throws.
                TaskProcessingWindow dlg = new TaskProcessingWindow(this.worker);
                try
                {
                    dlg.Dispatcher.Invoke(SFWC.AppHelpers.StartWait);
                    // A failure to set the owner is ignored; setOwner below also assigns an owner.
                    try { dlg.Owner = UserState.Owner; }
                    catch { }

                    dlg.Message = string.Empty;
                    // The dialog doubles as InfoOutput, so DoWork's per-function info texts appear
                    // in it.
                    UserState.InfoOutput = dlg;
                    UserState.Dialog = dlg;
                    dlg.Info = UserState.FunctionsInfo != null && UserState.FunctionsInfo.Length > 0 ? UserState.FunctionsInfo[0] : string.Empty;
                    SFWC.AppHelpers.setOwner(dlg, this.Master.form);
                    return dlg.Start(UserState);
                }
                finally
                {
                    dlg.Dispatcher.Invoke(SFWC.AppHelpers.EndWait);
                }
            }
        }

        /// <summary>
        /// Only requests cancellation; steps see it through IsCancelled between calls.
        /// </summary>
        public void Cancel()
        {
            if (IsBusy)
                worker.CancelAsync();
        }

        public bool IsCancelled
        {
            get
            {
                return worker.CancellationPending;
            }
        }

        public bool IsBusy
        {
            // Checks IsDisposed first, so after Dispose it returns false instead of reading the
            // null worker.
            get { return (!IsDisposed && worker.IsBusy); }
        }
        public bool IsDisposed
        {
            get { return worker == null; }
        }


        /// <summary>
        /// Writes "&lt;Function&gt; succeeded" in green, or "&lt;Function&gt; failed:
        /// &lt;Result&gt;" in red, on the box's dispatcher and makes the box visible; a null or
        /// empty Result means success, and a null box does nothing.
        /// </summary>
        public static void OnWorkCompleted(System.Windows.Controls.TextBox txtInfo, string Function, string Result)
        {
            if (txtInfo == null)
                return;
            txtInfo.Dispatcher.Invoke((System.Windows.Forms.MethodInvoker)delegate
            {
                string lbl;
                if (string.IsNullOrEmpty(Result))
                {
                    lbl = SFWC.Properties.Resources.str_succeeded.ToLower();
                    txtInfo.Foreground = System.Windows.Media.Brushes.ForestGreen;
                }
                else
                {
                    lbl = SFWC.Properties.Resources.str_failed.ToLower() + ": " + Result;
                    txtInfo.Foreground = System.Windows.Media.Brushes.Red;
                }
                txtInfo.Text = Function + " " + lbl;
                txtInfo.Visibility = System.Windows.Visibility.Visible;
            });
        }

        /// <summary>
        /// Same success rule without UI; Result "timeout" gives the lowercased failed text plus ":
        /// timeout" and false.
        /// </summary>
        public static System.Tuple<string, bool> OnWorkCompleted(string function, string Result)
        {
            string lbl;
            bool isOk;
            if (string.IsNullOrEmpty(Result))
            {
                lbl = SFWC.Properties.Resources.str_succeeded.ToLower();
                isOk = true;
            }
            else
            {
                lbl = SFWC.Properties.Resources.str_failed.ToLower() + ": " + Result;
                isOk = false;
            }
            return new Tuple<string, bool>(lbl, isOk);
        }

        #region backgroundworker functions
        /// <summary>
        /// Runs on the worker thread. It resets the batch helper and binds it to this worker, runs
        /// each delegate within its percentage window and stops at the first non-empty result, then
        /// runs the final delegate. The finally block settles the batch and stores the result for
        /// the completion handler.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (!(e.Argument is BGWArguments))
                return;
            // Sets the thread's UI culture from the app language, so resource texts produced on
            // this thread use it.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(SmartFrame.App.Manager.SettingsManager.Instance.AppSettings.Language);
            SmartFrame.App.Properties.Resources.Culture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            BGWArguments arg = (BGWArguments)e.Argument;
            string result = string.Empty;
            try
            {
                worker.ReportProgress(0);
                BatchHelper.StartPercentage = 0;
                BatchHelper.ResetBatch();
                BatchHelper.ClearAllReceivedParameter();
                // Executor points at this worker for the whole run and is cleared again in
                // finally.
                BatchHelper.Executor = worker;
                BatchHelper.EndPercentage = 100;

                if (arg.Functions != null)
                {
                    for (int i = 0; i < arg.Functions.Length; ++i)
                    {
                        if (arg.FunctionsStartPercentage != null)
                        {
                            // With fewer percentages than delegates, the extra ones reuse the last
                            // entry as start and 100 as end; {5, 80} with three delegates gives
                            // 5..80, 80..100 and 80..100.
                            if (i < arg.FunctionsStartPercentage.Length)
                                BatchHelper.StartPercentage = arg.FunctionsStartPercentage[i];
                            else
                                BatchHelper.StartPercentage = arg.FunctionsStartPercentage[arg.FunctionsStartPercentage.Length - 1];

                            if (i < arg.FunctionsStartPercentage.Length - 1)
                                BatchHelper.EndPercentage = arg.FunctionsStartPercentage[i + 1];
                            else
                                BatchHelper.EndPercentage = 100;
                        }

                        if (arg.InfoOutput != null && arg.FunctionsInfo != null && i < arg.FunctionsInfo.Length)
                            arg.InfoOutput.Info = arg.FunctionsInfo[i] == null ? string.Empty : arg.FunctionsInfo[i];

                        BGWDelegate f = arg.Functions[i];
                        result = callBatchDelegate(f, arg.Context);
                        // Returning here still passes through finally, so Result is stored, but
                        // OnFinalBatch is skipped.
                        if (!string.IsNullOrEmpty(result))
                            return;
                    }
                }

                // The loop may have left a lower end value, so the final step always ends at 100.
                BatchHelper.EndPercentage = 100;
                if (arg.OnFinalBatch != null)
                {
                    if (arg.FunctionsStartPercentage != null)
                        BatchHelper.StartPercentage = arg.FunctionsStartPercentage[arg.FunctionsStartPercentage.Length - 1];
                    if (arg.InfoOutput != null)
                        arg.InfoOutput.Info = arg.FinalBatchInfo;
                    result = arg.OnFinalBatch(this.Master, arg.Context);
                }

                worker.ReportProgress(100);
            }
            catch (Exception ex)
            {
                // A configured ErrorMessage is raised as an error; otherwise the exception text is
                // raised as a warning. Either way, the exception text becomes the result.
                if (!string.IsNullOrWhiteSpace(arg.ErrorMessage))
                    SmartFrame.App.Manager.ErrorManager.Error(arg.ErrorMessage);
                else
                    SmartFrame.App.Manager.ErrorManager.Warning(ex.Message);
                result = ex.Message;
            }
            finally
            {
                // A cancelled run cancels the pending batch, any other run resets it, and e.Result
                // returns the arguments to the completion handler.
                if (IsCancelled)
                    BatchHelper.CancelBatch();
                else
                    BatchHelper.ResetBatch();
                BatchHelper.Executor = null;
                arg.Result = result;
                e.Result = arg;
            }
        }

        /// <summary>
        /// Per-run progress is handled by BGWArguments.worker_ProgressChanged, which Run attaches.
        /// </summary>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }
        /// <summary>
        /// Runs after DoWork has returned: it calls OnWorkCompleted with Master, Context and Result
        /// and logs any exception at Info level. It then detaches the per-run progress handler and
        /// closes the dialog.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!(e.Result is BGWArguments))
                return;

            BGWArguments arg = e.Result as BGWArguments;
            try
            {
                if (arg != null && arg.OnWorkCompleted != null)
                    arg.OnWorkCompleted(this.Master, arg.Context, arg.Result);
            }
            catch (Exception ex)
            {
                SmartFrame.App.Manager.ErrorManager.Instance.HandleException(ex, SmartFrame.App.Manager.SwitchLevel.Info);
            }
            finally
            {
                worker.ProgressChanged -= arg.worker_ProgressChanged;
                if (arg != null && arg.Dialog != null)
                    arg.Dialog.Close();
            }
        }

        /// <summary>
        /// Runs one delegate, then starts its batch and waits for it. Cancellation is checked
        /// before the delegate, after it and after the batch, and takes priority over a failed
        /// batch start. A non-empty delegate string is returned as it is, with no batch started.
        /// </summary>
        private string callBatchDelegate(BGWDelegate f, BGWDelegateArguments args)
        {
            if (f == null)
                return string.Empty;

            if (IsCancelled)
                return Properties.Resources.bgw_Cancelled;

            string s = f(Master, args);

            if (IsCancelled)
                return Properties.Resources.bgw_Cancelled;

            if (!string.IsNullOrEmpty(s))
                return s;

            bool result = BatchHelper.StartAndWaitForBatch();

            if (IsCancelled)
                return Properties.Resources.bgw_Cancelled;

            if (!result)
                return Properties.Resources.bgw_CannotStartBatch;

            return string.Empty;
        }

        #endregion
    }
    #endregion
}
