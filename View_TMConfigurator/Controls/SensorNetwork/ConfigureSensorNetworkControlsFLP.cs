/*
 * Runs the sensor network configuration page for each sensor in the settings. It builds the
 * activation, sensor network and set/save child controls, keeps the sensor positions shown in the
 * MDX view in step with the settings, and adds or removes sensors in both the settings and the
 * connection mapping. User position edits are debounced through a one-second WinForms timer that
 * holds one pending sensor key. When the co-processor is enabled, load and send fill the inherited
 * parameter batch with six Ethernet values, and a send is followed by power manager commands.
 * Every handler hooked in InitControls and HandleMainSettings is unhooked again in Dispose.
 */
using SmartFrame.Modules.DataPro.Commander;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Threading;
using System.Windows;
using System.ComponentModel;
using System.IO;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.TMConfigurator.MDXControl;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using SmartFrame.App.Manager;
using SmartFrame.App.Manager.Helper;
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Settings.Module.View;
using DalraVio.Properties;

namespace SmartFrame.Modules.View.TMConfigurator.Controls.SensorNetwork {
    /// <summary>
    /// Generic argument SensorNetworkSettingsPerSensor goes to ConfigureControlsFLP. Fields such as
    /// mainSettings, activationControl, setSaveToSensorControl, customConfigurationControl and
    /// SelectedKey are used here but are not declared in this class, so they are inherited.
    /// </summary>
    public class ConfigureSensorNetworkControlsFLP : ConfigureControlsFLP<SensorNetworkSettingsPerSensor> {
        
        /// <summary>
        /// Debounce timer for position edits. It is created once in the constructor, ticks every
        /// 1000 ms once started, and is nulled in Dispose.
        /// </summary>
        private System.Windows.Forms.Timer updateTimer;

        /// <summary>
        /// Created in InitControls, also stored in customConfigurationControl, and set to null in
        /// Dispose.
        /// </summary>
        private ConfigureSensorNetworkControl configureSensorNetworkControl;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Key of the sensor whose position edit waits for the next timer tick. The value -1 means
        /// nothing is pending, so a negative sensor key is never flushed.
        /// </summary>
        private int pendingUpdateForSensor = -1;

        /// <summary>
        /// The same parameter number is read to get the active WP and written to set a new one in
        /// DoCustomAction.
        /// </summary>
        private const int ACTIVE_WP_PARAMETER = 40;
        /// <summary>
        /// These values are combined by bitwise OR in DoCustomAction. Gen15HO gives 8192 | 128 =
        /// 8320, and any other generation gives 4096 | 128 = 4224.
        /// </summary>
        private const int WP_MRR_GEN_2_FIRMWARE_UPDATE = 8192;
        private const int WP_MRR_GEN_3_FIRMWARE_UPDATE = 4096;
        private const int WP_RESET_ON_EXIT = 128;

        /// <summary>
        /// Section numbers for AddUATParameterToBatch. 264 carries all six Ethernet values and 265
        /// carries the power manager commands.
        /// </summary>
        private const int OPEN_CELL_ETHERNET = 264;
        private const int OPEN_CELL_POWER_MANAGER = 265;

        /// <summary>
        /// Indexes inside the Ethernet section. Index 5 is not used, so load and send both cover
        /// exactly indexes 0 to 4 and 6.
        /// </summary>
        private const int ETHERNET_DEVICE_IP = 0;
        private const int ETHERNET_TARGET_IP = 1;
        private const int ETHERNET_DEVICE_SUBNET = 2;
        private const int ETHERNET_DEVICE_GW = 3;
        private const int ETHERNET_CONNECTION_PORT_PASSIVE = 4;
        private const int ETHERNET_IS_SERVER = 6;

        /// <summary>
        /// RESET is queued after a successful save, and SET is queued and run after a send batch
        /// finishes.
        /// </summary>
        private const int POWER_MANAGER_SET = 0;
        private const int POWER_MANAGER_RESET = 30;

        /// <summary>
        /// Init the timer to update the sensor position
        /// </summary>
        private void initUpdateTimer() {
            // Stops a second call from creating another timer and adding a second Tick handler.
            if (updateTimer != null) {
                return;
            }
            // A WinForms timer raises Tick on the UI thread, so timer_Tick may touch controls
            // directly. The timer is not started here; only a user position edit starts it.
            updateTimer = new System.Windows.Forms.Timer();
            updateTimer.Tick += timer_Tick;
            updateTimer.Interval = 1000;
        }

        /// <summary>
        /// Deintialize the sensor position update timer
        /// </summary>
        private void deInitUpdateTimer() {
            if (updateTimer == null) {
                return;
            }
            // The timer is stopped before disposal so no further Tick fires, and nulling it lets
            // initUpdateTimer build a fresh one.
            updateTimer.Stop();
            updateTimer.Dispose();
            updateTimer = null;
        }

        /// <summary>
        /// When sensor position timer updates: Send an update of the sensor position to MDX
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timer_Tick(object sender, EventArgs e) {
            // The timer keeps running after this tick. Resetting the key to -1 makes later ticks
            // do nothing until the next edit queues a key.
            if (0 <= pendingUpdateForSensor) {
                UpdateSensorAndBumperPosition(pendingUpdateForSensor);
            }
            pendingUpdateForSensor = -1;
        }

        /// <summary>
        /// InitializeComponent has to run first because it creates the components container that
        /// Dispose releases. configureSensorNetworkControl is dereferenced right after the settings
        /// import, so it must already exist by then.
        /// </summary>
        public ConfigureSensorNetworkControlsFLP(ParameterBatchHelper parameterBatchHelper, MDXTMConfiguratorControl mdxConfigControl, TMConfiguratorBaseForm tmConfigForm) : base(parameterBatchHelper, mdxConfigControl) {
            InitializeComponent();

            
            // Passing false leaves the rect visibility untouched while the control is still being
            // built.
            HandleSettingsImport(mdxConfigControl.Settings, false);
            configureSensorNetworkControl.TMConfigForm = tmConfigForm;

            // The timer is created but not started; it starts only on the first user position
            // edit.
            initUpdateTimer();
        }

        /// <summary>
        /// The base imports the settings first, then every sensor's stored position is pushed to
        /// the MDX view. With closeOldRectControls true, the child control also resets its rect
        /// visibility.
        /// </summary>
        internal void HandleSettingsImport(TMConfiguratorSettings settings, bool closeOldRectControls) {
            base.HandleSettingsImport(settings);
            OverwriteSensorPositionsWithTMCSettings();
            if (closeOldRectControls) {
                configureSensorNetworkControl.SetRectVisibility();
            }
        }


        /// <summary>
        /// Unsubscribing before the base call and subscribing after it means an earlier settings
        /// object keeps no handler, and the same object never gets the handler twice.
        /// </summary>
        protected override void HandleMainSettings() {
            if (mainSettings != null) {
                mainSettings.PropertyChanged -= mainSettings_PropertyChanged;
            }
            base.HandleMainSettings();
            mainSettings.PropertyChanged += mainSettings_PropertyChanged;

            // Both flags are applied at once so the controls match the settings currently in use.
            ShowOrHideMultipleSensorControls(mainSettings.EnableMultipleSensorSettings);
            ShowOrHideCoProcessorSettings(mainSettings.IsCoProcessorEnabled);
        }

        /// <summary>
        /// Handle changes &amp; updates on the main settings object.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void mainSettings_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Only EnableMultipleSensorSettings is tracked here. A change to IsCoProcessorEnabled
            // is applied only when HandleMainSettings runs again.
            if (e.PropertyName == nameof(TMConfiguratorSettings.EnableMultipleSensorSettings)) {
                ShowOrHideMultipleSensorControls(mainSettings.EnableMultipleSensorSettings);
            }
        }

        private void ShowOrHideMultipleSensorControls(bool showControls) {
            // The add and remove buttons show only when multi-sensor mode is on and TOC mode is
            // off. The label texts below depend on showControls alone.
            activationControl.ShowRemoveAddSensorButtons = showControls && !mdxConfigControl.Settings.TOCMode;

            if (showControls) {
                activationControl.ChangeConfigTypeLabelTexts(Resources.stringConfigure, Resources.stringSensorNetwork, Resources.stringSensorNetwork);
            } else {
                // In single-sensor mode the labels switch to sensor info wording, and the second
                // text is empty.
                activationControl.ChangeConfigTypeLabelTexts(Resources.stringGetSensorInfo, "", Resources.stringSensorInfo);
            }

            configureSensorNetworkControl.ShowOrHideMultipleSensorControls(showControls);
        }

        public override void OverwriteSensorWithTMCSettings() {
            OverwriteSensorPositionsWithTMCSettings();
        }

        /// <summary>
        /// Overwrite the sensor position with the data from the settings object.
        /// </summary>
        public void OverwriteSensorPositionsWithTMCSettings() {
            // Updates every sensor in the settings. Unlike the int-key overload, it does not raise
            // SensorPositionChangedEvent.
            foreach (SpecificSensorSettings sss in MainSettings.SensorSettings.Values) {
                UpdateSensorAndBumperPosition(sss);
            }
        }

        /// <summary>
        /// Update the possibly new sensor position and the bumper
        /// </summary>
        /// <param name="SensorKey"></param>
        private void UpdateSensorAndBumperPosition(int SensorKey) {
            // Unknown keys are ignored. The change event is raised only after a position was
            // actually updated.
            if (MainSettings.SensorSettings.ContainsKey(SensorKey)) {
                UpdateSensorAndBumperPosition(MainSettings.SensorSettings[SensorKey]);
                mdxConfigControl.RaiseSensorPositionChangedEvent();
            }
        }

        private void UpdateSensorAndBumperPosition(SpecificSensorSettings sss) {
            UpdateSensorAndBumperPosition(sss.SensorNr, sss.SensorNetworkSettings.XPos, sss.SensorNetworkSettings.YPos, sss.SensorNetworkSettings.XOri);
        }

        private void UpdateSensorAndBumperPosition(int umrrSensorNr, float xPos, float yPos, float xOri) {
            //Change number increments to 0 so we can do updates without getting precision issues when manipulating the data.
            configureSensorNetworkControl.nudXPos.Increment = 0;
            configureSensorNetworkControl.nudYPos.Increment = 0;
            configureSensorNetworkControl.nudOri.Increment = 0;


            // The increments stay at 0 only for the duration of this call.
            mdxConfigControl.UpdateSensorPosition(umrrSensorNr, xPos, yPos, xOri);

            
            //Restore number increments
            configureSensorNetworkControl.nudXPos.Increment = 1;
            configureSensorNetworkControl.nudYPos.Increment = 1;
            configureSensorNetworkControl.nudOri.Increment = 1;
        }


        /// <summary>
        /// Init all controls that are used/bound.
        /// </summary>
        /// <param name="mdxConfigControl"></param>
        public override void InitControls(MDXTMConfiguratorControl mdxConfigControl) {
            // The last ActivationControl flag is true only in generic CAN spec mode outside TOC
            // mode. It uses genericCANSpecMode as it stands when InitControls runs; later changes
            // reach only the CAN bus selection.
            activationControl = new ActivationControl(Resources.stringConfigure, Resources.stringSensorNetwork, true, false, true, genericCANSpecMode && !mdxConfigControl.Settings.TOCMode);
            activationControl.ShowHelpLinesClicked += activationControl_ShowHelpLinesClicked;
            activationControl.AddNewSensorButtonClicked += activationControl_AddNewSensorButtonClicked;
            activationControl.RemoveSensorButtonClicked += activationControl_RemoveSensorButtonClicked;

            // The same object is stored as customConfigurationControl, so any inherited code that
            // uses that field works on this sensor network control.
            configureSensorNetworkControl = new ConfigureSensorNetworkControl(mdxConfigControl);
            customConfigurationControl = configureSensorNetworkControl;
            configureSensorNetworkControl.UserChangedSensorPosition += configureSensorNetworkControl_UserChangedSensorPosition;

            bool useEnCoProc = mdxConfigControl.Settings.IsCoProcessorEnabled;
            // The first two flags both follow the co-processor setting at creation time. Later
            // changes go through ShowOrHideCoProcessorSettings.
            setSaveToSensorControl = new SetnSaveToSensorControl(useEnCoProc, useEnCoProc, false, false);

            configureSensorNetworkControl.UserChangedInfoRects += configureSensorNetworkControl_UserChangedInfoRects;
            configureSensorNetworkControl.UpdateFWandSerialNrRequest += configureSensorNetworkControl_UpdateFWandSerialNrRequest;

            // Ethernet validity controls the send button in two ways: the validity event sets the
            // button directly, and every later enable of the button is checked again in
            // SetSaveToSensorControl_OnSendButtonEnabled.
            configureSensorNetworkControl.IsEthernetValidChanged += OnIsEthernetValidChanged;
            setSaveToSensorControl.OnSendButtonEnabled += SetSaveToSensorControl_OnSendButtonEnabled;
        }

        /// <summary>
        /// Safer to handle enabling the SendButton centrally instead of using the state of the SetNSaveControl direct.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SetSaveToSensorControl_OnSendButtonEnabled(object sender, EventArgs e) {
            // While the Ethernet data is invalid, an enable raised by the send button itself is
            // undone at once. The check applies only when the sender is a Button that is currently
            // enabled.
            if (!configureSensorNetworkControl.ethernetControlWPF1.IsEthernetValid) {
                System.Windows.Forms.Button btn = sender as System.Windows.Forms.Button;
                if(btn != null && btn.Enabled) {
                    setSaveToSensorControl.IsSendButtonEnabled = false;
                }
            }
        }

        public override void ShowOrHideCoProcessorSettings(bool show) {
            base.ShowOrHideCoProcessorSettings(show);
            configureSensorNetworkControl.ShowOrHideCoProcessorSettings(show);
        }

        /// <summary>
        /// Event handler: Connect bool property to send button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnIsEthernetValidChanged(object sender, RoutedEventArgs e) {
            // The event is ignored if it did not come from an EthernetControlWPF.
            EthernetControlWPF control = sender as EthernetControlWPF;
            if(control == null) {
                return;
            }

            // Copies validity straight to the button, so the button turns on again as soon as the
            // data becomes valid.
            setSaveToSensorControl.IsSendButtonEnabled = control.IsEthernetValid;
        }

        private void configureSensorNetworkControl_UpdateFWandSerialNrRequest(object sender, EventArgs e) {
            // Starts DoCustomAction through the inherited RunBGW instead of calling it on the UI
            // thread.
            RunBGW(ConfigurationActions.DoCustomAction);
        }

        /// <summary>
        /// Event handler: Toggle rect visibility
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void activationControl_ShowHelpLinesClicked(object sender, EventArgs e) {
            // Help line and rect changes both just redraw through UpdateLines.
            UpdateLines();
        }

        /// <summary>
        /// Callback, when user changed the info rects position.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void configureSensorNetworkControl_UserChangedInfoRects(object sender, EventArgs e) {
            UpdateLines();
        }

        /// <summary>
        /// Callback, when user changed the Sensor Position. Restart the timeout for processing the change.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void configureSensorNetworkControl_UserChangedSensorPosition(object sender, EventArgs e) {
            // Each edit restarts the one-second wait. If the pending key belongs to another
            // sensor, that sensor is flushed at once so its edit is not lost. For example, edit
            // sensor 3 and then sensor 5 within a second: sensor 3 updates immediately, and sensor
            // 5 updates one second after its last edit.
            updateTimer.Stop();
            if (pendingUpdateForSensor != SelectedKey) {
                if (0 <= pendingUpdateForSensor) {
                    UpdateSensorAndBumperPosition(pendingUpdateForSensor);
                }

                pendingUpdateForSensor = SelectedKey;
            }

            updateTimer.Start();
        }

        protected override void SelectedSensorChanged() {
            // The remove button is enabled only when the selected key exists in the settings.
            SpecificSensorSettings sss = mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey) ? mdxConfigControl.Settings.SensorSettings[SelectedKey] : null;
            activationControl.btnRemoveSensor.Enabled = sss != null;

            // The base runs first, then the optional CAN spec overwrite. UpdateAllControls comes
            // last so the controls show the overwritten values.
            base.SelectedSensorChanged();
            if(sss != null && sss.SensorNetworkSettings.DoOverwriteWithCANSpecValues) {
                sss.SensorNetworkSettings.OverwriteWithCANSpecValues(sss.SensorPosition.ToSensorPosition());
            }
            configureSensorNetworkControl.UpdateAllControls();
        }

        /// <summary>
        /// Handle reports on the connected devices. Maybe update the report status [time between reporting]
        /// </summary>
        /// <param name="deviceID"></param>
        /// <param name="action"></param>
        /// <param name="parNr"></param>
        /// <param name="parFloatValue"></param>
        /// <param name="parValue"></param>
        [Obsolete]

        public override void HandleResponseCustom(int deviceID, int action, int parNr, float parFloatValue, int parValue) {
            // Replies from any device other than the selected one are dropped.
            if (deviceID != SelectedKey) {
                return;
            }
            if (action == 0x45 && parNr == 0x5) { // Report status
                // The raw value is divided by 100; for example, parValue 250 becomes 2.5.
                configureSensorNetworkControl.UpdateReportInterval(parValue / (float) (100));
                UpdateLines();
            }
        }

        /// <summary>
        /// Send a single query to the device to do a custom action - for example starting the WP installer.
        /// </summary>
        /// <param name="sensorKey"></param>
        /// <param name="busNr"></param>
        public override void DoCustomAction(int sensorKey, int busNr) {
            // Unknown sensor keys do nothing. The sequence is: read the active WP into the
            // inherited returnValue, write the installer WP with the reset-on-exit bit set, block
            // this thread for one second, then write the saved WP back.
            if (!MainSettings.SensorSettings.ContainsKey(sensorKey)) { return; }

            int targetDevice = MainSettings.SensorSettings[sensorKey].SensorID;



            //Get current wp
            //Please use a constant. Get Active WP needs a constant for all fw versions since cannot be customized later
            SendSingleQuery(busNr, targetDevice, 0, ACTIVE_WP_PARAMETER, 0, true, "Get Active WP", ref returnValue);
            // The saved value is cast to int and written back unchanged at the end of the
            // sequence.
            int wp = (int) returnValue;
            //Overwrite SW Package with installer.
            SendSingleQuery(busNr, targetDevice, 0, ACTIVE_WP_PARAMETER, ((mainSettings.SupportedTrackingGeneration == TMConfiguratorSettings.SupportedTrackingGenerations.Gen15HO ? (WP_MRR_GEN_2_FIRMWARE_UPDATE) : (WP_MRR_GEN_3_FIRMWARE_UPDATE)) | WP_RESET_ON_EXIT), false, "Activate WP");

            //The new sensorWP takes a little amount of time.
            Thread.Sleep(1000);

            //Restore WP
            SendSingleQuery(busNr, targetDevice, 0, ACTIVE_WP_PARAMETER, wp, false, "Activate WP");
            
        }

        /// <summary>
        /// Unregister all custom events here.
        /// </summary>
        public override void DeactivateCustom() {
            // Skips the base deactivation when the child control is null, for example after
            // Dispose has cleared it.
            if(configureSensorNetworkControl == null) {
                return;
            }
            base.DeactivateCustom();
        }

        public void UpdateInfoRects(Sensor sensor) {
            // Sensors without control signals are ignored.
            if (sensor== null || sensor.ControlSignals == null) {
                return;
            }
            // Convert.ToInt32 turns a null signal value into 0. The device number is then resolved
            // from that ID and the bus, and an unknown device ends the method before any update.
            int SensorID = Convert.ToInt32(InterpretedCANData.GetSignalValue(sensor.ControlSignals, new string[] { "u4_SensorNetwork_ID" }));
            int deviceNr = GetDeviceNrReception(SensorID, sensor.BusNr);
            if (!MainSettings.SensorSettings.ContainsKey(deviceNr)) { return; }



            if (sensor.InterpretationTypeAsEnum == InterpretationTypes.T_Countdown) {
                // A missing countdown becomes -1 through the null fallback, unlike the missing ID
                // above, which becomes 0.
                int countdown = Convert.ToInt32(InterpretedCANData.GetSignalValue(sensor.ControlSignals, new string[] { "u12_Countdown" }) ?? -1);
                configureSensorNetworkControl.UpdateCountDownValue(MainSettings.SensorSettings[deviceNr].SensorNr, countdown);
            } else if (sensor.InterpretationTypeAsEnum == InterpretationTypes.T_FIRMWARETAG) {
                FIRMWARE_TAG ft = new FIRMWARE_TAG();
                ft.Update(sensor);
                configureSensorNetworkControl.UpdateFirmwareVersion(MainSettings.SensorSettings[deviceNr].SensorNr, ft.fwVersion);

                //Check expro & config install 
                if(ft.configuration != -1 && (ProtectionHelper.Instance.isRegisteredUS ^ SensorFrequencyUtil.ConfigRegion.EU == SensorFrequencyUtil.getConfigRegion(ft.configuration, ft.expro))) {
                    if(!configureSensorNetworkControl.bAcceptInCompatibleFWSW) {
                        configureSensorNetworkControl.bSWHWIncompatible = true;
                        return;
                    }
                }
            } else if(sensor.InterpretationTypeAsEnum == InterpretationTypes.WPSHardWareInfo_Type) {
                //Hardware status information
                WPS_PDI_HW_TAG hw = new WPS_PDI_HW_TAG();
                hw.Update(sensor);
                int sensorNr = MainSettings.SensorSettings[deviceNr].SensorNr;
                // The serial number is stored in the settings before the UI is updated.
                MainSettings.SensorSettings[deviceNr].SerialNumber = hw.hwSer;
                configureSensorNetworkControl.UpdateSerialNumber(sensorNr, deviceNr, hw);
                // The model text is cut to its first 17 characters.
                configureSensorNetworkControl.UpdateModelNumber(sensorNr, hw.SensorModelFull.Substring(0, 17));

                configureSensorNetworkControl.UpdateDetectedUnitType(sensorNr, hw.unitType);
                configureSensorNetworkControl.UpdateDetectedBeamType(sensorNr, hw.beamType);
            }
        }

        /// <summary>
        /// Backing field that is readable before the child control exists. InitControls reads it
        /// when it builds the ActivationControl.
        /// </summary>
        private bool genericCANSpecMode;

        public bool GenericCANSpecMode {
            get { return genericCANSpecMode; }
            set {
                genericCANSpecMode = value;
                // The value is forwarded to ShowCANBusSelection only when the child control
                // already exists.
                if(configureSensorNetworkControl != null) {
                    configureSensorNetworkControl.ShowCANBusSelection = value;
                }
            }
        }

        /// <summary>
        /// Callback to remove a sensor from the network, if the remove button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void activationControl_RemoveSensorButtonClicked(object sender, EventArgs e) {
            // Nothing happens when the selected key is not a known sensor.
            if (!MainSettings.SensorSettings.ContainsKey(SelectedKey)) {
                return;
            }

            // Removal needs a form and a Yes answer, and the key is checked again after the dialog
            // closes.
            if (configureSensorNetworkControl.TMConfigForm != null && System.Windows.Forms.MessageBox.Show(this, string.Format(Resources.stringRemoveSensorID, MainSettings.SensorSettings[SelectedKey]), Resources.stringRemoveSensor, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes
                 && mainSettings.SensorSettings.ContainsKey(SelectedKey)) {


                // Every TMIB listed on the sensor drops its back-link to this sensor key before
                // the sensor itself goes.
                foreach(int TMIBKey in mainSettings.SensorSettings[SelectedKey].ConnectedSensors) {
                    mainSettings.TMIBSensorSettings[TMIBKey].ConnectedSensors.Remove(SelectedKey);
                }


                //First unmap device or remove sensor
                ConnectionManager.Instance.removeSensorFromMapping(mainSettings.SensorSettings[SelectedKey].BusNr, mainSettings.SensorSettings[SelectedKey].SensorID);
                mainSettings.RemoveSensor(SelectedKey);
                

                // After removal, the CAN spec is reloaded, the beam for the removed key is
                // recalculated and the sensor lists are refreshed.
                configureSensorNetworkControl.TMConfigForm.ForceInterpreterToReloadCANSpec();
                configureSensorNetworkControl.MDXConfigControl.ForceRecalculateSensorBeam(SelectedKey, true);
                configureSensorNetworkControl.TMConfigForm.UpdateSensorLists();
            }
        }


        /// <summary>
        /// Callback to add a new sensor to the network, if the Add button is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void activationControl_AddNewSensorButtonClicked(object sender, EventArgs e) {
            // Gathers what the dialog gets: existing keys, the distinct IDs per bus, and the TMIB
            // keys. For example, sensors (bus 1, ID 2), (bus 1, ID 2) and (bus 2, ID 7) give {1:
            // [2], 2: [7]}.
            int[] keys = MainSettings.SensorSettings.Keys.ToArray();
            Dictionary<int, List<int>> BusAndIDs = new Dictionary<int, List<int>>();
            foreach (SpecificSensorSettings sss in MainSettings.SensorSettings.Values) {
                if (!BusAndIDs.ContainsKey(sss.BusNr)) {
                    BusAndIDs.Add(sss.BusNr, new List<int>());
                }
                if (!BusAndIDs[sss.BusNr].Contains(sss.SensorID)) {
                    BusAndIDs[sss.BusNr].Add(sss.SensorID);
                }
            }


            List<int> allTMIBKeys = MainSettings.TMIBSensorSettings.Keys.ToList();
            CreateNewSensorDialog csd = new CreateNewSensorDialog(keys, BusAndIDs, allTMIBKeys);
            csd.TopMost = true;
            csd.ShowDialog();
            // ShowDialog blocks until the dialog closes, so its result is final here.
            DialogResult res = csd.DialogResult;
            

            // A sensor is added only when the result is Yes and a form is set; otherwise the
            // dialog is just disposed.
            if (configureSensorNetworkControl.TMConfigForm != null && res == DialogResult.Yes) {
                SpecificSensorSettings sss = new SpecificSensorSettings(csd.SensorKey);
                sss.SensorID = csd.SensorID;
                sss.BusNr = csd.BusNr;

                // The two-way link is made only when the chosen TMIB exists, and the TMIB side
                // skips the key if it is already listed.
                if (MainSettings.TMIBSensorSettings.ContainsKey(csd.SelectedTMIB)) {
                    if (!MainSettings.TMIBSensorSettings[csd.SelectedTMIB].ConnectedSensors.Contains(sss.Key)) {
                        MainSettings.TMIBSensorSettings[csd.SelectedTMIB].ConnectedSensors.Add(sss.Key);
                    }
                    sss.ConnectedSensors.Add(csd.SelectedTMIB);
                }

                ConnectionManager.Instance.addSensorToMapping(sss.BusNr, sss.SensorID);
                // Dictionary.Add throws on a key that already exists; the dialog was given the
                // existing keys.
                MainSettings.SensorSettings.Add(sss.Key, sss);
                configureSensorNetworkControl.TMConfigForm.resetSensorListSelection(sss);
                configureSensorNetworkControl.TMConfigForm.UpdateSensorLists();

                configureSensorNetworkControl.TMConfigForm.ForceInterpreterToReloadCANSpec();
            }
            // Dispose runs after both the Yes and the other outcomes.
            csd.Dispose();
        }

        public override bool LoadFromSensor_FillBatch(int sensorKey) {
            // Unknown keys return false so no batch work is done for them.
            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(sensorKey)) {
                return false;
            }



            //########DEVICE INFO#######

            SpecificSensorSettings sss = mdxConfigControl.Settings.SensorSettings[sensorKey];

            
            //############## ETH ################
            if (mdxConfigControl.Settings.IsCoProcessorEnabled) {
                AddUATParameterToBatch(sss.BusNr, sss.CoProcessorID, OPEN_CELL_ETHERNET, ETHERNET_DEVICE_IP, 0, true, false);
                AddUATParameterToBatch(sss.BusNr, sss.CoProcessorID, OPEN_CELL_ETHERNET, ETHERNET_TARGET_IP, 0, true, false);
                AddUATParameterToBatch(sss.BusNr, sss.CoProcessorID, OPEN_CELL_ETHERNET, ETHERNET_DEVICE_SUBNET, 0, true, false);
                AddUATParameterToBatch(sss.BusNr, sss.CoProcessorID, OPEN_CELL_ETHERNET, ETHERNET_DEVICE_GW, 0, true, false);
                AddUATParameterToBatch(sss.BusNr, sss.CoProcessorID, OPEN_CELL_ETHERNET, ETHERNET_CONNECTION_PORT_PASSIVE, 0, true, false);
                AddUATParameterToBatch(sss.BusNr, sss.CoProcessorID, OPEN_CELL_ETHERNET, ETHERNET_IS_SERVER, 0, true, false);
            }

            return true;
        }

        /// <summary>
        /// Read all received values and store it in the respective object instances.
        /// </summary>
        /// <param name="sensorKey"></param>
        public override bool LoadFromSensor_GetReceivedValues(int sensorKey) {
            // Each field is overwritten only if its value was received, and val is reused between
            // the calls.
            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(sensorKey)) {
                return false;
            }

            

            SpecificSensorSettings sss = mdxConfigControl.Settings.SensorSettings[sensorKey];

            if (mdxConfigControl.Settings.IsCoProcessorEnabled) {
                object val = null;
                if (GetReceivedUATParameterValue(sss.BusNr, sss.CoProcessorID, OPEN_CELL_ETHERNET, ETHERNET_DEVICE_IP, ref val)) {
                    // Device and target IPs use IntToNetworkAddress, while subnet and gateway use
                    // IntToIP.
                    sss.EthernetSettings.DeviceIP = NetworkUtil.IntToNetworkAddress((int)val);
                }
                if (GetReceivedUATParameterValue(sss.BusNr, sss.CoProcessorID, OPEN_CELL_ETHERNET, ETHERNET_TARGET_IP, ref val)) {
                    sss.EthernetSettings.TargetIP = NetworkUtil.IntToNetworkAddress((int)val);
                }
                if (GetReceivedUATParameterValue(sss.BusNr, sss.CoProcessorID, OPEN_CELL_ETHERNET, ETHERNET_DEVICE_SUBNET, ref val)) {
                    sss.EthernetSettings.DeviceSubnet = NetworkUtil.IntToIP((int)val);
                }
                if (GetReceivedUATParameterValue(sss.BusNr, sss.CoProcessorID, OPEN_CELL_ETHERNET, ETHERNET_DEVICE_GW, ref val)) {
                    sss.EthernetSettings.DeviceGateway = NetworkUtil.IntToIP((int)val);
                }
                if (GetReceivedUATParameterValue(sss.BusNr, sss.CoProcessorID, OPEN_CELL_ETHERNET, ETHERNET_CONNECTION_PORT_PASSIVE, ref val)) {
                    sss.EthernetSettings.TargetPort = (uint)(int)val;
                }
                if (GetReceivedUATParameterValue(sss.BusNr, sss.CoProcessorID, OPEN_CELL_ETHERNET, ETHERNET_IS_SERVER, ref val)) {
                    // The server flag is true only for exactly 1; any other received value means
                    // client.
                    sss.EthernetSettings.DeviceIsServer = (int)val == 1;
                }
            }

            return true;
        }

        private bool IsEthernetValid(SpecificSensorSettings sss) {
            // Null settings count as invalid. The message filled in by the check is not used.
            if(sss == null) {
                return false;
            }
            string msg = string.Empty;
            return SmartFrame.Basic.NetworkUtil.NetworkPlausabilityCheck(
                    sss.EthernetSettings.DeviceIsServer,
                    (uint)SmartFrame.Basic.NetworkUtil.IPToInt(sss.EthernetSettings.DeviceSubnet),
                    (uint)SmartFrame.Basic.NetworkUtil.IPToInt(sss.EthernetSettings.DeviceGateway),
                    (uint)SmartFrame.Basic.NetworkUtil.IPToInt(sss.EthernetSettings.TargetIP),
                    (uint)SmartFrame.Basic.NetworkUtil.IPToInt(sss.EthernetSettings.DeviceIP),
                    ref msg
                );
        }

        public override bool SendToSensor_PreFillBatch(int sensorKey) {
            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(sensorKey)) {
                return false;
            }

            return base.SendToSensor_PreFillBatch(sensorKey);
        }

        public override bool SendToSensor_FillBatch(int sensorKey) {
            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(sensorKey)) {
                return false;
            }

            //Only fill batch if connection parameters are valid.
            if (IsEthernetValid(mdxConfigControl.Settings.SensorSettings[sensorKey])) { 

                //########DEVICE INFO#######
                SpecificSensorSettings sss = mdxConfigControl.Settings.SensorSettings[sensorKey];


                //############## ETH ################
                if (mdxConfigControl.Settings.IsCoProcessorEnabled) {
                    AddUATParameterToBatch(sss.BusNr, sss.CoProcessorID, OPEN_CELL_ETHERNET, ETHERNET_DEVICE_IP, SmartFrame.Basic.NetworkUtil.IPToInt(sss.EthernetSettings.DeviceIP), false, false);
                    AddUATParameterToBatch(sss.BusNr, sss.CoProcessorID, OPEN_CELL_ETHERNET, ETHERNET_TARGET_IP, SmartFrame.Basic.NetworkUtil.IPToInt(sss.EthernetSettings.TargetIP), false, false);
                    AddUATParameterToBatch(sss.BusNr, sss.CoProcessorID, OPEN_CELL_ETHERNET, ETHERNET_DEVICE_SUBNET, SmartFrame.Basic.NetworkUtil.IPToInt(sss.EthernetSettings.DeviceSubnet), false, false);
                    AddUATParameterToBatch(sss.BusNr, sss.CoProcessorID, OPEN_CELL_ETHERNET, ETHERNET_DEVICE_GW, SmartFrame.Basic.NetworkUtil.IPToInt(sss.EthernetSettings.DeviceGateway), false, false);
                    AddUATParameterToBatch(sss.BusNr, sss.CoProcessorID, OPEN_CELL_ETHERNET, ETHERNET_CONNECTION_PORT_PASSIVE, (int)sss.EthernetSettings.TargetPort, false, false);
                    AddUATParameterToBatch(sss.BusNr, sss.CoProcessorID, OPEN_CELL_ETHERNET, ETHERNET_IS_SERVER, sss.EthernetSettings.DeviceIsServer ? 1 : 0, false, false);

                    // One log file is written each time these values are queued.
                    LogNetworkSettings(sss);
                }
            }
            return true;
        }

        private void LogNetworkSettings(SpecificSensorSettings sss) {
            // Month, day, hour, minute and second are padded to two digits, so month 3 becomes 03.
            // The file name is the prefix, date, time and SensorID, placed in the directory of the
            // current log file.
            string date = DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString("D2") + DateTime.Now.Day.ToString("D2");
            string time = DateTime.Now.Hour.ToString("D2") + DateTime.Now.Minute.ToString("D2") + DateTime.Now.Second.ToString("D2");
            //Log the write to a file.
            StreamWriter sw = new StreamWriter(Path.GetDirectoryName(LogFileManager.Instance.LogFileName) + "\\" + Resources.str_logNetworkChanges + "_" + date + "_" + time + "_" + sss.SensorID + ".txt");
            sw.Write("SensorID: " + sss.SensorID + " " + Environment.NewLine);
            sw.Write("CoProcessorID: " + sss.CoProcessorID + " " + Environment.NewLine);
            sw.Write("TargetIP: " + sss.EthernetSettings.TargetIP + " " + Environment.NewLine);
            sw.Write("TargetPort: " + sss.EthernetSettings.TargetPort + " " + Environment.NewLine);
            sw.Write("DeviceIP: " + sss.EthernetSettings.DeviceIP + " " + Environment.NewLine);
            sw.Write("DeviceSubnet: " + sss.EthernetSettings.DeviceSubnet + " " + Environment.NewLine);
            sw.Write("DeviceGateway: " + sss.EthernetSettings.DeviceGateway + " " + Environment.NewLine);
            sw.Write("Device: " + (sss.EthernetSettings.DeviceIsServer ? "Server" : "Client") + " " + Environment.NewLine);
            sw.Flush();
            sw.Close();
        }

        public override bool SaveInSensor(int sensorKey) {
            if (!MainSettings.SensorSettings.ContainsKey(sensorKey)) {
                return false;
            }

            SpecificSensorSettings sss = MainSettings.SensorSettings[sensorKey];

            // The thread is blocked for 500 ms before the base save runs.
            Thread.Sleep(500);
            bool res = base.SaveInSensor(sensorKey);

            // Only after a successful save with the co-processor enabled: the batch is run and
            // waited for, the thread waits two more seconds, and then a power manager RESET is
            // added to the batch after that run has returned.
            if (res && MainSettings.IsCoProcessorEnabled) {
                StartAndWaitForBatch();
                Thread.Sleep(2000);
                AddUATParameterToBatch(sss.BusNr, sss.CoProcessorID, OPEN_CELL_POWER_MANAGER, POWER_MANAGER_RESET, 0, false, false);
            }

            return res;
        }

        public override void OnBatchFininshed(int sensorKey, ConfigurationActions configAction) {
            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(sensorKey)) {
                return;
            }
            SpecificSensorSettings sss = mdxConfigControl.Settings.SensorSettings[sensorKey];
            // The base is handled first. Only a SendToSensor action with the co-processor enabled
            // then waits two seconds, queues a power manager SET and runs the batch at once.
            base.OnBatchFininshed(sensorKey, configAction);
            if(MainSettings.IsCoProcessorEnabled && configAction == ConfigurationActions.SendToSensor) {
                //Reset
                Thread.Sleep(2000);
                // The last flag is true only on this call; every other call in this class passes
                // false.
                AddUATParameterToBatch(sss.BusNr, sss.CoProcessorID, OPEN_CELL_POWER_MANAGER, POWER_MANAGER_SET, 0, false, true);
                StartAndWaitForBatch();
            }
        }

        protected override void Dispose(bool disposing) {
            if(disposing) {
                // The timer is stopped and released first so no tick reaches controls being torn
                // down.
                deInitUpdateTimer();
                if(activationControl != null) {
                    activationControl.ShowHelpLinesClicked -= activationControl_ShowHelpLinesClicked;
                    activationControl.AddNewSensorButtonClicked -= activationControl_AddNewSensorButtonClicked;
                    activationControl.RemoveSensorButtonClicked -= activationControl_RemoveSensorButtonClicked;
                }
                if (configureSensorNetworkControl != null) {
                    configureSensorNetworkControl.UserChangedSensorPosition -= configureSensorNetworkControl_UserChangedSensorPosition;
                    configureSensorNetworkControl.UserChangedInfoRects -= configureSensorNetworkControl_UserChangedInfoRects;
                    configureSensorNetworkControl.UpdateFWandSerialNrRequest -= configureSensorNetworkControl_UpdateFWandSerialNrRequest;
                    configureSensorNetworkControl.IsEthernetValidChanged -= OnIsEthernetValidChanged;
                    // Nulling the child control makes a later DeactivateCustom return early.
                    configureSensorNetworkControl = null;
                }
                customConfigurationControl = null;
                if (setSaveToSensorControl != null) {
                    setSaveToSensorControl.OnSendButtonEnabled -= SetSaveToSensorControl_OnSendButtonEnabled;
                }
                if(mainSettings != null) {
                    // Matches the subscription made in HandleMainSettings.
                    mainSettings.PropertyChanged -= mainSettings_PropertyChanged;
                }



                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
