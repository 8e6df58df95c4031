/*
 * Builds batched UAT transfers for a sensor's simulation settings (filter speed limits, target
 * simulation and RCube simulation, all under group 2000) and copies the replies back. Each block
 * has three routines: a send that adds SetUAT entries with values from SensorSettings, a Fill that
 * adds GetUAT entries with zero placeholders for the same addresses, and a GetValues that writes
 * received values back into the SensorSettings object. GetValues looks each value up by bus,
 * device, address, vf and interface ID, so it must use the same vf and interface as the Fill. A
 * separate entry point resolves a sensor's device info before handing off to the statistics
 * sender.
 */
using SmartFrame.Basic;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using GMap.NET;
using System;
using System.Collections.Concurrent;
using System.Linq;
using static SmartFrame.Basic.SMSInterfaceUtils;

using SmartFrame.Modules.View.RALBETOCommand.Batch;
namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
    public partial class TISFBatchHelper : IDisposable
    {
        #region Send & Load
        /// <summary>
        /// The A7 wrappers pass InterfaceID.A7MonDataSrOne to the shared 12/11 routines. Send,
        /// Fill and GetValues all pass vf 100. The read lookup therefore
        /// uses the same vf as the entries the batch was filled with.
        /// </summary>
        private string loadTargetSettingsA7_GetValues(IDeviceSWInfo SWInfo, SensorSettings s)
        {
            return loadTargetSettings_12_A4_A7_GetValues(SWInfo, s, 100, InterfaceID.A7MonDataSrOne);
        }

        /// <summary>
        /// Adds the seven RCube SetUAT entries, addresses 355 to 361, for the A7 interface. The
        /// values are passed by value when this runs, so later edits to s do not change what was
        /// queued.
        /// </summary>
        private void sendRCubeSettingsA7(DeviceBatch batch, SensorSettings s)
        {
            sendRCubeSettings_12_A4_A7_(batch, s, 100, InterfaceID.A7MonDataSrOne);
        }

        /// <summary>
        /// Queues reads for addresses 355 to 361 only. loadRCubeSettingsA7_GetValues is the
        /// matching reader and must be called with the same SWInfo device whose batch this filled.
        /// </summary>
        private void loadRCubeSettingsA7_Fill(DeviceBatch batch)
        {
            loadRCubeSettings_12_A4_A7_Fill(batch, 100, InterfaceID.A7MonDataSrOne);
        }

        /// <summary>
        /// Updates s.RCubeSimulation in place and returns the empty string from the shared routine.
        /// </summary>
        private string loadRCubeSettingsA7_GetValues(IDeviceSWInfo SWInfo, SensorSettings s)
        {
            return loadRCubeSettings_12_A4_A7_GetValues(SWInfo, s, 100, InterfaceID.A7MonDataSrOne);
        }

        /// <summary>
        /// Adds up to five pairs of filter speed limits as SetUAT entries at 451 to 460 for the A7
        /// interface.
        /// </summary>
        private void sendFilterSettingsA7(DeviceBatch batch, SensorSettings s)
        {
            sendFilterSettings_11_A4_A7_(batch, s, 100, InterfaceID.A7MonDataSrOne);
        }

        /// <summary>
        /// Queues all ten filter limit reads, 451 to 460, for the A7 interface.
        /// </summary>
        private void loadFilterSettingsA7_Fill(DeviceBatch batch)
        {
            loadFilterSettings_11_A4_A7_Fill(batch, 100, InterfaceID.A7MonDataSrOne);
        }

        /// <summary>
        /// Writes the five received limit pairs into s.FilterSettings.FilterSpeedLimits; see the
        /// shared routine for how missing halves are handled.
        /// </summary>
        private string loadFilterSettingsA7_GetValues(IDeviceSWInfo SWInfo, SensorSettings s)
        {
            return loadFilterSettings_11_A4_A7_GetValues(SWInfo, s, 100, InterfaceID.A7MonDataSrOne);
        }



        /// <summary>
        /// Each tuple in FilterSpeedLimits is stored as two consecutive addresses, Item1 first and
        /// Item2 second, starting at 451.
        /// </summary>
        private void sendFilterSettings_11_A4_A7_(DeviceBatch batch, SensorSettings s, int vf, InterfaceID ifcID)
        {

            // Caps the loop at five pairs, the number of address slots from 451 to 460. A
            // three-element array writes only 451 to 456; any elements past the fifth are not
            // sent.
            for (int i = 0; i < Math.Min(5, s.FilterSettings.FilterSpeedLimits.Length); i++)
            {
                // Doubles the index because every pair uses two addresses. For i = 2, cmp is 4, so
                // Item1 goes to 455 and Item2 to 456.
                var cmp = 2 * i;
                batch.AddUATEntry(2000, 451 + cmp, s.FilterSettings.FilterSpeedLimits[i].Item1, MessageType.SetUAT, 0, 0, false, vf, ifcID);
                batch.AddUATEntry(2000, 452 + cmp, s.FilterSettings.FilterSpeedLimits[i].Item2, MessageType.SetUAT, 0, 0, false, vf, ifcID);
            }
        }

        /// <summary>
        /// The read side always requests the full range, whatever the array length was when the
        /// settings were sent.
        /// </summary>
        private void loadFilterSettings_11_A4_A7_Fill(DeviceBatch batch, int vf, InterfaceID ifcID)
        {
            // Reads 451 to 460 in order, which are the same ten addresses that five pairs occupy
            // on the send side. The float placeholder 0.0f only fills the value argument of a
            // GetUAT entry.
            for (int i = 0; i < 10; i++)
                batch.AddUATEntry(2000, 451 + i, 0.0f, MessageType.GetUAT, 0, 0, false, vf, ifcID);
        }
        /// <summary>
        /// Reads pairs 0 to 4 at fixed indexes, so FilterSpeedLimits must already hold at least
        /// five elements, or indexing throws. Each pair is looked up at 451 + 2k and 452 + 2k,
        /// matching the send layout.
        /// </summary>
        private string loadFilterSettings_11_A4_A7_GetValues(IDeviceSWInfo SWInfo, SensorSettings s, int vf, InterfaceID ifcID)
        {
            var i10 = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 451, 0, 0, SWInfo, fromVersion: vf, ifcID: ifcID);
            var i11 = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 452, 0, 0, SWInfo, fromVersion: vf, ifcID: ifcID);
            // Tuples are immutable, so the slot gets a new tuple. Each half falls back on its own:
            // if 451 came back but 452 returned null, Item1 takes the received value and Item2
            // keeps the old one.
            s.FilterSettings.FilterSpeedLimits[0] = new Tuple<float, float>(i10 == null ? s.FilterSettings.FilterSpeedLimits[0].Item1 : i10.Value, i11 == null ? s.FilterSettings.FilterSpeedLimits[0].Item2 : i11.Value);

            var i20 = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 453, 0, 0, SWInfo, fromVersion: vf, ifcID: ifcID);
            var i21 = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 454, 0, 0, SWInfo, fromVersion: vf, ifcID: ifcID);
            s.FilterSettings.FilterSpeedLimits[1] = new Tuple<float, float>(i20 == null ? s.FilterSettings.FilterSpeedLimits[1].Item1 : i20.Value, i21 == null ? s.FilterSettings.FilterSpeedLimits[1].Item2 : i21.Value);

            var i30 = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 455, 0, 0, SWInfo, fromVersion: vf, ifcID: ifcID);
            var i31 = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 456, 0, 0, SWInfo, fromVersion: vf, ifcID: ifcID);
            s.FilterSettings.FilterSpeedLimits[2] = new Tuple<float, float>(i30 == null ? s.FilterSettings.FilterSpeedLimits[2].Item1 : i30.Value, i31 == null ? s.FilterSettings.FilterSpeedLimits[2].Item2 : i31.Value);

            var i40 = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 457, 0, 0, SWInfo, fromVersion: vf, ifcID: ifcID);
            var i41 = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 458, 0, 0, SWInfo, fromVersion: vf, ifcID: ifcID);
            s.FilterSettings.FilterSpeedLimits[3] = new Tuple<float, float>(i40 == null ? s.FilterSettings.FilterSpeedLimits[3].Item1 : i40.Value, i41 == null ? s.FilterSettings.FilterSpeedLimits[3].Item2 : i41.Value);

            var i50 = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 459, 0, 0, SWInfo, fromVersion: vf, ifcID: ifcID);
            var i51 = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 460, 0, 0, SWInfo, fromVersion: vf, ifcID: ifcID);
            s.FilterSettings.FilterSpeedLimits[4] = new Tuple<float, float>(i50 == null ? s.FilterSettings.FilterSpeedLimits[4].Item1 : i50.Value, i51 == null ? s.FilterSettings.FilterSpeedLimits[4].Item2 : i51.Value);

            // No error text is produced; the result is always empty.
            return string.Empty;
        }

        /// <summary>
        /// Writes the seventeen target simulation fields to consecutive addresses 362 to 378, in
        /// the same order that the Fill and GetValues routines use.
        /// </summary>
        private void sendTargetSettings_12_A4_A7_(DeviceBatch batch, SensorSettings s, int vf, InterfaceID ifcId)
        {
            // Addresses 362 to 365 hold the four count and index fields that GetValues reads back
            // as UInt16.
            batch.AddUATEntry(2000, 362, s.TargetSimulation.NofLanes, MessageType.SetUAT, 0, 0, false, vf, ifcId);
            batch.AddUATEntry(2000, 363, s.TargetSimulation.NofTargetsPerLane, MessageType.SetUAT, 0, 0, false, vf, ifcId);
            batch.AddUATEntry(2000, 364, s.TargetSimulation.MinIndexOfPositiveSpeed, MessageType.SetUAT, 0, 0, false, vf, ifcId);
            batch.AddUATEntry(2000, 365, s.TargetSimulation.TargetListPortIdx, MessageType.SetUAT, 0, 0, false, vf, ifcId);
            batch.AddUATEntry(2000, 366, s.TargetSimulation.FirstLaneOffset, MessageType.SetUAT, 0, 0, false, vf, ifcId);
            // Addresses 366 to 377 are the geometry, speed, signal and variance fields that
            // GetValues reads back as floats.
            batch.AddUATEntry(2000, 367, s.TargetSimulation.LaneWidth, MessageType.SetUAT, 0, 0, false, vf, ifcId);
            batch.AddUATEntry(2000, 368, s.TargetSimulation.LaneLength, MessageType.SetUAT, 0, 0, false, vf, ifcId);
            batch.AddUATEntry(2000, 369, s.TargetSimulation.SpeedOuterLanes, MessageType.SetUAT, 0, 0, false, vf, ifcId);
            batch.AddUATEntry(2000, 370, s.TargetSimulation.SpeedDeltaPerLane, MessageType.SetUAT, 0, 0, false, vf, ifcId);
            batch.AddUATEntry(2000, 371, s.TargetSimulation.Noise, MessageType.SetUAT, 0, 0, false, vf, ifcId);
            batch.AddUATEntry(2000, 372, s.TargetSimulation.Power, MessageType.SetUAT, 0, 0, false, vf, ifcId);
            batch.AddUATEntry(2000, 373, s.TargetSimulation.RCS, MessageType.SetUAT, 0, 0, false, vf, ifcId);
            batch.AddUATEntry(2000, 374, s.TargetSimulation.VarAzimuthAngle, MessageType.SetUAT, 0, 0, false, vf, ifcId);
            batch.AddUATEntry(2000, 375, s.TargetSimulation.VarElevationAngle, MessageType.SetUAT, 0, 0, false, vf, ifcId);
            batch.AddUATEntry(2000, 376, s.TargetSimulation.VarRange, MessageType.SetUAT, 0, 0, false, vf, ifcId);
            batch.AddUATEntry(2000, 377, s.TargetSimulation.VarSpeed, MessageType.SetUAT, 0, 0, false, vf, ifcId);
            // TargetFlags is the last entry and is read back through the unsigned-integer getter.
            batch.AddUATEntry(2000, 378, s.TargetSimulation.TargetFlags, MessageType.SetUAT, 0, 0, false, vf, ifcId);
        }

        /// <summary>
        /// Queues one GetUAT per target simulation address. The placeholder literal follows the
        /// reader's type: integer 0 for 362 to 365 and 378, float 0.0f for 366 to 377.
        /// </summary>
        private void loadTargetSettings_12_A4_A7_Fill(DeviceBatch batch, int vf, InterfaceID ifcId)
        {
            batch.AddUATEntry(2000, 362, 0, MessageType.GetUAT, 0, 0, false, vf, ifcId);
            batch.AddUATEntry(2000, 363, 0, MessageType.GetUAT, 0, 0, false, vf, ifcId);
            batch.AddUATEntry(2000, 364, 0, MessageType.GetUAT, 0, 0, false, vf, ifcId);
            batch.AddUATEntry(2000, 365, 0, MessageType.GetUAT, 0, 0, false, vf, ifcId);
            // From here to 377 the placeholders are floats, matching the GetReceivedUATFloat
            // lookups.
            batch.AddUATEntry(2000, 366, 0.0f, MessageType.GetUAT, 0, 0, false, vf, ifcId);
            batch.AddUATEntry(2000, 367, 0.0f, MessageType.GetUAT, 0, 0, false, vf, ifcId);
            batch.AddUATEntry(2000, 368, 0.0f, MessageType.GetUAT, 0, 0, false, vf, ifcId);
            batch.AddUATEntry(2000, 369, 0.0f, MessageType.GetUAT, 0, 0, false, vf, ifcId);
            batch.AddUATEntry(2000, 370, 0.0f, MessageType.GetUAT, 0, 0, false, vf, ifcId);
            batch.AddUATEntry(2000, 371, 0.0f, MessageType.GetUAT, 0, 0, false, vf, ifcId);
            batch.AddUATEntry(2000, 372, 0.0f, MessageType.GetUAT, 0, 0, false, vf, ifcId);
            batch.AddUATEntry(2000, 373, 0.0f, MessageType.GetUAT, 0, 0, false, vf, ifcId);
            batch.AddUATEntry(2000, 374, 0.0f, MessageType.GetUAT, 0, 0, false, vf, ifcId);
            batch.AddUATEntry(2000, 375, 0.0f, MessageType.GetUAT, 0, 0, false, vf, ifcId);
            batch.AddUATEntry(2000, 376, 0.0f, MessageType.GetUAT, 0, 0, false, vf, ifcId);
            batch.AddUATEntry(2000, 377, 0.0f, MessageType.GetUAT, 0, 0, false, vf, ifcId);
            // The flags address returns to an integer placeholder, like its GetReceivedUATUInt
            // reader.
            batch.AddUATEntry(2000, 378, 0, MessageType.GetUAT, 0, 0, false, vf, ifcId);
        }

        /// <summary>
        /// Copies each received value into s.TargetSimulation, one address per field, using the
        /// same vf and interface ID that the fill used.
        /// </summary>
        private string loadTargetSettings_12_A4_A7_GetValues(IDeviceSWInfo SWInfo, SensorSettings s, int vf, InterfaceID ifcId)
        {
            // The null-coalescing fallback keeps the current field when the lookup returns null,
            // so a partial reply updates only the fields that arrived.
            s.TargetSimulation.NofLanes = BatchHelper.GetReceivedUATUInt16(SWInfo.BusNr, SWInfo.DeviceID, 2000, 362, 0, 0, SWInfo, fromVersion: vf, ifcID: ifcId) ?? s.TargetSimulation.NofLanes;
            s.TargetSimulation.NofTargetsPerLane = BatchHelper.GetReceivedUATUInt16(SWInfo.BusNr, SWInfo.DeviceID, 2000, 363, 0, 0, SWInfo, fromVersion: vf, ifcID: ifcId) ?? s.TargetSimulation.NofTargetsPerLane;
            s.TargetSimulation.MinIndexOfPositiveSpeed = BatchHelper.GetReceivedUATUInt16(SWInfo.BusNr, SWInfo.DeviceID, 2000, 364, 0, 0, SWInfo, fromVersion: vf, ifcID: ifcId) ?? s.TargetSimulation.MinIndexOfPositiveSpeed;
            s.TargetSimulation.TargetListPortIdx = BatchHelper.GetReceivedUATUInt16(SWInfo.BusNr, SWInfo.DeviceID, 2000, 365, 0, 0, SWInfo, fromVersion: vf, ifcID: ifcId) ?? s.TargetSimulation.TargetListPortIdx;
            s.TargetSimulation.FirstLaneOffset = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 366, 0, 0, SWInfo, fromVersion: vf, ifcID: ifcId) ?? s.TargetSimulation.FirstLaneOffset;
            s.TargetSimulation.LaneWidth = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 367, 0, 0, SWInfo, fromVersion: vf, ifcID: ifcId) ?? s.TargetSimulation.LaneWidth;
            s.TargetSimulation.LaneLength = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 368, 0, 0, SWInfo, fromVersion: vf, ifcID: ifcId) ?? s.TargetSimulation.LaneLength;
            s.TargetSimulation.SpeedOuterLanes = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 369, 0, 0, SWInfo, fromVersion: vf, ifcID: ifcId) ?? s.TargetSimulation.SpeedOuterLanes;
            s.TargetSimulation.SpeedDeltaPerLane = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 370, 0, 0, SWInfo, fromVersion: vf, ifcID: ifcId) ?? s.TargetSimulation.SpeedDeltaPerLane;
            s.TargetSimulation.Noise = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 371, 0, 0, SWInfo, fromVersion: vf, ifcID: ifcId) ?? s.TargetSimulation.Noise;
            s.TargetSimulation.Power = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 372, 0, 0, SWInfo, fromVersion: vf, ifcID: ifcId) ?? s.TargetSimulation.Power;
            s.TargetSimulation.RCS = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 373, 0, 0, SWInfo, fromVersion: vf, ifcID: ifcId) ?? s.TargetSimulation.RCS;
            s.TargetSimulation.VarAzimuthAngle = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 374, 0, 0, SWInfo, fromVersion: vf, ifcID: ifcId) ?? s.TargetSimulation.VarAzimuthAngle;
            s.TargetSimulation.VarElevationAngle = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 375, 0, 0, SWInfo, fromVersion: vf, ifcID: ifcId) ?? s.TargetSimulation.VarElevationAngle;
            s.TargetSimulation.VarRange = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 376, 0, 0, SWInfo, fromVersion: vf, ifcID: ifcId) ?? s.TargetSimulation.VarRange;
            s.TargetSimulation.VarSpeed = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 377, 0, 0, SWInfo, fromVersion: vf, ifcID: ifcId) ?? s.TargetSimulation.VarSpeed;
            // Uses the unsigned-integer getter rather than the UInt16 one, so flag values above
            // 65535 can be read back.
            s.TargetSimulation.TargetFlags = BatchHelper.GetReceivedUATUInt(SWInfo.BusNr, SWInfo.DeviceID, 2000, 378, 0, 0, SWInfo, fromVersion: vf, ifcID: ifcId) ?? s.TargetSimulation.TargetFlags;
            return string.Empty;
        }

        /// <summary>
        /// Writes the seven RCube simulation fields to 355 to 361; this block sits directly below
        /// the target simulation block, which starts at 362.
        /// </summary>
        private void sendRCubeSettings_12_A4_A7_(DeviceBatch batch, SensorSettings s, int vf, InterfaceID ifcID)
        {
            // The flag is sent as the number 1 or 0, not as a bool, and is read back with
            // GetReceivedUATUBool.
            batch.AddUATEntry(2000, 355, s.RCubeSimulation.IsMovingTarget ? 1 : 0, MessageType.SetUAT, 0, 0, false, vf, ifcID);
            batch.AddUATEntry(2000, 356, s.RCubeSimulation.XPosition, MessageType.SetUAT, 0, 0, false, vf, ifcID);
            batch.AddUATEntry(2000, 357, s.RCubeSimulation.FirstBorder, MessageType.SetUAT, 0, 0, false, vf, ifcID);
            batch.AddUATEntry(2000, 358, s.RCubeSimulation.SecondBorder, MessageType.SetUAT, 0, 0, false, vf, ifcID);
            batch.AddUATEntry(2000, 359, s.RCubeSimulation.Speed, MessageType.SetUAT, 0, 0, false, vf, ifcID);
            batch.AddUATEntry(2000, 360, s.RCubeSimulation.Level, MessageType.SetUAT, 0, 0, false, vf, ifcID);
            batch.AddUATEntry(2000, 361, s.RCubeSimulation.Noise, MessageType.SetUAT, 0, 0, false, vf, ifcID);
        }

        /// <summary>
        /// Mirrors the send layout: integer placeholder for the flag at 355, float placeholders for
        /// 356 to 361.
        /// </summary>
        private void loadRCubeSettings_12_A4_A7_Fill(DeviceBatch batch, int vf, InterfaceID ifcID)
        {
            batch.AddUATEntry(2000, 355, 0, MessageType.GetUAT, 0, 0, false, vf, ifcID);
            batch.AddUATEntry(2000, 356, 0.0f, MessageType.GetUAT, 0, 0, false, vf, ifcID);
            batch.AddUATEntry(2000, 357, 0.0f, MessageType.GetUAT, 0, 0, false, vf, ifcID);
            batch.AddUATEntry(2000, 358, 0.0f, MessageType.GetUAT, 0, 0, false, vf, ifcID);
            batch.AddUATEntry(2000, 359, 0.0f, MessageType.GetUAT, 0, 0, false, vf, ifcID);
            batch.AddUATEntry(2000, 360, 0.0f, MessageType.GetUAT, 0, 0, false, vf, ifcID);
            batch.AddUATEntry(2000, 361, 0.0f, MessageType.GetUAT, 0, 0, false, vf, ifcID);
        }

        /// <summary>
        /// Same pattern as the target reader: each field takes the received value, or keeps its
        /// current value when the getter returns null.
        /// </summary>
        private string loadRCubeSettings_12_A4_A7_GetValues(IDeviceSWInfo SWInfo, SensorSettings s, int vf, InterfaceID ifcID)
        {
            // Reads 355 back as a nullable bool through GetReceivedUATUBool, so the 1 or 0 written
            // by the send side turns back into the boolean IsMovingTarget.
            s.RCubeSimulation.IsMovingTarget = BatchHelper.GetReceivedUATUBool(SWInfo.BusNr, SWInfo.DeviceID, 2000, 355, 0, 0, SWInfo, fromVersion: vf, ifcID: ifcID) ?? s.RCubeSimulation.IsMovingTarget;
            s.RCubeSimulation.XPosition = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 356, 0, 0, SWInfo, fromVersion: vf, ifcID: ifcID) ?? s.RCubeSimulation.XPosition;
            s.RCubeSimulation.FirstBorder = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 357, 0, 0, SWInfo, fromVersion: vf, ifcID: ifcID) ?? s.RCubeSimulation.FirstBorder;
            s.RCubeSimulation.SecondBorder = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 358, 0, 0, SWInfo, fromVersion: vf, ifcID: ifcID) ?? s.RCubeSimulation.SecondBorder;
            s.RCubeSimulation.Speed = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 359, 0, 0, SWInfo, fromVersion: vf, ifcID: ifcID) ?? s.RCubeSimulation.Speed;
            s.RCubeSimulation.Level = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 360, 0, 0, SWInfo, fromVersion: vf, ifcID: ifcID) ?? s.RCubeSimulation.Level;
            s.RCubeSimulation.Noise = BatchHelper.GetReceivedUATFloat(SWInfo.BusNr, SWInfo.DeviceID, 2000, 361, 0, 0, SWInfo, fromVersion: vf, ifcID: ifcID) ?? s.RCubeSimulation.Noise;
            return string.Empty;
        }
        #endregion

        #region SensorSim
        /// <summary>
        /// Public entry point keyed by sensor. It looks up the sensor's data and device proxy and
        /// passes both on to sendSensorStatisticsSettingsV2.
        /// </summary>
        public void sendSensorStatisticsSettings(int sensorKey)
        {
            SensorCompleteData data = TMEMControl.getSensorData(sensorKey);
            // An unknown sensor key returns without sending anything and without raising an error.
            if (data == null) return;
            // The proxy is fetched from Master with the same key, so the data and the device info
            // refer to the same sensor.
            var deviceProxy = Master.GetDeviceProxy(sensorKey);
            // Resolves the IDeviceSWInfo from the proxy. That SWInfo supplies the bus number and
            // device ID that the batch lookups in this class are keyed on.
            sendSensorStatisticsSettingsV2(SmartFrame.Modules.DataPro.Commander.DeviceProxyUtil.SWInfo(deviceProxy), data);
        }
        #endregion
    }
}
