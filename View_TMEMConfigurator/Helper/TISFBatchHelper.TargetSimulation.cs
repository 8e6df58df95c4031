/*
 * Turns radar target, R³ and filter simulation on and off and sends, fills or reads back their
 * settings, all as UAT messages whose numbers depend on the sensor's user interface ID. The start
 * and stop methods look up the device info for a sensor key through Master, switch the target
 * display in TMEMControl's settings, then send the mode through a per-interface switch. The
 * settings methods get the device info and sensor data for a key from TMEMControl, then pass them
 * by interface to helpers that queue a DeviceBatch or read values back. Failures come back as
 * resource error strings rather than exceptions. Mode numbers differ by path: starting or stopping
 * uses 0 for off, while the settings paths use 0 for all three groups.
 */
using System;
using SmartFrame;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using static SmartFrame.Basic.SMSInterfaceUtils;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Modules.View.DataRecorder;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.App.Settings.Module.View;
using System.Threading;

using SmartFrame.Modules.View.RALBETOCommand.Batch;
namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
    public partial class TISFBatchHelper : IDisposable
    {
        /// <summary>
        /// Sends two batched DaemonQuery actions, one for UAT 2032 and then one for 2028, with a
        /// value picked from mode. Mode 0 or any value outside 1–4 writes 0 to both. Mode 1 writes
        /// 3 to 2032, mode 2 writes 1, and mode 3 writes 4. Mode 4 writes 1 to 2028 instead. This
        /// mapping does not match the one setTargetSimulationIfc uses for ufc1200. If BatchHelper
        /// is null, the ?. operator skips both calls.
        /// </summary>
        public void SetSimulationUMRR12Ufc10(IDeviceSWInfo SWInfo, int mode)
        {
            // The default label shares case 0's block, so any unknown mode has the same effect as
            // mode 0.
            switch (mode)
            {
                default:
                case 0:
                    {
                        BatchHelper?.BatchSingleUATAction(SWInfo.BusNr, SWInfo.DeviceID, 2032, 0, 0, MessageType.DaemonQuery, 0, 0, SWInfo, 1000, (InterfaceID)SWInfo.UserIfcID.Value);
                        BatchHelper?.BatchSingleUATAction(SWInfo.BusNr, SWInfo.DeviceID, 2028, 0, 0, MessageType.DaemonQuery, 0, 0, SWInfo, 1000, (InterfaceID)SWInfo.UserIfcID.Value);
                        break;
                    }
                case 1:
                    {
                        BatchHelper?.BatchSingleUATAction(SWInfo.BusNr, SWInfo.DeviceID, 2032, 0, 3, MessageType.DaemonQuery, 0, 0, SWInfo, 1000, (InterfaceID)SWInfo.UserIfcID.Value);
                        BatchHelper?.BatchSingleUATAction(SWInfo.BusNr, SWInfo.DeviceID, 2028, 0, 0, MessageType.DaemonQuery, 0, 0, SWInfo, 1000, (InterfaceID)SWInfo.UserIfcID.Value);
                        break;
                    }
                case 2:
                    {
                        BatchHelper?.BatchSingleUATAction(SWInfo.BusNr, SWInfo.DeviceID, 2032, 0, 1, MessageType.DaemonQuery, 0, 0, SWInfo, 1000, (InterfaceID)SWInfo.UserIfcID.Value);
                        BatchHelper?.BatchSingleUATAction(SWInfo.BusNr, SWInfo.DeviceID, 2028, 0, 0, MessageType.DaemonQuery, 0, 0, SWInfo, 1000, (InterfaceID)SWInfo.UserIfcID.Value); 
                        break;
                    }
                case 3:
                    {
                        BatchHelper?.BatchSingleUATAction(SWInfo.BusNr, SWInfo.DeviceID, 2032, 0, 4, MessageType.DaemonQuery, 0, 0, SWInfo, 1000, (InterfaceID)SWInfo.UserIfcID.Value);
                        BatchHelper?.BatchSingleUATAction(SWInfo.BusNr, SWInfo.DeviceID, 2028, 0, 0, MessageType.DaemonQuery, 0, 0, SWInfo, 1000, (InterfaceID)SWInfo.UserIfcID.Value);
                        break;
                    }
                case 4:
                    {
                        BatchHelper?.BatchSingleUATAction(SWInfo.BusNr, SWInfo.DeviceID, 2032, 0, 0, MessageType.DaemonQuery, 0, 0, SWInfo, 1000, (InterfaceID)SWInfo.UserIfcID.Value);
                        // Mode 4 is the only case that sends a nonzero value to 2028 while 2032
                        // gets 0.
                        BatchHelper?.BatchSingleUATAction(SWInfo.BusNr, SWInfo.DeviceID, 2028, 0, 1, MessageType.DaemonQuery, 0, 0, SWInfo, 1000, (InterfaceID)SWInfo.UserIfcID.Value); 
                        break;
                    }
            }
        }

        /// <summary>
        /// Mode 0 restores the saved target display and turns the sensor's simulation off. The
        /// three Start methods below differ only in the mode they pass, 1 to 3.
        /// </summary>
        public void StopTargetSimulation(int sKey)
        {
            setTargetSimulation(sKey, 0);
        }

        public void StartTargetSimulation(int sKey)
        {
            setTargetSimulation(sKey, 1);
        }

        public void StartRCubeSimulation(int sKey)
        {
            setTargetSimulation(sKey, 2);
        }

        public void StartFilterSimulation(int sKey)
        {
            setTargetSimulation(sKey, 3);
        }

        /// <summary>
        /// The display changes before the device lookup, so it is preserved or restored even when
        /// Master has no proxy for sKey. In that case SWInfo ends up null and the overload below
        /// returns without sending anything.
        /// </summary>
        private void setTargetSimulation(int sKey, int mode)
        {
            setTargetDisplay(sKey, mode != 0);
            IDeviceSWInfo SWInfo = Master.GetDeviceProxy(sKey)?.SWInfo();
            setTargetSimulation(SWInfo, mode);
        }

        private void setTargetSimulation(IDeviceSWInfo SWInfo, int mode)
        {
            if (SWInfo == null)
                return;
            setTargetSimulationIfc(SWInfo, mode);
        }

        /// <summary>
        /// When On is true, saves the current target display through tisf, then makes each object
        /// channel of the sensor draw targets with UsageType 0. When On is false, restores what was
        /// saved. A start must therefore come before its stop for there to be anything to restore.
        /// </summary>
        private void setTargetDisplay(int sKey, bool On)
        {
            if (On)
            {
                tisf.PreserveTargetDisplay(TMEMControl, sKey);
                foreach (int objChl in TISFSettings.GetListOfObjectChannels(TMEMControl, sKey))
                {
                    // Skips negative channel numbers and any beyond the end of the SensorDrawing
                    // list, so bad entries from GetListOfObjectChannels cannot throw an index
                    // error.
                    if (0 <= objChl && TMEMControl.Settings.SensorDrawing.Count > objChl)
                    {
                        SensorDrawingSettings sdrs = TMEMControl.Settings.SensorDrawing[objChl];
                        sdrs.DrawTargets = true;
                        sdrs.UsageType = 0;
                    }
                }
            }
            else
                tisf.RestoreTargetDisplay(TMEMControl, sKey);
            // Blocks the calling thread for 100 ms whether the display was turned on or off.
            Thread.Sleep(100);
        }

        /// <summary>
        /// Here mode picks which settings groups to send: 0 for all, 1 for target, 2 for R³, 3 for
        /// filter. It returns the interface helper's result. If the sensor key has no hardware send
        /// data, it returns the invalid-device message, formatted with the name prefix followed by
        /// the key (for example the prefix plus "3" for key 3).
        /// </summary>
        public string SendTargetSimSettings(int sensorKey, int mode = 0)
        {
            var sData = TMEMControl.getHWSensorSendData(sensorKey);
            if (sData == null)
                return string.Format(Resources.BGW_InvalidDeviceInfo, SensorSettings.DefaultNamePrefix + sensorKey);
            return sendTargetSimSettings(sData, mode);
        }

        /// <summary>
        /// Uses Item1 as the device info and the sensorSettings of Item2 as the values to send.
        /// </summary>
        private string sendTargetSimSettings(Tuple<IDeviceSWInfo, SensorCompleteData,SensorCompleteData> sData, int mode)
        {
            return SendTargetSimSettingsIfc(sData.Item1, sData.Item2.sensorSettings, mode);
        }

        /// <summary>
        /// Queues queries for the chosen groups. The answers are read later with
        /// LoadTargetSimSettings_GetValues.
        /// </summary>
        public string LoadTargetSimSettings_Fill(int sensorKey, int mode = 0)
        {
            var sData = TMEMControl.getHWSensorSendData(sensorKey);
            if (sData == null)
                return string.Format(Resources.BGW_InvalidDeviceInfo, SensorSettings.DefaultNamePrefix + sensorKey);
            return loadTargetSimSettings_Fill(sData, mode);
        }

        private string loadTargetSimSettings_Fill(Tuple<IDeviceSWInfo, SensorCompleteData,SensorCompleteData> sData, int mode)
        {
            return LoadTargetSimSettingsIfc_Fill(sData.Item2, sData.Item1, mode);
        }

        /// <summary>
        /// Reads from TMEMControl's load data rather than its send data, and uses Item3 of that
        /// tuple as the place where values are stored.
        /// </summary>
        public string LoadTargetSimSettings_GetValues(int sensorKey, int mode = 0)
        {
            var sData = TMEMControl.getHWSensorLoadData(sensorKey);
            if (sData == null)
                return string.Format(Resources.BGW_InvalidDeviceInfo, SensorSettings.DefaultNamePrefix + sensorKey);
            return loadTargetSimSettings_GetValues(sData, mode);
        }

        private string loadTargetSimSettings_GetValues(Tuple<IDeviceSWInfo, SensorCompleteData,SensorCompleteData> sData, int mode)
        {
            return LoadTargetSimSettingsIfc_GetValues(sData.Item3, sData.Item1, mode);
        }

        /// <summary>
        /// Turns simulation on or off with the UAT numbers each interface expects. Unknown
        /// interfaces fall through the switch and nothing is sent for them, but the direct-debug
        /// switch has already been set by then.
        /// </summary>
        private void setTargetSimulationIfc(IDeviceSWInfo SWInfo, int mode)
        {
            if (SWInfo == null || !SWInfo.UserIfcID.IsDefined)
                return;
            // Runs before any simulation message, with true for every nonzero mode.
            setDebugDirect(SWInfo, mode != 0);
            switch ((InterfaceID)SWInfo.UserIfcID.Value)
            {
                // For this interface each simulation kind has its own parameter: 410 for target,
                // 430 for R³ and 450 for filter. Starting one sets only its own parameter to 1 and
                // leaves the other two unchanged.
                case InterfaceID.ufc1218:
                {
                    switch (mode)
                    {
                        case 1:
                        {
                            BatchHelper?.BatchSingleUATAction(SWInfo.BusNr, SWInfo.DeviceID, 2000, 410, 1, MessageType.DaemonQuery, 0, 0, SWInfo, 600, InterfaceID.ufc1218); // Mode = 1 : Target simulation
                            break;
                        }
                        case 2:
                        {
                            BatchHelper?.BatchSingleUATAction(SWInfo.BusNr, SWInfo.DeviceID, 2000, 430, 1, MessageType.DaemonQuery, 0, 0, SWInfo, 600, InterfaceID.ufc1218); // Mode = 2 : R³ simulation 
                            break;
                        }
                        case 3:
                        {
                            BatchHelper?.BatchSingleUATAction(SWInfo.BusNr, SWInfo.DeviceID, 2000, 450, 1, MessageType.DaemonQuery, 0, 0, SWInfo, 600, InterfaceID.ufc1218); // Mode = 3: Filter simulation
                            break;
                        }
                        // Mode 0, and any mode outside 1–3, clears all three parameters in turn
                        // rather than only the active one.
                        default:
                        case 0:
                        {
                            BatchHelper?.BatchSingleUATAction(SWInfo.BusNr, SWInfo.DeviceID, 2000, 410, 0, MessageType.DaemonQuery, 0, 0, SWInfo, 600, InterfaceID.ufc1218); // Mode = 0 : No simulation
                            BatchHelper?.BatchSingleUATAction(SWInfo.BusNr, SWInfo.DeviceID, 2000, 430, 0, MessageType.DaemonQuery, 0, 0, SWInfo, 600, InterfaceID.ufc1218);
                            BatchHelper?.BatchSingleUATAction(SWInfo.BusNr, SWInfo.DeviceID, 2000, 450, 0, MessageType.DaemonQuery, 0, 0, SWInfo, 600, InterfaceID.ufc1218);
                            break;
                        }
                    }
                    break;
                }
                // For this interface, and for the two below it, one parameter takes the mode as
                // its value. Modes 2 and 3 are renumbered first, so the values sent are 0, 1, 3
                // and 4. Other modes pass through unchanged.
                case InterfaceID.ufc1054:
                {
                    switch (mode)
                    {
                        // Rewrites mode, then jumps to the shared send below, so R³ goes out as 3
                        // and filter as 4.
                        case 2: // Mode = 2 : R³ simulation 
                            mode = 3;
                            goto default;
                        case 3: // Mode = 3: Filter simulation
                            mode = 4;
                            goto default;
                        case 0: // Mode = 0 : No simulation
                        case 1: // Mode = 1 : Target simulation                            
                        default:
                            object discarded = null;
                            // Sent as a query, not an action. The reply written into discarded is
                            // not used afterwards.
                            BatchHelper?.BatchSingleUATQuery(SWInfo.BusNr, SWInfo.DeviceID, 2000, 353, mode, MessageType.DaemonQuery, ref discarded, 0, 0, SWInfo, 700, InterfaceID.ufc1054); // Mode = 1 : Target simulation, mode = 0 : No simulation
                            break;
                    }
                    break;
                }
                case InterfaceID.ufc1216:
                    {
                        switch (mode)
                        {
                            case 2: // Mode = 2 : R³ simulation 
                                mode = 3;
                                goto default;
                            case 3: // Mode = 3: Filter simulation
                                mode = 4;
                                goto default;
                            case 0: // Mode = 0 : No simulation
                            case 1: // Mode = 1 : Target simulation                            
                            default:
                                // Same renumbering and parameter as ufc1054, but sent as an action
                                // with 200 in place of 700.
                                BatchHelper?.BatchSingleUATAction(SWInfo.BusNr, SWInfo.DeviceID, 2000, 353, mode, MessageType.DaemonQuery, 0, 0, SWInfo, 200, InterfaceID.ufc1216); // Mode = 1 : Target simulation, mode = 0 : No simulation
                                break;
                        }
                        break;
                    }
                case InterfaceID.ufc1200:
                {
                    switch (mode)
                    {
                        case 2: // Mode = 2 : R³ simulation 
                            mode = 3;
                            goto default;
                        case 3: // Mode = 3: Filter simulation
                            mode = 4;
                            goto default;
                        case 0: // Mode = 0 : No simulation
                        case 1: // Mode = 1 : Target simulation                            
                        default:
                            // This interface uses UAT 2032, parameter 0, and 100, rather than
                            // 2000/353.
                            BatchHelper?.BatchSingleUATAction(SWInfo.BusNr, SWInfo.DeviceID, 2032, 0, mode, MessageType.DaemonQuery, 0, 0, SWInfo, 100, InterfaceID.ufc1200); // Mode = 1 : Target simulation, mode = 0 : No simulation
                            break;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Chooses the send helper by interface: ufc1218 uses the "11" helpers, ufc1054 the "12"
        /// helpers, ufc1216 "A4" and ufc1200 "A7". If SWInfo is null, its interface ID is
        /// undefined, or the interface is none of these four, it returns errInvalidSensorInterface.
        /// </summary>
        public string SendTargetSimSettingsIfc(IDeviceSWInfo SWInfo, SensorSettings s, int mode = 0)
        {
            if (SWInfo != null && SWInfo.UserIfcID.IsDefined)
            {
                switch ((InterfaceID)SWInfo.UserIfcID.Value)
                {
                    case InterfaceID.ufc1218:
                        return sendTargetSimSettings11(SWInfo, s, mode);
                    case InterfaceID.ufc1054:
                        return sendTargetSimSettings12(SWInfo, s, mode);
                    case InterfaceID.ufc1216:
                        return sendTargetSimSettingsA4(SWInfo, s, mode);
                    case InterfaceID.ufc1200:
                        return sendTargetSimSettingsA7(SWInfo, s, mode);
                }
            }
            return Resources.errInvalidSensorInterface;

        }

        /// <summary>
        /// Uses the same interface choice as SendTargetSimSettingsIfc, but starts queries for the
        /// values instead of writing them.
        /// </summary>
        public string LoadTargetSimSettingsIfc_Fill(SensorCompleteData scd, IDeviceSWInfo SWInfo, int mode = 0)
        {
            if (SWInfo != null && SWInfo.UserIfcID.IsDefined)
            {
                switch ((InterfaceID)SWInfo.UserIfcID.Value)
                {
                    case InterfaceID.ufc1218:
                        return loadTargetSimSettings11_Fill(SWInfo, scd, mode);
                    case InterfaceID.ufc1054:
                        return loadTargetSimSettings12_Fill(SWInfo, scd, mode);
                    case InterfaceID.ufc1216:
                        return loadTargetSimSettingsA4_Fill(SWInfo, scd, mode);
                    case InterfaceID.ufc1200:
                        return loadTargetSimSettingsA7_Fill(SWInfo, scd, mode);
                }
            }
            return Resources.errInvalidSensorInterface;
        }

        /// <summary>
        /// Uses the same interface choice, and copies values that have already been queried into
        /// scd.
        /// </summary>
        public string LoadTargetSimSettingsIfc_GetValues(SensorCompleteData scd, IDeviceSWInfo SWInfo, int mode = 0)
        {
            if (SWInfo != null && SWInfo.UserIfcID.IsDefined)
            {
                switch ((InterfaceID)SWInfo.UserIfcID.Value)
                {
                    case InterfaceID.ufc1218:
                        return loadTargetSimSettings11_GetValues(SWInfo, scd, mode);
                    case InterfaceID.ufc1054:
                        return loadTargetSimSettings12_GetValues(SWInfo, scd, mode);
                    case InterfaceID.ufc1216:
                        return loadTargetSimSettingsA4_GetValues(SWInfo, scd, mode);
                    case InterfaceID.ufc1200: 
                        return loadTargetSimSettingsA7_GetValues(SWInfo, scd, mode);
                }
            }
            return Resources.errInvalidSensorInterface;
        }

        /// <summary>
        /// Puts every UAT write for the chosen groups into one DeviceBatch and hands it to
        /// BatchHelper once. On success it returns an empty string. For example, mode 0 adds the
        /// target, R³ and filter writes in that order.
        /// </summary>
        private string sendTargetSimSettings12(IDeviceSWInfo SWInfo, SensorSettings s, int mode)
        {
            DeviceBatch db = new DeviceBatch(SWInfo);
            switch (mode)
            {
                case 0:
                {
                    sendTargetSettings12(db, s);
                    sendRCubeSettings12(db, s);
                    sendFilterSettings12(db, s);
                    break;
                }
                case 1:
                {
                    sendTargetSettings12(db, s);
                    break;
                }
                case 2:
                {
                    sendRCubeSettings12(db, s);
                    break;
                }
                case 3:
                {
                    sendFilterSettings12(db, s);
                    break;
                }
                // An unknown mode returns the error before the batch is queued, so nothing is
                // sent.
                default:
                {
                    return Resources.errInvalidSimulationMode;
                }
            }
            BatchHelper.AddDeviceBatch(db);
            return string.Empty;
        }
        /// <summary>
        /// Builds query entries the same way as sendTargetSimSettings12. Mode 0 asks for all three
        /// groups in one batch.
        /// </summary>
        private string loadTargetSimSettings12_Fill(IDeviceSWInfo SWInfo, SensorCompleteData scd, int mode)
        {
            DeviceBatch db = new DeviceBatch(SWInfo);
            switch (mode)
            {
                case 0:
                {
                    loadTargetSettings12_Fill(db);
                    loadRCubeSettings12_Fill(db);
                    loadFilterSettings12_Fill(db);
                    break;
                }
                case 1:
                {
                    loadTargetSettings12_Fill(db);
                    break;
                }
                case 2:
                {
                    loadRCubeSettings12_Fill(db);
                    break;
                }
                case 3:
                {
                    loadFilterSettings12_Fill(db);
                    break;
                }
                default:
                {
                    return Resources.errInvalidSimulationMode;
                }
            }
            BatchHelper.AddDeviceBatch(db);
            return string.Empty;
        }

        /// <summary>
        /// Sends no messages. Each group's getter works on scd.sensorSettings and returns an error
        /// string.
        /// </summary>
        private string loadTargetSimSettings12_GetValues(IDeviceSWInfo SWInfo, SensorCompleteData scd, int mode)
        {
            switch (mode)
            {
                case 0:
                {
                    // Mode 0 joins the three group results with newlines through JoinErrors, so
                    // errors from several groups are all reported together.
                    return ErrorStringUtils.JoinErrors(Environment.NewLine,
                                                       loadTargetSettings12_GetValues(SWInfo, scd.sensorSettings),
                                                       loadRCubeSettings12_GetValues(SWInfo, scd.sensorSettings),
                                                       loadFilterSettings12_GetValues(SWInfo, scd.sensorSettings));
                }
                case 1:
                {
                    return loadTargetSettings12_GetValues(SWInfo, scd.sensorSettings);
                }
                case 2:
                {
                    return loadRCubeSettings12_GetValues(SWInfo, scd.sensorSettings);
                }
                case 3:
                {
                    return loadFilterSettings12_GetValues(SWInfo, scd.sensorSettings);
                }
                default:
                {
                    return Resources.errInvalidSimulationMode;
                }
            }
        }

        // Target Simulation SMS UATs according to UMRR12

        private void sendTargetSettings12(DeviceBatch batch, SensorSettings s)
        {
            // The UMRR12 wrappers below pass 700 and ufc1054 to shared target and R³ helpers that
            // take the number and interface as arguments.
            sendTargetSettings_12_A4_A7_(batch, s, 700, InterfaceID.ufc1054);
        }
        private void loadTargetSettings12_Fill(DeviceBatch batch)
        {
            loadTargetSettings_12_A4_A7_Fill(batch, 700, InterfaceID.ufc1054);
        }
        private string loadTargetSettings12_GetValues(IDeviceSWInfo SWInfo, SensorSettings s)
        {
            return loadTargetSettings_12_A4_A7_GetValues(SWInfo, s, 700, InterfaceID.ufc1054);
        }

        // R³-Simulation SMS UATs according to UMRR12

        private void sendRCubeSettings12(DeviceBatch batch, SensorSettings s)
        {
            sendRCubeSettings_12_A4_A7_(batch, s, 700, InterfaceID.ufc1054);
        }
        private void loadRCubeSettings12_Fill(DeviceBatch batch)
        {
            loadRCubeSettings_12_A4_A7_Fill(batch, 700, InterfaceID.ufc1054);
        }
        private string loadRCubeSettings12_GetValues(IDeviceSWInfo SWInfo, SensorSettings s)
        {
            return loadRCubeSettings_12_A4_A7_GetValues(SWInfo, s, 700, InterfaceID.ufc1054);
        }

        // Filter Simulation SMS UATs according to UMRR12

        private void sendFilterSettings12(DeviceBatch batch, SensorSettings s)
        {
            // Writes the five scalar filter settings to 338–342. The log values go through
            // Convert.ToByte, which throws OverflowException for a numeric value outside 0–255.
            batch.AddUATEntry(2000, 338, Convert.ToByte(s.FilterSettings.LogLevel), MessageType.DaemonSetting, 0, 0, false, 700, InterfaceID.ufc1054);
            batch.AddUATEntry(2000, 339, Convert.ToByte(s.FilterSettings.LogCores), MessageType.DaemonSetting, 0, 0, false, 700, InterfaceID.ufc1054);
            batch.AddUATEntry(2000, 340, s.FilterSettings.Time, MessageType.DaemonSetting, 0, 0, false, 700, InterfaceID.ufc1054);
            batch.AddUATEntry(2000, 341, s.FilterSettings.TimeRange, MessageType.DaemonSetting, 0, 0, false, 700, InterfaceID.ufc1054);
            batch.AddUATEntry(2000, 342, Convert.ToByte(s.FilterSettings.LogService), MessageType.DaemonSetting, 0, 0, false, 700, InterfaceID.ufc1054);
            // Writes at most five speed-limit pairs. Pair i goes to 343+2i and 344+2i, so pair 0
            // uses 343/344 and pair 4 uses 351/352. A shorter array writes only the pairs it has.
            for (int i = 0; i < Math.Min(5, s.FilterSettings.FilterSpeedLimits.Length); i++)
            {
                int j = 2 * i;
                batch.AddUATEntry(2000, 343 + j, s.FilterSettings.FilterSpeedLimits[i].Item1, MessageType.DaemonSetting, 0, 0, false, 700, InterfaceID.ufc1054);
                batch.AddUATEntry(2000, 344 + j, s.FilterSettings.FilterSpeedLimits[i].Item2, MessageType.DaemonSetting, 0, 0, false, 700, InterfaceID.ufc1054);
            }
        }

        /// <summary>
        /// Queries the same numbers the filter send writes: 338–342 for the scalars.
        /// </summary>
        private void loadFilterSettings12_Fill(DeviceBatch batch)
        {
            batch.AddUATEntry(2000, 338, 0, MessageType.DaemonQuery, 0, 0, false, 700, InterfaceID.ufc1054);
            batch.AddUATEntry(2000, 339, 0, MessageType.DaemonQuery, 0, 0, false, 700, InterfaceID.ufc1054);
            batch.AddUATEntry(2000, 340, 0, MessageType.DaemonQuery, 0, 0, false, 700, InterfaceID.ufc1054);
            batch.AddUATEntry(2000, 341, 0, MessageType.DaemonQuery, 0, 0, false, 700, InterfaceID.ufc1054);
            batch.AddUATEntry(2000, 342, 0, MessageType.DaemonQuery, 0, 0, false, 700, InterfaceID.ufc1054);
            // Covers 343–352, the ten entries that five speed-limit pairs take. It queries all ten
            // whatever the length of the local array.
            for (int i = 0; i < 10; i++)
            {
                batch.AddUATEntry(2000, 343 + i, 0f, MessageType.DaemonQuery, 0, 0, false, 700, InterfaceID.ufc1054);
            }
        }
	}
}
