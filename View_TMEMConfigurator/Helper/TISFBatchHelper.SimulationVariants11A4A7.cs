/*
 * Moves target-simulation, R-cube simulation and speed-filter settings between a SensorSettings
 * object and a device, in three variants named 11, A4 and A7. For each variant, a send method and
 * a Fill method pick sections by mode (0 all three, 1 target, 2 R-cube, 3 filter). They add UAT
 * entries for those sections to one DeviceBatch and queue it with BatchHelper.AddDeviceBatch, and
 * the Fill entries carry zero values with MessageType.None. The matching GetValues method reads
 * back what BatchHelper reports as received for the same indexes and copies each value into the
 * settings, keeping the current value where nothing was received. Variant 11 has its own target
 * and R-cube code but forwards its filter section to a shared helper. A4 and A7 forward every
 * section to shared helpers and differ only in the number and interface ID they pass: 200 with
 * ID_12 for A4, 100 with ID_23 for A7, and 600 with ID_8 for variant 11.
 */
using SmartFrame.App.Manager;
using SmartFrame.Basic;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using System;
using System.Collections.Generic;
using System.Windows;

using SmartFrame.Modules.View.RALBETOCommand.Batch;
namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
    public partial class TISFBatchHelper : IDisposable
    {
        #region Varia 1-1
        /// <summary>
        /// Reads the speed-filter block into s.FilterSettings from indexes 338 to 352 under 2000,
        /// with 700 over interface ID_1, one field at a time. Any field whose reply is missing
        /// stays at its current value. It always returns an empty string, so a caller joining error
        /// texts never gets a failure from it.
        /// </summary>
        private string loadFilterSettings12_GetValues(IDeviceSWInfo SWInfo, SensorSettings s)
        {
            SpeedFilterSettings f = s.FilterSettings;
            // Time and TimeRange come from 340 and 341 as unsigned integers, and the ?? fallback
            // keeps the existing value when no reply is held.
            f.Time = BatchHelper.GetReceivedUATUInt(SWInfo.BusNr, SWInfo.DeviceID, 2000, 340, 0, 0, SWInfo, 700, SMSInterfaceUtils.InterfaceID.ID_1) ?? s.FilterSettings.Time;
            f.TimeRange = BatchHelper.GetReceivedUATUInt(SWInfo.BusNr, SWInfo.DeviceID, 2000, 341, 0, 0, SWInfo, 700, SMSInterfaceUtils.InterfaceID.ID_1) ?? s.FilterSettings.TimeRange;
            // logValue is reused for the three byte-sized fields: 338 for LogLevel, 339 for
            // LogCores and 342 for LogService. Each byte is cast straight to its enum type without
            // a range check, so the stored value is whatever byte arrived. A null reply leaves
            // that field untouched.
            byte? logValue = BatchHelper.GetReceivedUATUInt8(SWInfo.BusNr, SWInfo.DeviceID, 2000, 338, 0, 0, SWInfo, 700, SMSInterfaceUtils.InterfaceID.ID_1);
            if (logValue.HasValue)
                s.FilterSettings.LogLevel = (SpeedFilterSettings.FilterLogLevels)logValue.Value;
            logValue = BatchHelper.GetReceivedUATUInt8(SWInfo.BusNr, SWInfo.DeviceID, 2000, 339, 0, 0, SWInfo, 700, SMSInterfaceUtils.InterfaceID.ID_1);
            if (logValue.HasValue)
                s.FilterSettings.LogCores = (SpeedFilterSettings.FilterLogCores)logValue.Value;
            logValue = BatchHelper.GetReceivedUATUInt8(SWInfo.BusNr, SWInfo.DeviceID, 2000, 342, 0, 0, SWInfo, 700, SMSInterfaceUtils.InterfaceID.ID_1);
            if (logValue.HasValue)
                s.FilterSettings.LogService = (SpeedFilterSettings.FilterLogServices)logValue.Value;

            // Indexes 343 to 352 hold five lower/upper pairs, so slot i reads its lower bound from
            // 343 + 2i and its upper bound from 344 + 2i; slot 2, for example, uses 347 and 348.
            // FilterSpeedLimits is indexed 0 to 4 here, so it must already hold five entries.
            float? limit = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 343, 0, 0, SWInfo, 700, SMSInterfaceUtils.InterfaceID.ID_1);
            float lower0 = limit ?? s.FilterSettings.FilterSpeedLimits[0].Item1;
            limit = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 344, 0, 0, SWInfo, 700, SMSInterfaceUtils.InterfaceID.ID_1);
            float upper0 = limit ?? s.FilterSettings.FilterSpeedLimits[0].Item2;
            // A Tuple cannot be changed in place, so each slot is replaced with a new one built
            // from both halves, and a missing half falls back to that half of the old tuple. For
            // example, slot 0 at (1, 10) with 343 answering 5 and 344 silent becomes (5, 10).
            s.FilterSettings.FilterSpeedLimits[0] = new Tuple<float, float>(lower0, upper0);
            limit = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 345, 0, 0, SWInfo, 700, SMSInterfaceUtils.InterfaceID.ID_1);
            float lower1 = limit ?? s.FilterSettings.FilterSpeedLimits[1].Item1;
            limit = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 346, 0, 0, SWInfo, 700, SMSInterfaceUtils.InterfaceID.ID_1);
            float upper1 = limit ?? s.FilterSettings.FilterSpeedLimits[1].Item2;
            s.FilterSettings.FilterSpeedLimits[1] = new Tuple<float, float>(lower1, upper1);
            limit = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 347, 0, 0, SWInfo, 700, SMSInterfaceUtils.InterfaceID.ID_1);
            float lower2 = limit ?? s.FilterSettings.FilterSpeedLimits[2].Item1;
            limit = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 348, 0, 0, SWInfo, 700, SMSInterfaceUtils.InterfaceID.ID_1);
            float upper2 = limit ?? s.FilterSettings.FilterSpeedLimits[2].Item2;
            s.FilterSettings.FilterSpeedLimits[2] = new Tuple<float, float>(lower2, upper2);
            limit = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 349, 0, 0, SWInfo, 700, SMSInterfaceUtils.InterfaceID.ID_1);
            float lower3 = limit ?? s.FilterSettings.FilterSpeedLimits[3].Item1;
            limit = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 350, 0, 0, SWInfo, 700, SMSInterfaceUtils.InterfaceID.ID_1);
            float upper3 = limit ?? s.FilterSettings.FilterSpeedLimits[3].Item2;
            s.FilterSettings.FilterSpeedLimits[3] = new Tuple<float, float>(lower3, upper3);
            limit = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 351, 0, 0, SWInfo, 700, SMSInterfaceUtils.InterfaceID.ID_1);
            float lower4 = limit ?? s.FilterSettings.FilterSpeedLimits[4].Item1;
            limit = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 352, 0, 0, SWInfo, 700, SMSInterfaceUtils.InterfaceID.ID_1);
            float upper4 = limit ?? s.FilterSettings.FilterSpeedLimits[4].Item2;
            s.FilterSettings.FilterSpeedLimits[4] = new Tuple<float, float>(lower4, upper4);
            // Missing replies are not turned into error text here; they only leave the old values
            // in place.
            return string.Empty;
        }

        /// <summary>
        /// Queues one write batch holding the sections that mode selects. It returns an empty
        /// string once the batch is queued, or the invalid-simulation-mode resource text for any
        /// mode other than 0 to 3.
        /// </summary>
        private string sendTargetSimSettings11(IDeviceSWInfo SWInfo, SensorSettings s, int mode)
        {
            // A single batch per call means mode 0 sends the target, R-cube and filter entries
            // together, appended in that order.
            DeviceBatch batch = new DeviceBatch(SWInfo);
            switch (mode)
            {
                case 0:
                    sendTargetSettings11(batch, s);
                    sendRCubeSettings11(batch, s);
                    sendFilterSettings11(batch, s);
                    break;
                case 1:
                    sendTargetSettings11(batch, s);
                    break;
                case 2:
                    sendRCubeSettings11(batch, s);
                    break;
                case 3:
                    sendFilterSettings11(batch, s);
                    break;
                default:
                    // This return comes before AddDeviceBatch, so the batch created above is
                    // dropped and nothing is queued for an unknown mode.
                    return Properties.Resources.errInvalidSimulationMode;
            }
            BatchHelper.AddDeviceBatch(batch);
            return string.Empty;
        }

        /// <summary>
        /// Queues a batch of request entries for the sections chosen by mode, using the same
        /// numbering as sendTargetSimSettings11. loadTargetSimSettings11_GetValues only finds new
        /// values once replies to these entries have been received; until then it keeps the current
        /// settings.
        /// </summary>
        private string loadTargetSimSettings11_Fill(IDeviceSWInfo SWInfo, SensorCompleteData scd, int mode)
        {
            DeviceBatch batch = new DeviceBatch(SWInfo);
            switch (mode)
            {
                case 0:
                    loadTargetSettings11_Fill(batch);
                    loadRCubeSettings11_Fill(batch);
                    loadFilterSettings11_Fill(batch);
                    break;
                case 1:
                    loadTargetSettings11_Fill(batch);
                    break;
                case 2:
                    loadRCubeSettings11_Fill(batch);
                    break;
                case 3:
                    loadFilterSettings11_Fill(batch);
                    break;
                default:
                    // The error text is returned before anything is queued, the same as in the
                    // send method.
                    return Properties.Resources.errInvalidSimulationMode;
            }
            BatchHelper.AddDeviceBatch(batch);
            return string.Empty;
        }

        /// <summary>
        /// Builds no batch and only copies received values into scd.sensorSettings. For mode 0, C#
        /// evaluates all three section reads before JoinErrors combines their texts with newlines,
        /// so one section's error text does not stop the later sections from being read.
        /// </summary>
        private string loadTargetSimSettings11_GetValues(IDeviceSWInfo SWInfo, SensorCompleteData scd, int mode)
        {
            switch (mode)
            {
                case 0:
                    return ErrorStringUtils.JoinErrors(Environment.NewLine, loadTargetSettings11_GetValues(SWInfo, scd.sensorSettings), loadRCubeSettings11_GetValues(SWInfo, scd.sensorSettings), loadFilterSettings11_GetValues(SWInfo, scd.sensorSettings));
                case 1:
                    return loadTargetSettings11_GetValues(SWInfo, scd.sensorSettings);
                case 2:
                    return loadRCubeSettings11_GetValues(SWInfo, scd.sensorSettings);
                case 3:
                    return loadFilterSettings11_GetValues(SWInfo, scd.sensorSettings);
                default:
                    return Properties.Resources.errInvalidSimulationMode;
            }
        }
        #endregion

        #region Target
        /// <summary>
        /// Writes the lane count to 411 and the targets per lane to 412 as 16-bit entries, with 600
        /// over ID_8.
        /// </summary>
        private void sendTargetSettings11(DeviceBatch batch, SensorSettings s)
        {
            batch.AddUATEntry(2000, 411, s.TargetSimulation.NofLanes, MessageType.TYPE_16BIT, 0, 0, false, 600, SMSInterfaceUtils.InterfaceID.ID_8);
            batch.AddUATEntry(2000, 412, s.TargetSimulation.NofTargetsPerLane, MessageType.TYPE_16BIT, 0, 0, false, 600, SMSInterfaceUtils.InterfaceID.ID_8);
        }

        /// <summary>
        /// Uses the same two indexes, number and interface as the send method, but with value 0 and
        /// MessageType.None. These are the entries whose replies loadTargetSettings11_GetValues
        /// reads.
        /// </summary>
        private void loadTargetSettings11_Fill(DeviceBatch batch)
        {
            batch.AddUATEntry(2000, 411, 0, MessageType.None, 0, 0, false, 600, SMSInterfaceUtils.InterfaceID.ID_8);
            batch.AddUATEntry(2000, 412, 0, MessageType.None, 0, 0, false, 600, SMSInterfaceUtils.InterfaceID.ID_8);
        }

        /// <summary>
        /// Reads 411 and 412 as UInt16. Each field keeps its current value when no reply is held,
        /// and the method always returns an empty string.
        /// </summary>
        private string loadTargetSettings11_GetValues(IDeviceSWInfo SWInfo, SensorSettings s)
        {
            s.TargetSimulation.NofLanes = BatchHelper.GetReceivedUATUInt16(SWInfo.BusNr, SWInfo.DeviceID, 2000, 411, 0, 0, SWInfo, 600, SMSInterfaceUtils.InterfaceID.ID_8) ?? s.TargetSimulation.NofLanes;
            s.TargetSimulation.NofTargetsPerLane = BatchHelper.GetReceivedUATUInt16(SWInfo.BusNr, SWInfo.DeviceID, 2000, 412, 0, 0, SWInfo, 600, SMSInterfaceUtils.InterfaceID.ID_8) ?? s.TargetSimulation.NofTargetsPerLane;
            return string.Empty;
        }
        #endregion

        #region RCube
        /// <summary>
        /// Adds seven entries for 431 to 437 in order, all with TYPE_16BIT, 600 and ID_8. The bool
        /// IsMovingTarget is sent as 1 or 0, and the other fields are passed as they are.
        /// </summary>
        private void sendRCubeSettings11(DeviceBatch batch, SensorSettings s)
        {
            batch.AddUATEntry(2000, 431, s.RCubeSimulation.IsMovingTarget ? 1 : 0, MessageType.TYPE_16BIT, 0, 0, false, 600, SMSInterfaceUtils.InterfaceID.ID_8);
            batch.AddUATEntry(2000, 432, s.RCubeSimulation.XPosition, MessageType.TYPE_16BIT, 0, 0, false, 600, SMSInterfaceUtils.InterfaceID.ID_8);
            batch.AddUATEntry(2000, 433, s.RCubeSimulation.FirstBorder, MessageType.TYPE_16BIT, 0, 0, false, 600, SMSInterfaceUtils.InterfaceID.ID_8);
            batch.AddUATEntry(2000, 434, s.RCubeSimulation.SecondBorder, MessageType.TYPE_16BIT, 0, 0, false, 600, SMSInterfaceUtils.InterfaceID.ID_8);
            batch.AddUATEntry(2000, 435, s.RCubeSimulation.Speed, MessageType.TYPE_16BIT, 0, 0, false, 600, SMSInterfaceUtils.InterfaceID.ID_8);
            batch.AddUATEntry(2000, 436, s.RCubeSimulation.Level, MessageType.TYPE_16BIT, 0, 0, false, 600, SMSInterfaceUtils.InterfaceID.ID_8);
            batch.AddUATEntry(2000, 437, s.RCubeSimulation.Noise, MessageType.TYPE_16BIT, 0, 0, false, 600, SMSInterfaceUtils.InterfaceID.ID_8);
        }

        /// <summary>
        /// Request entries for 431 to 437. Index 431 takes an int 0 and 432 to 437 take a float 0f,
        /// in step with GetValues reading 431 as a bool and the rest as floats.
        /// </summary>
        private void loadRCubeSettings11_Fill(DeviceBatch batch)
        {
            batch.AddUATEntry(2000, 431, 0, MessageType.None, 0, 0, false, 600, SMSInterfaceUtils.InterfaceID.ID_8);
            batch.AddUATEntry(2000, 432, 0f, MessageType.None, 0, 0, false, 600, SMSInterfaceUtils.InterfaceID.ID_8);
            batch.AddUATEntry(2000, 433, 0f, MessageType.None, 0, 0, false, 600, SMSInterfaceUtils.InterfaceID.ID_8);
            batch.AddUATEntry(2000, 434, 0f, MessageType.None, 0, 0, false, 600, SMSInterfaceUtils.InterfaceID.ID_8);
            batch.AddUATEntry(2000, 435, 0f, MessageType.None, 0, 0, false, 600, SMSInterfaceUtils.InterfaceID.ID_8);
            batch.AddUATEntry(2000, 436, 0f, MessageType.None, 0, 0, false, 600, SMSInterfaceUtils.InterfaceID.ID_8);
            batch.AddUATEntry(2000, 437, 0f, MessageType.None, 0, 0, false, 600, SMSInterfaceUtils.InterfaceID.ID_8);
        }

        /// <summary>
        /// Fills RCubeSimulation from 431 to 437, with 600 over ID_8, and always returns an empty
        /// string.
        /// </summary>
        private string loadRCubeSettings11_GetValues(IDeviceSWInfo SWInfo, SensorSettings s)
        {
            // Only a received value overrides the flag, so an unanswered 431 keeps the current
            // IsMovingTarget and does not clear it, the same as for the float fields below.
            s.RCubeSimulation.IsMovingTarget = BatchHelper.GetReceivedUATUBool(SWInfo.BusNr, SWInfo.DeviceID, 2000, 431, 0, 0, SWInfo, 600, SMSInterfaceUtils.InterfaceID.ID_8) ?? s.RCubeSimulation.IsMovingTarget;
            // Each index is read on its own, so a partial answer updates only the fields that
            // arrived. For example, replies for just 432 and 435 change XPosition and Speed and
            // leave the other four floats as they were.
            s.RCubeSimulation.XPosition = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 432, 0, 0, SWInfo, 600, SMSInterfaceUtils.InterfaceID.ID_8) ?? s.RCubeSimulation.XPosition;
            s.RCubeSimulation.FirstBorder = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 433, 0, 0, SWInfo, 600, SMSInterfaceUtils.InterfaceID.ID_8) ?? s.RCubeSimulation.FirstBorder;
            s.RCubeSimulation.SecondBorder = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 434, 0, 0, SWInfo, 600, SMSInterfaceUtils.InterfaceID.ID_8) ?? s.RCubeSimulation.SecondBorder;
            s.RCubeSimulation.Speed = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 435, 0, 0, SWInfo, 600, SMSInterfaceUtils.InterfaceID.ID_8) ?? s.RCubeSimulation.Speed;
            s.RCubeSimulation.Level = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 436, 0, 0, SWInfo, 600, SMSInterfaceUtils.InterfaceID.ID_8) ?? s.RCubeSimulation.Level;
            s.RCubeSimulation.Noise = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 437, 0, 0, SWInfo, 600, SMSInterfaceUtils.InterfaceID.ID_8) ?? s.RCubeSimulation.Noise;
            return string.Empty;
        }
        #endregion

        #region Filter
        /// <summary>
        /// The filter section of variant 11 forwards to the shared filter helper with 600 and ID_8,
        /// the same pair that this variant's own target and R-cube entries use.
        /// </summary>
        private void sendFilterSettings11(DeviceBatch batch, SensorSettings s)
        {
            sendFilterSettings_11_A4_A7_(batch, s, 600, SMSInterfaceUtils.InterfaceID.ID_8);
        }

        /// <summary>
        /// Request side of the same shared filter helper, with the same pair so the reads line up
        /// with the send.
        /// </summary>
        private void loadFilterSettings11_Fill(DeviceBatch batch)
        {
            loadFilterSettings_11_A4_A7_Fill(batch, 600, SMSInterfaceUtils.InterfaceID.ID_8);
        }

        /// <summary>
        /// Returns the shared helper's text unchanged, so any error it reports reaches the mode
        /// dispatcher as is.
        /// </summary>
        private string loadFilterSettings11_GetValues(IDeviceSWInfo SWInfo, SensorSettings s)
        {
            return loadFilterSettings_11_A4_A7_GetValues(SWInfo, s, 600, SMSInterfaceUtils.InterfaceID.ID_8);
        }
        #endregion varia 1-1

        #region Varia 1-2

        #region A4
        /// <summary>
        /// Same mode dispatch and invalid-mode handling as the variant 11 send, but each section
        /// goes through a shared helper with 200 and ID_12.
        /// </summary>
        private string sendTargetSimSettingsA4(IDeviceSWInfo SWInfo, SensorSettings s, int mode)
        {
            DeviceBatch batch = new DeviceBatch(SWInfo);
            switch (mode)
            {
                case 0:
                    sendTargetSettingsA4(batch, s);
                    sendRCubeSettingsA4(batch, s);
                    sendFilterSettingsA4(batch, s);
                    break;
                case 1:
                    sendTargetSettingsA4(batch, s);
                    break;
                case 2:
                    sendRCubeSettingsA4(batch, s);
                    break;
                case 3:
                    sendFilterSettingsA4(batch, s);
                    break;
                default:
                    return Properties.Resources.errInvalidSimulationMode;
            }
            // Queued only after the switch has added every selected section, so one call produces
            // one batch.
            BatchHelper.AddDeviceBatch(batch);
            return string.Empty;
        }

        /// <summary>
        /// Request counterpart of sendTargetSimSettingsA4 with the same mode numbering. Replies are
        /// read later by loadTargetSimSettingsA4_GetValues.
        /// </summary>
        private string loadTargetSimSettingsA4_Fill(IDeviceSWInfo SWInfo, SensorCompleteData scd, int mode)
        {
            DeviceBatch batch = new DeviceBatch(SWInfo);
            switch (mode)
            {
                case 0:
                    loadTargetSettingsA4_Fill(batch);
                    loadRCubeSettingsA4_Fill(batch);
                    loadFilterSettingsA4_Fill(batch);
                    break;
                case 1:
                    loadTargetSettingsA4_Fill(batch);
                    break;
                case 2:
                    loadRCubeSettingsA4_Fill(batch);
                    break;
                case 3:
                    loadFilterSettingsA4_Fill(batch);
                    break;
                default:
                    return Properties.Resources.errInvalidSimulationMode;
            }
            BatchHelper.AddDeviceBatch(batch);
            return string.Empty;
        }

        /// <summary>
        /// Mode 0 runs the target, R-cube and filter reads in that order before their texts are
        /// joined with newlines. Modes 1 to 3 return a single section's text.
        /// </summary>
        private string loadTargetSimSettingsA4_GetValues(IDeviceSWInfo SWInfo, SensorCompleteData scd, int mode)
        {
            switch (mode)
            {
                case 0:
                    return ErrorStringUtils.JoinErrors(Environment.NewLine, loadTargetSettingsA4_GetValues(SWInfo, scd.sensorSettings), loadRCubeSettingsA4_GetValues(SWInfo, scd.sensorSettings), loadFilterSettingsA4_GetValues(SWInfo, scd.sensorSettings));
                case 1:
                    return loadTargetSettingsA4_GetValues(SWInfo, scd.sensorSettings);
                case 2:
                    return loadRCubeSettingsA4_GetValues(SWInfo, scd.sensorSettings);
                case 3:
                    return loadFilterSettingsA4_GetValues(SWInfo, scd.sensorSettings);
                default:
                    return Properties.Resources.errInvalidSimulationMode;
            }
        }

        #region Target
        /// <summary>
        /// For A4, the target and R-cube sections use the _12_A4_A7_ helpers while the filter
        /// section uses the _11_A4_A7_ one, and all of them get 200 and ID_12.
        /// </summary>
        private void sendTargetSettingsA4(DeviceBatch batch, SensorSettings s)
        {
            sendTargetSettings_12_A4_A7_(batch, s, 200, SMSInterfaceUtils.InterfaceID.ID_12);
        }

        /// <summary>
        /// Must pass the same 200 and ID_12 as the send and GetValues wrappers so that requests and
        /// reads refer to the same entries.
        /// </summary>
        private void loadTargetSettingsA4_Fill(DeviceBatch batch)
        {
            loadTargetSettings_12_A4_A7_Fill(batch, 200, SMSInterfaceUtils.InterfaceID.ID_12);
        }

        private string loadTargetSettingsA4_GetValues(IDeviceSWInfo SWInfo, SensorSettings s)
        {
            return loadTargetSettings_12_A4_A7_GetValues(SWInfo, s, 200, SMSInterfaceUtils.InterfaceID.ID_12);
        }
        #endregion

        #region RCube
        /// <summary>
        /// Forwards to the shared R-cube writer with the A4 pair.
        /// </summary>
        private void sendRCubeSettingsA4(DeviceBatch batch, SensorSettings s)
        {
            sendRCubeSettings_12_A4_A7_(batch, s, 200, SMSInterfaceUtils.InterfaceID.ID_12);
        }

        private void loadRCubeSettingsA4_Fill(DeviceBatch batch)
        {
            loadRCubeSettings_12_A4_A7_Fill(batch, 200, SMSInterfaceUtils.InterfaceID.ID_12);
        }

        /// <summary>
        /// Returns the shared helper's result unchanged.
        /// </summary>
        private string loadRCubeSettingsA4_GetValues(IDeviceSWInfo SWInfo, SensorSettings s)
        {
            return loadRCubeSettings_12_A4_A7_GetValues(SWInfo, s, 200, SMSInterfaceUtils.InterfaceID.ID_12);
        }
        #endregion

        #region Filter
        /// <summary>
        /// A4 reuses the filter helper that variant 11 also calls, and only the pair differs: 200
        /// with ID_12 instead of 600 with ID_8.
        /// </summary>
        private void sendFilterSettingsA4(DeviceBatch batch, SensorSettings s)
        {
            sendFilterSettings_11_A4_A7_(batch, s, 200, SMSInterfaceUtils.InterfaceID.ID_12);
        }
        private void loadFilterSettingsA4_Fill(DeviceBatch batch)
        {
            loadFilterSettings_11_A4_A7_Fill(batch, 200, SMSInterfaceUtils.InterfaceID.ID_12);
        }

        private string loadFilterSettingsA4_GetValues(IDeviceSWInfo SWInfo, SensorSettings s)
        {
            return loadFilterSettings_11_A4_A7_GetValues(SWInfo, s, 200, SMSInterfaceUtils.InterfaceID.ID_12);
        }
        #endregion
        #endregion A4

        #region A7
        /// <summary>
        /// Same dispatch as the A4 send, and each A7 section wrapper supplies 100 and ID_23 to its
        /// helper.
        /// </summary>
        private string sendTargetSimSettingsA7(IDeviceSWInfo SWInfo, SensorSettings s, int mode)
        {
            DeviceBatch batch = new DeviceBatch(SWInfo);
            switch (mode)
            {
                case 0:
                    sendTargetSettingsA7(batch, s);
                    sendRCubeSettingsA7(batch, s);
                    sendFilterSettingsA7(batch, s);
                    break;
                case 1:
                    sendTargetSettingsA7(batch, s);
                    break;
                case 2:
                    sendRCubeSettingsA7(batch, s);
                    break;
                case 3:
                    sendFilterSettingsA7(batch, s);
                    break;
                default:
                    return Properties.Resources.errInvalidSimulationMode;
            }
            BatchHelper.AddDeviceBatch(batch);
            return string.Empty;
        }

        /// <summary>
        /// Request counterpart for A7 with the same mode numbering and invalid-mode result as the
        /// send method.
        /// </summary>
        private string loadTargetSimSettingsA7_Fill(IDeviceSWInfo SWInfo, SensorCompleteData scd, int mode)
        {
            DeviceBatch batch = new DeviceBatch(SWInfo);
            switch (mode)
            {
                case 0:
                    loadTargetSettingsA7_Fill(batch);
                    loadRCubeSettingsA7_Fill(batch);
                    loadFilterSettingsA7_Fill(batch);
                    break;
                case 1:
                    loadTargetSettingsA7_Fill(batch);
                    break;
                case 2:
                    loadRCubeSettingsA7_Fill(batch);
                    break;
                case 3:
                    loadFilterSettingsA7_Fill(batch);
                    break;
                default:
                    return Properties.Resources.errInvalidSimulationMode;
            }
            BatchHelper.AddDeviceBatch(batch);
            return string.Empty;
        }

        /// <summary>
        /// Mode 0 evaluates every section read before JoinErrors combines the texts with newlines.
        /// </summary>
        private string loadTargetSimSettingsA7_GetValues(IDeviceSWInfo SWInfo, SensorCompleteData scd, int mode)
        {
            switch (mode)
            {
                case 0:
                    return ErrorStringUtils.JoinErrors(Environment.NewLine, loadTargetSettingsA7_GetValues(SWInfo, scd.sensorSettings), loadRCubeSettingsA7_GetValues(SWInfo, scd.sensorSettings), loadFilterSettingsA7_GetValues(SWInfo, scd.sensorSettings));
                case 1:
                    return loadTargetSettingsA7_GetValues(SWInfo, scd.sensorSettings);
                case 2:
                    return loadRCubeSettingsA7_GetValues(SWInfo, scd.sensorSettings);
                case 3:
                    return loadFilterSettingsA7_GetValues(SWInfo, scd.sensorSettings);
                default:
                    return Properties.Resources.errInvalidSimulationMode;
            }
        }

        #region Target
        /// <summary>
        /// A7 uses the same target helper as A4 and differs only in passing 100 and ID_23.
        /// </summary>
        private void sendTargetSettingsA7(DeviceBatch batch, SensorSettings s)
        {
            sendTargetSettings_12_A4_A7_(batch, s, 100, SMSInterfaceUtils.InterfaceID.ID_23);
        }

        /// <summary>
        /// Keep 100 and ID_23 equal to the pair in sendTargetSettingsA7 so that the request entries
        /// address the same target indexes.
        /// </summary>
        private void loadTargetSettingsA7_Fill(DeviceBatch batch)
        {
            loadTargetSettings_12_A4_A7_Fill(batch, 100, SMSInterfaceUtils.InterfaceID.ID_23);
        }
        #endregion
        #endregion varia 1-2
        #endregion
    }
}
