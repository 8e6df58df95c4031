/*
 * Runs the statistics-display configuration tab. It imports settings and rebuilds the display
 * rectangles for each sensor. It decodes incoming statistics and instant-statistics CAN frames
 * into per-sensor four-dimensional arrays, indexed by class, lane, measuring line and item, and
 * hands them to the display control. Acquire-frame clicks and clock checks set one-shot flags and
 * ask RunBGW to perform the custom action. DoCustomAction then turns those flags into
 * parameter-batch entries for the sensor. A missed-frame handler, indexed by sensor ID and bus
 * number, decides which archived frames are requested next. The regular send and load batch steps
 * transfer nothing.
 */
using SmartFrame.Basic.CANSpec;
using SmartFrame.Modules.DataPro.Commander;
using System.Collections.Generic;
using SmartFrame.App.Settings.Module.View;
using System;
using SmartFrame.App.Manager.Helper;
using SmartFrame.Modules.View.TMConfigurator.MDXControl;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using System.Windows.Forms;
using SmartFrame.App.Module.IO;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.TMConfigurator;
using SmartFrame.App;
using SmartFrame.App.Manager;
using SmartFrame.App.Settings;
using DalraVio.Properties;
using SmartFrame.App.Settings.Module.HW;
using SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay;
using System.ComponentModel;

namespace SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay
{
    public class ConfigureStatisticsDisplaysControlsFLP : ConfigureControlsFLP<StatisticsDisplaySettingsPerSensor>
    {
        /// <summary>
        /// Created only in InitControls. It must already exist when the constructor assigns
        /// TMConfigForm to it and subscribes its events.
        /// </summary>
        private ConfigureStatisticsDisplaysControl configureStatisticsDisplaysControl;
        /// <summary>
        /// One-shot flag. CheckTimeSync sets it, and DoCustomAction clears it after queuing the two
        /// sync parameters.
        /// </summary>
        private bool doTimeSync;
        /// <summary>
        /// Reference point for the seconds count sent to the sensor. DoCustomAction subtracts it
        /// from either DateTime.Now or DateTime.UtcNow.
        /// </summary>
        private DateTime UTCStart = new DateTime(1970, 1, 1, 0, 0, 0, 0);
        /// <summary>
        /// These three flags are assigned together from the click's acquisition mode, so at most
        /// one of them is true. DoCustomAction consumes each one and resets it.
        /// </summary>
        private bool getLastFrame;
        private bool getFrameAtGivenTime;
        private bool getFramesAtGivenTimeInterval;
        /// <summary>
        /// Indexed by [sensorID, busNr]. It tracks received frame IDs and any running interval
        /// acquisition separately for each sensor on each bus.
        /// </summary>
        private MissedStatisticFrameHandler missedStatFrameHandler = new MissedStatisticFrameHandler();
        /// <summary>
        /// Keyed by SensorNr. Each array is [class, lane, measuring line, item] with 8 items, and
        /// it is reused across frames, so cells a frame does not fill keep their earlier values.
        /// </summary>
        private Dictionary<int, object[,,,]> statisticsDataList = new Dictionary<int, object[,,,]>();

        public ConfigureStatisticsDisplaysControlsFLP(ParameterBatchHelper parameterBatchHelper,
            MDXTMConfiguratorControl mdxConfigControl, TMConfiguratorBaseForm tmConfigForm) : base(parameterBatchHelper, mdxConfigControl)
		{
            // Only creates the designer components container that Dispose later releases.
            InitializeComponent();

            // Passing false skips closing old rectangle controls, because no previous settings
            // exist yet.
            HandleSettingsImport(mdxConfigControl.Settings, false);
            configureStatisticsDisplaysControl.TMConfigForm = tmConfigForm;

            //setting Event Handler even if there are no settings!!!
            mdxConfigControl.LanesUpdateDrawingNeeded -= laneSettings_UpdateDrawingNeeded;
            // Removing each handler before adding it keeps it attached once. The lane and
            // measuring-line events share one handler.
            mdxConfigControl.LanesUpdateDrawingNeeded += laneSettings_UpdateDrawingNeeded;
            mdxConfigControl.MeasLineUpdateDrawingNeeded -= laneSettings_UpdateDrawingNeeded;
            mdxConfigControl.MeasLineUpdateDrawingNeeded += laneSettings_UpdateDrawingNeeded;
        }


        /// <summary>
        /// The override path never disposes the rectangle controls of the previous settings; only
        /// the internal overload can request that.
        /// </summary>
        public override void HandleSettingsImport(TMConfiguratorSettings settings)
        {
            HandleSettingsImport(settings, false);
        }

        /// <summary>
        /// The order matters. The old settings are captured and swapped out first, their rectangles
        /// are disposed, and only then does the base import run. After that, visibility is reset
        /// and each sensor's rectangles are told which sensor they serve.
        /// </summary>
        internal void HandleSettingsImport(TMConfiguratorSettings settings, bool closeOldRectControls)
        {         
            // Captured before the assignment so that its rectangle controls can still be reached
            // and closed.
            TMConfiguratorSettings oldSettings = MainSettings;
            MainSettings = settings;

            if (closeOldRectControls && oldSettings != null)
            {
                //close previous sensor tabs
                foreach (SpecificSensorSettings sensorSettings in oldSettings.SensorSettings.Values)
                {
                    //close previous sensor tabs
                    foreach (List<StatisticsDisplayRectControl> rectColumns in sensorSettings.StatisticsDisplaySettings.StatisticsDisplayRectList)
                    {
                        // Each rectangle is hidden, repainted and disposed. Afterwards both the
                        // inner column lists and the outer list are cleared, so no disposed
                        // control stays referenced from the old settings.
                        foreach (StatisticsDisplayRectControl sdRect in rectColumns)
                        { 
                            sdRect.Visible = false;
                            sdRect.Invalidate();
                            sdRect.Dispose();
                        }
                        rectColumns.Clear();
                    }
                    sensorSettings.StatisticsDisplaySettings.StatisticsDisplayRectList.Clear();
                }
            }

            // Runs after the old rectangles are gone, so the base import never sees disposed
            // controls.
            base.HandleSettingsImport(settings);

            UpdateMeasLinesAndLaneSettings();

            // Visibility is recomputed only after old controls were closed; the constructor path
            // skips it.
            if (closeOldRectControls)
                configureStatisticsDisplaysControl.SetRectVisibility();

            //statisticsDisplayRect need to know the sensorNr to show the right data
            foreach (var sensorSettings in MainSettings.SensorSettings.Values)
            {
                // Runs for every sensor in the new settings, not only the selected one.
                sensorSettings.StatisticsDisplaySettings.UpdateRects();

            }
        }

        /// <summary>
        /// Unsubscribing before the base call and subscribing after it leaves exactly one
        /// subscription, on whatever object mainSettings refers to once the base has run.
        /// </summary>
        protected override void HandleMainSettings()
        {
            if (mainSettings != null)
                mainSettings.PropertyChanged -= mainSettings_PropertyChanged;
            base.HandleMainSettings();

            if (mainSettings != null)
                mainSettings.PropertyChanged += mainSettings_PropertyChanged;
        }

        private void mainSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only this property name is handled; every other property change is ignored.
            if (e.PropertyName == "ImportCompleted")
            {
                configureStatisticsDisplaysControl.SetRectVisibility();
                UpdateLines(); //maybe this went lost because of ResetFormAndSettings()
            }
        }

        protected override void SelectedSensorChanged()
        {
            // If the selected key is not in the current settings, both the base handling and the
            // control refresh are skipped.
            if(! mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                return;

            base.SelectedSensorChanged();
            configureStatisticsDisplaysControl.UpdateAllControls();
        }

        // needed when lanesDescriptionText was changed on DetectionRange tab or drawingRect was updated (right column of statisticsCheckBoxList)
        private void laneSettings_UpdateDrawingNeeded(object sender, EventArgs e)
        {
            ((DataSource) configureStatisticsDisplaysControl.TMConfigForm.CommandOutput).
            RaiseNewDataEvent(new DataEventArgs(this));
            // Raising a new-data event on the form's command output makes listeners redraw with
            // the changed lanes or measuring lines. The visible rectangle grid is then rebuilt.
            configureStatisticsDisplaysControl.UpdateVisibleStatisticRectsGrid();
        }

        private void UpdateMeasLinesAndLaneSettings()
        {
        }


        public override void InitControls(MDXTMConfiguratorControl mdxConfigControl)
        {
            // The activation control's two captions come from the application resources.
            activationControl = new ActivationControl(DalraVio.Properties.Resources.stringConfigure, DalraVio.Properties.Resources.stringStatisticDisplay);

            //initialize here with or without device, because we needs the statistics columns (vehicleclasses)
            this.configureStatisticsDisplaysControl = new ConfigureStatisticsDisplaysControl(mdxConfigControl);
            
            //do not include this line into the ConfigureControlsFLP<SensitivitySettingsPerSensor> base constructor!!! We don't want to call InitControls() in there
            customConfigurationControl = configureStatisticsDisplaysControl;

            // User edits to the displays only redraw the lines. Acquire-frame clicks go to the
            // handler that sets the acquisition flags.
            configureStatisticsDisplaysControl.UserChangedStatisticsDisplays += 
                configureStatisticsDisplaysControl_UserChangedStatisticsDisplays;
            configureStatisticsDisplaysControl.AcquireFramesClicked +=
                configureStatisticsDisplaysControl_AquireFramesClicked;
        }

        private void configureStatisticsDisplaysControl_UserChangedStatisticsDisplays(object sender, EventArgs e)
        {
            UpdateLines();
        }

        public override void ActivateCustom()
        {
            UpdateMeasLinesAndLaneSettings();
        }

        /// <summary>
        /// This tab has no sensor parameters, so the send and load batch steps report success
        /// without adding anything.
        /// </summary>
        public override bool SendToSensor_FillBatch(int sensorKey)
        {
            //nothing to sent to sensor
            return true;
        }

        public override bool LoadFromSensor_FillBatch(int sensorKey)
        {
            //nothing to load from sensor
            return true;
        }

        public override bool LoadFromSensor_GetReceivedValues(int sensorKey)
        {
            //nothing to load from sensor
            return true;
        }

        /// <summary>
        /// Each flag is reassigned on every click, so a new click replaces a request that
        /// DoCustomAction has not yet consumed.
        /// </summary>
        private void configureStatisticsDisplaysControl_AquireFramesClicked(object sender, ConfigureStatisticsDisplaysControl.AcquireFrameEventArgs e)
        {
            getLastFrame = e.FrameAcquisitionMode == FrameAcquisitionMode.GetLastFrame;
            getFrameAtGivenTime = e.FrameAcquisitionMode == FrameAcquisitionMode.GetFrameAtGivenTime;
            getFramesAtGivenTimeInterval = e.FrameAcquisitionMode == FrameAcquisitionMode.GetFramesAtGivenInterval;

            // Cancel acts directly on the selected sensor's handler. Every other mode starts the
            // custom action without a sensor key or bus.
            if (e.FrameAcquisitionMode == FrameAcquisitionMode.CancelGettingFrames)
            {
                missedStatFrameHandler[MainSettings.SensorSettings[SelectedKey].SensorID, MainSettings.SensorSettings[SelectedKey].BusNr].
                CancelAquireFramesForInterval();
            }
            else
            {
                RunBGW(ConfigurationActions.DoCustomAction);
             }
        }

        /// <summary>
        /// Example: in Localtime format, with a decoded frame time of 12:00:00 and a clock of
        /// 12:00:07, the difference is 7 s. If MinTimeDiffForSendingSync is 5, a sync is queued.
        /// Math.Abs means a sensor running ahead also triggers it. The subtraction ignores
        /// DateTimeKind, so the decoded time is compared as plain ticks.
        /// </summary>
        private void CheckTimeSync(DateTime dateTime, int sensorID, int busNr)
        {
            if (!mainSettings.EnableAutoTimeSync)
                return;

            TimeSpan timeDiff = mainSettings.AutoTimeSyncFormat == AutoTimeSyncFormats.Localtime
                                ? DateTime.Now - dateTime
                                : DateTime.UtcNow - dateTime;
            if (Math.Abs(timeDiff.TotalSeconds) >=
                mainSettings.MinTimeDiffForSendingSync)
            {
                // While a parameter batch is active no sync is queued and doTimeSync stays false,
                // so a later frame retries the check.
                if(parameterBatchHelper.IsActive)
                    return;

                doTimeSync = true;
                RunBGW(ConfigurationActions.DoCustomAction, sensorID, busNr);
            }
        }

        /// <summary>
        /// A time sync takes precedence over a missed-frame request within one call. The last-frame
        /// request and the given-time request are then added independently after either of them.
        /// </summary>
        public override void DoCustomAction(int sensorKey, int busNr)
        {
            if (!MainSettings.SensorSettings.ContainsKey(sensorKey))
                return;

            // The batch is addressed by the sensor ID from settings, not by the settings key.
            int sensorID = MainSettings.SensorSettings[sensorKey].SensorID;

            if (doTimeSync)
            {
                // Seconds since the epoch of either the local or the UTC clock, matching the
                // format the sensor is configured for.
                TimeSpan tDiff = mainSettings.AutoTimeSyncFormat == AutoTimeSyncFormats.Localtime
                                 ? DateTime.Now - UTCStart
                                 : DateTime.UtcNow - UTCStart;
                // Two parameters are sent: the seconds count first, then the sub-second part in
                // microseconds at millisecond resolution. For example, 347 ms is sent as 347000.
                AddParameterToBatch(busNr, sensorID, 0x45, 0x4d, Convert.ToInt32(tDiff.TotalSeconds), false, "SMSyncS");
                AddParameterToBatch(busNr, sensorID, 0x45, 0x4e, Convert.ToInt32(tDiff.Milliseconds * 1000), false, "SMSyncUS");
                doTimeSync = false;
            }else if (  mainSettings != null && mainSettings.EnableAutoMissedFramesAcquisition ||
                        missedStatFrameHandler[sensorID, busNr].DoGetFramesForGivenInterval())
            {
                int frameToGet = missedStatFrameHandler[sensorID, busNr].GetFrameIDToAquire();
                // A negative frame ID means the handler has nothing to request.
                if (frameToGet >= 0)
                { 
                    AddParameterToBatch(busNr, sensorID, 0x45, 0x7E, frameToGet, false, "SMSyncUS", true);
                }
            }

            if (getLastFrame)
            {
                // Requests the latest frame once; clearing the flag keeps later custom actions
                // from repeating the request.
                AddParameterToBatch(busNr, sensorID, 0x45, 0x7C, 1, false, string.Empty);
                getLastFrame = false;
            }

            if (getFrameAtGivenTime || getFramesAtGivenTimeInterval)
            {
                // The interval start is sent as a fractional count of seconds since the epoch.
                TimeSpan timeSinceStart = configureStatisticsDisplaysControl.GetIntervalStartDateTime - UTCStart;
                AddParameterToBatch(busNr, sensorID, 0x45, 0x7D, timeSinceStart.TotalSeconds, false, string.Empty, true);
                // The given-time flag is cleared in both modes. In interval mode the end time goes
                // to the handler first, and from then on the handler drives the follow-up
                // requests.
                getFrameAtGivenTime = false;

                if (getFramesAtGivenTimeInterval)
                {
                    missedStatFrameHandler[sensorID, busNr].StartAquisitionOfFramesForInterval(
                        configureStatisticsDisplaysControl.GetIntervalEndDateTime);
                    getFramesAtGivenTimeInterval = false;
                }
            }
        }

        /// <summary>
        /// Same epoch as UTCStart. GetDateTime adds received seconds to it.
        /// </summary>
        readonly DateTime startDate = new DateTime(1970, 1, 1);

        /// <summary>
        /// Decodes one statistics frame. Control signals identify the sensor and give the table
        /// sizes plus a timestamp in one of two layouts. Each target record fills one class, lane
        /// and measuring-line cell per item. The result is pushed to the display, and for live data
        /// the missed-frame handler and time sync are fed.
        /// </summary>
        public void HandleStatisticsFrame(Sensor sensor, bool replay)
        {

            //u16_SensorNetwork_ID = u(16) * SensorNetwork, " +
            int sensorNetworkNr = Convert.ToInt32(InterpretedCANData.GetSignalValue(sensor.ControlSignals, "u16_SensorNetwork_ID") ?? -1);

            // A missing network-ID signal becomes -1 through ?? and ends processing here.
            if (0 > sensorNetworkNr)
                return;

            int busNr = sensor.BusNr;
            // The network number and bus number together map to the settings key of the sensor
            // that sent the frame.
            int sensorKeyReceived = GetDeviceNrReception(sensorNetworkNr, busNr);
            if (!MainSettings.SensorSettings.ContainsKey(sensorKeyReceived))
                return;
            var statisticsDisplaySettings = MainSettings.SensorSettings[sensorKeyReceived];

            //u3_nof_mLines = u(3) * UsedMeasuringLines, " +
            int nofMLines = Convert.ToInt32(InterpretedCANData.GetSignalValue(sensor.ControlSignals, "u3_nof_mLines"));
            //u4_nof_Lanes = u(4) * UsedLanes, " +
            int nofLanes = Convert.ToInt32(InterpretedCANData.GetSignalValue(sensor.ControlSignals, "u4_nof_Lanes"));
            // u4_nof_Classes = u(4) * UsedVehicleClasses" +
            int nofClasses = Convert.ToInt32(InterpretedCANData.GetSignalValue(sensor.ControlSignals, "u4_nof_Classes"));
            // Convert.ToInt32(null) yields 0, so a missing count also fails these ranges: 1–4
            // lines, 1–16 classes and 1–8 lanes.
            if ((1 > nofMLines || nofMLines > 4) || (1 > nofClasses || nofClasses > 16) ||
                (1 > nofLanes || nofLanes > 8))
            {
                return;
            }

            string dateTimeString = "";
            uint millis = 0;
            bool isArchivedData = false;
            int dataID = 0;
            //If the xml file was loaded we does have wrong data in the DateTime fields
            int useKPH = Convert.ToInt32(InterpretedCANData.GetSignalValue(sensor.ControlSignals, "u1_Status_use_kph") ?? -1);
            // Convert.ToUInt32(null) yields 0, so a missing seconds signal places the time at the
            // epoch.
            uint seconds_Signed = Convert.ToUInt32(InterpretedCANData.GetSignalValue(sensor.ControlSignals, "u32_Seconds"));
            // The mask keeps the low 20 bits (0–1048575), which covers 0–999999 microseconds.
            uint microSeconds_Signed = Convert.ToUInt32(InterpretedCANData.GetSignalValue(sensor.ControlSignals, "u31_Micro_Seconds")) &
                                       0xfffff;

            DateTime dateTime = DateTime.MinValue;
            // Frames with a data ID carry seconds plus milliseconds, masked to 10 bits (0–1023).
            // Other frames carry seconds plus microseconds.
            if (1 == Convert.ToUInt32(InterpretedCANData.GetSignalValue(sensor.ControlSignals, "IsFrameWithDataID")))
            {
                millis = Convert.ToUInt32(InterpretedCANData.GetSignalValue(sensor.ControlSignals, "MilliSeconds")) & 0x3ff;
                dateTime = GetDateTime(seconds_Signed, millis, 0);
                isArchivedData = 1 == Convert.ToUInt32(InterpretedCANData.GetSignalValue(sensor.ControlSignals, "IsArchivedData"));
                dataID = Convert.ToInt32(InterpretedCANData.GetSignalValue(sensor.ControlSignals, "DataID"));
                    
                // Read before the frame is handed over, so that the switch from a running interval
                // acquisition to a finished one can be detected below.
                bool doGetFramesForGivenInterval =
                    missedStatFrameHandler[statisticsDisplaySettings.SensorID, busNr].
                    DoGetFramesForGivenInterval();

                // Only frames that carry target records update the missed-frame bookkeeping.
                if (sensor.TargetSignals.Count > 0)
                {
                    if ((mainSettings != null && mainSettings.EnableAutoMissedFramesAcquisition) || 
                        doGetFramesForGivenInterval)

                    {

                        missedStatFrameHandler[statisticsDisplaySettings.SensorID, busNr].
                            HandleReceivedStatisticFrame(dataID, isArchivedData, dateTime);

                        // When the interval acquisition has just finished, the acquire button is
                        // reset. If it is still running with frames outstanding, the next request
                        // is started for this sensor's key and bus.
                        if (doGetFramesForGivenInterval &&
                            !missedStatFrameHandler[statisticsDisplaySettings.SensorID, busNr].DoGetFramesForGivenInterval())
                        {
                            configureStatisticsDisplaysControl.ResetAquireFramesButton();
                        }
                        else if (missedStatFrameHandler[statisticsDisplaySettings.SensorID, busNr].
                            DoGetFramesForGivenInterval() &&
                            missedStatFrameHandler[statisticsDisplaySettings.SensorID, sensor.BusNr].CheckForFramesToAquire())
                        {
                            RunBGW(ConfigurationActions.DoCustomAction, statisticsDisplaySettings.Key, sensor.BusNr, true);
                        }
                    }
                }
            }
            else
            {
                dateTime = GetDateTime(seconds_Signed, 0, microSeconds_Signed & 0xfffff);
            }

            dateTimeString = GetDateTimeString(dateTime);

            // The first frame for a sensor number sizes its array from this frame's counts. For
            // example, 2 classes, 3 lanes and 1 line give [2,3,1,8].
            if (!statisticsDataList.ContainsKey(statisticsDisplaySettings.SensorNr))
            {
                statisticsDataList.Add(statisticsDisplaySettings.SensorNr,
                    new object[nofClasses, nofLanes, nofMLines, 8]);
            }

            // When a later frame reports different counts, the array is replaced by an empty one,
            // and all earlier values for that sensor are dropped.
            if (statisticsDataList[statisticsDisplaySettings.SensorNr].GetLength(0) != nofClasses ||
                statisticsDataList[statisticsDisplaySettings.SensorNr].GetLength(1) != nofLanes ||
                statisticsDataList[statisticsDisplaySettings.SensorNr].GetLength(2) != nofMLines)
            {
                statisticsDataList[statisticsDisplaySettings.SensorNr] = new object[nofClasses, nofLanes, nofMLines, 8];
            }

            object[,,,] statisticsData = statisticsDataList[statisticsDisplaySettings.SensorNr];

            // These keep the last decoded lane, line and class after the loop. They are passed on
            // plus one, so 0 means no record was decoded.
            var lanesBits = -1;
            int iMeasLine = -1;
            int vehicleClass = -1;
           
            // Each target list is one record. The loop stops at the first record missing a lane,
            // line or class signal, and later records are not read.
            foreach (List<Signal> targetSignals in sensor.TargetSignals)
            {
                //u3_sm_Lane = u(3), tMap sm_Lane
                int lanes = Convert.ToInt32(InterpretedCANData.GetSignalValue(targetSignals, "u3_sm_Lane") ?? -1);
                // smInfo.lane
                if (0 > lanes) break;
                lanesBits = lanes;
                // u2_sm_mLine = u(2), tMap sm_mLine
                int mLine = Convert.ToInt32(InterpretedCANData.GetSignalValue(targetSignals, "u2_sm_mLine") ?? -1);

                // smInfo.mLine
                if (0 > mLine) break;
                iMeasLine = mLine;
                // u3_sm_Class = u(3), tMap sm_Class
                int iD = Convert.ToInt32(InterpretedCANData.GetSignalValue(targetSignals, "u3_sm_Class") ?? -1);

                // smInfo.vClass
                if (0 > iD) break;
                vehicleClass = iD;

                int iStatItem = -1;
                // The numeric enum value is the index in the last array dimension. An item with no
                // case here keeps a null value and is skipped.
                foreach (StatisticItems statItem in Enum.GetValues(typeof (StatisticItems)))
                {
                    object value = null;
                    iStatItem = (int) statItem;
                    switch (statItem)
                    {
                        case  StatisticItems.Volume:
                            value = InterpretedCANData.GetSignalValue(targetSignals, "u14_sm_Volume");      
                            break;
                        case  StatisticItems.Occupancy:
                            value = InterpretedCANData.GetSignalValue(targetSignals, "u14_sm_Occupancy");
                            break;
                        case  StatisticItems.AvgSpeed:
                            value = InterpretedCANData.GetSignalValue(targetSignals, "u16_sm_averageSpeed");
                            break;
                        case  StatisticItems.Speed85Percentile:
                            value = InterpretedCANData.GetSignalValue(targetSignals, "u16_sm_85th_percentileSpeed");
                            break;
                        case StatisticItems.VehiclePresence:
                             // u1_sm_Presence = u(8), tMap sm_Presence
                            value = InterpretedCANData.GetSignalValue(targetSignals, "u1_sm_Presence");
                            break;
                        case  StatisticItems.Headway:
                            value = InterpretedCANData.GetSignalValue(targetSignals, "u17_sm_Headway");
                            break;
                        case StatisticItems.Gap:
                            value = InterpretedCANData.GetSignalValue(targetSignals, "u17_sm_Gap");
                            break;
                        case StatisticItems.WrongDir:
                            value = InterpretedCANData.GetSignalValue(targetSignals, "u1_sm_wrongDir");;
                            break;
                    }
                    // Fixed limits and the actual array sizes are both checked. Cells that fall
                    // outside either are dropped without notice.
                    if (null != value && vehicleClass < 16 && lanes < 8 && mLine < 4 &&
                        iStatItem < 8 &&
                        //if we come from LoadXML statisticsData (filled with DP_Measurement_Statistics xml data)
                        //can have less elements as we will read from video
                        vehicleClass < statisticsData.GetLength(0) && lanes < statisticsData.GetLength(1) &&
                        mLine < statisticsData.GetLength(2) && iStatItem < statisticsData.GetLength(3))
                    {
                        statisticsData[vehicleClass, lanes, mLine, iStatItem] = value;
                    }
                }
            }
            

             // The sub-second argument adds the masked microsecond field to the milliseconds
             // scaled to microseconds. Millis stays 0 in frames without a data ID.
             configureStatisticsDisplaysControl.UpdateGridValuesOfDisplayRects(
                statisticsData, statisticsDisplaySettings.SensorNr, sensorNetworkNr, busNr,
                dataID, lanesBits+1, iMeasLine+1, vehicleClass+1, dateTimeString, useKPH,
                seconds_Signed, microSeconds_Signed + millis * 1000, sensorKeyReceived);

            // Only live frames with target data that are not archived can trigger a clock check;
            // replayed and archived frames carry old times.
            if (!replay && sensor.TargetSignals.Count > 0 && !isArchivedData)
                CheckTimeSync(dateTime, statisticsDisplaySettings.SensorID, sensor.BusNr);
        }

        /// <summary>
        /// Converts from UTC to local time and formats it with the current culture's short date and
        /// long time patterns.
        /// </summary>
        private string GetDateTimeString(DateTime date)
        {
            DateTime dt = date.ToLocalTime();
            return dt.ToShortDateString() + " " + dt.ToLongTimeString();
        }

        //Seconds since  01.01.1970 00:00:00 GMT
        private DateTime GetDateTime(uint seconds, uint milliseconds, uint microseconds)
        {
            // One tick is 100 ns. For example, 1 s and 500 ms give 10,000,000 + 5,000,000 =
            // 15,000,000 ticks, which is 1.5 s after the epoch.
            return new DateTime(ToTicks(seconds, milliseconds, microseconds) + startDate.Ticks,
                                DateTimeKind.Utc);
        }

        private long ToTicks(uint seconds, uint milliseconds, uint microseconds)
        {
            // Seconds are widened to ulong before multiplying, because a uint count times 10^7
            // overflows 32 bits. Milliseconds and microseconds stay in uint arithmetic, which is
            // enough for the masked inputs.
            ulong tsec = seconds*10000000ul;
            long tmil = milliseconds*10000;
            long tmic = microseconds*10;
            return (long) tsec + tmil + tmic;
        }

        /// <summary>
        /// Decodes an instant-statistics frame. Each record holds, for one measuring line,
        /// per-class presence bit masks and a wrong-direction bit mask across lanes, and these are
        /// spread into the sensor's array.
        /// </summary>
        public void HandleInstantStatisticsFrame(Sensor sensor)
        {

            //Byte 1-2: u16_SensorNetwork_ID = u(16) * SensorNetwork, " +
            int sensorNetworkNr = Convert.ToInt32(InterpretedCANData.GetSignalValue(sensor.ControlSignals, "u4_SensorNetwork_ID") ?? -1);

            // As in the statistics path, a missing network ID or an unknown sensor key ends
            // processing.
            if (0 > sensorNetworkNr)
                return;

            int sensorKeyReceived = GetDeviceNrReception(sensorNetworkNr, (sensor.BusNr));

            if (!MainSettings.SensorSettings.ContainsKey(sensorKeyReceived))
                return;

            //Byte  4: u12_Countdown = u(12) *  DROP_COLUMN * (2^2) + u4_SensorNetwork_ID = u(4) * SensorNetwork
            int countDown = Convert.ToInt32(InterpretedCANData.GetSignalValue(sensor.ControlSignals, "u12_Countdown") ?? -1);

            // A new array gets the maximum table size. An existing array, possibly smaller because
            // a statistics frame created it, is reused as it is.
            var statisticsDisplaySettings = MainSettings.SensorSettings[sensorKeyReceived];

            // One page in GUI statistic displays is equal one viewDataDefinition in GUI
            if (!statisticsDataList.ContainsKey(statisticsDisplaySettings.SensorNr))
            {
                statisticsDataList.Add(statisticsDisplaySettings.SensorNr,
                    new object[16, 8, 4, 8]);
            }
                
            object[,,,] statisticsData = statisticsDataList[statisticsDisplaySettings.SensorNr];

            // Byte  5: u8_nof_Lanes = u(8) * UsedLanes, " +
            int nofLanes = Convert.ToInt32(InterpretedCANData.GetSignalValue(sensor.ControlSignals, "u8_nof_Lanes"));

            // This check comes after the array may already have been created, so a rejected frame
            // can still leave an empty array behind.
            if ((1 > nofLanes || nofLanes > 8))          
                return;

            foreach (List<Signal> targetSignals in sensor.TargetSignals)
            {
                //Byte  8: u8_mLine = u(8) * MeasurementLine, " +
                int iMeasLine = Convert.ToInt32(InterpretedCANData.GetSignalValue(targetSignals, "u8_mLine") ?? -1);

                // Processing stops at the first record without a measuring line.
                if (0 > iMeasLine) break;

                // Classes 0–4 write presence into item 0. The wrong-direction mask below writes
                // item 1 under class 0.
                HandleInstantStatisticInfo("u8_pres_Class_undef", targetSignals, 0, 0, statisticsDisplaySettings.SensorNr, iMeasLine, nofLanes);
                HandleInstantStatisticInfo("u8_pres_Class_1", targetSignals, 1, 0, statisticsDisplaySettings.SensorNr, iMeasLine, nofLanes);
                HandleInstantStatisticInfo("u8_pres_Class_2", targetSignals, 2, 0, statisticsDisplaySettings.SensorNr, iMeasLine, nofLanes);
                HandleInstantStatisticInfo("u8_pres_Class_3", targetSignals, 3, 0, statisticsDisplaySettings.SensorNr, iMeasLine, nofLanes);
                HandleInstantStatisticInfo("u8_pres_Class_4", targetSignals, 4, 0, statisticsDisplaySettings.SensorNr, iMeasLine, nofLanes);

                HandleInstantStatisticInfo("u32_wrDir", targetSignals, 0, 1, statisticsDisplaySettings.SensorNr,
                                           iMeasLine, nofLanes);
            }

            // This display overload receives the lane count, the number of records and the
            // countdown instead of timestamps.
            configureStatisticsDisplaysControl.UpdateGridValuesOfDisplayRects(statisticsData,
                statisticsDisplaySettings.SensorNr, nofLanes, sensor.TargetSignals.Count, 5,
                countDown); 

            // Automatic missed-frame requests start here only when no interval acquisition is
            // running. A running interval is advanced from the statistics-frame path instead.
            if (mainSettings != null && mainSettings.EnableAutoMissedFramesAcquisition &&
                missedStatFrameHandler[statisticsDisplaySettings.SensorID, sensor.BusNr].CheckForFramesToAquire()
                && !missedStatFrameHandler[statisticsDisplaySettings.SensorID, sensor.BusNr].DoGetFramesForGivenInterval())
            {
               RunBGW(ConfigurationActions.DoCustomAction, statisticsDisplaySettings.Key, sensor.BusNr, true);
            }
        }

        /// <summary>
        /// Returns false when the signal is absent; both callers ignore the result.
        /// </summary>
        private bool HandleInstantStatisticInfo(string signalString, List<Signal> targetSignals, int vehicleClass, int iStatItem,
            int sensorNr, int iMeasLine, int nrLanes)
        {
            object value = InterpretedCANData.GetSignalValue(targetSignals, signalString);
            if (null == value) return false;
            return HandleInstantStatisticInfo(vehicleClass, iStatItem, Convert.ToInt32(value), sensorNr, iMeasLine, nrLanes);
        }

        /// <summary>
        /// Spreads a lane bit mask over the lanes. For example, laneBits 0b101 with 3 lanes gives
        /// lane 0 = 1, lane 1 = 0 and lane 2 = 1. The caller must already have added sensorNr to
        /// statisticsDataList, and cells outside the array are skipped.
        /// </summary>
        private bool HandleInstantStatisticInfo(int vehicleClass, int iStatItem, int laneBits, int sensorNr, int iMeasLine, int nrLanes)
        {
            for (int line = 0; line < nrLanes; line++)
            {
                if (vehicleClass < statisticsDataList[sensorNr].GetLength(0) && line < statisticsDataList[sensorNr].GetLength(1)
                    && iMeasLine < statisticsDataList[sensorNr].GetLength(2) && iStatItem < statisticsDataList[sensorNr].GetLength(3))
                {
                    int val = ((laneBits >> line) & 0x1);
                    statisticsDataList[sensorNr][vehicleClass, line, iMeasLine, iStatItem] = val;
                }
            }
            return true;
        }

        #region Mandatory by visual studio designer

        /// <summary>
        /// Detaches this control's handlers from the longer-lived configurator control and settings
        /// object, then disposes the designer container and the base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (mdxConfigControl != null)
                {
                    mdxConfigControl.LanesUpdateDrawingNeeded -= laneSettings_UpdateDrawingNeeded;
                    mdxConfigControl.MeasLineUpdateDrawingNeeded -= laneSettings_UpdateDrawingNeeded;
                }
                if (mainSettings != null)
                    mainSettings.PropertyChanged -= mainSettings_PropertyChanged;
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Generated code by VisualStudio Designer
        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
        #endregion
    }
}
