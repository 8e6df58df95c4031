/*
 * Receives decoded statistics frames from sensors, stores their values per vehicle class, lane,
 * zone and item in arrays keyed by sensor number, and shows them in grid controls. There are two
 * kinds of grid control: floating rectangles, one per statistics setting, and per-zone rectangles
 * held in each sensor's display settings. The frame handlers fill statisticsDataList, pass the
 * array to the DataToDisplay entry under a lock on dataToDisplay, broadcast a cloned entry as a
 * command on the form's output and then call Invalidate. The render pass in Update then writes the
 * stored values into the grid cells and draws outline lines and labels around each statistics
 * zone. Settings change events rebuild, restyle or resize the rectangles on the UI thread, and
 * form closing or Dispose detaches the handlers and returns the rectangles through Reposit.
 */
using SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay;
namespace SmartFrame.Modules.View.TMEMConfigurator
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Drawing;
    using System.Windows.Forms;
    using Microsoft.DirectX;
    using System.Windows;
    using SmartFrame.Basic;
    using SmartFrame.Generic;
    using SmartFrame.App.Settings.Module.View;
    using TISF;
    using SmartFrame.App.Module.IO;
    using SmartFrame.Util;
    using SmartFrame.Basic.CANSpec;
    using DataPro.Commander;
    using SmartFrameConfigurator;
    using Point = System.Windows.Point;
    using SmartFrame.Modules.View.TMConfigurator.MDXControl;
    using SmartFrame.Modules.View.SMSCommand;
    using SmartFrame.Modules.View.TMConfigurator;

    /// <summary>
    /// Locking rule: dataToDisplay guards the per-sensor display data shared by the frame handlers
    /// and the render pass, while LineObjects, StringObjects and AuxObjects are each locked only
    /// while an object is queued on them.
    /// </summary>
    class StatisticsRenderer : RenderControlTMEM
    {
        public DateTime IntervalStartDateTime { get; set; }
        public DateTime IntervalEndDateTime { get; set; }
        /// <summary>
        /// Created on the first broadcast and reused afterwards; it always wraps the same
        /// statisticFrameCommand, whose parameter list is replaced before each raise.
        /// </summary>
        private DataEventArgs statisticFrameCommandDataEventArgs;
        /// <summary>
        /// Set to true by the private AcquireFramesState setter when the value actually changes;
        /// nothing in this class sets it back, so it stays true until some caller clears it.
        /// </summary>
        public bool AcquireFramesStateChanged { get; set; }
        public bool AcquireFramesState
        {
            get { return _AcquireFramesState; }
            private set
            {
                // Assigning the current value again leaves the change flag untouched, so only real
                // transitions are reported.
                if (value != _AcquireFramesState)
                {
                    _AcquireFramesState = value;
                    AcquireFramesStateChanged = true;
                }
            }
        }

        /// <summary>
        /// Starts as true, so a first assignment of true does not raise AcquireFramesStateChanged.
        /// </summary>
        private bool _AcquireFramesState = true;

        /// <summary>
        /// Static, so every rectangle styled through UpdateStyle shares this one font instance.
        /// </summary>
        private static Font SDRFont = new Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);

        /// <summary>
        /// Indexed by SensorNr, not by sensor key; the list is padded with empty entries until that
        /// index exists. It is also the lock object for all display data updates.
        /// </summary>
        private List<DataToDisplay> dataToDisplay = new List<DataToDisplay>();

        /// <summary>
        /// Indexed by sensor ID and bus number; consulted only for frames whose status reports
        /// statistic data.
        /// </summary>
        private MissedStatisticFrameHandler missedStatFrameHandler = new MissedStatisticFrameHandler();

        /// <summary>
        /// Keyed by SensorNr, with dimensions [vehicle class, lane, zone or measure line, statistic
        /// item]. V2/V3 frames use 16×1×zones×8 arrays, and the instant handler creates 16×8×4×8
        /// when no entry exists.
        /// </summary>
        private Dictionary<int, object[, , ,]> statisticsDataList = new Dictionary<int, object[, , ,]>();

        private SFCommand statisticFrameCommand = new SFCommand(SFCommandSwitch.TMCStatisticFrame);

        /// <summary>
        /// One floating rectangle per statistics setting, keyed by the settings object itself; the
        /// render pass reads it for leader lines and the data pass fills it with values.
        /// </summary>
        private Dictionary<StatisticsSettings, StatisticsDisplayRectControl> StatisticsDisplayRectList = new Dictionary<StatisticsSettings, StatisticsDisplayRectControl>();

        /// <summary>
        /// Coalesces the reinitialization requests queued by the load and sync events, so a burst
        /// of events leads to fewer rebuilds.
        /// </summary>
        private BeginInvokeOptimizer bioTMStatisticsViewerUpdater = new BeginInvokeOptimizer();

        public StatisticsRenderer(MDXTMEMControl master)
            : base(master)
        {
            // Today's date with the current hour, minute and second; the fraction of the second is
            // dropped, so 14:05:33.870 becomes 14:05:33.000.
            IntervalStartDateTime = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
            IntervalEndDateTime = IntervalStartDateTime;
            AcquireFramesStateChanged = false;
            // Both subscriptions are undone in TMEMControl_FormClosing and again in Dispose.
            TMEMControl.owningForm.FormClosing += this.TMEMControl_FormClosing;
            TMEMConfiguratorSettings.GeneralPropertyChanged += Settings_PropertyChanged;
        }


        protected override void Dispose(bool disposing)
        {
            // A second Dispose call returns here and does nothing.
            if (disposedValue)
            {
                return;
            }

            if (disposing)
            {
                // The control or its form may already be gone, so the unsubscription is skipped
                // rather than throwing.
                if (TMEMControl?.owningForm != null)
                {
                    TMEMControl.owningForm.FormClosing -= this.TMEMControl_FormClosing;
                }
                TMEMConfiguratorSettings.GeneralPropertyChanged -= Settings_PropertyChanged;

                // From here on the frame handlers, SendOutStatisticFrame and the update methods
                // find null fields, so they must not run after Dispose.
                statisticFrameCommand = null;
                statisticFrameCommandDataEventArgs = null;
                // Returns every floating rectangle through Reposit before the dictionary is
                // dropped.
                ClearStatisticsDisplayRectList();
                if (dataToDisplay != null)
                {
                    dataToDisplay.Clear();
                }
                dataToDisplay = null;
                missedStatFrameHandler = null;

                if (statisticsDataList != null)
                {
                    statisticsDataList.Clear();
                }
                statisticsDataList = null;

            }

            base.Dispose(disposing);
        }

        public override void Update()
        {
            // The base pass runs first; the statistics layers are added after it.
            base.Update();

            // The grid refresh depends on hasObject for the shared dataToDisplay list, the same
            // object the frame handlers pass to Invalidate and UpdateDataDisplay adds to
            // AuxObjects.
            if (!hasObject(dataToDisplay))
            {
                UpdateDataDisplay();
            }

            // Every statistics setting gets its outline and label rebuilt on each pass.
            foreach (StatisticsSettings s in tisf.Statistics.Values)
            {
                Update(s);
            }
        }

        public void Update(StatisticsSettings s)
        {
            // Invalid settings are invalidated and get no lines or strings this pass.
            if (!tisf.validSettings(s))
            {
                Invalidate(s);
                return;
            }
            // The statistics setting points to its zone through MeasLine, which is a zone key.
            ZoneSettings zone = tisf.Zones[s.MeasLine];
            Point[] Nodes = zone.getNodes(tisf, Settings.TISFConfiguration);
            List<Line2D> lines = new List<Line2D>();
            List<String2D> strings = new List<String2D>();

            string zoneString = string.Empty;
            // Without sensor data zoneString stays empty and the label shows only the sensor key.
            SensorCompleteData scd = TMEMControl.getSensorData(s.Sensor);
            if (scd != null)
            {
                int zoneNr = scd.getSensorZone(s.MeasLine);
                // A zone number of 2 gives "[2]"; a negative one, meaning the measure line is not
                // a zone of this sensor, gives "[-]".
                zoneString = string.Format("[{0}]", 0 <= zoneNr ? zoneNr.ToString() : "-");
            }
            // The label is the statistics name followed by the sensor key and zone in parentheses.
            String nH = s.ToString() + "(" + s.Sensor + zoneString + ")" ;
            // Half the zone width; for a zone 4 units wide, w is 2.
            float w = zone.getWidth(tisf) / 2;
            Color clr = Settings.MLineColorStatistics;
            // The outline lies 5% outside the zone edges: with w = 2 the parallels are offset by
            // +2.1 and −2.1.
            Point[] p_oben = VectorCalc.getParallel(Nodes, w * 1.05);
            Point[] p_unten = VectorCalc.getParallel(Nodes, -w * 1.05);

            Line2D.AddLine2D(p_oben, LineTypes.StatisticsDisplay, ArrowLineTypes.NoArrows, clr, 1, lines);
            Line2D.AddLine2D(p_unten, LineTypes.StatisticsDisplay, ArrowLineTypes.NoArrows, clr,1, lines);
            // Two thicker end caps join the parallels at the first and the last node, closing the
            // outline.
            lines.Add(new Line2D(LineTypes.StatisticsDisplay, ArrowLineTypes.NoArrows, clr, 1.5f, p_unten[0].getPointF(), p_oben[0].getPointF()));
            int iMax = Nodes.Length - 1;
            lines.Add(new Line2D(LineTypes.StatisticsDisplay, ArrowLineTypes.NoArrows, clr, 1.5f, p_unten[iMax].getPointF(), p_oben[iMax].getPointF()));
            int yDisplacement = 0;
            // Counts the statistics on the same zone that have a smaller key, so labels sharing a
            // zone stack downward instead of overlapping.
            foreach (int KeyMeasLine in tisf.Statistics.Keys)
            {
                if (KeyMeasLine < s.Key && tisf.Statistics[KeyMeasLine].MeasLine == zone.Key)
                {
                    yDisplacement += 1;
                }
            }
            // The offset is in screen pixels and is converted back to world coordinates: 40 px
            // left and 17 px down, plus 12 px per earlier label. Two earlier labels give 41 px
            // down.
            Point p = TMEMControl.ScreenToWorld(TMEMControl.WorldToScreen(Nodes[0]) + new Vector(-40, 17 + yDisplacement * 12));
            strings.Add(new String2D(LineTypes.StatisticsDisplay, p.getPointF(), nH, clr, 8));

            // A leader line is drawn only when this setting has a floating rectangle and it is
            // currently visible.
            if (StatisticsDisplayRectList.ContainsKey(s)&& StatisticsDisplayRectList[s].Visible)
            {
                // Turning ShowStatisticRects off hides the rectangle; since this branch needs
                // Visible, no leader is drawn again until something else shows it.
                if (! Settings.ShowStatisticRects)
                {
                    StatisticsDisplayRectList[s].Visible = false;
                }
                else
                {
                    StatisticsDisplayRectControl rC = StatisticsDisplayRectList[s];
                    // The rectangle's location is relative to the form, so the render control's
                    // top is subtracted before converting to world coordinates.
                    Vector3 p3 = TMEMControl.ScreenToWorld(rC.Location.X, rC.Location.Y - TMEMControl.Location.Y);
                    lines.Add(new Line2D(LineTypes.StatisticsDisplay, Nodes[0].getPointF(), new PointF(p3.X, p3.Y), Color.DarkGray) { Width = 1 });
                }
            }
            // Lines and strings are registered under the settings object, which is then queued on
            // the shared object lists under their locks.
            RenderControl.UpdateLines(s, lines);
            RenderControl.UpdateStrings(s, strings);
            lock (LineObjects)
            {
                LineObjects.Add(s);
            }
            lock (StringObjects)
            {
                StringObjects.Add(s);
            }
        }

        /// <summary>
        /// Adds frameSize for each trigger listed before the one whose key matches ts. For triggers
        /// [3, 7, 9], key 9 and frameSize 10, the result is 20. A key not in the list gives the
        /// full count, 30.
        /// </summary>
        private double offsetOfTriggerFrame(ZoneSettings zs, TriggerSettings ts, double frameSize)
        {
            double offset = 0;
            if (zs.Trigger.Count > 0)
            {
                foreach (int triggerKey in zs.Trigger)
                {
                    if (triggerKey == ts.Key)
                    {
                        break;
                    }
                    offset += frameSize;
                }
            }
            return offset;
        }

        /// <summary>
        /// The names of the zone-count and class-count signals are passed in, so one handler serves
        /// both frame layouts. The handler validates the counts, builds the timestamp, feeds the
        /// missed-frame tracker, fills the array and hands it to the display data.
        /// </summary>
        internal void HandleStatisticsFrameV2V3(Sensor sensor, bool replay, string noOfZonesPropertyName, string noOfClassesPropertyName)
        {
            if (sensor == null || sensor.ControlSignals == null)
            {
                return;
            }

            // When replay is set, the frame is handled the same way.
            int noOfZones = Convert.ToInt32(InterpretedCANData.GetSignalValue(sensor.ControlSignals, noOfZonesPropertyName));
            int NrOfClasses = Convert.ToInt32(InterpretedCANData.GetSignalValue(sensor.ControlSignals, noOfClassesPropertyName));
            // Only 1 to 32 zones and 1 to 16 classes are accepted; any other count drops the whole
            // frame.
            if (noOfZones <= 0 || NrOfClasses <= 0 || 32 < noOfZones || 16 < NrOfClasses)
            {
                return;
            }
            // The sensor is looked up with ID 0 and the frame's bus number.
            SensorSettings sensorSettings = tisf.Sensor(0, sensor.BusNr);
            if (sensorSettings == null)
            {
                return;
            }
            // The used classes are initialized before the mapping is fetched, so the mapping
            // reflects the class count of this frame.
            Settings.InitUsedClasses(sensorSettings, NrOfClasses);
            SensorObjectClassMapping mapping = Settings.ClassManager.getMapping(sensorSettings.Key);
            // Bit 0 of this status word is tested below as the flag for statistic data.
            uint status = Convert.ToUInt32(InterpretedCANData.GetSignalValue(sensor.ControlSignals, "u5_status"));
            DateTime dateTime = DateTimeUtil.GetDateTime(0, 0, 0);

            // The mask keeps the low ten bits, 0 to 1023; a raw 0x401 becomes 1.
            uint milliseconds = (Convert.ToUInt32(InterpretedCANData.GetSignalValue(sensor.ControlSignals, "MilliSeconds"))) & (uint)0x3FF;
            uint microsecns   =  Convert.ToUInt32(InterpretedCANData.GetSignalValue(sensor.ControlSignals, "MicroSeconds"));
            uint seconds      = Convert.ToUInt32(InterpretedCANData.GetSignalValue(sensor.ControlSignals, "u32_Seconds"));

            // When both the millisecond and the microsecond field are zero, this raw value (0) is
            // kept and dateTime stays GetDateTime(0, 0, 0).
            uint microSeconds = microsecns;
            // Any non-zero value is passed on as a millisecond value, and the microsecond field is
            // then replaced by milliseconds × 1000. A zero value falls back to the microsecond field.
            if (milliseconds > 0)
            {
                dateTime = DateTimeUtil.GetDateTime(seconds, 0, milliseconds);
                microSeconds =  milliseconds * 1000;
            }
            else if(milliseconds==0 && microsecns != 0)
            {
                // The microsecond field is split: 2500 gives milliseconds 2 and microSec 500,
                // while 800 gives 0 and 800.
                uint microSec = 0;
                if (microsecns >= 1000)
                {
                    milliseconds = microsecns / 1000;
                    microSec = microsecns - (milliseconds * 1000);
                }
                else
                {
                    milliseconds = 0;
                    microSec = microsecns;
                }
                // The full raw value, 2500 in the example, goes on to the display data rather than
                // the 500 remainder.
                microSeconds = microsecns;
                dateTime = DateTimeUtil.GetDateTime(seconds, milliseconds, microSec);
            }



            // Formatted in local time; this string becomes the timestamp shown in the rectangles.
            String s = DateTimeUtil.GetDateTimeString(dateTime.ToLocalTime());
            bool haveStatisticData = (status & (uint)0x01) == (uint)0x01;
            int IntervalNumber = Convert.ToInt32(InterpretedCANData.GetSignalValue(sensor.ControlSignals, "DataID"));

            // verify if there are any missed statistics
            if(haveStatisticData)
            {
                // One tracker per sensor ID and bus number.
                var mfh = missedStatFrameHandler[sensorSettings.SensorID, sensor.BusNr];
                bool isArchivesData = Convert.ToUInt32(InterpretedCANData.GetSignalValue(sensor.ControlSignals, "IsArchivedData")) == 1u;
                bool bDoGettingFramesForIntervals = mfh.DoGetFramesForGivenInterval();
                // Missed-frame tracking runs only when the frame carries target records and either
                // automatic acquisition is enabled or the tracker asks for frames of a given
                // interval. A null Settings counts as disabled.
                if (sensor.TargetSignals.Any() && (Settings?.EnableAutoMissedFramesAcquisition==true || bDoGettingFramesForIntervals))
                {
                    mfh.HandleReceivedStatisticFrame(IntervalNumber, isArchivesData, dateTime);
                }
            }

            // −1 when the countdown signal is absent.
            int nr = Convert.ToInt32(InterpretedCANData.GetSignalValue(sensor.ControlSignals, "Interval_countdown") ?? -1);

            // The first frame of a sensor allocates 16 classes × 1 lane × the reported zone count
            // × 8 items.
            if(!statisticsDataList.ContainsKey(sensorSettings.SensorNr))
            {
                statisticsDataList.Add(sensorSettings.SensorNr, new object[16, 1, noOfZones, 8]);
            }

            // The array is reallocated, and earlier values are lost, when it has fewer zones than
            // this frame or a lane length other than 1, such as the 16×8×4×8 array made by the
            // instant handler.
            if (statisticsDataList[sensorSettings.SensorNr].GetLength(0) < 16 || statisticsDataList[sensorSettings.SensorNr].GetLength(1) != 1 || statisticsDataList[sensorSettings.SensorNr].GetLength(2) < noOfZones)
            {
                statisticsDataList[sensorSettings.SensorNr] = new object[16, 1, noOfZones, 8];
            }
            object[, , ,] statisticsData = statisticsDataList[sensorSettings.SensorNr];
            int maxZoneID = -1;
            // Each entry of TargetSignals is one record for a zone and a class.
            foreach (List<Signal> targetSignals in sensor.TargetSignals)
            {
                // Three alternative signal names are tried for the zone number.
                int zone = Convert.ToInt32(InterpretedCANData.GetSignalValue(targetSignals, "Zone_Number", "Zone", "zoneID") ?? -1);
                if (0 > zone)
                {
                    // The first record without a zone ends the loop, and all later records are
                    // ignored.
                    break;
                }
                // This holds the zone of the last accepted record, which need not be the largest
                // zone.
                maxZoneID = zone;
                int vehicleClass = Convert.ToInt32(InterpretedCANData.GetSignalValue(targetSignals, "Class") ?? -1);
                if (0 > vehicleClass)
                {
                    break;
                }
                if (null != mapping)
                {
                    // The sensor's class is mapped to a virtual class before it is used as an
                    // array index.
                    vehicleClass = mapping.VirtualClass(vehicleClass);
                }

                // Items that the switch does not handle keep val null and are not stored.
                foreach (StatisticItems item in Enum.GetValues(typeof(StatisticItems)))
                {
                    int iStatItem = (int)item;
                    object val = null;
                    switch (item)
                    {
                        case StatisticItems.Volume: val = InterpretedCANData.GetSignalValue(targetSignals, "Volume_Count"); break;
                        case StatisticItems.Occupancy: val = InterpretedCANData.GetSignalValue(targetSignals, "Occupancy"); break;
                        case StatisticItems.AvgSpeed: val = InterpretedCANData.GetSignalValue(targetSignals, "AverageSpeed"); break;
                        case StatisticItems.Speed85Percentile: val = InterpretedCANData.GetSignalValue(targetSignals, "85th_speed", "85th_perc_Speed"); break;
                        case StatisticItems.Headway: val = InterpretedCANData.GetSignalValue(targetSignals, "Headway"); break;
                        case StatisticItems.Gap: val = InterpretedCANData.GetSignalValue(targetSignals, "Gap"); break;
                    }
                    // Both fixed limits and the actual array lengths are checked, so out-of-range
                    // classes, zones or items are skipped without error.
                    if (null != val && vehicleClass < 16 && zone < 32 && iStatItem < 8 &&
                        vehicleClass < statisticsData.GetLength(0) && zone < statisticsData.GetLength(2) && iStatItem < statisticsData.GetLength(3))
                    {
                        // set at lane 0 because not available at this DataFrame
                        statisticsData[vehicleClass, 0, zone, iStatItem] = val;
                    }
                }
            }
            // Sensor ID 0 and one lane are passed, and maxZoneID + 1 is the measure-line count (0
            // when no record was read). useKPH is −1, and UpdateDataDisplay reads a negative
            // UseKPH as metres per second.
            UpdateGridValuesOfDisplayRects(statisticsData, sensorSettings.SensorNr, 0, sensor.BusNr, IntervalNumber, 1, maxZoneID + 1, s, -1, seconds, microSeconds, nr);

        }

        /// <summary>
        /// Instant frames update only the countdown. They allocate a 16×8×4×8 array if the sensor
        /// has none yet, which a later V2/V3 frame replaces because it needs a lane length of 1.
        /// </summary>
        internal void HandleInstantStatisticsFrameV2V3(Sensor sensor)
        {
            if (sensor == null || sensor.ControlSignals == null)
            {
                return;
            }
            SensorSettings sensorSettings = tisf.Sensor(0, sensor.BusNr);
            if (sensorSettings == null)
            {
                return;
            }
            int nr = Convert.ToInt32(InterpretedCANData.GetSignalValue(sensor.ControlSignals, "Interval_countdown") ?? -1);

            if (!statisticsDataList.ContainsKey(sensorSettings.SensorNr))
            {
                statisticsDataList.Add(sensorSettings.SensorNr, new object[16, 8, 4, 8]);
            }
            UpdateDisplayRectsCountDown(sensorSettings.SensorNr, nr);
        }



        /// <summary>
        /// Returns false only when the named signal is missing; otherwise its value is read as lane
        /// bits.
        /// </summary>
        private bool HandleInstantStatisticInfo(string signalString, List<Signal> targetSignals, int vehicleClass, int iStatItem, int sensorNr, int iMeasLine, int nrLanes)
        {
            object val = InterpretedCANData.GetSignalValue(targetSignals, signalString);
            if (null == val)
            {
                return false;
            }
            return HandleInstantStatisticInfo(vehicleClass, iStatItem, Convert.ToInt32(val), sensorNr, iMeasLine, nrLanes);
        }

        /// <summary>
        /// Writes bit n of laneBits into lane n. For laneBits 5 and nrLanes 3, lanes 0, 1 and 2 get
        /// 1, 0 and 1. statisticsDataList must already contain sensorNr, and out-of-range indices
        /// are skipped.
        /// </summary>
        private bool HandleInstantStatisticInfo(int vehicleClass, int iStatItem, int laneBits, int sensorNr, int iMeasLine, int nrLanes)
        {
            int val = -1;
            for (int iLane = 0; iLane < nrLanes; iLane++)
            {
                val = (laneBits >> iLane) & 1;
                if (vehicleClass < statisticsDataList[sensorNr].GetLength(0) && iLane < statisticsDataList[sensorNr].GetLength(1) && iMeasLine < statisticsDataList[sensorNr].GetLength(2) && iStatItem < statisticsDataList[sensorNr].GetLength(3))
                {
                    statisticsDataList[sensorNr][vehicleClass, iLane, iMeasLine, iStatItem] = val;
                }
            }
            return true;
        }

        /// <summary>
        /// The same command and event arguments objects are reused, so listeners see the new copy
        /// in place of the previous one.
        /// </summary>
        private void SendOutStatisticFrame(DataToDisplay copy)
        {
            statisticFrameCommand.Parameters.Clear();
            statisticFrameCommand.Parameters.Add(copy);
            if (statisticFrameCommandDataEventArgs == null)
            {
                statisticFrameCommandDataEventArgs = new DataEventArgs(statisticFrameCommand);
            }
            TMEMControl.owningForm.CommandOutput.RaiseNewDataEvent(statisticFrameCommandDataEventArgs);
        }

        /// <summary>
        /// Always returns an empty string. A null context or null Settings sends nothing.
        /// </summary>
        internal string ResetStatisticsModuleBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null || Settings == null)
            {
                return String.Empty;
            }

            foreach (SensorSettings s in Context.Sensors)
            {
                // Sensors without a device proxy or software info are skipped.
                IDeviceSWInfo sWInfo = Master?.GetDeviceProxy(s.Key)?.SWInfo();
                if (sWInfo == null)
                {
                    continue;
                }
                // An undefined interface ID maps to −1, which matches no case, so that sensor gets
                // no request.
                switch (sWInfo.UserIfcID.IsDefined ? sWInfo.UserIfcID.Value : -1)
                {
                    case (int)SmartFrame.Basic.SMSInterfaceUtils.InterfaceID.Target:
                        // Target-interface devices get their request only when IsVersion(600)
                        // holds; UMRR_0183 devices get theirs without a version check.
                        if (sWInfo.IsVersion(600))
                        {
                            Master.BatchHelper.AddUATToBatch(sWInfo.BusNr, sWInfo.DeviceID, 2020, 10, 0, MessageType.Request, sWInfo, 600, SMSInterfaceUtils.InterfaceID.Target);
                        }
                        break;
                    case (int)SMSInterfaceUtils.InterfaceID.UMRR_0183:
                        Master.BatchHelper.AddUATToBatch(sWInfo.BusNr, sWInfo.DeviceID, 1000, 349, 0, MessageType.Request, sWInfo, 600, SMSInterfaceUtils.InterfaceID.UMRR_0183);
                        break;
                }

            }

            return String.Empty;
        }

        /// <summary>
        /// Always returns an empty string; inactive sensors are not synchronized.
        /// </summary>
        internal string CheckTimeSyncBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null || Settings == null)
            {
                return String.Empty;
            }

            foreach (SensorSettings s in Context.Sensors)
            {
                if (s.IsActive)
                {
                    Master.tisfBatchHelper.syncUMRR(s.Key);
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Order matters: old rectangles are released first and sensor data is reset before
        /// AddStatistcsDisplayRect reads it. Each item has its own try, so one failing sensor or
        /// setting does not stop the rest.
        /// </summary>
        private void InitializeStatisticsDisplayRectList()
        {
            ClearStatisticsDisplayRectList();

            foreach (SensorSettings s in tisf.Sensors.Values)
            {
                try
                {
                    TMEMControl.resetSensorData(s.Key);
                }
                catch { }
            }

            foreach (StatisticsSettings s in tisf.Statistics.Values)
            {
                try
                {
                    AddStatistcsDisplayRect(s);
                }
                catch { }
            }
            foreach (SensorSettings s in tisf.Sensors.Values)
            {
                try
                {
                    InitializeTMStatRectControlList(s.Key);
                }
                catch { }
            }
        }

        /// <summary>
        /// Keeps exactly one rectangle per zone in the sensor's TMStatViewerStatRectlist, fills in
        /// its style, names and columns, and clears lists left over for zones that no longer exist.
        /// </summary>
        private void InitializeTMStatRectControlList(int SensorKey)
        {
            SensorCompleteData sensorData = TMEMControl.getSensorData(SensorKey);
            if (sensorData == null)
            {
                return;
            }

            // The list is stored in the sensor's settings rather than in this renderer, so it can
            // still hold controls from an earlier initialization.
            List<List<StatisticsDisplayRectControl>> zonedStatRectList = Settings.SensorSettings[SensorKey].StatisticsDisplaySettings.TMStatViewerStatRectlist;

            ItemSetDescription<int> ObjectClassNames = Settings.GetTargetObjectClassDescription();

            int ZoneNr = -1;

            foreach (MeasureZoneSettings mzS in sensorData.ZoneSettings)
            {
                // ZoneNr counts every entry in ZoneSettings, including ones the cast below skips,
                // so it always matches the entry's position.
                ++ZoneNr;
                ZoneSettings zS = mzS as ZoneSettings;
                if (zS == null)
                {
                    continue;
                }
                // The list is extended up to this zone, one new rectangle per missing zone.
                while (zonedStatRectList.Count <= ZoneNr)
                {
                    zonedStatRectList.Add(new List<StatisticsDisplayRectControl>() { StatisticsDisplayRectControl.Create() });
                }
                // doing the same stuff in case of zonedStatRectList[zoneNr] already existed from a former instantiation

                // handling the case that there are existing more than one StatisticRectControls otherwise
                // normally this should not happen
                while (zonedStatRectList[ZoneNr].Count > 1)
                {
                    // Extra rectangles are hidden and returned through Reposit from the end until
                    // one remains.
                    zonedStatRectList[ZoneNr][zonedStatRectList[ZoneNr].Count - 1].Visible = false;
                    StatisticsDisplayRectControl.Reposit(zonedStatRectList[ZoneNr][zonedStatRectList[ZoneNr].Count - 1]);
                    zonedStatRectList[ZoneNr].RemoveAt(zonedStatRectList[ZoneNr].Count - 1);
                }

                StatisticsDisplayRectControl rC = null;
                // An empty list, such as one cleared by an earlier run, gets a fresh hidden
                // rectangle.
                if (zonedStatRectList[ZoneNr].Count == 0)
                {
                    rC = StatisticsDisplayRectControl.Create();
                    rC.Visible = false;
                    zonedStatRectList[ZoneNr].Add(rC);
                }
                else
                {
                    rC = zonedStatRectList[ZoneNr][0];
                }

                UpdateStyle(rC, sensorData.sensorSettings.SensorNr);
                // Statistics for this zone are looked up with lane −1.
                StatisticsSettings statisticSettings = sensorData.getStatistics(tisf, -1, ZoneNr);
                if (statisticSettings != null)
                {
                    // With statistics, zone and lane names are set and the columns and rows are
                    // rebuilt.
                    rC.UpdateLaneAndMeasLine(-1, ZoneNr, -1, zS.Key, sensorData.sensorSettings.Key, sensorData.sensorSettings.HMIName, zS.HMIName, tisf.validLaneKey(zS.Lane) ? zS.Lane : -1);
                    UpdateColumnsAndRows(rC, statisticSettings, ObjectClassNames);
                }
                else
                {
                    rC.UpdateLaneAndMeasLine(-1, ZoneNr, 0, zS.Key, sensorData.sensorSettings.Key, sensorData.sensorSettings.HMIName);
                }

                rC.Visible = true;

            }

            // After the loop ZoneNr equals the number of zone entries, so only the lists beyond
            // the last zone are emptied.
            ++ZoneNr;
            ZoneNr = Math.Max(ZoneNr, 0);
            // possibly there are more columns than zones from a former initialization in the sensor data file
            for (; ZoneNr < zonedStatRectList.Count; ZoneNr++)
            {
                foreach (StatisticsDisplayRectControl rC in zonedStatRectList[ZoneNr])
                {
                    StatisticsDisplayRectControl.Reposit(rC);
                }
                zonedStatRectList[ZoneNr].Clear();
            }
            // The class manager is broadcast to the form's master after every rebuild.
            TMEMControl?.owningForm?.Master?.RaiseNewDataEvent(new DataEventArgs(Settings?.ClassManager));

        }

        private StatisticsDisplayRectControl getTMStatRect(int SensorKey, int iLane, int iMLine)
        {
            if (!Settings.SensorSettings.ContainsKey(SensorKey) || 0 > iLane || 0 > iMLine || 8 <= iLane || 4 <= iMLine)
            {
                return null;
            }
            return Settings.SensorSettings[SensorKey].StatisticsDisplaySettings.TMStatViewerStatRectlist[iMLine][iLane];
        }


        private void ClearStatisticsDisplayRectList()
        {
            // The null check lets this run after Dispose has dropped the dictionary.
            if (StatisticsDisplayRectList != null)
            {
                foreach (StatisticsDisplayRectControl rC in StatisticsDisplayRectList.Values)
                {
                    StatisticsDisplayRectControl.Reposit(rC);
                }
                StatisticsDisplayRectList.Clear();
            }
        }

        internal StatisticsDisplayRectControl GetStatistcsDisplayRect(StatisticsSettings s)
        {
            // Returns null when the setting has no floating rectangle.
            return StatisticsDisplayRectList.ContainsKey(s) ? StatisticsDisplayRectList[s] : null;
        }

        internal void RemoveStatistcsDisplayRect(StatisticsSettings s)
        {
            if (!StatisticsDisplayRectList.ContainsKey(s))
            {
                return;
            }
            // The control goes back through Reposit before the entry is removed.
            StatisticsDisplayRectControl.Reposit(StatisticsDisplayRectList[s]);
            StatisticsDisplayRectList.Remove(s);
            Invalidate(s);
        }

        internal void AddStatistcsDisplayRect(StatisticsSettings s)
        {
            // A second add for the same setting does nothing.
            if (StatisticsDisplayRectList.ContainsKey(s))
            {
                return;
            }
            StatisticsDisplayRectControl rC = StatisticsDisplayRectControl.Create();
            UpdateStatRectLaneAndMeasLine(rC, s);
            // Sensor number 0 supplies the style when the setting's sensor key is invalid.
            UpdateStyle(rC, tisf.validSensorKey(s.Sensor) ? tisf.Sensors[s.Sensor].SensorNr : 0);
            UpdateColumnsAndRows(rC, s, Settings.GetTargetObjectClassDescription());

            // Added hidden; index 0 in the form's control collection puts it in front of the other
            // controls.
            rC.Visible = false;
            TMEMControl.owningForm.Controls.Add(rC);
            TMEMControl.owningForm.Controls.SetChildIndex(rC, 0);
            StatisticsDisplayRectList[s] = rC;
        }

        private void UpdateStatRectLaneAndMeasLine(StatisticsDisplayRectControl rC, StatisticsSettings s)
        {
            SensorCompleteData scd = TMEMControl?.getSensorData(s.Sensor);
            SensorCompleteData sensorData = scd;
            // Without sensor data the rectangle is hidden and its names are left unchanged.
            if (sensorData == null)
            {
                rC.Visible = false;
                return;
            }
            // Default names are the type prefix plus the key, replaced by the HMI name when the
            // key is valid.
            string sensorName = SensorSettings.DefaultNamePrefix + s.Sensor.ToString();
            if (tisf.validSensorKey(s.Sensor))
            {
                sensorName = tisf.Sensors[s.Sensor].HMIName;
            }
            int zone = sensorData.getSensorZone(s.MeasLine);

            ZoneSettings zS = tisf.validZoneKey(s.MeasLine) ? tisf.Zones[s.MeasLine] : null;
            // The lane key is used only when the zone exists and its lane is valid; otherwise −1.
            int laneKey = tisf.validLaneKey(zS?.Lane ?? -1) ? zS.Lane : -1;
            string zoneName = ZoneSettings.DefaultNamePrefix + TMConfiguratorSettings.SuffixFromKey(s.MeasLine);
            if (tisf.validZoneKey(s.MeasLine))
            {
                zoneName = tisf.Zones[s.MeasLine].HMIName;
            }
            rC.UpdateLaneAndMeasLine(-1, zone, s.Lane, s.MeasLine, s.Sensor, sensorName, zoneName, laneKey);

        }

        internal void UpdateStyle(StatisticsDisplayRectControl rC, int sensorNr)
        {
            StatisticsRectControlSettings r = Settings.getSensorSRCproperties(sensorNr);
            // Layout is suspended while the style changes, and the finally block resumes it even
            // if UpdateStyle throws.
            try
            {
                rC.SuspendLayout();
                rC.UpdateStyle(r.BackgroundColor, r.ForegroundColor, StatisticsRenderer.SDRFont, r.ShowGrid);
            }
            finally
            {
                rC.ResumeLayout(true);
            }
        }

        private List<StatisticItems> getVisibleItems(StatisticsFeatures ActiveStatisticsFeatures, StatisticsFeatures allowedFeatures)
        {
            // Bits map to items as 8 Headway, 16 Gap, 1 Volume, 4 Occupancy, 2 AvgSpeed and 32
            // Speed85Percentile. The list follows this fixed order, not the bit order, so features
            // 0x0B give Headway, Volume, AvgSpeed. This order is also the row order of the grid.
            List<StatisticItems> visibleColumns = new List<StatisticItems>();
            int visibleFeatures = (int)ActiveStatisticsFeatures & (int)allowedFeatures;
            if (CalcUtil.IsMaskSet((int)ActiveStatisticsFeatures & (int)allowedFeatures, 8))
            {
                visibleColumns.Add(StatisticItems.Headway);
            }
            if (CalcUtil.IsMaskSet(visibleFeatures, 16))
            {
                visibleColumns.Add(StatisticItems.Gap);
            }
            if (CalcUtil.IsMaskSet(visibleFeatures, 1))
            {
                visibleColumns.Add(StatisticItems.Volume);
            }
            if (CalcUtil.IsMaskSet(visibleFeatures, 4))
            {
                visibleColumns.Add(StatisticItems.Occupancy);
            }
            if (CalcUtil.IsMaskSet(visibleFeatures, 2))
            {
                visibleColumns.Add(StatisticItems.AvgSpeed);
            }
            if (CalcUtil.IsMaskSet(visibleFeatures, 32))
            {
                visibleColumns.Add(StatisticItems.Speed85Percentile);
            }

            return visibleColumns;
        }


        internal void UpdateColumnsAndRows(StatisticsDisplayRectControl rC, StatisticsSettings s, ItemSetDescription<int> vehicleClassNames)
        {
            // Every feature is allowed, so the active features alone decide the rows.
            StatisticsFeatures allowedFeatures = StatisticsFeatures.ALL_FEATURES;
            List<StatisticItems> vList = this.getVisibleItems(s.ActiveStatisticsFeatures, allowedFeatures);
            rC.UpdateColumnsAndRows(s.VehicleClassesToUse, vList, DataToDisplay.StatisticItemsStrings, vehicleClassNames);
            // The width only grows, to 80 plus 45 per class. For 3 classes that is 215. The height
            // only grows, to 42 plus 16 per row.
            rC.SetSize(new System.Drawing.Size(Math.Max(rC.Width, 80 + s.VehicleClassesToUse.Count * 45), Math.Max(rC.Height, 42 + vList.Count * 16)));
            rC.SetUICtrls();
        }

        private void UpdateGridValuesOfDisplayRects(object[, , ,] statisticsData, int sensorNr, int sensorID, int busID, int frameID, int nrLanes, int nrMeasLines, string dateTime, int useKPH, uint seconds, uint microseconds, int countDownValue = int.MaxValue)
        {
            // The whole update and broadcast run under the display lock, so the clone cannot mix
            // values from two frames.
            lock (dataToDisplay)
            {
                // The list is padded with empty entries so that index sensorNr exists.
                while (dataToDisplay.Count <= sensorNr)
                {
                    dataToDisplay.Add(new DataToDisplay());
                }
                dataToDisplay[sensorNr].Update(statisticsData, sensorID, busID, frameID, nrLanes, nrMeasLines, (useKPH), seconds, microseconds, tisf.SensorKey(sensorID, busID));
                // The default int.MaxValue means no countdown was given, and the previous
                // countdown is kept.
                if (countDownValue < int.MaxValue)
                {
                    dataToDisplay[sensorNr].countDownValue = countDownValue;
                }

                #region duplicate data
                // The clone is broadcast instead of the live entry that later frames keep
                // updating.
                DataToDisplay copy = dataToDisplay[sensorNr].Clone() as DataToDisplay;

                // copy lanes of zones to lanes of statistics
                copy.LanesOfZones.Clear();
                // The zone-to-lane map is rebuilt from the current zones; zones with lane 0 or
                // below are left out.
                foreach (ZoneSettings zS in tisf.Zones.Values)
                {
                    if (0 < zS.Lane)
                    {
                        copy.LanesOfZones[zS.Key] = zS.Lane;
                    }
                }
                #endregion duplicate data

                SendOutStatisticFrame(copy);
            }
            // Invalidation happens after the lock is released.
            Invalidate(dataToDisplay);
        }

        /// <summary>
        /// Unlike the longer overload, this one always overwrites the countdown and passes only the
        /// array and its lane and measure-line counts.
        /// </summary>
        private void UpdateGridValuesOfDisplayRects(object[, , ,] statisticsData, int sensorNr,  int nrLanes, int nrMeasLines, int countDownValue)
        {

            lock (dataToDisplay)
            {
                while (dataToDisplay.Count <= sensorNr)
                {
                    dataToDisplay.Add(new DataToDisplay());
                }

                dataToDisplay[sensorNr].Update(statisticsData,  nrLanes, nrMeasLines);
                dataToDisplay[sensorNr].countDownValue = countDownValue;
            }
            Invalidate(dataToDisplay);
        }

        /// <summary>
        /// Only the countdown changes; statistic values stay as they were.
        /// </summary>
        private void UpdateDisplayRectsCountDown(int sensorNr, int countDownValue)
        {
            lock (dataToDisplay)
            {
                while (dataToDisplay.Count <= sensorNr)
                {
                    dataToDisplay.Add(new DataToDisplay());
                }
                dataToDisplay[sensorNr].countDownValue = countDownValue;
            }
            Invalidate(dataToDisplay);
        }

        /// <summary>
        /// Copies the stored values of each sensor into its per-zone rectangle and into the
        /// floating rectangle of the matching statistics setting. Sensors with no entry or no array
        /// yet are skipped, and the list is then queued for drawing.
        /// </summary>
        private void UpdateDataDisplay()
        {
            lock (dataToDisplay)
            {
                try
                {
                    foreach (SensorSettings sensorSettings in tisf.Sensors.Values)
                    {
                        if (dataToDisplay.Count <= sensorSettings.SensorNr)
                        {
                            continue;
                        }
                        DataToDisplay data = dataToDisplay[sensorSettings.SensorNr];
                        if (null == data.StatisticsData)
                        {
                            continue;
                        }
                        SensorCompleteData sensor = TMEMControl.getSensorData(sensorSettings.Key);
                        if (null == sensor)
                        {
                            continue;
                        }

                        // SMv2 sensors are laid out by zone with lane 0; all other sensors go
                        // through the measure-line and lane loops below.
                        if (sensor?.IsSMv2 == true)
                        {
                            int iZone = 0;
                            foreach (MeasureZoneSettings mZone in sensor.ZoneSettings)
                            {
                                // Zones beyond the array's zone length end the loop for this
                                // sensor.
                                if (data.StatisticsData.GetLength(2) <= iZone)
                                {
                                    break;
                                }
                                try
                                {                           
                                    ZoneSettings zone = mZone as ZoneSettings;
                                    if (zone == null)
                                    {
                                        // A continue inside the try still runs the finally block,
                                        // so iZone advances for skipped entries as well.
                                        continue;
                                    }
                                    StatisticsSettings stat = sensor.getStatistics(tisf, -1, iZone);
                                    if (stat == null)
                                    {
                                        continue;
                                    }

                                    // A rectangle list shorter than the zone index, or an empty
                                    // one, ends the loop, since later zones would not have one
                                    // either.
                                    if (Settings.SensorSettings[sensor.sensorSettings.Key].StatisticsDisplaySettings.TMStatViewerStatRectlist.Count <= iZone)
                                    {
                                        break;
                                    }
                                    if (Settings.SensorSettings[sensor.sensorSettings.Key].StatisticsDisplaySettings.TMStatViewerStatRectlist[iZone].Count == 0)
                                    {
                                        break;
                                    }
                                    StatisticsDisplayRectControl rC = Settings.SensorSettings[sensor.sensorSettings.Key].StatisticsDisplaySettings.TMStatViewerStatRectlist[iZone][0];
                                    if (null != rC)
                                    {
                                        UpdateDataDisplay(rC, data, iZone, 0, stat.VehicleClassesToUse, (int)stat.ActiveStatisticsFeatures); ;
                                    }

                                    if (StatisticsDisplayRectList.ContainsKey(stat))
                                    {
                                        UpdateDataDisplay(StatisticsDisplayRectList[stat], data, iZone, 0, stat.VehicleClassesToUse, (int)stat.ActiveStatisticsFeatures);
                                    }
                                }
                                catch { }
                                finally
                                {
                                    ++iZone;
                                }

                            }
                            continue; // if sensor == SM..V2 don't do anything else!
                        }

                        // At most 4 measure lines and 8 lanes are read, further bounded by the
                        // array's lane and zone lengths.
                        for (int iMeasLine = 0; iMeasLine < data.NrMeasLines && iMeasLine < 4; iMeasLine++)
                        {
                            for (int iLane = 0; iLane < data.NrLanes && iLane < 8; iLane++)
                            {
                                if ((data.StatisticsData.GetLength(1) > iLane) && (data.StatisticsData.GetLength(2) > iMeasLine))
                                {
                                    StatisticsSettings stat = sensor.getStatistics(tisf, iLane, iMeasLine);
                                    if (stat != null)
                                    {
                                        StatisticsDisplayRectControl rC = getTMStatRect(sensorSettings.Key, iLane, iMeasLine);
                                        if (null != rC)
                                        {
                                            UpdateDataDisplay(rC, data, iMeasLine, iLane, stat.VehicleClassesToUse, (int)stat.ActiveStatisticsFeatures); ;
                                        }

                                        if (StatisticsDisplayRectList.ContainsKey(stat))
                                        {
                                            UpdateDataDisplay(StatisticsDisplayRectList[stat], data, iMeasLine, iLane, stat.VehicleClassesToUse, (int)stat.ActiveStatisticsFeatures);
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
                catch
                {
                }
            }
            // Queued after the lock on dataToDisplay is released.
            lock (AuxObjects)
            {
                AuxObjects.Add(dataToDisplay);
            }
        }

        /// <summary>
        /// Writes one lane and measure line into the grid: column 0 holds row labels and column 1 +
        /// class holds values. The timestamp label is updated only while the control is visible.
        /// </summary>
        private void UpdateDataDisplay(StatisticsDisplayRectControl rC, DataToDisplay Data, int iMeasLine, int iLane, List<VehicleClasses> VehicleClassesToUse, int ActiveStatisticsFeatures)
        {
            object[, , ,] statisticsData = Data.StatisticsData;
            if (rC.Visible)
            {
                rC.UpdateDateTimeLabel(Data.DateTimeString, Data.CountDownValue);
            }
            if (iLane >= statisticsData.GetLength(1) || iMeasLine >= statisticsData.GetLength(2))
            {
                return;
            }
            // UseKPH below 0 means metres per second, 1 means kilometres per hour, and any other
            // value means miles per hour.
            HMIUnitConverter.SpeedUnits kmh = (0 > Data.UseKPH) ? HMIUnitConverter.SpeedUnits.MeterSecond : ((1 == Data.UseKPH) ? HMIUnitConverter.SpeedUnits.KiloMeterHour : HMIUnitConverter.SpeedUnits.MilesPerHour);
            int columnIdx = 0;
            // columnIdx advances for every class up to NrClasses, shown or not, so class c always
            // writes to column 1 + c.
            for (int vehicleClass = 0; vehicleClass < Data.NrClasses; vehicleClass++)
            {
                if (VehicleClassesToUse.Contains((VehicleClasses)vehicleClass))
                {
                    bool isDisplayPercentile = false;
                    bool isDisplaySpeedOrAvgSpeed = false;
                    StatisticsFeatures allowedFeatures = StatisticsFeatures.ALL_FEATURES;

                    List<StatisticItems> vList = this.getVisibleItems((StatisticsFeatures)ActiveStatisticsFeatures, allowedFeatures);

                    // Rows follow the order of getVisibleItems, one row per visible item.
                    int rowIdx = 0;
                    foreach (StatisticItems item in vList)
                    {
                        if ((int)item >= statisticsData.GetLength(3))
                        {
                            continue;
                        }
                        try
                        {
                            StatisticsSettings.FeatureFromItem(item);
                            // The flags are reset for each class, so the speed row labels, with
                            // the current unit text, are rewritten for every shown class.
                            if ((false == isDisplaySpeedOrAvgSpeed && item == StatisticItems.AvgSpeed) ||
                                (false == isDisplayPercentile && item == StatisticItems.Speed85Percentile))
                            {

                                string label = (item == StatisticItems.AvgSpeed) ? SmartFrameConfigurator.Properties.Resources.stringStatisticItemsAvgSpeed : SmartFrameConfigurator.Properties.Resources.stringStatisticItemsSpeed85Percentile;
                                label = label + " " + HMIUnitConverter.speedHourConverter.UnitText;
                                rC.UpdateCellValue(0, rowIdx, label);
                                if(item == StatisticItems.AvgSpeed)
                                {
                                    isDisplaySpeedOrAvgSpeed = true;
                                }
                                if (item == StatisticItems.Speed85Percentile)
                                {
                                    isDisplayPercentile = true;
                                }
                            }
                            // Speeds are converted from the frame's unit to the configured display
                            // unit; other items are written unchanged.
                            if (item == StatisticItems.AvgSpeed || item == StatisticItems.Speed85Percentile)
                            {
                                double speed = Convert.ToDouble(statisticsData[vehicleClass, iLane, iMeasLine, (int)item]);
                                rC.UpdateCellValue(1 + columnIdx, rowIdx, HMIUnitConverter.convertSpeedValue(speed, kmh, HMIUnitConverter.speedHourConverter.Unit));
                            }
                            else
                            {
                                rC.UpdateCellValue(1 + columnIdx, rowIdx, statisticsData[vehicleClass, iLane, iMeasLine, (int)item]);
                            }
                        }
                        catch
                        {
                        }
                        finally
                        {
                            // The row advances in finally, so a cell that fails to convert leaves
                            // its row as it was and later items keep their rows.
                            ++rowIdx;
                        }
                    }
                }
                ++columnIdx;
            }
        }

        private void TMEMControl_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Rectangles are released and all three subscriptions are removed, so later setting
            // changes no longer reach this renderer.
            ClearStatisticsDisplayRectList();
            TMEMConfiguratorSettings.GeneralPropertyChanged -= new PropertyChangedEventHandler(this.Settings_PropertyChanged);
            TMEMControl.PropertyChanged -= new PropertyChangedEventHandler(this.Settings_PropertyChanged);
            TMEMControl.owningForm.FormClosing -= this.TMEMControl_FormClosing;
        }

        protected override void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Settings or sync changes rebuild all rectangles synchronously on the UI thread,
            // unless the undo/redo context suppresses it.
            if (EventHelper.IsProperty(e, "Settings", "TISFSettings", TISFSettings.PropertySensorAttachedAndSync))
            {
                if (!TMEMControl.Master.UndoRedoContext.SuppressStatisticsRectReinit)
                {
                    TMEMControl.Invoke(new Action(InitializeStatisticsDisplayRectList));
                }
            }
            else if (EventHelper.IsProperty(e, "SRCGrid", "SRCBackgroundColor", "SRCForegroundColor"))
            {
                // Grid or colour changes restyle each floating rectangle whose sensor key is still
                // valid.
                foreach (KeyValuePair<StatisticsSettings, StatisticsDisplayRectControl> pair in StatisticsDisplayRectList)
                {
                    if (tisf.validSensorKey(pair.Key.Sensor))
                    {
                        UpdateStyle(pair.Value, tisf.Sensors[pair.Key.Sensor].SensorNr);
                    }
                }
            }
            else if (EventHelper.IsProperty(e, "VehicleClassesBits", "ActiveStatisticsFeatures") && sender is StatisticsSettings)
            {
                // Class or feature changes of one statistics setting are handled asynchronously:
                // its floating rectangle and its sensor's per-zone list are both rebuilt.
                TMEMControl.BeginInvoke(new Action<StatisticsSettings>(
                    (sts) =>
                    {
                        ItemSetDescription<int> ObjectClassNames = Settings.GetTargetObjectClassDescription();
                        UpdateStatisticRect(sts, ObjectClassNames);
                        InitializeTMStatRectControlList(sts.Sensor);
                    }
                ), sender as StatisticsSettings);
            }
            else if (EventHelper.IsProperty(e, "FWConfiguration") && sender is SensorSettings)
            {
                // A firmware configuration change refreshes every statistics rectangle of that
                // sensor.
                TMEMControl.BeginInvoke(new Action<SensorSettings>(
                    (s) => 
                    {

                        UpdateStatisticRectsOfSensor(s);

                    }
                ), sender as SensorSettings);
            }
            else if (EventHelper.IsProperty(e, "TISFLoadDone")
                ||EventHelper.IsProperty(e, "SensorSynchronized") && sender is MDXTMEMControl)
            {
                bioTMStatisticsViewerUpdater.OnBeginInvoke();
                TMEMControl.BeginInvoke(new Action(() =>
                {
                    // The optimizer decides whether this queued call runs; if it says no, the call
                    // does nothing.
                    if (bioTMStatisticsViewerUpdater.OnRunBeginInvoke())
                    {
                        TMEMControl?.owningForm?.Master?.RegisterAtTMStatisticsViewer();

                        InitializeStatisticsDisplayRectList();
                    }
                }));
            }

        }

        private void UpdateStatisticRect(StatisticsSettings sts, ItemSetDescription<int> vehicleClassNames)
        {
            StatisticsDisplayRectControl rC = StatisticsDisplayRectList.ContainsKey(sts) ? StatisticsDisplayRectList[sts] : null;
            if (rC != null)
            {
                // UpdateStatRectLaneAndMeasLine may hide the rectangle, so its earlier visibility
                // is restored afterwards.
                bool wasVisible = rC.Visible;
                UpdateColumnsAndRows(rC, sts, vehicleClassNames);
                UpdateStatRectLaneAndMeasLine(rC, sts);
                rC.Visible = wasVisible;
            }
        }

        private void UpdateStatisticRectsOfSensor(SensorSettings s)
        {
            ItemSetDescription<int> vehicleClassNames = Settings.GetTargetObjectClassDescription();
            // Statistics keys that are no longer valid are skipped; the per-zone list is rebuilt
            // once after all of them.
            foreach (int KeyStats in s.Statistics)
            {
                if (tisf.validStatisticsKey(KeyStats))
                {
                    UpdateStatisticRect(tisf.Statistics[KeyStats], vehicleClassNames);
                }
            }
            InitializeTMStatRectControlList(s.Key);
        }
    }
}
