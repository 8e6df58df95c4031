/*
 * Reads, sends and saves per-sensor radar configuration through device batches, and provides
 * static background-worker entry points that loop over the sensors in a BGWDelegateArguments
 * context. The frequency readers take parameters 100, 101 and 104 from received UAT replies and
 * write them into a SensorSettings object, clamping and checking the band index per sensor type.
 * The send and load methods mostly fan out, for one sensor key, to one call per settings group in
 * a fixed order. The BGW entry points return an empty string on success and an error text
 * otherwise, and most of them catch the first exception and return its message. Working-mode
 * requests and saveParametersInDeviceV2 only add UAT entries to the batch; StartAndWaitForBatch
 * runs only when waiting for EEPROM is requested.
 */
using SmartFrame.Generic.Interfaces;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.SMSCommand;
using System;
using System.Collections.Generic;
using System.Linq;
using InterfaceID = SmartFrame.Basic.SMSInterfaceUtils.InterfaceID;

namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
    public partial class TISFBatchHelper : IDisposable
    {
        #region Load Sensor Frequency Settings

        /// <summary>
        /// Applies the received replies for parameters 104, 100 and 101 of this sensor on the given
        /// bus, each only if it arrived; with no device proxy or no SWInfo nothing changes. This
        /// variant reads the power selector first, and its band mapping also rewrites SensorType.
        /// </summary>
        private void loadSensorFrequencySettings_GetValue_12_6(SmartFrame.Modules.View.TMEMConfigurator.TISF.SensorSettings sensor, int bus)
        {
            // beammode & frequencyband
            IDeviceSWInfo device = Master?.GetDeviceProxy(sensor.Key)?.SWInfo();
            if (device == null)
                return;

            // value is shared by all three reads; each result is used only when its
            // GetReceivedUATParameterValue call returns true.
            object value = 0;
            // Parameter 104 is cast straight to DBMSelection with no range check.
            if (BatchHelper.GetReceivedUATParameterValue(bus, 0, 2000, 104, ref value, 0, 0, device, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)device.UserIfcID.Value))
                sensor.PowerSelector = (DBMSelection)Convert.ToInt32(value);

            if (BatchHelper.GetReceivedUATParameterValue(bus, 0, 2000, 100, ref value, 0, 0, device, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)device.UserIfcID.Value))
            {
                // The upper bound for the band index depends on the sensor type: 3 for
                // ENUM_25_03_52_106_6, 2 for ENUM_25_07_12_106_6 and 4 for every other type.
                int tMax = 4;
                switch (sensor.SensorType)
                {
                    case SensorBeamTypes.ENUM_25_03_52_106_6:
                        tMax = 3;
                        break;

                    case SensorBeamTypes.ENUM_25_07_12_106_6:
                        tMax = 2;
                        break;

                    default:
                        break;
                }

                // Clamps the received index into 0..tMax. For example, a reply of 7 on a default
                // type gives 4, and -1 gives 0. Convert.ToInt32 throws if the value does not fit
                // an int.
                int t = Math.Min(tMax, Math.Max(0, Convert.ToInt32(value)));
                // The band is stored only if SensorFrequencyUtil reports a positive frequency for
                // it with the current type and unit item; otherwise band, bandwidth and type keep
                // their previous values.
                if (0 < SensorFrequencyUtil.Frequency(t, sensor.SensorType, sensor.UnitItem))
                {
                    sensor.FrequencyBand = t;
                    // Bands above 2 get 150 MHz, so band 3 or 4 yields _150MHz and bands 0 to 2
                    // yield _75MHz.
                    sensor.Bandwidth = 2 < sensor.FrequencyBand ? Bandwidth._150MHz : Bandwidth._75MHz;
                    // Bands 0 to 2 keep the current type and only adjust it for sensor.DBM; bands
                    // 3 and 4 switch to fixed base types before the DBM adjustment.
                    switch (t)
                    {
                        case 0:
                        case 1:
                        case 2:
                            sensor.SensorType = SensorBeamUtil.AdjustedBeamType(sensor.SensorType, sensor.DBM);
                            break;
                        case 3:
                            sensor.SensorType = SensorBeamUtil.AdjustedBeamType(SensorBeamTypes.ENUM_25_05_52_106_6, sensor.DBM);    // UNIT_ITEM_ENUM_VALUES_UNIT_ITEM_FREQUENCY_TYPE_F52_TO_53GHZ_MMWAVE
                            break;
                        case 4:
                            sensor.SensorType = SensorBeamUtil.AdjustedBeamType(SensorBeamTypes.ENUM_25_06_52_106_6, sensor.DBM);    // UNIT_ITEM_ENUM_VALUES_UNIT_ITEM_FREQUENCY_TYPE_F53_TO_54GHZ_MMWAVE
                            break;
                        case 5:
                        case 6:
                            sensor.SensorType = SensorBeamUtil.AdjustedBeamType(SensorBeamTypes.ENUM_25_09_12_106_6, sensor.DBM);    // UNIT_ITEM_ENUM_VALUES_UNIT_ITEM_FREQUENCY_TYPE_F64_TO_67GHZ_MMWAVE
                            break;
                        default:
                            break;
                    }
                }
            }

            if (BatchHelper.GetReceivedUATParameterValue(bus, 0, 2000, 101, ref value, 0, 0, device, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)device.UserIfcID.Value))
            {
                // PRFSetID accepts only 0 or 1; any other reply leaves the previous value in
                // place.
                int x = Convert.ToInt32(value);
                if (0 <= x && x <= 1)
                    sensor.PRFSetID = x;
            }
        }

        /// <summary>
        /// Reads the same three parameters for another variant, in the order band, PRF set, power
        /// selector. The band index is clamped to 0..7, and bandwidth and type change only when the
        /// reference beam type is ENUM_25_08_12_123_8.
        /// </summary>
        private void loadSensorFrequencySettings_GetValue_A1(SmartFrame.Modules.View.TMEMConfigurator.TISF.SensorSettings sensor, int bus)
        {
            // beammode & frequencyband
            IDeviceSWInfo device = Master?.GetDeviceProxy(sensor.Key)?.SWInfo();
            if (device == null)
                return;

            object value = 0;
            if (BatchHelper.GetReceivedUATParameterValue(bus, 0, 2000, 100, ref value, 0, 0, device, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)device.UserIfcID.Value))
            {
                // For example, a reply of 9 becomes 7 and a negative reply becomes 0 before the
                // frequency check.
                int t = Math.Min(7, Math.Max(0, Convert.ToInt32(value)));
                if (0 < SensorFrequencyUtil.Frequency(t, sensor.SensorType, sensor.UnitItem))
                {
                    sensor.FrequencyBand = t;
                    // Only when the current type's reference beam type is ENUM_25_08_12_123_8 is
                    // SensorType replaced by that reference type and the bandwidth set.
                    if (SensorBeamTypes.ENUM_25_08_12_123_8 == SensorBeamUtil.ReferenceBeamType(sensor.SensorType))       // UNIT_ITEM_ENUM_VALUES_UNIT_ITEM_FREQUENCY_TYPE_F72_TO_76GHZ_MMWAVE
                    {
                        // Here the 150 MHz threshold is above 3: band 4 gives _150MHz, and band 3
                        // gives _75MHz.
                        sensor.Bandwidth = 3 < sensor.FrequencyBand ? Bandwidth._150MHz : Bandwidth._75MHz;
                        sensor.SensorType = SensorBeamTypes.ENUM_25_08_12_123_8;    // UNIT_ITEM_ENUM_VALUES_UNIT_ITEM_FREQUENCY_TYPE_F72_TO_76GHZ_MMWAVE
                    }
                }
            }

            if (BatchHelper.GetReceivedUATParameterValue(bus, 0, 2000, 101, ref value, 0, 0, device, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)device.UserIfcID.Value))
            {
                int x = Convert.ToInt32(value);
                if (0 <= x && x <= 1)
                    sensor.PRFSetID = x;
            }

            if (BatchHelper.GetReceivedUATParameterValue(bus, 0, 2000, 104, ref value, 0, 0, device, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)device.UserIfcID.Value))
                sensor.PowerSelector = (DBMSelection)Convert.ToInt32(value);
        }


        /// <summary>
        /// Handles two reference beam types whose SensorType is chosen by the band. Indices are
        /// clamped to 0..7. Bands above 3 select ENUM_25_04_52_153_6 with 150 MHz, and bands 0 to 3
        /// select ENUM_25_05_52_153_6 with 75 MHz.
        /// </summary>
        private void loadSensorFrequencySettings_GetValue_9D(SmartFrame.Modules.View.TMEMConfigurator.TISF.SensorSettings sensor, int bus)
        {
            // beammode & frequencyband
            IDeviceSWInfo device = Master?.GetDeviceProxy(sensor.Key)?.SWInfo();
            if (device == null)
                return;

            object value = 0;
            if (BatchHelper.GetReceivedUATParameterValue(bus, 0, 2000, 100, ref value, 0, 0, device, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)device.UserIfcID.Value))
            {
                int t = Math.Min(7, Math.Max(0, Convert.ToInt32(value)));
                if (0 < SensorFrequencyUtil.Frequency(t, sensor.SensorType, sensor.UnitItem))
                {
                    sensor.FrequencyBand = t;
                    switch (SensorBeamUtil.ReferenceBeamType(sensor.SensorType))
                    {
                        case SensorBeamTypes.ENUM_25_04_52_153_6:   // UNIT_ITEM_ENUM_VALUES_UNIT_ITEM_FREQUENCY_TYPE_F77_TO_81GHZ_MMWAVE
                        case SensorBeamTypes.ENUM_25_05_52_153_6:   // UNIT_ITEM_ENUM_VALUES_UNIT_ITEM_FREQUENCY_TYPE_F76_TO_77GHZ_MMWAVE
                            sensor.Bandwidth = 3 < sensor.FrequencyBand ? Bandwidth._150MHz : Bandwidth._75MHz;
                            // Example: band 5 gives _150MHz and ENUM_25_04_52_153_6, while band 2
                            // gives _75MHz and ENUM_25_05_52_153_6. A later load with a different
                            // band can therefore switch the type between the two cases.
                            sensor.SensorType = 3 < sensor.FrequencyBand ? SensorBeamTypes.ENUM_25_04_52_153_6 : SensorBeamTypes.ENUM_25_05_52_153_6;    // UNIT_ITEM_ENUM_VALUES_UNIT_ITEM_FREQUENCY_TYPE_F77_TO_81GHZ_MMWAVE : UNIT_ITEM_ENUM_VALUES_UNIT_ITEM_FREQUENCY_TYPE_F76_TO_77GHZ_MMWAVE
                            break;
                        default:
                            break;
                    }
                }
            }

            if (BatchHelper.GetReceivedUATParameterValue(bus, 0, 2000, 101, ref value, 0, 0, device, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)device.UserIfcID.Value))
            {
                int x = Convert.ToInt32(value);
                if (0 <= x && x <= 1)
                    sensor.PRFSetID = x;
            }

            if (BatchHelper.GetReceivedUATParameterValue(bus, 0, 2000, 104, ref value, 0, 0, device, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)device.UserIfcID.Value))
                sensor.PowerSelector = (DBMSelection)Convert.ToInt32(value);
        }

        /// <summary>
        /// Band indices are clamped to 0..15, and SensorType is never changed here. Only the
        /// ENUM_26_47_52_153_6SM reference type gets a bandwidth: 150 MHz above band 3, 75 MHz
        /// otherwise.
        /// </summary>
        private void loadSensorFrequencySettings_GetValue_A4(SmartFrame.Modules.View.TMEMConfigurator.TISF.SensorSettings sensor, int bus)
        {
            // beammode & frequencyband
            IDeviceSWInfo device = Master?.GetDeviceProxy(sensor.Key)?.SWInfo();
            if (device == null)
                return;

            object value = 0;
            if (BatchHelper.GetReceivedUATParameterValue(bus, 0, 2000, 100, ref value, 0, 0, device, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)device.UserIfcID.Value))
            {
                int t = Math.Min(15, Math.Max(0, Convert.ToInt32(value)));
                if (0 < SensorFrequencyUtil.Frequency(t, sensor.SensorType, sensor.UnitItem))
                {
                    sensor.FrequencyBand = t;
                    switch (SensorBeamUtil.ReferenceBeamType(sensor.SensorType))
                    {
                        case SensorBeamTypes.ENUM_26_47_52_153_6SM:   // UNIT_ITEM_ENUM_VALUES_UNIT_ITEM_FREQUENCY_TYPE_F77_TO_81GHZ_MMWAVE
                            sensor.Bandwidth = 3 < sensor.FrequencyBand ? Bandwidth._150MHz : Bandwidth._75MHz;
                            break;
                        default:
                            break;
                    }
                }
            }

            if (BatchHelper.GetReceivedUATParameterValue(bus, 0, 2000, 101, ref value, 0, 0, device, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)device.UserIfcID.Value))
            {
                int x = Convert.ToInt32(value);
                if (0 <= x && x <= 1)
                    sensor.PRFSetID = x;
            }

            if (BatchHelper.GetReceivedUATParameterValue(bus, 0, 2000, 104, ref value, 0, 0, device, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)device.UserIfcID.Value))
                sensor.PowerSelector = (DBMSelection)Convert.ToInt32(value);
        }

        /// <summary>
        /// Band indices are clamped to 0..15, and only the band, PRF set and power selector are
        /// stored; bandwidth and SensorType stay as they were for every reference type.
        /// </summary>
        private void loadSensorFrequencySettings_GetValue_A7(SmartFrame.Modules.View.TMEMConfigurator.TISF.SensorSettings sensor, int bus)
        {
            // beammode & frequencyband
            IDeviceSWInfo device = Master?.GetDeviceProxy(sensor.Key)?.SWInfo();
            if (device == null)
                return;

            object value = 0;
            if (BatchHelper.GetReceivedUATParameterValue(bus, 0, 2000, 100, ref value, 0, 0, device, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)device.UserIfcID.Value))
            {
                int t = Math.Min(15, Math.Max(0, Convert.ToInt32(value)));
                if (0 < SensorFrequencyUtil.Frequency(t, sensor.SensorType, sensor.UnitItem))
                {
                    sensor.FrequencyBand = t;
                    switch (SensorBeamUtil.ReferenceBeamType(sensor.SensorType))
                    {
                        case SensorBeamTypes.ENUM_26_58_52_123_6LM:   // UNIT_ITEM_ENUM_VALUES_UNIT_ITEM_FREQUENCY_TYPE_F77_TO_81GHZ_MMWAVE
                            break;
                        default:
                            break;
                    }
                }
            }

            if (BatchHelper.GetReceivedUATParameterValue(bus, 0, 2000, 101, ref value, 0, 0, device, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)device.UserIfcID.Value))
            {
                int x = Convert.ToInt32(value);
                if (0 <= x && x <= 1)
                    sensor.PRFSetID = x;
            }

            if (BatchHelper.GetReceivedUATParameterValue(bus, 0, 2000, 104, ref value, 0, 0, device, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)device.UserIfcID.Value))
                sensor.PowerSelector = (DBMSelection)Convert.ToInt32(value);
        }

        #endregion

        #region Send Sensor Status

        /// <summary>
        /// Requests the V2 position output for one sensor. It does nothing when the key is not in
        /// tisf.Sensors, when no SWInfo is available or when the sensor settings are inactive.
        /// </summary>
        public void startSensorPositionOutput(int sensorKey)
        {
            if (!tisf.Sensors.ContainsKey(sensorKey))
                return;

            // takes care of TISF - prerequisites - MeasurementZones need the sensor position
            IDeviceSWInfo SWInfo = Master?.GetDeviceProxy(sensorKey)?.SWInfo();
            if (SWInfo == null)
                return;

            TMEMConfigurator.TISF. SensorSettings sensor = TMEMControl.Settings.TISF. Sensors[sensorKey];
            if (!sensor.IsActive)
                return;

            // The bus comes from tisf.Bus for these settings, and the sensor ID from the settings
            // themselves.
            BatchHelper.startSensorPositionOutputV2(tisf.Bus(sensor), sensor.SensorID, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value);
        }

        public bool DeaktivateSensorStatusInfo(
            IEnumerable<SmartFrame.Modules.View.TMEMConfigurator.TISF.SensorSettings> activeSensors,
            IList<int> activeBusses = null)
        {
            bool noBatched = false;

            foreach (TMEMConfigurator.TISF. SensorSettings as_Elem in activeSensors)
            {
                int i_Bus = tisf.Bus(as_Elem);
                int i_Sensor = as_Elem.SensorID;
                int i_Coproc = as_Elem.CoProcessorID;

                bool b_Relevant = null == activeBusses ? true : activeBusses.Contains(i_Bus);
            }

            return noBatched;
        }

        #endregion

        #region Create Send Sensor Batch

        /// <summary>
        /// Sends the whole configuration of one sensor as a fixed sequence of calls; nothing is
        /// sent when Master is null.
        /// </summary>
        public void createSendSensorBatch(int sensorKey)
        {
            if (null == Master)
                return;

            //允许下装无Target时清空配置
            sendSensorSettings(sensorKey);
            // The target device ID is sent as 0, and the auxiliary target ID as the unchecked cast
            // of -1, which is uint.MaxValue (4294967295). Both are sent before lanes, zones,
            // polygons, relays, statistics and triggers.
            sendSensorTargetDeviceID(sensorKey, 0U);
            sendSensorAuxTargetDeviceID(sensorKey, unchecked((uint)-1));
            sendLaneSettings(sensorKey);
            sendMeasureZoneSettings(sensorKey);
            sendPolygonSettings(sensorKey);
            sendAllRelaySettings(sensorKey);
            sendStatisticsSettings(sensorKey);
            sendTriggerSettings(sensorKey);
            // Debug output is switched off as the last step of the send sequence.
            deactivateDebug(sensorKey);
        }

        #endregion




        #region Create Load Sensor Batch

        /// <summary>
        /// The prerequisites stage pre-fills only the basic sensor settings.
        /// </summary>
        public void createLoadSensorBatch_PreFillPrerequisites(int sensorKey)
        {
            loadSensorSettings_PreFill(sensorKey);
        }

        public void createStatusRequests()
        {
            UpdateHWParameter_PolygonStatus();
        }

        /// <summary>
        /// Reads the basic sensor settings values first, then pre-fills lanes, measurement zones,
        /// triggers, statistics and polygons for the key.
        /// </summary>
        public void createLoadSensorBatch_PreFill(int sensorKey)
        {
            loadSensorSettings_GetValues(sensorKey);

            loadLaneSettings_PreFill(sensorKey);
            loadMeasureZoneSettings_PreFill(sensorKey);
            loadTriggerSettings_PreFill(sensorKey);
            loadStatisticsSettings_PreFill(sensorKey);
            loadPolygonSettings_PreFill(sensorKey);
        }

        /// <summary>
        /// The fill stage handles Ethernet and auxiliary target settings first, then the pre-fill
        /// groups plus all relay settings.
        /// </summary>
        public void createLoadSensorBatch_Fill(int sensorKey)
        {
            loadSensorEthernetSettings_Fill(sensorKey);
            loadSensorAuxTargetsSettings_Fill(sensorKey);

            loadLaneSettings_Fill(sensorKey);
            loadMeasureZoneSettings_Fill(sensorKey);
            loadTriggerSettings_Fill(sensorKey);
            loadAllRelaySettings_Fill(sensorKey);
            loadStatisticsSettings_Fill(sensorKey);
            loadPolygonSettings_Fill(sensorKey);
        }

        /// <summary>
        /// Reads back values for the same groups as the fill stage, in the same order.
        /// </summary>
        public void LoadSensorBatch_GetValues(int sensorKey)
        {
            loadSensorEthernetSettings_GetValues(sensorKey);
            loadSensorAuxTargetsSettings_GetValues(sensorKey);

            loadLaneSettings_GetValues(sensorKey);
            loadMeasureZoneSettings_GetValues(sensorKey);
            loadTriggerSettings_GetValues(sensorKey);
            loadAllRelaySettings_GetValues(sensorKey);
            loadStatisticsSettings_GetValues(sensorKey);
            loadPolygonSettings_GetValues(sensorKey);
        }

        /// <summary>
        /// Only measurement zones, triggers and statistics have a commit step here.
        /// </summary>
        public void LoadSensorBatch_CommitValues(int sensorKey)
        {
            loadMeasureZoneSettings_CommitValues(sensorKey);
            loadTriggerSettings_CommitValues(sensorKey);
            loadStatisticsSettings_CommitValues(sensorKey);
        }
        #endregion

        #region Save Parameter

        public void saveParametersInActiveDevice()
        { saveParametersInActiveDevice(false); }

        /// <summary>
        /// Issues the save command for ActiveSensors. With waitForEEPROM,
        /// StartAndWaitForDummyBatch(250) follows afterwards.
        /// </summary>
        public void saveParametersInActiveDevice(bool waitForEEPROM)
        {
            CommandSaveState(ActiveSensors);

            // wait for EEPROM
            if (waitForEEPROM)
                StartAndWaitForDummyBatch(250);
        }

        /// <summary>
        /// Adds a save request (UAT 1000/344 with uint.MaxValue) for the device. With a null SWInfo
        /// or bus number 555 nothing is added.
        /// </summary>
        private void saveParametersInDeviceV2(IDeviceSWInfo SWInfo)
        {
            if (null != SWInfo && 555 != SWInfo.BusNr)
                BatchHelper.AddUATToBatch(SWInfo.BusNr, SWInfo.DeviceID, 1000, 344, uint.MaxValue,
                    MessageType.Request, SWInfo, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);
        }

        /// <summary>
        /// With waitForEEPROM the batch is started and awaited, then Clock.NoBlockingWaitFor(250)
        /// follows. Without it, the request stays in the batch until something else starts it.
        /// </summary>
        private void saveParametersInDeviceV2(IDeviceSWInfo device, bool waitForEEPROM)
        {
            saveParametersInDeviceV2(device);

            // Wait for EEPROM
            if (waitForEEPROM)
            {
                BatchHelper.StartAndWaitForBatch();

                SmartFrame.App.Settings.Module.HW.Clock.NoBlockingWaitFor(250);
            }
        }
        /// <summary>
        /// Saves one sensor's parameters; it returns early for a key rejected by validSensorKey or
        /// when no device proxy is found.
        /// </summary>
        public void saveParameterInSensor(int sKey, bool waitForEEPROM)
        {
            if (!TMEMControl.Settings.TISF.validSensorKey(sKey)) { return; }

            DeviceProxy device = Master?.GetDeviceProxy(sKey);
            if (device == null)
                return;
            TMEMConfigurator.TISF.SensorSettings sensor = TMEMControl.Settings.TISF.Sensors[sKey];

            // Local helper that returns the tracking version of the proxy's tracking device, or a
            // defined value of 0 when there is none.
            IDefinedValue<int> tracking(DeviceProxy proxy)
            {
                var v = SmartFrame.Modules.DataPro.Commander.DeviceProxyUtil.TrackingDevice(proxy)?.TrackingVersion;
                return (v == null) ? new DefinedValue<int>(0, true) : v;
            }

            var dp = tracking(device);
            bool v2Update = dp.IsDefined && dp < 3;

            // Only the proxy's SWInfo is passed on, and waitForEEPROM decides whether the batch is
            // started here.
            saveParametersInDeviceV2(device.SWInfo(), waitForEEPROM);
        }
        #endregion

        #region BGW entrypoints

        /// <summary>
        /// Runs the save for all context sensors, then pauses 2000 ms with Thread.Sleep when no
        /// failure text came back. The inner call returns an empty string on every return path, so
        /// the pause follows each run that does not throw.
        /// </summary>
        internal string SaveParameterToSensorBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            string Failed = SaveParameterToSensorNoResetAppBGW(Master, Context);
            if (string.IsNullOrWhiteSpace(Failed))
            { System.Threading.Thread.Sleep(2000); }
            return Failed;
        }

        /// <summary>
        /// Saves each sensor in list order and passes waitForEEPROM only for the last one, so the
        /// batch is started and awaited once, after all requests are in it. With three sensors,
        /// indices 0 and 1 only add requests, while index 2 adds its request, starts the batch and
        /// waits. Exceptions are not caught here.
        /// </summary>
        internal string SaveParameterToSensorNoResetAppBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null) return string.Empty;
            var sensors = Context.Sensors;
            for (int si = 0; si < sensors.Count; si++)
            {
                var sensor = sensors[si];
                saveParameterInSensor(sensor.Key, si == sensors.Count - 1);
            }
            return string.Empty;
        }

        /// <summary>
        /// Static entry point that forwards to Master.EnsureAllHWBGW with the same arguments.
        /// </summary>
        internal static string EnsureHWVersionBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            return Master.EnsureAllHWBGW(Master, Context);
        }

        /// <summary>
        /// Time sync runs only for keys present in tisf.Sensors, and Master is used without a null
        /// check.
        /// </summary>
        public void syncUMRR(int sensorKey)
        {
            if (tisf.Sensors.ContainsKey(sensorKey))
            {
                DeviceProxy dp = Master.GetDeviceProxy(sensorKey);
                syncUMRRV2(dp);
            }
        }

        /// <summary>
        /// Only SMv2 proxies are synced. The time sent is the seconds elapsed since
        /// DateTimeUtil.UTCStart, rounded to a whole number by Convert.ToInt32, as UAT 1000/347 in
        /// a DeviceBatch of its own. That batch is then handed to BatchHelper.
        /// </summary>
        private void syncUMRRV2(DeviceProxy proxy)
        {
            if (null == proxy || !DeviceProxyUtil.IsSMv2(proxy))
                return;

            TimeSpan now = DateTime.UtcNow - SmartFrame.Basic.DateTimeUtil.UTCStart;
            var batchHelper = new SmartFrame.Modules.View.RALBETOCommand.Batch.DeviceBatch(SmartFrame.Modules.DataPro.Commander.DeviceProxyUtil.SWInfo(proxy));
            batchHelper.
                AddUATEntry(1000, 347, Convert.ToInt32(now.TotalSeconds), MessageType.Request, 0, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)SmartFrame.Modules.DataPro.Commander.DeviceProxyUtil.SWInfo(proxy).UserIfcID.Value)
                ;
            BatchHelper.AddDeviceBatch(batchHelper);
        }

        /// <summary>
        /// Collects the HMI names of active sensors whose frequency settings fail
        /// validFrequencySettings under their region restrictions. The result starts with a newline
        /// and has one name per line: failures for A and B give newline, A, newline, B, newline,
        /// followed by the invalid-installation resource text. An exception replaces the collected
        /// names with a single newline, so the resource text is still appended. An empty result
        /// means every active sensor passed.
        /// </summary>
        internal static string LoadCheckSensorFixedParametersBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            string Failed = string.Empty;
            if (Context == null) return Failed;
            var sensors = Context.Sensors;

            try
            {
                foreach (var activeSensor in sensors)
                {
                    if (activeSensor.IsActive)
                    {
                        if (!Master.validFrequencySettings(activeSensor.Key, Master.RegionRestrictions(activeSensor)))
                        {
                            if (string.IsNullOrEmpty(Failed))
                            { Failed = "\n"; }
                            Failed += activeSensor.HMIName + "\n";
                        }
                    }
                }
            }
            catch
            { Failed = "\n"; }

            if (false == string.IsNullOrEmpty(Failed))
            {
                Failed += SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.IWSensor_CompleteInstallation_Invalid;
            }
            return Failed;
        }

        /// <summary>
        /// Sends position settings for each sensor in order. The first exception stops the loop and
        /// its message is returned; earlier sensors have already been processed.
        /// </summary>
        internal static string ApplySensorPositionBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null) return string.Empty;
            var sensors = Context.Sensors;
            try
            {
                foreach (var activeSensor in sensors)
                {
                    Master.tisfBatchHelper.sendSensorPositionSettings(activeSensor.Key);
                }
            }
            catch ( Exception e)
            { return e.Message; }
            return string.Empty;
        }

        /// <summary>
        /// Runs the full createSendSensorBatch sequence per sensor, with the same
        /// stop-at-first-exception handling.
        /// </summary>
        internal static string ApplySensorSettingsBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null) return string.Empty;
            var sensors= Context.Sensors;
            try
            {
                foreach (var activeSensor in sensors)
                {
                    Master.tisfBatchHelper.createSendSensorBatch(activeSensor.Key);
                }
            }
            catch (Exception e)
            { return e.Message; }
            return string.Empty;
        }

        internal static string DeactivateDebugBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null) return string.Empty;
            var sensors= Context.Sensors;
            try
            {
                foreach (var activeSensor in sensors)
                {
                    // Debug output is switched off per sensor, and the first exception ends the
                    // loop.
                    Master.tisfBatchHelper.deactivateDebug(activeSensor.Key);
                }
            }
            catch ( Exception e)
            { return e.Message; }
            return string.Empty;
        }

        /// <summary>
        /// Static form of SaveParameterToSensorBGW, called on Master.tisfBatchHelper.
        /// </summary>
        internal static string SaveParameterToDevicesBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            return Master.tisfBatchHelper.SaveParameterToSensorBGW(Master, Context);
        }

        /// <summary>
        /// bgw
        /// </summary>
        internal static string LoadSensorSettingsPreFillPrerequisitesBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            // A null context counts as success and returns an empty string.
            if (Context == null) return string.Empty;
            var sensors = Context.Sensors;
            try
            {
                foreach (var sensor in sensors)
                {
                    Master.tisfBatchHelper.createLoadSensorBatch_PreFillPrerequisites(sensor.Key);
                }
            }
            catch ( Exception e)
            { return e.Message; }
            return string.Empty;
        }

            /// <summary>
            /// bgw
            /// </summary>
        internal static string LoadSensorSettingsPreFillBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null) return string.Empty;
            var sensors = Context.Sensors;
            try
            {
                // Both position flags on the helper are set, with SensorPostionsFlags.All, before
                // any sensor is processed.
                Master.tisfBatchHelper.DoUpdateSensorPosition = true;
                Master.tisfBatchHelper.SensorPostionsToHandle = TISFBatchHelper.SensorPostionsFlags.All;

                foreach (var sensor in sensors)
                {
                    // For each sensor, position output is requested before its pre-fill stage.
                    Master.tisfBatchHelper.startSensorPositionOutput(sensor.Key);
                    Master.tisfBatchHelper.createLoadSensorBatch_PreFill(sensor.Key);
                }
            }
            catch (Exception e)
            { return e.Message; }
            return string.Empty;
        }

        /// <summary>
        /// bgw
        /// </summary>
        internal static string LoadSensorSettingsFillBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            // There is no try/catch here, so an exception leaves the loop and reaches the caller
            // instead of coming back as text. Position values are read before each sensor's fill
            // stage.
            if (Context == null) return string.Empty;
            foreach (var sensor in Context.Sensors)
            {
                Master.tisfBatchHelper.loadSensorPositionSettings_GetValues(sensor.Key);
                Master.tisfBatchHelper.createLoadSensorBatch_Fill(sensor.Key);
            }
            return string.Empty;
        }

        /// <summary>
        /// bgw
        /// </summary>
        public void SetSensorConfigurationMode(int sKey)
        {
            // The bool result of SetSensorWorkingMode is discarded.
            SetSensorWorkingMode(sKey, SensorWorkingModes.Configuration);
        }

        /// <summary>
        /// bgw
        /// </summary>
        public void SetSensorOperationalMode(int sKey)
        {
            SetSensorWorkingMode(sKey, SensorWorkingModes.Operational);
        }

        /// <summary>
        /// Adds a working-mode request on the Operational interface and returns true once it has
        /// been added. It returns false when there is no SWInfo, when CheckSensorHWData fails for
        /// 600 and int.MaxValue, or for any mode other than the two handled.
        /// </summary>
        private bool SetSensorWorkingMode(int sKey, SensorWorkingModes mode)
        {
            DeviceProxy device = Master.GetDeviceProxy(sKey);
            IDeviceSWInfo SWInfo = device?.SWInfo();
            if (null == SWInfo || !View_TMEMConfigurator.CheckSensorHWData(device, SmartFrame.Basic.SMSInterfaceUtils.InterfaceID.Operational, 600, int.MaxValue))
                return false;

            int valueToSend = -1;
            switch (mode)
            {
                case SensorWorkingModes.Operational:
                    valueToSend = 11;
                    break;

                case SensorWorkingModes.Configuration:
                    valueToSend = 12;
                    break;

                default:
                    return false;

            }

            // The mode value (11 for operational, 12 for configuration) is passed under 2020;
            // nothing starts the batch here.
            BatchHelper.AddUATToBatch(SWInfo.BusNr, SWInfo.DeviceID, 2020, valueToSend, 0, MessageType.Request, SWInfo, 600, SmartFrame.Basic.SMSInterfaceUtils.InterfaceID.Operational);
            return true;
        }

        /// <summary>
        /// Returns true when SWInfo exists and the same CheckSensorHWData test as
        /// SetSensorWorkingMode passes.
        /// </summary>
        private bool WaitForMode(int sKey, SensorWorkingModes mode)
        {
            DeviceProxy device = Master.GetDeviceProxy(sKey);
            IDeviceSWInfo SWInfo = device?.SWInfo();
            return null != SWInfo && View_TMEMConfigurator.CheckSensorHWData(device, SmartFrame.Basic.SMSInterfaceUtils.InterfaceID.Operational, 600, int.MaxValue);
        }

        /// <summary>
        /// bgw
        /// </summary>
        internal string WaitModeBGW(View_TMEMConfigurator Master, BGWDelegateArguments context)
        {
            // A null context throws inside the try and comes back as the exception message.
            try
            {
                bool send = false;
                foreach (int item in context.SensorKeys)
                {
                    // The |= operator still evaluates WaitForMode for every key, and one passing
                    // sensor is enough to trigger the wait below.
                    send |= WaitForMode(item, SensorWorkingModes.Configuration);
                }
                if (send)
                {
                    // The condition passed is always false, and the result of FriendlyWaitFor with
                    // 5000 is discarded.
                    _ = SmartFrame.Generic.Interfaces.HMIUtil.FriendlyWaitFor(() => false, 5000);
                }
            }
            catch (Exception e)
            { return e.Message; }
            return string.Empty;
        }

        /// <summary>
        /// bgw
        /// </summary>
        internal string SetConfigurationModeBGW(View_TMEMConfigurator Master, BGWDelegateArguments context)
        {
            return SetWorkingModeBGW(Master, context, SensorWorkingModes.Configuration);
        }

        /// <summary>
        /// bgw
        /// </summary>
        internal string SetOperationalModeBGW(View_TMEMConfigurator Master, BGWDelegateArguments context)
        {
            return SetWorkingModeBGW(Master, context, SensorWorkingModes.Operational);
        }

        /// <summary>
        /// Adds the mode request for each key in context.SensorKeys. The first exception ends the
        /// loop and returns its message; requests for keys handled before it stay in the batch.
        /// </summary>
        private string SetWorkingModeBGW(View_TMEMConfigurator Master, BGWDelegateArguments context, SensorWorkingModes mode)
        {
            try
            {
                bool send = false;
                foreach (int item in context.SensorKeys)
                {
                    send |= SetSensorWorkingMode(item, mode);
                }
            }
            catch ( Exception e)
            { return e.Message;  }
            return string.Empty;
        }
        #endregion

        #region Sensor Statistics Settings
        /// <summary>
        /// Statistics are sent only for SMv2 sensors that have sensor data; all others are skipped.
        /// </summary>
        public void sendStatisticsSettings(int sensorKey)
        {
            SmartFrame.Modules.View.TMEMConfigurator.TISF.SensorCompleteData data = Master.IsSMv2(sensorKey) ? TMEMControl.getSensorData(sensorKey) : null;
            if (null != data)
            {
                sendStatisticsSettingsV2(data);
            }
        }

        /// <summary>
        /// Each statistics load stage works on getSensorLoadData, and only for SMv2 sensors.
        /// </summary>
        public void loadStatisticsSettings_PreFill(int sensorKey)
        {
            SmartFrame.Modules.View.TMEMConfigurator.TISF.SensorCompleteData load2 = Master.IsSMv2(sensorKey) ? TMEMControl.getSensorLoadData(sensorKey) : null;
            if (load2 == null)
                return;

            loadStatisticsSettingsV2_PreFill(load2);
        }

        public void loadStatisticsSettings_Fill(int sensorKey)
        {
            SmartFrame.Modules.View.TMEMConfigurator.TISF.SensorCompleteData load2 = Master.IsSMv2(sensorKey) ? TMEMControl.getSensorLoadData(sensorKey) : null;
            if (load2 == null)
                return;

            loadStatisticsSettingsV2_Fill(load2);
        }

        public void loadStatisticsSettings_GetValues(int sensorKey)
        {
            SmartFrame.Modules.View.TMEMConfigurator.TISF.SensorCompleteData load2 = Master.IsSMv2(sensorKey) ? TMEMControl.getSensorLoadData(sensorKey) : null;
            if (load2 == null)
                return;

            loadStatisticsSettingsV2_GetValues(load2);
        }

        /// <summary>
        /// Commit needs both the current sensor data and the load data; if either is missing,
        /// nothing is committed.
        /// </summary>
        public void loadStatisticsSettings_CommitValues(int sensorKey)
        {
            SmartFrame.Modules.View.TMEMConfigurator.TISF.SensorCompleteData data = Master.IsSMv2(sensorKey) ? TMEMControl.getSensorData(sensorKey) : null;
            SmartFrame.Modules.View.TMEMConfigurator.TISF.SensorCompleteData load2 = data != null ? TMEMControl.getSensorLoadData(sensorKey) : null;
            if (load2 == null)
                return;

            loadStatisticsSettingsV2_CommitValues(data, load2);
        }

        #endregion
    }
}
