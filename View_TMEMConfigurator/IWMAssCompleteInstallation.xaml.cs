/*
 * Drives a wizard page that checks the configured sensors and TMIB devices against what the
 * devices report, then sends the whole configuration to them. Entering the page hooks up the
 * sensor status proxy and starts InitHWParameter on its own thread. That thread waits for
 * connections, re-reads hardware parameters, and then checks lane assignment and sensor positions
 * to set IsValidHWParam. The Send button runs a BackgroundWorker through a fixed chain of steps:
 * config mode, liveness and hardware checks, output deactivation, frequency and position
 * prerequisites, parameter batch, polygon batch, RTC sync and save. Each step moves a shared
 * progress window on the master's ParameterBatchHelper through StartPartialWork. While either path
 * runs, pending-query events collect badly connected devices, and IsBatchInProgress or
 * IsUpdateInProgress stops the page from being left.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;
using SmartFrame.App.Forms.Controller;
using SmartFrame.App.Manager;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Generic;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.WPF.Controls;
using static System.String;
using StatusBatchHelper = SmartFrame.Modules.DataPro.Commander.StatusBatchHelper;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// Interaktionslogik für IWMAssCompleteInstallation.xaml
    /// </summary>
    public partial class IWMAssCompleteInstallation
    {
        #region private variables
        /// <summary>
        /// Runs bgw_doWork, the send-to-devices sequence; its progress reports drive pbBatch and
        /// its cancellation flag is set from OnbtnCancelClick.
        /// </summary>
        private readonly BackgroundWorker bgw = new BackgroundWorker();

        /// <summary>
        /// Owning view; every helper, setting, device proxy and the 3D control used here is reached
        /// through it, so it must be set before any page event runs.
        /// </summary>
        private View_TMEMConfigurator Master = null;
        /// <summary>
        /// When true, WaitForAllConnected stops polling early. OnPageLeaving and InitHWParameter
        /// set it; the reinit thread clears it on the UI thread once it takes over.
        /// </summary>
        private bool cancelWaitForConnection = false;
        /// <summary>
        /// Tick count of the last handled IsAlive change, used to throttle
        /// SensorStatusProxy_Execute to one re-evaluation per 500 ms.
        /// </summary>
        private long lastTick = 0;
        /// <summary>
        /// Guards OnbtnCancelClick against starting a second cancel task while one is still waiting
        /// for the worker to stop.
        /// </summary>
        private bool isCancelInProgress = false;
        #endregion


        #region private properties
        /// <summary>
        /// Null-propagating shortcut to the master's batch helper; it is shared with other pages,
        /// which is why bgw_doWork checks IsActive before taking it over.
        /// </summary>
        private ParameterBatchHelper BatchHelper
        {
            get
            {
                return Master?.BatchHelper;
            }
        }
        private TISFBatchHelper tisfBatchHelper
        {
            get
            {
                return Master?.tisfBatchHelper;
            }
        }
        /// <summary>
        /// The TISF part of the master settings; null if the master or its settings are missing,
        /// which only the communication check guards against.
        /// </summary>
        private TISFSettings tisf
        {
            get
            {
                return Master?.settings?.TISF;
            }
        }

        protected virtual bool isToolWizard => false;
        #endregion

        #region Dependency Properties
        /// <summary>
        /// True while bgw_doWork runs; OnPageLeaving and SensorStatusProxy_Execute read it, and it
        /// is set and cleared on the UI thread.
        /// </summary>
        public static readonly DependencyProperty IsBatchInProgressProperty = DependencyProperty.Register("IsBatchInProgress", typeof(bool), typeof(IWMAssCompleteInstallation), new PropertyMetadata(false));
        public bool IsBatchInProgress
        {
            get { return (bool)GetValue(IsBatchInProgressProperty); }
            set { SetValue(IsBatchInProgressProperty, value); }
        }

        /// <summary>
        /// True while the InitHWParameter thread runs; it blocks a second reinit and leaving the
        /// page.
        /// </summary>
        public static readonly DependencyProperty IsUpdateInProgressProperty = DependencyProperty.Register("IsUpdateInProgress", typeof(bool), typeof(IWMAssCompleteInstallation), new PropertyMetadata(false));
        public bool IsUpdateInProgress
        {
            get { return (bool)GetValue(IsUpdateInProgressProperty); }
            set { SetValue(IsUpdateInProgressProperty, value); }
        }

        /// <summary>
        /// Status text of the hardware-parameter update; it ends as either the success text or the
        /// collected error text.
        /// </summary>
        public static readonly DependencyProperty UpdateMessageProperty = DependencyProperty.Register("UpdateMessage", typeof(string), typeof(IWMAssCompleteInstallation), new PropertyMetadata(string.Empty));
        public string UpdateMessage
        {
            get { return (string)GetValue(UpdateMessageProperty); }
            set { SetValue(UpdateMessageProperty, value); }
        }

        /// <summary>
        /// Set only when a reinit succeeds and CheckSensorPosition passes; cleared on page entry,
        /// at reinit start and when a connection drops afterwards.
        /// </summary>
        public static readonly DependencyProperty IsValidHWParamProperty = DependencyProperty.Register("IsValidHWParam", typeof(bool), typeof(IWMAssCompleteInstallation), new PropertyMetadata(false));
        public bool IsValidHWParam
        {
            get { return (bool)GetValue(IsValidHWParamProperty); }
            set { SetValue(IsValidHWParamProperty, value); }
        }

        /// <summary>
        /// Set when a pending-query snapshot names at least one device over the bad-connection
        /// threshold; cleared by ResetBadConnections.
        /// </summary>
        public static readonly DependencyProperty BadConnectionDetectedProperty = DependencyProperty.Register("BadConnectionDetected", typeof(bool), typeof(IWMAssCompleteInstallation), new PropertyMetadata(false));
        public bool BadConnectionDetected
        {
            get { return (bool)GetValue(BadConnectionDetectedProperty); }
            set { SetValue(BadConnectionDetectedProperty, value); }
        }

        /// <summary>
        /// Display names of badly connected devices, without duplicates; the list is created in the
        /// constructor because ResetBadConnections clears it and the metadata default is null.
        /// </summary>
        public static readonly DependencyProperty BadConnectionDevicesProperty = DependencyProperty.Register("BadConnectionDevices", typeof(ObservableList<string>), typeof(IWMAssCompleteInstallation), new PropertyMetadata(null));
        public ObservableList<string> BadConnectionDevices
        {
            get { return (ObservableList<string>)GetValue(BadConnectionDevicesProperty); }
            set { SetValue(BadConnectionDevicesProperty, value); }
        }

        /// <summary>
        /// Aggregate connection state from CheckCommunicationStatus; refreshed on page entry and on
        /// throttled IsAlive changes.
        /// </summary>
        public static readonly DependencyProperty CommunicationStateProperty = DependencyProperty.Register("CommunicationState", typeof(ActiveCommunicationFlag.CommunicationStates), typeof(IWMAssCompleteInstallation), new PropertyMetadata(ActiveCommunicationFlag.CommunicationStates.SOME_DEVICE_CONNECTED));
        public ActiveCommunicationFlag.CommunicationStates CommunicationState
        {
            get { return (ActiveCommunicationFlag.CommunicationStates)GetValue(CommunicationStateProperty); }
            set { SetValue(CommunicationStateProperty, value); }
        }

        /// <summary>
        /// Written only in SensorStatusProxy_Execute, so it stays false until the first IsAlive
        /// change arrives after the page is entered.
        /// </summary>
        public static readonly DependencyProperty AreAllDevicesAliveProperty = DependencyProperty.Register("AreAllDevicesAlive", typeof(bool), typeof(IWMAssCompleteInstallation), new PropertyMetadata(false));
        public bool AreAllDevicesAlive
        {
            get { return (bool)GetValue(AreAllDevicesAliveProperty); }
            set { SetValue(AreAllDevicesAliveProperty, value); }
        }
        #endregion

        /// <summary>
        /// Sets the wizard texts, wires the worker and prepares progress and selection state;
        /// nothing device-related happens until OnPageEnter.
        /// </summary>
        public IWMAssCompleteInstallation(View_TMEMConfigurator Master)
        {
            this.InitializeComponent();

            this.Master = Master;

            KeyText = Properties.Resources.str_IWMAssCompleteInstallation_Key;
            Title = Properties.Resources.str_IWMAssCompleteInstallation_Title;
            Subtitle = Properties.Resources.str_IWMAssCompleteInstallation_Subtitle;

            // WorkerReportsProgress must be true, since both this class and the batch helper
            // (given the worker as Executor) call ReportProgress; cancellation support makes
            // CancelAsync legal.
            this.bgw.DoWork += this.bgw_doWork;
            this.bgw.ProgressChanged += this.bgw_ProgressChanged;
            this.bgw.WorkerReportsProgress = true;
            this.bgw.WorkerSupportsCancellation = true;

            this.pbBatch.Minimum = 0;
            this.pbBatch.Maximum = 100;

            this.BadConnectionDevices = new ObservableList<string>();
            // Starting with all sensors checked makes the first InitHWParameter cover every active
            // sensor instead of the combo box selection.
            this.cbAllSensors.IsChecked = true;
        }

        /// <summary>
        /// The order matters: the status proxy and 3D control are set up first, UI state is reset,
        /// the sensor list is bound, the state is read, then the reinit thread starts and device
        /// helpers are initialised last.
        /// </summary>
        public override void OnPageEnter()
        {
            this.Master.SensorStatusProxy.Visible = true;
            this.Master.SensorStatusProxy.reinitDeviceStates();
            ((IDX3DImpl)this.Master.SensorStatusProxy).initDX3D(this.Master.form.MDXControl); //init the SensorStatusProxy

            // Clears bad-connection output left from a previous visit to the page.
            ResetBadConnections();

            this.tisf.CheckRepairSensorsTMIBConnection();

            this.pbBatch.Value = 0;
            this.tbBatchInfo.Text = string.Empty;
            this.IsValidHWParam = false;
            Master.ShowLaneAssignmentTemp = true;

            // Only active sensors are offered for single-sensor reinit; the query is bound lazily,
            // so it reflects IsActive changes whenever the view enumerates it.
            cbSensors.ItemsSource = tisf.Sensors.Values.Where((a) => a.IsActive);
            // Selects the first entry only when nothing is selected yet, so a choice made on an
            // earlier visit is kept.
            if (cbSensors.SelectedItem == null)
            {
                if (tisf.Sensors.Count > 0)
                {
                    cbSensors.SelectedIndex = 0;
                }
            }

            this.icAssignedLanes.DataContext = this.Master.settings;
            this.icAssignedAuxLanes.DataContext = this.Master.settings;
            this.icUnassignedLanes.DataContext = this.Master.settings;

            Controller.Instance.EnsureMonitoring();

            CommunicationState = CheckCommunicationStatus();

            // Status-proxy events drive AreAllDevicesAlive; the handler is removed in
            // OnPageLeaving only when leaving is allowed.
            this.Master.SensorStatusProxy.Execute += this.SensorStatusProxy_Execute;

            // Starts the background reinit; it returns at once if no sensor or TMIB is active.
            this.InitHWParameter();

            this.tisfBatchHelper.InitDevices();

            base.OnPageEnter();
        }

        /// <summary>
        /// Returns false while either background path runs, so the page stays until the send or
        /// reinit has finished.
        /// </summary>
        public override bool OnPageLeaving()
        {
            // Set before the busy check so a reinit thread blocked in WaitForAllConnected stops
            // polling even when leaving is refused this time.
            this.cancelWaitForConnection = true;

            if (this.bgw.IsBusy || this.IsUpdateInProgress)
            {
                return false;
            }

            if (this.Master?.SensorStatusProxy != null)
            {
                this.Master.SensorStatusProxy.Execute -= this.SensorStatusProxy_Execute;
            }
            return base.OnPageLeaving();
        }

        /// <summary>
        /// Undoes the visibility, 3D binding and temporary lane display set in OnPageEnter.
        /// </summary>
        public override void OnPageLeave()
        {
            this.Master.SensorStatusProxy.Visible = false;
            ((IDX3DImpl)this.Master.SensorStatusProxy).deInitDX3D(this.Master.form.MDXControl); //de-init the SensorStatusProxy
            Master.ShowLaneAssignmentTemp = false;

            base.OnPageLeave();
        }

        #region BGW to init hwparams
        /// <summary>
        /// Gathers the devices to reinit on the UI thread, then runs the wait, verify and summary
        /// steps on a new thread, so the UI stays responsive while IsUpdateInProgress blocks a
        /// second run.
        /// </summary>
        private void InitHWParameter()
        {
            // Stops any earlier reinit thread still waiting for connections; the new thread clears
            // the flag again once it starts.
            cancelWaitForConnection = true;
            if (IsUpdateInProgress) { return; }

            this.tbBatchInfo.Text = string.Empty;
            UpdateMessage = string.Empty;
            Wrn_NoResponse.Visibility = Visibility.Collapsed;
            BadConnectionDetected = false;

            var sensorsToReinit = new List<SensorSettings>();
            // With "all sensors" checked every active sensor is reinitialised; otherwise only the
            // combo box selection, which adds null when nothing is selected.
            if (cbAllSensors.IsChecked.Value)
            {
                foreach (var sensor in tisf.Sensors.Values.Where(a =>  a.IsActive).ToArray())
                {
                    sensorsToReinit.Add(sensor);
                }
            }
            else
            {
                sensorsToReinit.Add((cbSensors.SelectedItem != null) ? (SensorSettings)cbSensors.SelectedItem : null);
            }
            var tmibsToReinit = new List<TMIBSettings>();
            // Moxa TMIBs are excluded, matching the filter used by the parameterless
            // CheckCommunicationStatus.
            foreach (var tmib in tisf.TMIBs.Values.Where(a => a.IsActive && !a.IsMoxa).ToArray())
            {
                tmibsToReinit.Add(tmib);
            }

            if(!sensorsToReinit.Any() && !tmibsToReinit.Any())
                return;    // no active sensors and TM-I/Bs

            // Captured lists are read-only from here on; all UI and dependency-property access
            // inside goes through Dispatcher.Invoke.
            Thread reInitThread = new Thread(() =>
            {
                // A new thread gets the default UI culture, so it is set to the app language to
                // make resource strings come out in the configured language.
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(SettingsManager.Instance.AppSettings.Language);

                var errors = new StringBuilder();

                try
                {
                    // Runs synchronously on the UI thread so the flags and the pending-query
                    // subscription are in place before waiting starts.
                    Dispatcher.Invoke(() =>
                    {
                        this.cancelWaitForConnection = false;
                        IsUpdateInProgress = true;
                        StartHandleNewPendingQueries();
                    });

                    var deadSensors = new List<int>();
                    var deadTMIBs = new List<int>();
                    // Fills the dead lists only when the wait ends without all devices alive; they
                    // hold sensor and TMIB keys, not names.
                    var connectionState = WaitForAllConnected(sensorsToReinit, tmibsToReinit, deadSensors, deadTMIBs);
                    if (ActiveCommunicationFlag.CommunicationStates.ALL_DEVICE_CONNECTED != connectionState)
                    {
                        var offenders = string.Empty;
                        // Builds a comma list, e.g. dead sensors A and B give "A, B, ", and the
                        // two-character Remove below trims it to "A, B".
                        foreach (var sensor in deadSensors)
                        {
                            offenders = offenders + this.tisf.Sensors[sensor].HMIName + ", ";
                        }
                        foreach (var tmib in deadTMIBs)
                        {
                            offenders = offenders + this.tisf.TMIBs[tmib].HMIName + ", ";
                        }
                        if (!offenders.Equals(string.Empty))
                        {
                            offenders = offenders.Remove(offenders.Length - 2);

                            // Only SOME and NO connected add the not-connected headline; the other
                            // states add just the names and the check-connection hint.
                            switch (connectionState)
                            {
                                case ActiveCommunicationFlag.CommunicationStates.SOME_DEVICE_CONNECTED:
                                    errors.Append(Properties.Resources.str_IWMAssCompleteInstallation_DevicesNotConnected);
                                    break;

                                case ActiveCommunicationFlag.CommunicationStates.NO_DEVICE_CONNECTED:
                                    errors.Append(Properties.Resources.str_IWMAssCompleteInstallation_DevicesNotConnected);
                                    break;

                                case ActiveCommunicationFlag.CommunicationStates.NOT_DEFINED:
                                    break;

                                case ActiveCommunicationFlag.CommunicationStates.ALL_DEVICE_CONNECTED:
                                    break;
                            }
                            errors.Append(Environment.NewLine + offenders + Environment.NewLine + Properties.Resources.str_IWMAssCompleteInstallation_CheckConnection);

                            // Returning inside try still runs the finally block, which sees a
                            // non-empty errors buffer and reports failure.
                            return;
                        }
                    }

                    Dispatcher.Invoke(() =>
                    {
                        LogManager.Log("----- v Start Validate Devices");
                        UpdateMessage = Properties.Resources.str_UpdateDeviceHWParam;
                    });

                    // The gate lock keeps this reset and verification from overlapping with other
                    // users of the same master gate.
                    lock (Master.InitHWParThreadGate)
                    {
                        Master.ResetSensorProxies(sensorsToReinit);
                        // VerifyConnection returns error text, which is appended only when
                        // non-empty, so an empty result keeps errors empty and means success.
                        ParseUtil.AppendIfNotEmpty(errors, Master.VerifyConnection(Master, new BGWDelegateArguments(sensorsToReinit.ToArray())));

                        Thread.Sleep(500);
                    }
                }
                catch (Exception)
                {
                    // Any exception replaces partial messages with one generic error, so the user
                    // sees a single reason.
                    errors.Clear();
                    errors.Append(Properties.Resources.str_ErrorGettingParameter);
                }
                finally
                {
                    // Always runs on the UI thread, so the flags, the subscription and the summary
                    // are restored after every exit path, whether early return, exception or
                    // success.
                    Dispatcher.Invoke(() =>
                    {
                        LogManager.Log("----- ^ End Validate Devices");
                        IsUpdateInProgress = false;
                        StopHandleNewPendingQueries();

                        // Success is defined only by the errors buffer being empty; a missing
                        // connection or a verification error both count as failure.
                        bool success = (errors.Length == 0);
                        if (success)
                        {
                            ResetBadConnections();
                        }
                        // The no-response warning appears only when the reinit failed although all
                        // devices were alive and no bad connection was seen, so an unreachable
                        // device is not reported as no response.
                        Wrn_NoResponse.Visibility = (!success && AreAllDevicesAlive && !BadConnectionDetected) ? Visibility.Visible : Visibility.Collapsed;
                        UpdateMessage = success ? Properties.Resources.str_UpdateDeviceHWParamSuccessful : errors.ToString();
                        CheckLaneAssignment();
                        // CheckSensorPosition runs only on success, and its range message then
                        // replaces tbBatchInfo.
                        IsValidHWParam = success && CheckSensorPosition();
                        // Forces the interpreter to reload its CAN specification after the device
                        // parameters may have changed.
                        this.Master.form.ForceInterpreterToReloadCANSpec();
                    });
                }
            });

            reInitThread.Start();
        }
        #endregion

        #region BGW to set parameters
        /// <summary>
        /// Runs on the worker thread; each step returns early on failure or cancellation, and the
        /// finally block always switches sensors back, restores the shared batch helper when owned,
        /// and writes the final text.
        /// </summary>
        private void bgw_doWork(object sender, EventArgs e)
        {
            // The worker thread gets the app language so resource strings match the UI.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(SettingsManager.Instance.AppSettings.Language);
            Dispatcher.Invoke(() =>
            {   //Invoke to avoid threading issues
                this.IsBatchInProgress = true;
                StartHandleNewPendingQueries();
            });
            // Resets the bar to 0 before the first window, which starts at 2 percent.
            this.bgw.ReportProgress(0);

            LogManager.Log("----- v Start Apply Settings");

            // Stays null when the batch is already in use, which the finally block uses to skip
            // switching sensors back.
            ICollection<SensorSettings> activeSensors = null;
            bool ownsBatch = false;
            try
            {
                // A batch already running elsewhere is not interrupted; the finally still runs but
                // leaves that batch untouched.
                if (this.BatchHelper.IsActive)
                {
                    this.tbBatchInfo.Dispatcher.Invoke((Action)delegate { this.tbBatchInfo.Text = Properties.Resources.str_IWMAssCompleteInstallation_BatchActive; });
                    return;
                }

                ownsBatch = true;
                activeSensors = this.tisf.ActiveSensors;

                var activeTMIBs = this.tisf.RealTMIBs.Where(tmib => tmib.IsActive).ToList();
                // The helper reports progress through this worker, scaled into the Start/End
                // window; 2/2 is the first window before any step moves it.
                this.BatchHelper.Executor = this.bgw;
                this.BatchHelper.EndPercentage = this.BatchHelper.StartPercentage = 2;

                // Devices are put into config mode before every check; the finally block switches
                // the same set back to execution mode.
                foreach (var sensor in activeSensors)
                {
                    this.tisfBatchHelper.sendSwitchToConfigMode(sensor.Key);
                }

                if (!CheckAllActiveDeviceAlive(activeSensors, activeTMIBs))
                {
                    return;
                }

                // With 6 the windows go to 4, 5 and 6 for the hardware read, TMIB status and
                // sensor status steps.
                if (!AllHWParameter(activeSensors, activeTMIBs, Properties.Resources.CheckHWVersionBGW, 6))
                {
                    return;
                }

                // Only moves the window from 6 to 8 and shows the preparing text; no batch runs in
                // this step.
                StartPartialWork(Properties.Resources.str_IWMAssCompleteInstallation_PreparingSending, 8);

                DeactivateOutput(activeSensors);

                // Also runs the position prerequisites; the progress windows end at 10 and 11.
                if (!CheckFrequencySettings(activeSensors, 10))
                {
                    return;
                }

                var errors = new StringBuilder();

                // Window 11 to 85 covers the main parameter batch queued below and run by
                // StartBatch.
                StartPartialWork(Properties.Resources.str_IWMAssCompleteInstallation_SendingParameters, 85);
                foreach (var sensor in activeSensors)
                {
                    this.tisfBatchHelper.createSendSensorBatch(sensor.Key);
                }

                // TMIB settings are sent directly per device, and their error texts are gathered
                // so all failing TMIBs are listed before aborting.
                foreach (var tmib in this.tisf.RealTMIBs)
                {
                    if (tmib.IsActive)
                    {
                        ParseUtil.AppendLineIfNotEmpty(errors, this.tisfBatchHelper.SendTMIBSettings(tmib.Key));
                    }
                }

                if (errors.Length > 0)
                {
                    EndWork(errors.ToString());
                    return;
                }

                // StartBatch(true) starts the queued sensor batch; the loop then polls every 100
                // ms until it ends or cancel is requested.
                if (!this.BatchHelper.StartBatch(true))
                {
                    EndWork(Properties.Resources.str_IWMAssCompleteInstallation_BatchFailed);
                    return;
                }
                while (this.BatchHelper.IsActive && !this.bgw.CancellationPending)
                {
                    System.Threading.Thread.Sleep(100);
                }

                // A cancelled run leaves without writing a result; the finally block then writes
                // the cancel text.
                if (bgw.CancellationPending)
                {
                    return;
                }

                // Canceled on the helper is separate from worker cancellation; if it is set the
                // batch ended without completing and the cancel text is shown unless a later step
                // overwrites it.
                var batchSuccessful = !this.BatchHelper.Canceled;
                var successMessage = batchSuccessful ? Properties.Resources.str_IWMAssCompleteInstallation_BatchSuccessfull : Properties.Resources.str_IWMAssCompleteInstallation_BatchCancled;
                try
                {
                    //Wait to be sure all data is written
                    System.Threading.Thread.Sleep(200);
                    // The result of the missing-parameter check replaces the batch result, so a
                    // cancelled batch that left no gaps counts as successful here.
                    batchSuccessful = !this.BatchHelper.CheckForMissingParameter();

                    if (batchSuccessful == false)
                    {
                        successMessage = Properties.Resources.str_IWMAssCompleteInstallation_BatchFailedCheck;
                        ErrorManager.Warning(Properties.Resources.str_IWMAssCompleteInstallation_BatchFailedCheck);
                    }
                }
                catch (Exception ex)
                {
                    batchSuccessful = false;
                    successMessage = Properties.Resources.str_IWMAssCompleteInstallation_BatchFailedCheckEx + ex.Message;
                    ErrorManager.Instance.HandleException(Properties.Resources.str_IWMAssCompleteInstallation_BatchFailedCheckEx, ex, SwitchLevel.Warning, true);
                }

                // The polygon and tracking step runs only if all parameters arrived;
                // deactivateDebug queues per-sensor requests that StartAndWaitForBatch then sends.
                if (batchSuccessful)
                {
                    if (this.bgw.CancellationPending)
                    {
                        return;
                    }
                    StartPartialWork(Properties.Resources.str_IWMAssCompleteInstallation_ConfigPolygons, 86);
                    foreach (var sensor in activeSensors)
                    {
                        this.tisfBatchHelper.deactivateDebug(sensor.Key);
                    }
                    batchSuccessful = this.BatchHelper.StartAndWaitForBatch();
                    this.BatchHelper.ClearAllReceivedParameter();

                    if (batchSuccessful == false)
                    {
                        successMessage = Properties.Resources.str_IWMAssCompleteInstallation_BatchFailedTracking;
                        ErrorManager.Warning(Properties.Resources.str_IWMAssCompleteInstallation_BatchFailedTracking);
                    }
                }

                if (this.bgw.CancellationPending)
                {
                    return;
                }

                // RTC sync runs only after every earlier step succeeded; its window is one percent
                // past the current end, e.g. 86 to 87.
                if (batchSuccessful)
                {
                    batchSuccessful = syncRTC(activeSensors, activeTMIBs, 90);
                    if (batchSuccessful == false)
                    {
                        successMessage = Properties.Resources.str_IWMAssCompleteInstallation_BatchFailedRTC;
                        ErrorManager.Warning(Properties.Resources.str_IWMAssCompleteInstallation_BatchFailedRTC);
                    }
                }

                if (this.bgw.CancellationPending)
                {
                    return;
                }
                // Moves the window from 87 to 95 without changing the text; the save step below
                // runs even after a failed step, as long as no cancel is pending.
                StartPartialWork(null, 95);

                // The batch is emptied before queuing the save so leftover requests from earlier
                // steps are not re-sent.
                this.BatchHelper.ResetBatch();
                this.BatchHelper.ClearAllReceivedParameter();

                this.tisfBatchHelper.saveParametersInActiveDevice();

                this.BatchHelper.StartAndWaitForBatch();

                // The fixed wait after the save batch comes before the final text is written.
                System.Threading.Thread.Sleep(2000);

                // Only a fully successful chain restores the success text; otherwise the last
                // failure message set above is kept.
                if (batchSuccessful)
                {
                    successMessage = Properties.Resources.str_IWMAssCompleteInstallation_BatchSuccessfull;
                }
                this.tbBatchInfo.Dispatcher.Invoke((Action) delegate
                {
                    this.tbBatchInfo.Text = successMessage;
                    ResetBadConnections();
                });

                this.bgw.ReportProgress(100);
            }
            catch (Exception ex)
            {
                // Unexpected exceptions are reported through the error manager and summarised in
                // the info line; the finally block still restores device and batch state.
                ErrorManager.Instance.HandleException(Properties.Resources.str_UnexpectedExceptionInBatch, ex, SwitchLevel.Error, true);
                this.tbBatchInfo.Dispatcher.Invoke((Action) delegate { this.tbBatchInfo.Text = Properties.Resources.str_UnexpectedExceptionInBatch; });
            }
            finally
            {
                // Sensors taken into config mode are returned to execution mode on every exit,
                // including failures and cancellation.
                if(activeSensors != null)
                {
                    foreach (var sensor in activeSensors)
                    {
                        this.tisfBatchHelper.sendSwitchToExecutionMode(sensor.Key);
                    }
                }
                else
                {
                    LogManager.Log("----- Warning, no active sensor found");
                }
                LogManager.Log("----- ^ End Configuration Apply Settings (Start of Reset Devices)");

                // Only a run that took over the batch helper resets it, so an active batch started
                // elsewhere is left alone.
                if (ownsBatch)
                {
                    this.BatchHelper.Executor = null;
                    this.BatchHelper.StartPercentage = 0;
                    this.BatchHelper.EndPercentage = 100;

                    this.BatchHelper.ResetBatch();
                    this.BatchHelper.ClearAllReceivedParameter();
                }

                System.Threading.Thread.Sleep(100);

                // The UI flag and subscription are cleared before the final text is composed, so
                // the page can be left as soon as the text appears.
                Dispatcher.Invoke(() =>
                {
                    this.IsBatchInProgress = false;
                    StopHandleNewPendingQueries();
                });

                // Cancellation shows the cancel text; otherwise the current info text is read back
                // on the UI thread and rewritten.
                var errorMessage = new StringBuilder();
                if (this.bgw.CancellationPending)
                {
                    errorMessage.AppendLine(Properties.Resources.str_IWMAssCompleteInstallation_BatchCancled);
                }
                else
                {
                    Dispatcher.Invoke(() => errorMessage.AppendLine(this.tbBatchInfo.Text));
                }

                if (errorMessage.Length > 0)
                {
                    // TrimEnd removes the trailing line break that AppendLine added, so the text
                    // block does not end with an empty line.
                    this.tbBatchInfo.Dispatcher.Invoke((Action)(delegate { this.tbBatchInfo.Text = errorMessage.ToString().TrimEnd(Environment.NewLine.ToCharArray()); }));
                }

                //give the application a small moment
                System.Threading.Thread.Sleep(300);
                // After a short pause the bar is reset to 0, so the final state shown is the text,
                // not a full bar.
                this.bgw.ReportProgress(0);

                LogManager.Log("----- ^ End Of Apply Settings ");
            }
        }

        /// <summary>
        /// The value is set through the bar's dispatcher, so the update lands on the UI thread
        /// whichever thread raised the report.
        /// </summary>
        private void bgw_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            this.pbBatch.Dispatcher.Invoke((Action)delegate { this.pbBatch.Value = e.ProgressPercentage; });
        }

        private void StartPartialWork(string info, int endPercentage)
        {
            StartPartialWork(Master, this.tbBatchInfo, info, endPercentage);
        }

        /// <summary>
        /// Chains progress windows: the new start is the previous end, and an end not above it is
        /// pushed to start + 1. E.g. end 86 and a request for 80 give the window 86 to 87. A null
        /// info keeps the current text.
        /// </summary>
        private static void StartPartialWork(View_TMEMConfigurator master, TextBlock tb, string info, int endPercentage)
        {
            if (info != null)
            {
                tb?.Dispatcher.Invoke((Action)delegate { tb.Text = info; });
            }

            master.BatchHelper.StartPercentage = master.BatchHelper.EndPercentage;

            if (endPercentage <= master.BatchHelper.StartPercentage)
            {
                endPercentage = master.BatchHelper.StartPercentage + 1;
            }
            master.BatchHelper.EndPercentage = endPercentage;
        }
        /// <summary>
        /// Jumps the window to 100 and shows the error text; callers return false right after.
        /// </summary>
        private void EndWork(string errInfo)
        {
            StartPartialWork(errInfo, 100);
        }
        #endregion


        /// <summary>
        /// Returns right away if all devices are already alive; otherwise it polls every 10 ms
        /// until all are alive, cancel is requested or the deadline passes, then works out which
        /// devices are dead.
        /// </summary>
        private ActiveCommunicationFlag.CommunicationStates WaitForAllConnected(ICollection<SensorSettings> activeSensors, ICollection<TMIBSettings> activeTMIBs, ICollection<int> deadSensors, ICollection<int> deadTMIBs)
        {
            if (Dispatcher.Invoke(() => AreAllDevicesAlive))
            {
                return ActiveCommunicationFlag.CommunicationStates.ALL_DEVICE_CONNECTED;
            }
            Dispatcher.Invoke(() => UpdateMessage = Properties.Resources.str_WaitingForConnections);

            // Base wait is 5 s; with TickCount 1000 the deadline is 6000, and 13000 once the
            // extension below applies.
            long waitMaxTime = Environment.TickCount + 5000;
            foreach (var sensor in activeSensors)
            {
                // The extension is added at most once, when any sensor sits on a valid, active
                // TMIB.
                if (sensor.isConnectedToTMIB && tisf.validTMIBKey(sensor.TMIB) && activeTMIBs.Contains(tisf.TMIBs[sensor.TMIB]))
                {
                    //sensor connected via TMIB should be much faster
                    waitMaxTime += 7000;
                    // The deadline is kept within int range because Environment.TickCount is an
                    // int.
                    if (waitMaxTime > int.MaxValue)
                    {
                        waitMaxTime = int.MaxValue;
                    }
                    break;
                }
            }

            // Each condition check is one synchronous dispatcher call, since both flags belong to
            // the UI thread.
            while (
                (!Dispatcher.Invoke(() => cancelWaitForConnection || AreAllDevicesAlive))
                &&
                (Environment.TickCount < waitMaxTime)
                )
            {
                Thread.Sleep(10);
            }

            // After a timeout or cancel the dead lists are filled by the static status check,
            // whose result the reinit thread reports.
            if (!Dispatcher.Invoke(() => AreAllDevicesAlive))
            {
                return CheckCommunicationStatus(this.Master, activeSensors, activeTMIBs, deadSensors, deadTMIBs);
            }
            return ActiveCommunicationFlag.CommunicationStates.ALL_DEVICE_CONNECTED;
        }

        /// <summary>
        /// Resets the sensor proxies and re-reads hardware through the master; only when that gives
        /// no error are TMIB and sensor status checked, in windows endPercentage-1 and
        /// endPercentage.
        /// </summary>
        private bool AllHWParameter(ICollection<SensorSettings> activeSensors, ICollection<TMIBSettings> activeTMIBs, string info, int endPercentage)
        {
            StartPartialWork(info, endPercentage - 2);
            Master.ResetSensorProxies(activeSensors);

            var err = Master.EnsureAllHWBGW(Master, new BGWDelegateArguments(activeSensors.ToArray()));
            if (string.IsNullOrEmpty(err))
            {
                // The && makes the sensor status check run only after the TMIB step;
                // CheckTMIBsStatus always returns true unless it throws.
                return CheckTMIBsStatus(activeTMIBs, endPercentage - 1) && CheckSensorStatus(activeSensors, info, endPercentage);
            }

            this.tbBatchInfo.Dispatcher.Invoke((Action)delegate { this.tbBatchInfo.Text = err; });
            return false;
        }

        /// <summary>
        /// Runs a batch that loads the client IDs of active ComHub TMIBs, then reads the values;
        /// other TMIB types queue nothing.
        /// </summary>
        private bool CheckTMIBsStatus(ICollection<TMIBSettings> activeTMIBs, int endPercentage)
        {
            StartPartialWork(null, endPercentage);

            try
            {
                this.BatchHelper.ResetBatch();
                this.BatchHelper.ClearAllReceivedParameter();

                // A 5000 interval is used for this batch and replaced by the configured
                // SendQueryRetryInterval once the batch finishes.
                this.BatchHelper.TimerInterval = 5000;

                foreach (var tmib in activeTMIBs)
                {
                    if (tmib.IsComHub)
                    {
                        this.tisfBatchHelper.createComHubLoadClientID_Fill(tmib);
                    }
                }

                this.BatchHelper.StartAndWaitForBatch();

                foreach (var tmib in activeTMIBs)
                {
                    if (tmib.IsComHub)
                    {
                        this.tisfBatchHelper.loadComHubClientID_GetValues(tmib);
                    }
                }
                this.BatchHelper.TimerInterval = this.Master.settings.SendQueryRetryInterval;
                return true;
            }
            finally
            {
                // The batch is emptied on every exit so the ComHub requests do not carry into the
                // next step.
                this.BatchHelper.ResetBatch();
                this.BatchHelper.ClearAllReceivedParameter();
            }
        }

        /// <summary>
        /// Queries software and hardware status of each sensor, merges the answers, and fails when
        /// a sensor gives no hardware data or its serial, unit type or beam type differs from the
        /// configuration. The error text goes to tbBatchInfo.
        /// </summary>
        private bool CheckSensorStatus(IEnumerable<SensorSettings> activeSensors, string info, int endPercentage)
        {
            StartPartialWork(info, endPercentage);

            var requests = new Dictionary<StatusRequest, int>();

            foreach (var sensor in activeSensors)
            {
                // Sensors whose bus value is 555 get no status request.
                if (555 == tisf.Bus(sensor))
                    continue;

                var dev = this.Master.GetDeviceProxy(sensor.Key);

                // A sensor without software info gets no requests; its hardware data then comes
                // only from the TMStatus cached on its proxy.
                var spi = dev?.SWInfo();
                if (spi != null)
                {
                    // The update masks of the version, extended version and PDI hardware tags are
                    // ORed, so one debug request covers all three; the second request covers the
                    // hardware, Moxa and interface status tags.
                    var ntSw = StatusBatchHelper.GetDefaultUpdateMask(InterpretationTypes.WPS_PDI_VERSION_TAG) |
                                StatusBatchHelper.GetDefaultUpdateMask(InterpretationTypes.WPS_PDI_VERSION_EXTENDED_TAG) |
                                StatusBatchHelper.GetDefaultUpdateMask(InterpretationTypes.WPS_PDI_HW_TAG);

                    var ntHw = StatusBatchHelper.GetDefaultUpdateMask(InterpretationTypes.NT_HW_STAT_TAG) |
                                StatusBatchHelper.GetDefaultUpdateMask(InterpretationTypes.NT_MOXA_STAT_TAG) |
                                StatusBatchHelper.GetDefaultUpdateMask(InterpretationTypes.TMINTERFACE_STATUS_TAG);

                    var reqTemplates = new StatusBatchHelper.RequestTemplate[] 
                    {
                        new StatusBatchHelper.RequestTemplate(InterpretationTypes.RVS_NT_DEBUG_TAG, ntSw, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)spi.UserIfcID.Value),
                        new StatusBatchHelper.RequestTemplate(InterpretationTypes.RVS_NT_DEBUG_TAG_1, ntHw, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)spi.UserIfcID.Value),
                    };

                    // Each pending request is mapped to its sensor key so the results can be
                    // merged per sensor below.
                    var pending = SmartFrame.Modules.DataPro.Commander.StatusBatchHelper.GetRequests(Master, spi, reqTemplates);
                    if (pending != null && pending.Any())
                    {
                        foreach (var request in pending)
                        {
                            requests[request] = sensor.Key;
                        }
                    }
                }
            }

            // No requests at all counts as success, and the comparison is skipped.
            if (!requests.Any())
                return true;

            // Sends all requests as one update; the timing arguments are passed through unchanged.
            this.Master.StatusHelper.UpdateRequests(requests.Keys, 2000, 500, -1, this);

            var deadSensors = new List<SensorSettings>();
            var invalidSensors = new StringBuilder();
            foreach (var sensor in activeSensors)
            {
                // The parsed tag starts from the cached TMStatus, and each matching request result
                // is merged in with an all-bits mask.
                WPS_PDI_HW_TAG rHW = new WPS_PDI_HW_TAG();
                var dev = this.Master.GetDeviceProxy(sensor.Key);
                if (dev != null)
                {
                    rHW.Update(dev.TMStatus());
                }
                foreach (var r in requests.Keys)
                {
                    if (requests[r] == sensor.Key)
                    {
                        rHW.Update(r.Result, ulong.MaxValue);
                    }
                }
                // A zero serial, generation or antenna means no hardware data arrived, so the
                // sensor is listed as not answering and is not compared.
                if (rHW.hwSer == 0 || rHW.hwGen == 0 || rHW.antenna == 0)
                {
                    deadSensors.Add(sensor);
                    continue;
                }

                var mismatch = sensor.SerialNumberAsUInt32 != rHW.hwSer;
                mismatch |= sensor.UnitType != rHW.unitType;

                var actAntenna = rHW.AdjustedBeamType(sensor.DBM, dev.TMStatus().FWConfiguration);
                // Beam types are compared after RFGenBeamType mapping on both sides, so only a
                // difference in the mapped type counts; the reported antenna is first adjusted for
                // the sensor's DBM and firmware configuration.
                mismatch |= SensorBeamUtil.RFGenBeamType(sensor.SensorType) != SensorBeamUtil.RFGenBeamType(actAntenna);

                // Each mismatching sensor gets one line, e.g. "Name: Serial, Type" joined with the
                // resource separator.
                if (mismatch)
                {
                    var reason = new List<string>();
                    if (sensor.SerialNumberAsUInt32 != rHW.hwSer)
                    {
                        reason.Add(Properties.Resources.str_Serial);
                    }
                    if (sensor.UnitType != rHW.unitType)
                    {
                        reason.Add(Properties.Resources.str_Type);
                    }
                    if (SensorBeamUtil.RFGenBeamType(sensor.SensorType) != SensorBeamUtil.RFGenBeamType(actAntenna))
                    {
                        reason.Add(SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.str_Antenna);
                    }

                    invalidSensors.AppendLine(sensor.HMIName + ": " + string.Join(Properties.Resources.str_Seperator, reason));
                }
            }

            // Not-answering sensors are listed before mismatching ones, and both blocks can appear
            // in one message.
            if (invalidSensors.Length > 0 || deadSensors.Count > 0)
            {
                var errorBuilder = new StringBuilder();
                if (deadSensors.Count > 0)
                {
                    errorBuilder.AppendLine(Properties.Resources.str_CouldNotGetParameterFromSensor);
                    errorBuilder.AppendLine(string.Join(Properties.Resources.str_Seperator, deadSensors.Select(a => a.HMIName)));
                }

                if (invalidSensors.Length > 0)
                {
                    errorBuilder.AppendLine(Properties.Resources.str_MissmatchBtwConfigSensor);
                    errorBuilder.AppendLine(invalidSensors.ToString());
                }

                tbBatchInfo.Dispatcher.Invoke(() => tbBatchInfo.Text = errorBuilder.ToString());
                return false;
            }

            // On success the status requests are recreated and relay settings in each sensor's 3D
            // data are matched to its connection.
            tisfBatchHelper.createStatusRequests();

            foreach (var sensor in activeSensors)
            {
                var data = this.Master.form.MDXControl.getSensorData(sensor.Key);
                data?.adjustRelaysToConnection(this.tisf);
            }

            return true;
        }

        /// <summary>
        /// Moves the window to 9 and runs a batch that turns off sensor status info output before
        /// parameters are sent.
        /// </summary>
        private void DeactivateOutput(ICollection<SensorSettings> activeSensors)
        {
            StartPartialWork(null, 9);

            tisfBatchHelper.DeaktivateSensorStatusInfo(activeSensors, null);

            this.BatchHelper?.StartAndFinalizeBatch();
        }

        /// <summary>
        /// Sends each sensor's position settings as one batch; on failure the window jumps to 100
        /// with the setup-position error.
        /// </summary>
        private bool Prerequisites(ICollection<SensorSettings> activeSensors, int endPercentage)
        {
            StartPartialWork(null, endPercentage);

            foreach (var sensor in activeSensors)
            {
                tisfBatchHelper.sendSensorPositionSettings(sensor.Key);
            }

            if (this.BatchHelper.StartAndWaitForBatch())
            {
                return true;
            }
            EndWork(Properties.Resources.IWSensor_CompleteInstallation_SetupPositionFailed);
            return false;
        }

        private bool syncRTC(ICollection<SensorSettings> activeSensors, ICollection<TMIBSettings> activeTMIBs, int endPercentage)
        {
            return syncRTC(Master, this.tbBatchInfo, activeSensors, activeTMIBs, endPercentage);
        }

        /// <summary>
        /// Runs one sync batch per sensor, so one failing sensor makes the result false while the
        /// others are still synced.
        /// </summary>
        public static bool syncRTC(View_TMEMConfigurator master, TextBlock tb, ICollection<SensorSettings> activeSensors, ICollection<TMIBSettings> activeTMIBs, int endPercentage)
        {
            var batch = master.BatchHelper;
            var helper = master.tisfBatchHelper;

            // The batch is reset first so only the sync requests queued below are sent.
            batch.ResetBatch();

            var startPercentage = batch.EndPercentage;
            StartPartialWork(master, tb, Properties.Resources.TWButtonSyncRTCs_Text, startPercentage + 1);

            bool res = true;
            foreach (var sensor in activeSensors)
            {
                helper.syncUMRR(sensor.Key);
                var success = batch.StartAndWaitForBatch();
                res &= success;
            }

            // A short pause before clearing received parameters.
            Thread.Sleep(500);
            batch.ClearAllReceivedParameter();

            return res;
        }


        #region AllDeviceAlive
        /// <summary>
        /// Counts a TMIB as connected when the status proxy has no entry for it; only an entry with
        /// IsAlive false makes it fail.
        /// </summary>
        private bool areAllTMIBsConnected
        {
            get
            {
                foreach (var tmib in tisf.RealTMIBs)
                {
                    if (tmib.IsActive)
                    {
                        if (Master.SensorStatusProxy.TMIBStates.ContainsKey(tmib.Key) && !Master.SensorStatusProxy.TMIBStates[tmib.Key].IsAlive)
                        { return false; }
                    }
                }
                return true;
            }
        }
        /// <summary>
        /// Subscribing also clears earlier bad-connection results, so each run reports only its own
        /// offenders.
        /// </summary>
        private void StartHandleNewPendingQueries()
        {
            this.BatchHelper.NewPendingQueries += this.BatchHelper_NewPendingQueries;
            ResetBadConnections();
        }

        private void StopHandleNewPendingQueries()
        {
            this.BatchHelper.NewPendingQueries -= this.BatchHelper_NewPendingQueries;
        }

        private void ResetBadConnections()
        {
            this.BadConnectionDetected = false;
            this.BadConnectionDevices.Clear();
        }

        /// <summary>
        /// Works on any thread: the offender list is built from the snapshot, and only the property
        /// updates are posted to the UI thread.
        /// </summary>
        private void BatchHelper_NewPendingQueries(object sender, PendingQueriesSnapshot snapshot)
        {   //called from any threads

            var offenders = new List<string>();
            // Takes the devices whose pending-query count passes the threshold; FindDevices splits
            // them into sensors, TMIBs and unresolved bus/ID pairs.
            var devPairs = snapshot.GetWorstDevices(ParameterBatchHelper.BadConnectionThreashold + 1, true);
            var t3 = tisf.FindDevices(devPairs);
            // Names of devices the status proxy does not report alive get the "[N/C]" prefix, e.g.
            // "[N/C]Sensor 1".
            offenders.AddRange(t3.Item1.Select(a => (this.Master.SensorStatusProxy.getSensorStatus(a.Key)?.IsAlive ?? false == true ? string.Empty : "[N/C]") + a.HMIName));
            offenders.AddRange(t3.Item2.Select(a => (this.Master.SensorStatusProxy.getTMIBStatus(a.Key)?.IsAlive ?? false == true ? string.Empty : "[N/C]") + a.HMIName));
            // Devices not matched to any configured sensor or TMIB are shown by bus and ID.
            offenders.AddRange(t3.Item3.Select(a => string.Format("[Bus: {0} - ID: {1}]", a.Item1, a.Item2)));

            if (offenders.Count > 0)
            {
                // BeginInvoke does not block the calling batch thread; duplicates are skipped so
                // repeated snapshots do not grow the list.
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    BadConnectionDetected = true;
                    foreach (var item in offenders)
                    {
                        if (!this.BadConnectionDevices.Contains(item))
                        {
                            BadConnectionDevices.Add(item);
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Reacts only to IsAlive property changes from the status proxy, at most once every 500
        /// ms; other events are ignored.
        /// </summary>
        private void SensorStatusProxy_Execute(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            var data = e as SensorStatusProxy.Data;
            if (data == null)
                return;

            if (data.action == SensorStatusProxy.Action.Property &&
                data.propertyName.Equals("IsAlive") &&
                Basic.ThreadUtils.TimeoutOccured(ref lastTick, 500))
            {
                // lastTick is also written here after the helper check, so the throttle counts
                // from this handled event.
                lastTick = Environment.TickCount;

                Dispatcher.BeginInvoke((Action)(() =>
                {
                    // Both the state and AreAllDevicesAlive are recomputed on the UI thread from
                    // the current proxy states.
                    CommunicationState = CheckCommunicationStatus();
                    AreAllDevicesAlive = ActiveCommunicationFlag.CommunicationStates.ALL_DEVICE_CONNECTED == CommunicationState;

                    // A drop in connection after a successful update, with nothing running,
                    // invalidates the hardware parameters and asks the user to update again.
                    if (!AreAllDevicesAlive && !IsBatchInProgress && !IsUpdateInProgress && IsValidHWParam)
                    {
                        UpdateMessage = string.Format(Properties.Resources.str_IWMAssCompleteInstallation_ConnectionStatusChanged, Properties.Resources.str_UpdateDeviceParameter);
                        IsValidHWParam = false;
                    }
                }));
            }
        }

        #endregion

        /// <summary>
        /// Cancelling runs on a pool task so the UI does not freeze while the worker winds down.
        /// </summary>
        private void OnbtnCancelClick(object sender, RoutedEventArgs e)
        {
            if (this.isCancelInProgress)
                return;

            this.isCancelInProgress = true;

            System.Threading.Tasks.Task.Run(() =>
            {
                if (bgw.IsBusy)
                {
                    // The batch is cancelled before the worker so a running batch ends and
                    // bgw_doWork's polling loop sees the cancel request.
                    BatchHelper.CancelBatch();
                    bgw.CancelAsync();

                    // Waits at most 50 × 200 ms, about 10 s, for the worker to stop before
                    // allowing another cancel.
                    for (int i = 0; i < 50 && bgw.IsBusy; i++)
                    {
                        System.Threading.Thread.Sleep(200);
                    }
                }
                this.isCancelInProgress = false;
            });
        }

        /// <summary>
        /// Checks the polygons of every active sensor for self-intersection first; the first error
        /// is shown and nothing is sent.
        /// </summary>
        private void OnbtnSendClick(object sender, RoutedEventArgs e)
        {
            foreach (var sensor in tisf.Sensors.Values)
            {
                if (sensor.IsActive)
                {
                    var data = this.Master.form.MDXControl.getSensorData(sensor.Key);
                    if (data != null)
                    {
                        var err = TISFBatchHelper.CheckForSelfIntersection(data.polygons);
                        if (!IsNullOrEmpty(err))
                        {
                            this.tbBatchInfo.Text = err;
                            return;
                        }
                    }
                }
            }

            // Sensor positions are published on each click, even when the worker is already busy.
            Master?.form?.MDXControl?.PublishSensorPositions(); //Publish sensor positions every time SEND TO SENSORS is pressed
            // A click while the worker runs starts no second run.
            if (!this.bgw.IsBusy)
            {
                this.bgw.RunWorkerAsync();
            }
        }
        private void OnBtnUpdateClicked(object sender, RoutedEventArgs e)
        {
            this.InitHWParameter();
        }
        /// <summary>
        /// Changing the selected sensor or the all-sensors box only refreshes the lane lists; it
        /// does not start a reinit.
        /// </summary>
        private void OncbSensorsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.CheckLaneAssignment();
        }

        private void OncbAllSensorsCheckdChanged(object sender, RoutedEventArgs e)
        {
            this.CheckLaneAssignment();
        }

        #region active communication

        /// <summary>
        /// Uses all active sensors and non-Moxa active TMIBs and throws away the dead lists;
        /// missing master or settings read as no device connected.
        /// </summary>
        private ActiveCommunicationFlag.CommunicationStates CheckCommunicationStatus()
        {
            if (null == Master || null == tisf?.Sensors?.Values || null == tisf?.TMIBs?.Values)
                return ActiveCommunicationFlag.CommunicationStates.NO_DEVICE_CONNECTED;

            return CheckCommunicationStatus(
                Master, 
                tisf.Sensors.Values.Where((a) => a.IsActive).ToArray(),
                tisf.TMIBs.Values.Where((a) => a.IsActive && !a.IsMoxa).ToArray(),
                new List<int>(), new List<int>());
        }
        /// <summary>
        /// Counts dead devices: sensors with bus 555 are never counted, and TMIBs are taken from
        /// the settings' real TMIBs. Zero dead gives ALL, a dead count equal to the combined size
        /// of the passed collections gives NO, anything else SOME. E.g. 3 sensors + 1 TMIB with 1
        /// dead gives SOME.
        /// </summary>
        private static ActiveCommunicationFlag.CommunicationStates CheckCommunicationStatus(View_TMEMConfigurator master, 
            ICollection<SensorSettings> activeSensors,
            ICollection<TMIBSettings> activeTMIBs, 
            ICollection<int> deadSensors, 
            ICollection<int> deadTMIBs)
        {
            var settings = master?.settings?.TISF;
            if (null == settings)
                return ActiveCommunicationFlag.CommunicationStates.NO_DEVICE_CONNECTED;

            // The lists are cleared first, so callers that retry keep only the latest result.
            deadSensors.Clear();
            deadTMIBs.Clear();

            foreach (var s in activeSensors)
            {
                if (settings.Bus(s) != 555 && !master.SensorStatusProxy.isDeviceAlive(s.Key))
                {
                    deadSensors.Add(s.Key);
                }
            }
            foreach (var t in settings.RealTMIBs)
            {
                if (t.IsActive && !master.SensorStatusProxy.isDeviceAlive(t.Key))
                {
                    deadTMIBs.Add(t.Key);
                }
            }
            var deadCount = deadSensors.Count+deadTMIBs.Count;
            if (0 == deadCount)
                return ActiveCommunicationFlag.CommunicationStates.ALL_DEVICE_CONNECTED;
            return (deadCount == activeSensors.Count+activeTMIBs.Count) ? ActiveCommunicationFlag.CommunicationStates.NO_DEVICE_CONNECTED : ActiveCommunicationFlag.CommunicationStates.SOME_DEVICE_CONNECTED;
        }

        /// <summary>
        /// Retries the status check up to maxTries times, 500 ms apart (about 2 s for 4), then
        /// lists the dead devices in tbBatchInfo and returns false.
        /// </summary>
        private bool CheckAllActiveDeviceAlive(ICollection<SensorSettings> activeSensors, ICollection<TMIBSettings> activeTMIBs, int maxTries = 4)
        {
            var deadSensors = new List<int>();
            var deadTMIBs = new List<int>();

            for (int i = 0; i < maxTries; i++)
            {
                var stateCode = CheckCommunicationStatus(Master, activeSensors, activeTMIBs, deadSensors, deadTMIBs);
                if (ActiveCommunicationFlag.CommunicationStates.ALL_DEVICE_CONNECTED == stateCode)
                    return true;

                Thread.Sleep(500);
            }

            var offenders = string.Empty;
            foreach (var sensor in deadSensors)
            {
                offenders = offenders + this.tisf.Sensors[sensor].HMIName + ", ";
            }
            foreach (var tmib in deadTMIBs)
            {
                offenders = offenders + this.tisf.TMIBs[tmib].HMIName + ", ";
            }
            if(!offenders.Equals(string.Empty))
            {
                offenders = offenders.Remove(offenders.Length - 2);
                // Uses "\n" line breaks, not Environment.NewLine, so the text differs slightly
                // from the reinit thread's message.
                string error = Properties.Resources.str_IWMAssCompleteInstallation_DevicesNotConnected + "\n" + offenders + "\n" + Properties.Resources.str_IWMAssCompleteInstallation_CheckConnection;
                tbBatchInfo.Dispatcher.Invoke((Action)delegate { this.tbBatchInfo.Text = error; });
                return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Checks each active sensor's frequency settings against its region restrictions; the
        /// first invalid sensor ends the check with an error text. Otherwise the position
        /// prerequisites run.
        /// </summary>
        private bool CheckFrequencySettings(ICollection<SensorSettings> activeSensors, int endPercentage)
        {
            string errorMsg = string.Empty;
            try
            {
                var percentageDiff = this.BatchHelper.EndPercentage;
                // Advances halfway to endPercentage first: with EndPercentage 9 and endPercentage
                // 10 the window is 9 + (10 - 9 + 1) / 2 = 10, and Prerequisites then gets 10 to
                // 11.
                StartPartialWork(null, percentageDiff + (endPercentage - percentageDiff + 1) / 2);
                string countryCode;
                foreach (var sensor in activeSensors)
                {
                    var regionRestrictions = Master.RegionRestrictions(sensor);
                    if (!Master.validFrequencySettings(sensor.Key, regionRestrictions, -1))
                    {
                        string fbMessage = SensorBeamUtil.DBMasString(sensor.DBM);
                        var cs = this.Master.GetDeviceProxy(sensor.Key)?.TMStatus();
                        if (cs != null)
                        {
                            // When device status is available, the detected country code and empty
                            // entries are removed from the allowed list, and the detected code is
                            // added to the message.
                            countryCode = SensorFrequencyUtil.getCountryCode((SensorFrequencyUtil.ConfigRegion)cs.RegionCode);
                            regionRestrictions.Remove(countryCode);
                            regionRestrictions.Remove("");
                            fbMessage = fbMessage + " " + string.Format(Properties.Resources.str_IWTestprotocol_WrongFB_DetectedInvalidConfiguration, countryCode);
                        }
                        string valid = string.Join(", ", regionRestrictions);
                        errorMsg = Properties.Resources.str_IWTestprotocol_WrongFB
                                   + Environment.NewLine +
                                   string.Format(Properties.Resources.IWSensor_CompleteInstallation_WrongFB_DetectedInvalidFB,
                                        sensor.SerialNumberAsUInt32.ToString("X"), sensor.HMIName, sensor.FrequencyBand, valid, fbMessage);
                        // Returning inside try lets the finally block show the error before the
                        // caller sees false.
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions become a query error message, which the finally block shows the same
                // way as invalid settings.
                errorMsg = string.Format(Properties.Resources.IWSensor_CompleteInstallation_QueryException, ex.Message);
                return false;
            }
            finally
            {
                if (!IsNullOrWhiteSpace(errorMsg))
                {
                    EndWork(errorMsg);
                    // After showing an error the worker thread waits 10 seconds before returning
                    // false.
                    Thread.Sleep(10000);
                }
            }
            return Prerequisites(activeSensors, endPercentage); //Do Prerequisites
        }

        /// <summary>
        /// A null check sensor means all sensors; each lane name is shown with a trailing ";" in
        /// its list.
        /// </summary>
        private void CheckLaneAssignment()
        {
            SensorSettings checkSensor = null;
            if (!this.cbAllSensors.IsChecked.Value)
            {
                checkSensor = (this.cbSensors.SelectedItem != null) ? (SensorSettings) this.cbSensors.SelectedItem : null;
            }
            Master.UpdateLaneAssignment(null, checkSensor);
            this.icAssignedLanes.ItemsSource = new ObservableList<string>(Master.GetLanesOfAssignment(View_TMEMConfigurator.LaneAssignment.Assigned).Select((a) => a.HMIName + ";"));
            this.icAssignedAuxLanes.ItemsSource = new ObservableList<string>(Master.GetLanesOfAssignment(View_TMEMConfigurator.LaneAssignment.AuxilaryOnly).Select((a) => a.HMIName + ";"));
            this.icUnassignedLanes.ItemsSource = new ObservableList<string>(Master.GetLanesOfAssignment(View_TMEMConfigurator.LaneAssignment.Unassigned).Select((a) => a.HMIName + ";"));
            // The no-lanes hint depends on the configured lane count, not on the assignment
            // result.
            this.lblNoLanesHint.Visibility = tisf.Lanes.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Checks lane nodes against a 2047 limit, and in global coordinates the sensor position
        /// and zones used by triggers and statistics against the configured maximum distances. Each
        /// problem adds a line, and the joined text goes to tbBatchInfo.
        /// </summary>
        private bool CheckSensorPosition()
        {
            string message = string.Empty;
            double dist = 0;

            foreach (var sensor in this.tisf.Sensors.Values)
            {
                if (sensor.IsActive)
                {
                    var dev = Master.GetDeviceProxy(sensor.Key);
                    if (null != dev)
                    {
                        // Without global coordinates a transform built from azimuth and position
                        // maps lane nodes back to the origin, and the lane message names the
                        // sensor instead of the lane.
                        Trafo4Param trafo2Org = null;
                        if(!sensor.UseGlobalCoordinates())
                        {
                            trafo2Org = new Trafo4Param(1, sensor.Azimuth, sensor.Position.X, sensor.Position.Y, false);
                        }

                        dist = 0;

                        //check lane polylines
                        var data = Master.getSensorData(sensor.Key);
                        var lanes = new List<LaneSettings>(data.lanes);
                        // Auxiliary lanes are added with the spline maximum from the device, or 22
                        // when the device has no spline status.
                        lanes.AddRange(data.getAuxLanes(tisf, Convert.ToInt32(dev.SplineStatus()?.MaxNumber ?? 22)));
                        foreach(var lane in lanes)
                        {
                            foreach(var pos in lane.Nodes)
                            {
                                Point nodePosOrg;
                                nodePosOrg = new Point();

                                if (null != trafo2Org)
                                {
                                    nodePosOrg = trafo2Org.TargetToOrg(pos.Position.getPoint());
                                }
                                else 
                                {
                                    nodePosOrg = pos.Position.getPoint();
                                }
                                // E.g. a node at (2000, 500) gives √4,250,000 ≈ 2061.6, which is
                                // over 2047, so that lane is reported and the lane loop stops for
                                // this sensor.
                                dist = Math.Sqrt(Math.Pow(nodePosOrg.X, 2) + Math.Pow(nodePosOrg.Y, 2));
                                if (dist > 2047)
                                {
                                    break;
                                }
                            }
                            // dist holds the last node examined, which is the far node when the
                            // inner loop broke early.
                            if (dist > 2047)
                            {
                                if (null != trafo2Org)
                                {
                                    message = message + string.Format(Properties.Resources.errStr_LaneDistanceToSensorTooFar, sensor.HMIName) + " \n";
                                    break;
                                }
                                else
                                {
                                    message = message + string.Format(Properties.Resources.errStr_LaneDistanceToFocusTooFar, lane.HMIName, sensor.HMIName) + " \n";
                                    break;
                                }
                            }
                        }
                        if (null == trafo2Org)
                        {
                            //check if sensor position is too far away from origin
                            dist = Math.Sqrt(Math.Pow(sensor.Position.X, 2) + Math.Pow(sensor.Position.Y, 2));
                            if (dist > this.Master.settings.MaxSensorDistanceFromOrigin)
                            {
                                message = message + string.Format(Properties.Resources.errStr_DistanceTooFar,sensor.HMIName) + " \n";
                            }

                            // Each zone is checked once per sensor even when several triggers or
                            // statistics use it.
                            var usedZones = new List<int>();
                            foreach(var triggerObj in this.tisf.Trigger.Values)
                            {
                                if (triggerObj.Sensor == sensor.Key && !usedZones.Contains(triggerObj.MeasLine))
                                {
                                    usedZones.Add(triggerObj.MeasLine);
                                }
                            }
                            foreach(var stat in this.tisf.Statistics.Values)
                            {
                                if (stat.Sensor == sensor.Key && !usedZones.Contains(stat.MeasLine))
                                {
                                    usedZones.Add(stat.MeasLine);
                                }
                            }

                            //check zone polylines
                            foreach (var zone in usedZones)
                            {
                                // Zone keys that are not valid in the settings are skipped.
                                if(tisf.validZoneKey(zone))
                                {
                                    var zoneSetting = this.tisf.Zones[zone];
                                    foreach (var nodePos in zoneSetting.Nodes)
                                    {
                                        dist = Math.Sqrt(Math.Pow(nodePos.X, 2) + Math.Pow(nodePos.Y, 2));
                                        if (dist > this.Master.settings.MaxZoneDistanceFromOrigin)
                                        {
                                            break;
                                        }
                                    }
                                    if (dist > this.Master.settings.MaxZoneDistanceFromOrigin)
                                    {
                                        message = message + string.Format(Properties.Resources.errStr_DistanceZones, zoneSetting.HMIName, sensor.HMIName) + " \n";
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(message))
            {
                this.tbBatchInfo.Dispatcher.Invoke((Action)delegate { this.tbBatchInfo.Text = message; });
            }

            // True only when no check added a message; blank messages count as passing.
            return string.IsNullOrWhiteSpace(message);
        }

    }
}
