/*
 * Reads and writes sensor settings over device batches: fail-safe relay values, test relay masks,
 * config/execution mode switches, lane count, and frequency, PRF and power settings. Each write is
 * either its own DeviceBatch handed to BatchHelper.AddDeviceBatch or is added to BatchHelper with
 * AddUATToBatch. Loading happens in two steps. A _PreFill method queues READ_ONLY entries. The
 * matching _GetValue(s) method later takes the received values through BatchHelper.GetReceived…
 * and copies them into the sensor data held by TMEMControl. Send and load paths use the same
 * parameter pairs, so settings written by one step are read back by the other.
 */
namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
    using SmartFrame.Basic;
    using SmartFrame.Modules.DataPro.Commander;
    using SmartFrame.Modules.View.SMSCommand;
    using SmartFrame.Modules.View.TMEMConfigurator.TISF;
    using System;
    using SmartFrame.Modules.View.RALBETOCommand.Batch;
    using InterfaceID = SmartFrame.Basic.SMSInterfaceUtils.InterfaceID;

    public partial class TISFBatchHelper : IDisposable
    {
        /// <summary>
        /// Fills the fail-safe fields of scd.sensorSettings from values already received and always
        /// returns an empty string. Each read has a fallback that is used when nothing was
        /// received: 17 for FSMode, 30 for hysteresis, 300 and 10 for interference threshold and
        /// delay, 100 for blind delay, 5 for the rain threshold and 30.0 for rain2.
        /// </summary>
        public string loadFSRelaySettingsV2_GetValues(TISF.SensorCompleteData scd, IDeviceSWInfo SWInfo)
        {
            var sensor = scd.sensorSettings;
            var sensorID = sensor.SensorID;
            var bus = scd.bus;
            var outputsLowUint = BatchHelper.GetReceivedUATUInt(bus, sensorID, 3017, 24, 0, 0, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value);
            var outputsHighUint = BatchHelper.GetReceivedUATUInt(bus, sensorID, 3017, 25, 0, 0, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value);
            // Joins the two 32-bit halves into one 64-bit mask, with index 25 as the high word and
            // index 24 as the low word. For example, high 0x1 and low 0xF give 0x1_0000_000F. A
            // missing half falls back to uint.MaxValue, which sets all 32 bits of that half.
            sensor.OutputsActiveFS = (Convert.ToUInt64(outputsHighUint.GetValueOrDefault(uint.MaxValue)) << 32) + Convert.ToUInt64(outputsLowUint.GetValueOrDefault(uint.MaxValue));
            sensor.FSMode = Convert.ToByte(BatchHelper.GetReceivedUATUInt(bus, sensorID, 3017, 22, 0, 0, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value).GetValueOrDefault(17));
            sensor.FSHysteresis = Convert.ToUInt16(BatchHelper.GetReceivedUATUInt(bus, sensorID, 3017, 31, 0, 0, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value).GetValueOrDefault(30));
            sensor.FSInterferenceThreshold = Convert.ToUInt32(BatchHelper.GetReceivedUATUInt(bus, sensorID, 3017, 30, 0, 0, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value).GetValueOrDefault(300));
            sensor.FSInterferenceDelay = Convert.ToUInt16(BatchHelper.GetReceivedUATUInt(bus, sensorID, 3017, 32, 0, 0, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value).GetValueOrDefault(10));
            sensor.FSBlindDelay = Convert.ToUInt16(BatchHelper.GetReceivedUATUInt(bus, sensorID, 3017, 33, 0, 0, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value).GetValueOrDefault(100));
            // The rain threshold is capped at 6, so a received 9 is stored as 6. Unlike rain2, it
            // has no lower bound.
            sensor.FSRainThreshold = Math.Min((ushort)6, Convert.ToUInt16(BatchHelper.GetReceivedUATUInt(bus, sensorID, 3052, 2, 0, 0, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value).GetValueOrDefault(5)));

            // Rain2 comes from a float parameter. Convert.ToUInt16(double) on the next line rounds
            // to the nearest integer, with ties going to the even value. A negative value or one
            // above 65535 throws before the clamp is reached.
            var rain2 = Convert.ToDouble(BatchHelper.GetReceivedUATFloat(bus, sensorID, 2000, 389, 0, 0, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value).GetValueOrDefault(30.0f));
            // The clamp to 4..100 is done in two steps. For example, 2.4 becomes 2 and is then
            // raised to 4, while 250.0 is cut down to 100.
            sensor.FSRain2Threshold = Math.Min((ushort)100, Convert.ToUInt16(rain2));
            sensor.FSRain2Threshold = Math.Max((ushort)4, sensor.FSRain2Threshold);
            return string.Empty;
        }


        /// <summary>
        /// Writes the test relay mask to the device as three 3017 entries in one new DeviceBatch.
        /// The method returns an empty string without queuing anything when no device proxy or
        /// SWInfo exists for the sensor.
        /// </summary>
        public string sendTestRelayV2(TISF.SensorCompleteData scd, UInt64 mask)
        {
            var sensor = scd.sensorSettings;
            var SWInfo = Master?.GetDeviceProxy(sensor.Key)?.SWInfo();
            if (SWInfo == null)
                return string.Empty;

            // Any set bit turns test mode on (1). A mask of zero writes 0, together with two zero
            // halves.
            var active = (uint)(mask != 0 ? 1 : 0);
            // Splits the 64-bit mask into 32-bit words. For example, 0x0000_0005_0000_0003 gives
            // low 3 (index 19) and high 5 (index 20).
            var doMaskLow = (uint)(mask & uint.MaxValue);
            var doMaskHigh = (uint)((mask >> 32) & uint.MaxValue);

            var batch = new DeviceBatch(SWInfo);
            batch.AddUATEntry(3017, 3, active, MessageType.READ_WRITE, 0, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);
            batch.AddUATEntry(3017, 19, doMaskLow, MessageType.READ_WRITE, 0, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);
            batch.AddUATEntry(3017, 20, doMaskHigh, MessageType.READ_WRITE, 0, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);
            BatchHelper.AddDeviceBatch(batch);

            return string.Empty;
        }

        /// <summary>
        /// Reports whether the device supports the 3052/2 parameter that
        /// loadFSRelaySettingsV2_GetValues reads into FSRainThreshold. The check uses the first
        /// item of the hardware load data. It returns false when TMEMControl has no load data for
        /// the key.
        /// </summary>
        public bool IsRainLevelSupported(int sensorKey)
        {
            var triple = TMEMControl.getHWSensorLoadData(sensorKey);
            if (triple == null)
                return false;

            return ParameterBatchHelper.IsSupported(3052, 2, null, MessageType.READ_WRITE, DataTypes.uint32, 0, 0, triple.Item1, 600, SMSInterfaceUtils.InterfaceID.IR700);
        }

        /// <summary>
        /// Same check for the 2000/389 parameter behind FSRain2Threshold, tested against a
        /// different number and interface than the rain level check.
        /// </summary>
        public bool IsRainLevel2Supported(int sensorKey)
        {
            var triple = TMEMControl.getHWSensorLoadData(sensorKey);
            if (triple == null)
                return false;

            return ParameterBatchHelper.IsSupported(2000, 389, null, MessageType.READ_WRITE, DataTypes.uint32, 0, 0, triple.Item1, 800, SMSInterfaceUtils.InterfaceID.FS18z);
        }

        public void sendSwitchToConfigMode(int sensorKey)
        {
            sendSwitchConfigMode(sensorKey, true);
        }

        public void sendSwitchToExecutionMode(int sensorKey)
        {
            sendSwitchConfigMode(sensorKey, false);
        }

        /// <summary>
        /// Sends one EXECUTE_NORESPONSE action that switches the sensor into config mode (modeOn
        /// true) or back to execution mode. Both public wrappers route through here. Nothing is
        /// sent when SWInfo or sensor data is missing, or when the proxy is not SMv2. Unit types
        /// not listed in the switch are ignored.
        /// </summary>
        private void sendSwitchConfigMode(int sensorKey, bool modeOn = true)
        {
            var proxy = Master.GetDeviceProxy(sensorKey);
            var SWInfo = proxy?.SWInfo();
            if (SWInfo == null)
                return;

            // The proxy is non-null at this point, because a null proxy already returned through
            // the SWInfo check. Sensor data is fetched only for SMv2 proxies.
            var scd = ((proxy?.IsSMv2() ?? true)) ? TMEMControl.getSensorData(sensorKey) : null;
            if (scd == null)
                return;

            var sensor = scd.sensorSettings;
            var bus = scd.bus;
            var sensorID = sensor.SensorID;
            UnitType sensorType = sensor.UnitType;
            switch (sensorType)
            {
                case UnitType.SM_V2_IR_700: // SM V2, IR-700
                    {
                        // The IR-700 case carries the mode in the value of 2101/1: 2 for config
                        // and 1 for execution.
                        var mode = modeOn ? 2 : 1;
                        BatchHelper?.BatchSingleUATAction(bus, sensorID, 2101, 1, mode, MessageType.EXECUTE_NORESPONSE, 0, 0, SWInfo, 604, SMSInterfaceUtils.InterfaceID.IR700);
                        break;
                    }

                case UnitType.SM_V2_FS_18z: // SM V2, FS-18z
                    {
                        // FS-18z and ISM-1000 carry the mode in the parameter index of the 2020
                        // group (12 for config, 11 for execution) with a value of 0. XM-100 and
                        // RS-200, below, use index 11 and put 2 or 1 in the value instead.
                        var mode = modeOn ? 12 : 11;
                        BatchHelper?.BatchSingleUATAction(bus, sensorID, 2020, mode, 0, MessageType.EXECUTE_NORESPONSE, 0, 0, SWInfo, 700, SMSInterfaceUtils.InterfaceID.FS18z);
                        break;
                    }

                case UnitType.SM_V3_ISM_1000: // SM V3, ISM-1000
                    {
                        var mode = modeOn ? 12 : 11;
                        BatchHelper?.BatchSingleUATAction(bus, sensorID, 2020, mode, 0, MessageType.EXECUTE_NORESPONSE, 0, 0, SWInfo, 100, SMSInterfaceUtils.InterfaceID.ISM1000);
                        break;
                    }

                case UnitType.XM_V1_XM_100: // XM V1, XM-100
                    {
                        var mode = modeOn ? 2 : 1;
                        BatchHelper?.BatchSingleUATAction(bus, sensorID, 2020, 11, mode, MessageType.EXECUTE_NORESPONSE, 0, 0, SWInfo, 200, SMSInterfaceUtils.InterfaceID.XM100);
                        break;
                    }

                case UnitType.RS_V1_RS_200: // SM RS, RS-200
                    {
                        var mode = modeOn ? 2 : 1;
                        BatchHelper?.BatchSingleUATAction(bus, sensorID, 2020, 11, mode, MessageType.EXECUTE_NORESPONSE, 0, 0, SWInfo, 100, SMSInterfaceUtils.InterfaceID.RS200);
                        break;
                    }
            }
        }

        /// <summary>
        /// Lane settings are sent first, as their own DeviceBatch, and frequency settings are then
        /// added to BatchHelper. Either call returns silently when the sensor has no SWInfo or SMv2
        /// data.
        /// </summary>
        public void sendSensorSettings(int sensorKey)
        {
            sendSensorLaneSettings(sensorKey);
            sendSensorFrequencySettings(sensorKey);
        }

        /// <summary>
        /// Writes only the number of zones, ZoneSettings.Count, to 3017/0.
        /// loadSensorSettings_GetValues reads this same value back and rebuilds that many default
        /// ZoneSettings.
        /// </summary>
        public void sendSensorLaneSettings(int sensorKey)
        {
            var proxy = Master.GetDeviceProxy(sensorKey);
            var SWInfo = proxy?.SWInfo();
            if (SWInfo == null)
                return;

            var data = ((proxy?.IsSMv2() ?? true)) ? TMEMControl.getSensorData(sensorKey) : null;
            if (data == null)
                return;

            var batch = new DeviceBatch(SWInfo);
            batch.AddUATEntry(3017, 0, data.ZoneSettings.Count, MessageType.READ_WRITE, 0, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);
            BatchHelper.AddDeviceBatch(batch);
        }

        /// <summary>
        /// Writes frequency band, PRF set and power selector. The parameter group depends on the
        /// unit type, and for FS-18z it also depends on the firmware version check. Unit types
        /// outside the switch are skipped entirely.
        /// </summary>
        public void sendSensorFrequencySettings(int sensorKey)
        {
            var proxy = Master.GetDeviceProxy(sensorKey);
            var SWInfo = proxy?.SWInfo();
            if (SWInfo == null)
                return;

            var scd = ((proxy?.IsSMv2() ?? true)) ? TMEMControl.getSensorData(sensorKey) : null;
            if (scd == null)
                return;

            var sensor = scd.sensorSettings;
            var sensorID = sensor.SensorID;
            var bus = scd.bus;

            // The set of unit types and their branch must match
            // loadSensorFrequencySettings_PreFill, otherwise parameters read back differ from
            // those written. SM_V3_SM_200e is on the 2000 group in both, where
            // loadSensorFrequencySettings_GetValue_9D reads it.
            bool useFrequencyBand;
            switch (sensor.UnitType)
            {
                case UnitType.SM_V2_FS_18z:
                    useFrequencyBand = VersionUtil.IsVersion(SWInfo, 600);
                    break;

                case UnitType.SM_V3_ISM_1000:
                    useFrequencyBand = false;
                    break;

                case UnitType.SM_V2_IR_700:
                case UnitType.SM_V3_SM_200e:
                case UnitType.XM_V1_XM_100:
                case UnitType.RS_V1_RS_200:
                    useFrequencyBand = true;
                    break;

                default:
                    return;
            }

            // On the 3016 path, the band index is not written directly. It is converted into a
            // pair: Item1 goes to 3016/1 and Item2 to 3016/10.
            // loadSensorFrequencySettings_GetValue_12 reverses this with
            // WFModeFShift2FreqBand_12(3016/1, 3016/10).
            if (!useFrequencyBand)
            {
                var freq = SensorFrequencyUtil.FreqBand2WFModeFShift_12(sensor.FrequencyBand);

                // send values to device
                BatchHelper?.AddUATToBatch(bus, sensorID, 3016, 1, freq.Item1, MessageType.READ_WRITE, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value);
                BatchHelper?.AddUATToBatch(bus, sensorID, 3016, 10, freq.Item2, MessageType.READ_WRITE, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value);
                BatchHelper?.AddUATToBatch(bus, sensorID, 3016, 7, Convert.ToInt32(sensor.PowerSelector), MessageType.READ_WRITE, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value);
                BatchHelper?.AddUATToBatch(bus, sensorID, 3016, 4, sensor.PRFSetID, MessageType.READ_WRITE, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value);
            }
            else
            {
                // send values to device
                BatchHelper.AddUATToBatch(bus, sensorID, 2000, 100, sensor.FrequencyBand, MessageType.READ_WRITE, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value);
                // On the 2000 path, the band index itself goes to 2000/100, the PRF set to 101 and
                // the power selector to 104. This matches the reads in
                // loadSensorFrequencySettings_GetValue_11.
                BatchHelper.AddUATToBatch(bus, sensorID, 2000, 101, sensor.PRFSetID, MessageType.READ_WRITE, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value);
                BatchHelper.AddUATToBatch(bus, sensorID, 2000, 104, Convert.ToInt32(sensor.PowerSelector), MessageType.READ_WRITE, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value);
            }
        }

        /// <summary>
        /// Queues READ_ONLY requests for the zone count (3017/0) and then the frequency parameters.
        /// loadSensorSettings_GetValues later takes the received values of these same parameters.
        /// </summary>
        public void loadSensorSettings_PreFill(int sensorKey)
        {
            var proxy = Master.GetDeviceProxy(sensorKey);
            var SWInfo = proxy?.SWInfo();
            if (SWInfo == null)
                return;

            var data = ((proxy?.IsSMv2() ?? true)) ? TMEMControl.getSensorData(sensorKey) : null;
            if (data == null)
                return;

            var batch = new DeviceBatch(SWInfo);
            // This batch is separate and holds only the zone-count read. The frequency reads are
            // added to BatchHelper by the call that follows.
            batch.AddUATEntry(3017, 0, 0, MessageType.READ_ONLY, 0, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);
            BatchHelper.AddDeviceBatch(batch);
            loadSensorFrequencySettings_PreFill(sensorKey);
        }

        /// <summary>
        /// Mirror of sendSensorFrequencySettings. It queues READ_ONLY entries with a dummy value of
        /// 0 for the same parameter pairs, chosen by the same unit-type and version rule. The bus
        /// is taken from tisf.Bus(sensor) rather than from scd.bus.
        /// </summary>
        public void loadSensorFrequencySettings_PreFill(int sensorKey)
        {
            var proxy = Master.GetDeviceProxy(sensorKey);
            var SWInfo = proxy?.SWInfo();
            if (SWInfo == null)
                return;

            var scd = ((proxy?.IsSMv2() ?? true)) ? TMEMControl.getSensorData(sensorKey) : null;
            if (scd == null)
                return;

            var sensor = scd.sensorSettings;
            var sensorID = sensor.SensorID;
            var bus = tisf.Bus(sensor);

            bool useFrequencyBand;
            switch (sensor.UnitType)
            {
                case UnitType.SM_V2_FS_18z:
                    useFrequencyBand = VersionUtil.IsVersion(SWInfo, 600);
                    break;

                case UnitType.SM_V3_ISM_1000:
                    useFrequencyBand = false;
                    break;

                case UnitType.SM_V2_IR_700:
                case UnitType.SM_V3_SM_200e:
                case UnitType.XM_V1_XM_100:
                case UnitType.RS_V1_RS_200:
                    useFrequencyBand = true;
                    break;

                default:
                    return;
            }

            if (!useFrequencyBand)
            {
                // read current values from device
                BatchHelper?.AddUATToBatch(bus, sensorID, 3016, 1, 0, MessageType.READ_ONLY, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value);
                BatchHelper?.AddUATToBatch(bus, sensorID, 3016, 10, 0, MessageType.READ_ONLY, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value);
                BatchHelper?.AddUATToBatch(bus, sensorID, 3016, 7, 0, MessageType.READ_ONLY, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value);
                BatchHelper?.AddUATToBatch(bus, sensorID, 3016, 4, 0, MessageType.READ_ONLY, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value);
            }
            else
            {
                // read current values from device
                BatchHelper.AddUATToBatch(bus, sensorID, 2000, 100, 0, MessageType.READ_ONLY, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value);
                BatchHelper.AddUATToBatch(bus, sensorID, 2000, 101, 0, MessageType.READ_ONLY, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value);
                BatchHelper.AddUATToBatch(bus, sensorID, 2000, 104, 0, MessageType.READ_ONLY, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value);
            }
        }

        /// <summary>
        /// Copies received frequency settings into the load data, then rebuilds the zone list from
        /// the received zone count. It returns early when the load data is missing or not SMv2.
        /// </summary>
        public void loadSensorSettings_GetValues(int sensorKey)
        {
            var data = TMEMControl.getSensorLoadData(sensorKey);
            // A null result counts as not supported here, so the method returns.
            if (!(data?.IsSMv2 ?? false))
                return; // not supported

            // Frequency values are loaded before the lists are cleared. If SWInfo turns out to be
            // missing below, the frequency values are already updated but lanes and zones stay
            // empty.
            loadSensorFrequencySettings_GetValue(sensorKey);

            data.lanes.Clear();
            data.ZoneSettings.Clear();

            var proxy = Master.GetDeviceProxy(sensorKey);
            var SWInfo = proxy?.SWInfo();
            if (SWInfo == null)
                return;

            if (!((proxy?.IsSMv2() ?? true)))
                return; // not supported

            var sensorID = data.sensorSettings.SensorID;
            var bus = data.bus;
            object value = 0;
            // If 3017/0 was not received, the count falls back to 0, which leaves no zones. A
            // received 4 creates four ZoneSettings in their default state. Any earlier per-zone
            // data is lost because the list was cleared above.
            var zones = BatchHelper.GetReceivedUATParameterValue(bus, sensorID, 3017, 0, ref value, 0, 0, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value) ? Convert.ToInt32(value) : 0;
            for (int idx = 0; idx < zones; ++idx)
                data.ZoneSettings.Add(new TISF.ZoneSettings());
        }

        /// <summary>
        /// Sends each supported unit type to its own reader of the received frequency values. Unit
        /// types not in the switch leave the sensor unchanged.
        /// </summary>
        public void loadSensorFrequencySettings_GetValue(int sensorKey)
        {
            var sensorTriple = TMEMControl.getSensorLoadData(sensorKey);
            if (!(sensorTriple?.IsSMv2 ?? false))
                return; // not supported

            var sensor = sensorTriple.sensorSettings;
            var sensorID = sensor.SensorID;
            var bus = sensorTriple.bus;

            switch (sensor.UnitType)
            {
                case UnitType.SM_V2_IR_700:
                    loadSensorFrequencySettings_GetValue_11(sensor, bus);
                    break;

                case UnitType.SM_V2_FS_18z:
                    loadSensorFrequencySettings_GetValue_12(sensor, bus);
                    break;

                case UnitType.SM_V3_SM_200e:
                    loadSensorFrequencySettings_GetValue_9D(sensor, bus);
                    break;

                case UnitType.SM_V3_ISM_1000:
                    loadSensorFrequencySettings_GetValue_A1(sensor, bus);
                    break;

                case UnitType.XM_V1_XM_100:
                    loadSensorFrequencySettings_GetValue_A4(sensor, bus);
                    break;

                case UnitType.RS_V1_RS_200:
                    loadSensorFrequencySettings_GetValue_A7(sensor, bus);
                    break;
            }
        }
        /// <summary>
        /// Reads band, PRF and power from the 2000 group. Each field is updated only when its value
        /// was received and passes its check. Otherwise the previous setting is kept.
        /// </summary>
        void loadSensorFrequencySettings_GetValue_11(SensorSettings sensor, int bus)
        {
            IDeviceSWInfo SWInfo = Master?.GetDeviceProxy(sensor.Key)?.SWInfo();
            if (SWInfo == null)
                return;

            object val = 0;
            if (BatchHelper.GetReceivedUATParameterValue(bus, 0, 2000, 100, ref val, 0, 0, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value))
            {
                // The band index is clamped to 0..7 (a raw 9 becomes 7, a raw -2 becomes 0). It is
                // accepted only when SensorFrequencyUtil reports a positive frequency for that
                // index, sensor type and unit item. If it does not, band, bandwidth and type stay
                // as they were.
                int idx = Math.Min(7, Math.Max(0, Convert.ToInt32(val)));
                if (0 < SensorFrequencyUtil.Frequency(idx, sensor.SensorType, sensor.UnitItem))
                {
                    sensor.FrequencyBand = idx;
                    switch (SensorBeamUtil.ReferenceBeamType(sensor.SensorType))
                    {
                        // For the APD K/KA reference beam, the band index also picks the beam
                        // type. Bands above 3 select KA with 150 MHz, and the rest select K with
                        // 75 MHz. For example, band 5 gives KA at 150 MHz and band 2 gives K at 75
                        // MHz.
                        case SensorBeamTypes.XM_V1_APD_K:
                        case SensorBeamTypes.XM_V1_APD_KA:
                            sensor.Bandwidth = 3 < sensor.FrequencyBand ? Bandwidth._150MHz : Bandwidth._75MHz;
                            sensor.SensorType = 3 < sensor.FrequencyBand ? SensorBeamTypes.XM_V1_APD_KA : SensorBeamTypes.XM_V1_APD_K;
                            break;

                        case SensorBeamTypes.SM_V2_Standard:
                        case SensorBeamTypes.SM_V2_Closerange:
                        case SensorBeamTypes.IGX_100R:
                        case SensorBeamTypes.IB_100R:
                            sensor.Bandwidth = Bandwidth._75MHz;
                            break;

                        // The other listed beam types get a fixed bandwidth regardless of band.
                        // Beam types not listed keep their current bandwidth.
                        case SensorBeamTypes.IBG_100R:
                        case SensorBeamTypes.IBG_100R_F2:
                            sensor.Bandwidth = Bandwidth._150MHz;
                            break;

                        case SensorBeamTypes.SM_V3_ISM_1000:
                        case SensorBeamTypes.SM_V3_ISM_1000_HF:
                            sensor.Bandwidth = Bandwidth._150MHz;
                            break;

                        case SensorBeamTypes.SM_V3_RS_200:
                        case SensorBeamTypes.SM_V3_RS_200_HF:
                            sensor.Bandwidth = Bandwidth._75MHz;
                            break;
                    }
                }
            }

            if (BatchHelper.GetReceivedUATParameterValue(bus, 0, 2000, 101, ref val, 0, 0, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value))
            {
                // Only PRF set IDs 0 and 1 are accepted. Any other received value leaves PRFSetID
                // unchanged.
                int prfID = Convert.ToInt32(val);
                if ((prfID >= 0) && (prfID <= 1))
                    sensor.PRFSetID = prfID;
            }

            // The received value is cast to DBMSelection without a range check.
            if (BatchHelper.GetReceivedUATParameterValue(bus, 0, 2000, 104, ref val, 0, 0, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value))
                sensor.PowerSelector = (DBMSelection)Convert.ToInt32(val);
        }
        /// <summary>
        /// Reads the FS-18z frequency settings. Firmware that passes the 600 version check is
        /// handled by loadSensorFrequencySettings_GetValue_12_6, and this method then returns.
        /// Older firmware is read from the 3016 group written by sendSensorFrequencySettings.
        /// </summary>
        void loadSensorFrequencySettings_GetValue_12(SensorSettings sensor, int bus)
        {
            IDeviceSWInfo SWInfo = Master?.GetDeviceProxy(sensor.Key)?.SWInfo();
            if (SWInfo == null)
                return;

            if (VersionUtil.IsVersion(SWInfo, 600))
            {
                loadSensorFrequencySettings_GetValue_12_6(sensor, bus);
                return;
            }

            object val = 0;
            object val1 = 0;

            // val is reused below for the 3016/10 read, so the power value has to be consumed here
            // first.
            if (BatchHelper.GetReceivedUATParameterValue(bus, 0, 3016, 7, ref val, 0, 0, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value))
                sensor.PowerSelector = (DBMSelection)Convert.ToInt32(val);

            // Band, beam type and bandwidth change only if both 3016/10 (in val) and 3016/1 (in
            // val1) were received. If either is missing, all three keep their current values.
            if (BatchHelper?.GetReceivedUATParameterValue(bus, 0, 3016, 10, ref val, 0, 0, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value) ?? false)
            {
                if (BatchHelper?.GetReceivedUATParameterValue(bus, 0, 3016, 1, ref val1, 0, 0, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value) ?? false)
                {
                    uint wfMode = Convert.ToUInt32(val1);
                    sensor.FrequencyBand = SensorFrequencyUtil.WFModeFShift2FreqBand_12(wfMode, Convert.ToUInt32(val));

                    // Only the listed values 0, 1, 2 and 6 set a new beam type, adjusted for the
                    // sensor's DBM. Any other value leaves SensorType as it was.
                    switch (wfMode)
                    {
                        case 0:
                            sensor.SensorType = SensorBeamUtil.AdjustedBeamType(SensorBeamTypes.SM_V3_200E_WF_0, sensor.DBM);
                            break;

                        case 1:
                            sensor.SensorType = SensorBeamUtil.AdjustedBeamType(SensorBeamTypes.SM_V3_200E_WF_1, sensor.DBM);
                            break;

                        case 2:
                            sensor.SensorType = SensorBeamUtil.AdjustedBeamType(SensorBeamTypes.SM_V3_200E_WF_2, sensor.DBM);
                            break;

                        case 6:
                            sensor.SensorType = SensorBeamUtil.AdjustedBeamType(SensorBeamTypes.SM_V3_200E_WF_6, sensor.DBM);
                            break;
                    }

                    // Bands 3 and 4 map to 150 MHz, and 0–2, 5 and 6 map to 75 MHz. Any other band
                    // index keeps the current bandwidth.
                    switch (sensor.FrequencyBand)
                    {
                        case 0:
                        case 1:
                        case 2:
                        case 5:
                        case 6:
                            sensor.Bandwidth = Bandwidth._75MHz;
                            break;

                        case 3:
                        case 4:
                            sensor.Bandwidth = Bandwidth._150MHz;
                            break;
                    }
                }
            }

            if (BatchHelper.GetReceivedUATParameterValue(bus, 0, 3016, 4, ref val, 0, 0, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value))
            {
                // As in the 2000-group reader, PRF IDs outside 0..1 are ignored.
                int prfID = Convert.ToInt32(val);
                if ((prfID >= 0) && (prfID <= 1))
                    sensor.PRFSetID = prfID;
            }
        }
    }
}
