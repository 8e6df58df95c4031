/*
 * Queues a radar sensor's position and simulation parameters into batches and copies the answers
 * back into its sensor settings. Position values use parameter group 2000 at indices 50–54, and
 * 56–60 for user interface ID 1. The read path uses indices 50–55 and synchronizes the settings
 * only if at least one answer arrived. Simulation changes go through SetSimulation: MRR12 units at
 * version 1000 or higher take their own path, and other units stop one simulation kind before
 * starting the other. Settings move in three steps: Send queues writes, Fill queues get requests,
 * and GetValues copies the received answers into the settings, with defaults for any that are
 * missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartFrame.App.Manager;
using SmartFrame.Basic;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Modules.View.SMSCommand;
using IfcID = SmartFrame.Basic.SMSInterfaceUtils.InterfaceID;
using SmartFrame.Modules.View.RALBETOCommand.Batch;

namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
    public partial class TISFBatchHelper : IDisposable
    {
        /// <summary>
        /// Queues position writes for one sensor into the shared batch helper. An invalid key, a
        /// missing device proxy or missing software info returns without queuing anything.
        /// </summary>
        public void sendSensorPositionSettings(int sensorKey)
        {
            if (!tisf.validSensorKey(sensorKey))
                return;

            // If Master is null, the null-conditional yields no device, so the method returns
            // early.
            var device = Master?.GetDeviceProxy(sensorKey);

            if (device == null)
                return;

            SensorSettings ss = tisf.Sensors[sensorKey];

            var bus = tisf.Bus(ss);
            var id = ss.SensorID;

            var position = ss.Position;
            var azimuth = Convert.ToSingle(new Angle180180(ss.Angle).Deg);
            var elevation = Convert.ToSingle(new Angle9090(ss.Elevation).Deg);

            // Without global coordinates, X, Y and azimuth are sent as zero. Height and elevation
            // keep their configured values.
            if (!DeviceProxyUtil.UseGlobalCoordinates(ss))
            {
                position.X = 0f;
                position.Y = 0f;
                azimuth = 0f;
            }

            // Software info is read only after the values are computed. If it is null, nothing at
            // all is queued.
            IDeviceSWInfo device_SW = device.SWInfo();
            if (device_SW == null)
                return;

            // The same user interface ID is passed with every entry of this sensor.
            var userIfcID = (IfcID)device_SW.UserIfcID.Value;
            // The azimuth at index 53 and the elevation at index 54 are the Angle180180 and
            // Angle9090 conversions of the settings values.
            BatchHelper.AddUATToBatch(bus, id, 2000, 50, Convert.ToSingle(position.X), MessageType.UATSetExt, device_SW, 0, userIfcID);
            BatchHelper.AddUATToBatch(bus, id, 2000, 51, Convert.ToSingle(position.Y), MessageType.UATSetExt, device_SW, 0, userIfcID);
            BatchHelper.AddUATToBatch(bus, id, 2000, 52, Convert.ToSingle(position.Z), MessageType.UATSetExt, device_SW, 0, userIfcID);
            BatchHelper.AddUATToBatch(bus, id, 2000, 53, azimuth, MessageType.UATSetExt, device_SW, 0, userIfcID);
            BatchHelper.AddUATToBatch(bus, id, 2000, 54, elevation, MessageType.UATSetExt, device_SW, 0, userIfcID);

            // Only devices with user interface ID 1 get the WGS and relative azimuth entries, and
            // these pass 700 where the position entries pass 0.
            if (1 == device_SW.UserIfcID.Value)
            {
                // With WGS disabled, zero tuples stand in for the coordinates. The null check then
                // passes and the relative azimuth is still sent, while indices 56–59 are skipped.
                // With WGS enabled, a null coordinate skips both the WGS entries and the relative
                // azimuth.
                var latitude = tisf.WGSCoordinatesEnabled ? ss.LatitudeParameter : new Tuple<int, float>(0, 0f);
                var longitude = tisf.WGSCoordinatesEnabled ? ss.LongitudeParameter : new Tuple<int, float>(0, 0f);
                if (!(latitude == null || longitude == null))
                {
                    if (tisf.WGSCoordinatesEnabled)
                    {
                        // Each coordinate goes out as two parameters: the integer part of the
                        // tuple first, then its float part.
                        BatchHelper.AddUATToBatch(bus, id, 2000, 56, latitude.Item1, MessageType.UATSetExt, device_SW, 700, userIfcID);
                        BatchHelper.AddUATToBatch(bus, id, 2000, 57, latitude.Item2, MessageType.UATSetExt, device_SW, 700, userIfcID);
                        BatchHelper.AddUATToBatch(bus, id, 2000, 58, longitude.Item1, MessageType.UATSetExt, device_SW, 700, userIfcID);
                        BatchHelper.AddUATToBatch(bus, id, 2000, 59, longitude.Item2, MessageType.UATSetExt, device_SW, 700, userIfcID);
                    }

                    // The sensor angle plus the map's north offset, e.g. an angle of 30 with north
                    // at 45 gives 75 before NormalizedAngle is applied.
                    var relativeAzimuth = Convert.ToSingle(new NormalizedAngle(ss.Angle + tisf.Location.Map.North).Deg);
                    BatchHelper.AddUATToBatch(bus, id, 2000, 60, relativeAzimuth, MessageType.UATSetExt, device_SW, 700, userIfcID);
                }
            }
        }

        /// <summary>
        /// Reads the received answers for group 2000 indices 50–55 back into the sensor's settings.
        /// It runs only when DoUpdateSensorPosition is set and the device and its software info
        /// exist.
        /// </summary>
        public void loadSensorPositionSettings_GetValues(int sensorKey)
        {
            if (!tisf.validSensorKey(sensorKey))
                return;

            var device = Master?.GetDeviceProxy(sensorKey);

            if (device == null || !DoUpdateSensorPosition)
                return;

            IDeviceSWInfo device_SW = device.SWInfo();
            if (device_SW == null)
                return;

            SensorSettings ss = tisf.Sensors[sensorKey];

            var bus = tisf.Bus(ss);
            var id = ss.SensorID;
            var position = ss.Position;
            float azimuth = ss.Angle;
            float elevation = ss.Elevation;
            float roll = ss.Roll;

            if (!DeviceProxyUtil.UseGlobalCoordinates(ss))
            {
                // This changes the helper's field, not a local copy, so the X, Y, longitude and
                // latitude flags stay cleared for later calls too. X, Y and roll are zeroed here,
                // while the send path zeroes azimuth instead.
                SensorPostionsToHandle = SensorPostionsToHandle &
                    ~(SensorPostionsFlags.X | SensorPostionsFlags.Y | SensorPostionsFlags.Longitude | SensorPostionsFlags.Latitude);
                position.X = 0f;
                position.Y = 0f;
                roll = 0f;
            }
            // This becomes true as soon as any single value has been received.
            bool updateSensordata = false;
            // retObj is reused by every read, and each successful call overwrites it.
            Object retObj = null;
            // A value is taken only if its flag is set and an answer was received. Otherwise the
            // local copy keeps the value from the settings. Roll at index 55 is only read here and
            // is never written by sendSensorPositionSettings.
            if (SensorPostionsToHandle.HasFlag(SensorPostionsFlags.Azimuth) &&
                BatchHelper.GetReceivedUATParameterValue(bus, id, 2000, 53, ref retObj, 0, 0, device_SW, 0, (IfcID)device_SW.UserIfcID.Value))
            {
                azimuth = Convert.ToSingle(new Angle180180(Convert.ToDouble(retObj)).Deg);
                updateSensordata = true;
            }
            if (SensorPostionsToHandle.HasFlag(SensorPostionsFlags.Elevation) &&
                BatchHelper.GetReceivedUATParameterValue(bus, id, 2000, 54, ref retObj, 0, 0, device_SW, 0, (IfcID)device_SW.UserIfcID.Value))
            {
                elevation = Convert.ToSingle(new Angle9090(Convert.ToDouble(retObj)).Deg);
                updateSensordata = true;
            }
            if (SensorPostionsToHandle.HasFlag(SensorPostionsFlags.Roll) &&
                BatchHelper.GetReceivedUATParameterValue(bus, id, 2000, 55, ref retObj, 0, 0, device_SW, 0, (IfcID)device_SW.UserIfcID.Value))
            {
                roll = Convert.ToSingle(new Angle180180(Convert.ToDouble(retObj)).Deg);
                updateSensordata = true;
            }
            if (SensorPostionsToHandle.HasFlag(SensorPostionsFlags.X) &&
                BatchHelper.GetReceivedUATParameterValue(bus, id, 2000, 50, ref retObj, 0, 0, device_SW, 0, (IfcID)device_SW.UserIfcID.Value))
            {
                // Position values are stored as plain doubles, while the angles pass through the
                // Angle wrappers.
                position.X = Convert.ToDouble(retObj);
                updateSensordata = true;
            }
            if (SensorPostionsToHandle.HasFlag(SensorPostionsFlags.Y) &&
                BatchHelper.GetReceivedUATParameterValue(bus, id, 2000, 51, ref retObj, 0, 0, device_SW, 0, (IfcID)device_SW.UserIfcID.Value))
            {
                position.Y = Convert.ToDouble(retObj);
                updateSensordata = true;
            }
            if (SensorPostionsToHandle.HasFlag(SensorPostionsFlags.Heigth) &&
                BatchHelper.GetReceivedUATParameterValue(bus, id, 2000, 52, ref retObj, 0, 0, device_SW, 0, (IfcID)device_SW.UserIfcID.Value))
            {
                position.Z = Convert.ToDouble(retObj);
                updateSensordata = true;
            }
            // If nothing arrived, the settings stay untouched. If anything arrived, all four
            // fields are written back, so a sensor without global coordinates gets X, Y and roll
            // of zero.
            if (updateSensordata)
            {
                ss.Position = position;
                ss.Angle = azimuth;
                ss.Elevation = elevation;
                ss.Roll = roll;

                // Master cannot be null here, because a null Master already returned before this
                // point.
                TISFSettings.SynchronizeSensor(Master.form.MDXControl, Master.settings.TISF, ss.Key, true);
            }
        }
        /// <summary>
        /// Stopping means switching to Operational, which turns off both object and target
        /// simulation on other units.
        /// </summary>
        public void StopSimulation(int sKey)
        {
            this.SetSimulation(sKey, SimulationMode.Operational);
        }
        /// <summary>
        /// MRR12 units at version 1000 or higher pass the mode as an integer to
        /// SetSimulationUMRR12Ufc10 and return. Every other case first stops the other simulation
        /// kind and then starts the requested one. A mode outside the listed cases does nothing.
        /// </summary>
        public void SetSimulation(int sKey, SimulationMode mode)
        {
            IDeviceSWInfo device = Master.GetDeviceProxy(sKey)?.SWInfo();
            // A null device does not return here. It falls through to the switch, and
            // setObjectSimulation then ignores the null.
            if (device != null && device.UnitType == UnitType.MRR12 && VersionUtil.IsVersion(VersionUtil.VersionMM(device), 1000, int.MaxValue))
            {
                this.SetSimulationUMRR12Ufc10(device, (int)mode);
                return;
            }
            switch (mode)
            {
                case SimulationMode.Operational:
                    {
                        StopObjectSimulation(sKey);
                        StopTargetSimulation(sKey);

                        break;
                    }
                case SimulationMode.ObjectSpline:
                    {
                        StopTargetSimulation(sKey);
                        StartSplineObjectSimulation(sKey);

                        break;
                    }
                case SimulationMode.ObjectLane:
                    {
                        StopTargetSimulation(sKey);
                        StartLaneObjectSimulation(sKey);

                        break;
                    }
                case SimulationMode.Filter:
                    {
                        StopObjectSimulation(sKey);
                        StartFilterSimulation(sKey);

                        break;
                    }
                case SimulationMode.RCube:
                    {
                        StopObjectSimulation(sKey);
                        StartRCubeSimulation(sKey);

                        break;
                    }
                case SimulationMode.Target:
                    {
                        StopObjectSimulation(sKey);
                        StartTargetSimulation(sKey);

                        break;
                    }
            }
        }
        /// <summary>
        /// Returns an error text, or whatever ErrorStringUtils.JoinErrors makes of the collected
        /// results. The target simulation argument follows the mode: Operational 0, Target 1, RCube
        /// 2, Filter 3. Operational sends both the object and the target settings. For an unknown
        /// sensor, e.g. key 5, the message names the default prefix followed by 5.
        /// </summary>
        public string SendSimulationSettings(int sKey, SimulationMode mode = SimulationMode.Operational)
        {
            var sendData = TMEMControl.getHWSensorSendData(sKey);
            if (sendData == null)
                return String.Format(Resources.BGW_InvalidDeviceInfo, SensorSettings.DefaultNamePrefix + "" + sKey);

            switch (mode)
            {
                case SimulationMode.ObjectSpline:
                case SimulationMode.ObjectLane:
                    return sendSimOSettings(sendData);
                case SimulationMode.Operational:
                    {
                        var errorList = new List<string>();
                        errorList.Add(sendSimOSettings(sendData));
                        errorList.Add(sendTargetSimSettings(sendData, 0));
                        return ErrorStringUtils.JoinErrors(Environment.NewLine, errorList.ToArray());
                    }
                case SimulationMode.Filter:
                    return sendTargetSimSettings(sendData, 3);
                case SimulationMode.RCube:
                    return sendTargetSimSettings(sendData, 2);
                case SimulationMode.Target:
                    return sendTargetSimSettings(sendData, 1);
                default:
                    return string.Format("{0}: {1}", sendData.Item2.sensorSettings.HMIName, Resources.errInvalidSimulationMode);
            }
        }
        /// <summary>
        /// Uses the same mode-to-argument mapping as SendSimulationSettings, but queues get
        /// requests, whose answers the GetValues step reads later.
        /// </summary>
        public string LoadSimulationSettings_Fill(int sKey, SimulationMode mode = SimulationMode.Operational)
        {
            var sendData = TMEMControl.getHWSensorSendData(sKey);
            if (sendData == null)
                return String.Format(Resources.BGW_InvalidDeviceInfo, SensorSettings.DefaultNamePrefix + "" + sKey);

            switch (mode)
            {
                case SimulationMode.ObjectSpline:
                case SimulationMode.ObjectLane:
                    return loadSimOSettings_Fill(sendData);
                case SimulationMode.Operational:
                    {
                        var errorList = new List<string>();
                        errorList.Add(loadSimOSettings_Fill(sendData));
                        errorList.Add(loadTargetSimSettings_Fill(sendData, 0));
                        return ErrorStringUtils.JoinErrors(Environment.NewLine, errorList.ToArray());
                    }
                case SimulationMode.Filter:
                    return loadTargetSimSettings_Fill(sendData, 3);
                case SimulationMode.RCube:
                    return loadTargetSimSettings_Fill(sendData, 2);
                case SimulationMode.Target:
                    return loadTargetSimSettings_Fill(sendData, 1);
                default:
                    return string.Format("{0}: {1}", sendData.Item2.sensorSettings.HMIName, Resources.errInvalidSimulationMode);
            }
        }
        /// <summary>
        /// Unlike the send and fill paths, this takes its data from getHWSensorLoadData.
        /// </summary>
        public string LoadSimulationSettings_GetValues(int sKey, SimulationMode mode = SimulationMode.Operational)
        {
            var sendData = TMEMControl.getHWSensorLoadData(sKey);
            if (sendData == null)
                return String.Format(Resources.BGW_InvalidDeviceInfo, SensorSettings.DefaultNamePrefix + "" + sKey);

            switch (mode)
            {
                case SimulationMode.ObjectSpline:
                case SimulationMode.ObjectLane:
                    return loadSimOSettings_GetValues(sendData);
                case SimulationMode.Operational:
                    {
                        var errorList = new List<string>();
                        errorList.Add(loadSimOSettings_GetValues(sendData));
                        errorList.Add(loadTargetSimSettings_GetValues(sendData, 0));
                        return ErrorStringUtils.JoinErrors(Environment.NewLine, errorList.ToArray());
                    }
                case SimulationMode.Filter:
                    return loadTargetSimSettings_GetValues(sendData, 3);
                case SimulationMode.RCube:
                    return loadTargetSimSettings_GetValues(sendData, 2);
                case SimulationMode.Target:
                    return loadTargetSimSettings_GetValues(sendData, 1);
                default:
                    return string.Format("{0}: {1}", sendData.Item2.sensorSettings.HMIName, Resources.errInvalidSimulationMode);
            }
        }





        /// <summary>
        /// Public entry for object simulation only. It resolves the sensor's send data and reports
        /// an unknown key as an error text.
        /// </summary>
        public string SendSimOSettings(int sensorKey)
        {
            var sendData = TMEMControl.getHWSensorSendData(sensorKey);
            if (sendData == null)
                return String.Format(Resources.BGW_InvalidDeviceInfo, SensorSettings.DefaultNamePrefix + "" + sensorKey);

            return sendSimOSettings(sendData);
        }

        private string sendSimOSettings(Tuple<IDeviceSWInfo, SensorCompleteData, SensorCompleteData> sData)
        {
            // The sensor data comes from the second tuple item and the device info from the first.
            return sendSimOSettingsRR(sData.Item2, sData.Item1);
        }
        public string LoadSimOSettings_Fill(int sensorKey)
        {
            var sendData = TMEMControl.getHWSensorSendData(sensorKey);
            if (sendData == null)
                return String.Format(Resources.BGW_InvalidDeviceInfo, SensorSettings.DefaultNamePrefix + "" + sensorKey);

            return loadSimOSettings_Fill(sendData);
        }
        private string loadSimOSettings_Fill(Tuple<IDeviceSWInfo, SensorCompleteData, SensorCompleteData> sData)
        {
            return loadSimOSettingsRR_Fill(sData.Item2, sData.Item1);
        }
        public string LoadSimOSettings_GetValues(int sensorKey)
        {
            var sendData = TMEMControl.getHWSensorLoadData(sensorKey);
            if (sendData == null)
                return String.Format(Resources.BGW_InvalidDeviceInfo, SensorSettings.DefaultNamePrefix + "" + sensorKey);

            return loadSimOSettings_GetValues(sendData);
        }
        private string loadSimOSettings_GetValues(Tuple<IDeviceSWInfo, SensorCompleteData, SensorCompleteData> sData)
        {
            // Reads into the third tuple item of the load data, not the second as the send and
            // fill paths do.
            return loadSimOSettingsRR_GetValues(sData.Item3, sData.Item1);
        }
        /// <summary>
        /// Parameter 218/8 carries the object simulation mode: 0 is off, 2 is spline and 1 is lane.
        /// </summary>
        public void StopObjectSimulation(int sKey)
        {
            this.setObjectSimulation(sKey, 0);
        }
        public void StartSplineObjectSimulation(int sKey)
        {
            this.setObjectSimulation(sKey, 2);
        }
        public void StartLaneObjectSimulation(int sKey)
        {
            this.setObjectSimulation(sKey, 1);
        }

        private void setObjectSimulation(int sKey, int mode)
        {
            IDeviceSWInfo device = Master.GetDeviceProxy(sKey)?.SWInfo();
            setObjectSimulation(device, mode);
        }
        /// <summary>
        /// MRR12 units at version 1000 or higher get nothing written here, which matches
        /// SetSimulation's separate path for them. If BatchHelper is null, the call is skipped.
        /// </summary>
        private void setObjectSimulation(IDeviceSWInfo SWInfo, int mode)
        {
            if (SWInfo == null || (SWInfo.UnitType == UnitType.MRR12 && VersionUtil.IsVersion(VersionUtil.VersionMM(SWInfo), 1000, int.MaxValue)))
                return;

            BatchHelper?.BatchSingleUATAction(SWInfo.BusNr, SWInfo.DeviceID, 218, 8, mode, MessageType.UATSet, 0, 0, SWInfo, 0, (IfcID)SWInfo.UserIfcID.Value);
        }

        /// <summary>
        /// Queues the lane count at 218/9 and the objects per lane at 218/10. Then for each of 8
        /// lanes it queues the speed at 11+i and the class at 19+i, so lane 0 uses 11 and 19 and
        /// lane 7 uses 18 and 26. The per-lane arrays need at least 8 entries.
        /// </summary>
        private string sendSimOSettingsRR(SensorCompleteData scd, IDeviceSWInfo SWInfo)
        {
            SensorSettings ss = scd.sensorSettings;
            var DBatch = new DeviceBatch(SWInfo);
            var userIfcID = (IfcID)SWInfo.UserIfcID.Value;
            DBatch.AddUATEntry(218, 9, ss.NbSimObjectLanes, MessageType.UATSetExt, 0, 0, false, 0, userIfcID);
            DBatch.AddUATEntry(218, 10, ss.NbSimObjectPerLane, MessageType.UATSetExt, 0, 0, false, 0, userIfcID);
            for (var i = 0; i < 8; i++)
            {
                DBatch.AddUATEntry(218, 11 + i, ss.SimObjectSpeedPerLane[i], MessageType.UATSetExt, 0, 0, false, 0, userIfcID);
                DBatch.AddUATEntry(218, 19 + i, ss.SimObjectClassPerLane[i], MessageType.UATSetExt, 0, 0, false, 0, userIfcID);
            }
            // The device batch is added before the optional definitions below.
            BatchHelper.AddDeviceBatch(DBatch);

            for (var i = 8; i <= 26; i++)
            {
              // Define optionals in case object simulation is not available
              BatchHelper.DefineOptionalParameter(SWInfo.BusNr, SWInfo.DeviceID, 218, i);
            }
            return string.Empty;
        }

        private string loadSimOSettingsRR_Fill(SensorCompleteData scd, IDeviceSWInfo SWInfo)
        {
            // Mirrors the send layout with get requests. The value 0f keeps the speed entries
            // float-typed, while the other entries use integer 0.
            var DBatch = new DeviceBatch(SWInfo);
            var userIfcID = (IfcID)SWInfo.UserIfcID.Value;
            DBatch.AddUATEntry(218, 9, 0, MessageType.UATGetExt, 0, 0, false, 0, userIfcID);
            DBatch.AddUATEntry(218, 10, 0, MessageType.UATGetExt, 0, 0, false, 0, userIfcID);
            for (var i = 0; i < 8; i++)
            {
                DBatch.AddUATEntry(218, 11 + i, 0f, MessageType.UATGetExt, 0, 0, false, 0, userIfcID);
                DBatch.AddUATEntry(218, 19 + i, 0, MessageType.UATGetExt, 0, 0, false, 0, userIfcID);
            }
            BatchHelper.AddDeviceBatch(DBatch);

            // Marks the same 8–26 range as the send path.
            for (var i = 8; i <= 26; i++)
            {
              BatchHelper.DefineOptionalParameter(SWInfo.BusNr, SWInfo.DeviceID, 218, i);
            }
            return string.Empty;
        }

        private string loadSimOSettingsRR_GetValues(SensorCompleteData scd, IDeviceSWInfo SWInfo)
        {
            SensorSettings ss = scd.sensorSettings;
            var id = ss.SensorID;
            var bus = scd.bus;
            var userIfcID = (IfcID)SWInfo.UserIfcID.Value;

            // If nothing was received, the defaults are 4 lanes and 5 objects per lane, and each
            // lane falls back to its entry in the DefSim arrays. The method always returns an
            // empty string.
            ss.NbSimObjectLanes = BatchHelper.GetReceivedUATUInt(bus, id, 218, 9, 0, 0, SWInfo, 0, userIfcID) ?? 4;
            ss.NbSimObjectPerLane = BatchHelper.GetReceivedUATUInt(bus, id, 218, 10, 0, 0, SWInfo, 0, userIfcID) ?? 5;
            for (int i = 0; i < 8; i++)
            {
                ss.SimObjectSpeedPerLane[i] = BatchHelper.GetReceivedUATFloat(bus, id, 218, 11 + i, 0, 0, SWInfo, 0, userIfcID) ?? SensorSettings.DefSimObjectSpeedPerLane[i];
                ss.SimObjectClassPerLane[i] = BatchHelper.GetReceivedUATUInt(bus, id, 218, 19 + i, 0, 0, SWInfo, 0, userIfcID) ?? SensorSettings.DefSimObjectClassPerLane[i];
            }
            return string.Empty;
        }
    }
}
