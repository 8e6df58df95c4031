/*
 * Queues device parameter reads and writes for sensors and applies the replies to their settings.
 * Reads are two-step: a _Fill method adds read entries to a DeviceBatch handed to BatchHelper, and
 * once that batch has run, the matching _GetValues method pulls the received values into the
 * SensorSettings, with fixed defaults when a value is missing. The send methods queue write
 * entries the same way. The debug and tracking toggles queue writes per sensor, and their Direct
 * variants also run the batch, wait and clear the received parameters. PolygonVersionConverter
 * moves track and target flag bits between the older layout and the SMv3 layout through static
 * scratch fields guarded by one lock. SensorUpdateDataManager collects one pending position update
 * per sensor key and starts a thread that runs Send.
 */
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Generic;
using static SmartFrame.Generic.Interfaces.HMIUtil;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media.Media3D;
using SmartFrame.Modules.View.RALBETOCommand.Batch;
using InterfaceID = SmartFrame.Basic.SMSInterfaceUtils.InterfaceID;

namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
    public partial class TISFBatchHelper : IDisposable
    {
        /// <summary>
        /// Does nothing when the sensor has no load data. Otherwise it passes the device's software
        /// info to the V2 fill, which returns early when that info is null.
        /// </summary>
        public void loadSensorStatisticsSettings_Fill(int sensorKey)
        {
            SensorCompleteData scd = TMEMControl.getSensorLoadData(sensorKey);
            if (scd == null)
                return;
            loadSensorStatisticsSettingsV2_Fill(Master.GetDeviceProxy(sensorKey).SWInfo(), scd);
        }
        /// <summary>
        /// Same lookup as the fill above. It should be called only after the batch queued by the
        /// fill has run, so that the received values are there to read.
        /// </summary>
        public void loadSensorStatisticsSettings_GetValues(int sensorKey)
        {
            SensorCompleteData scd = TMEMControl.getSensorLoadData(sensorKey);
            if (scd == null)
                return;

            loadSensorStatisticsSettingsV2_GetValues(Master.GetDeviceProxy(sensorKey).SWInfo(), scd);
        }
        /// <summary>
        /// Writes the statistics configuration in parameter group 3017. Index 1 gets the OR of the
        /// feature flags of every selected statistics entry, and index 4 gets the report interval.
        /// The writes are only queued; nothing is sent here.
        /// </summary>
        internal void sendSensorStatisticsSettingsV2(IDeviceSWInfo SWInfo, SensorCompleteData scd)
        {
            if (SWInfo == null)
                return;
            TISF.SensorSettings ss = scd.sensorSettings;
            DeviceBatch db = new DeviceBatch(SWInfo);

            // With nothing selected, only zero flags are written and the stored report interval on
            // the device is left as it is.
            if (ss.Statistics.Count == 0)
            {
                db.AddUATEntry(3017, 1, 0, MessageType.write, 0, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);
            }
            else
            {
                int flags = 0;
                // ss.Statistics holds indices into tisf.Statistics. Because OR is idempotent, a
                // duplicate index changes nothing. For example, features 3 and 4 combine to flags
                // 7.
                foreach (int a in ss.Statistics)
                {
                    flags |= (int)tisf.Statistics[a].ActiveStatisticsFeatures;
                }

                db.AddUATEntry(3017, 1, flags, MessageType.write, 0, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);
                db.AddUATEntry(3017, 4, ss.ReportInterval, MessageType.write, 0, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);
            }
            BatchHelper.AddDeviceBatch(db);
        }
        /// <summary>
        /// Queues reads of 3017/1 (features) and 3017/4 (interval). The value passed for index 4 is
        /// typed as a float, matching GetValues, which reads that index back with Convert.ToSingle.
        /// </summary>
        public void loadSensorStatisticsSettingsV2_Fill(IDeviceSWInfo SWInfo, SensorCompleteData scd)
        {
            if (SWInfo == null)
                return;
            TISF.SensorSettings ss = scd.sensorSettings;
            DeviceBatch db = new DeviceBatch(SWInfo);

            db.AddUATEntry(3017, 1, 0, MessageType.read, 0, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);
            db.AddUATEntry(3017, 4, 0f, MessageType.read, 0, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);

            BatchHelper.AddDeviceBatch(db);
        }
        /// <summary>
        /// Reads back the replies to the fill above. The bus comes from tisf.Bus and the device id
        /// from SensorID, unlike the trigger getter, which uses SWInfo.BusNr and SWInfo.DeviceID.
        /// </summary>
        public void loadSensorStatisticsSettingsV2_GetValues(IDeviceSWInfo SWInfo, SensorCompleteData scd)
        {
            if (SWInfo == null)
                return;

            TISF.SensorSettings ss = scd.sensorSettings;

            int bus = tisf.Bus(ss);
            int deviceid = ss.SensorID;

            // result is reused for both reads. Each assignment tests its own ret, so a failed
            // second read falls back to 300 instead of reusing the features value.
            object result = 0;
            bool ret = BatchHelper.GetReceivedUATParameterValue(bus, deviceid, 3017, 1, ref result, 0, 0, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value);
            // The raw integer is mapped through StatisticsSettings.getFeatures before the cast. A
            // missing reply turns on ALL_FEATURES.
            ss.ActiveStatisticsFeatures = ret ? (StatisticsFeatures)StatisticsSettings.getFeatures(Convert.ToInt32(result)) : StatisticsFeatures.ALL_FEATURES;

            ret = BatchHelper.GetReceivedUATParameterValue(bus, deviceid, 3017, 4, ref result, 0, 0, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value);
            ss.ReportInterval = ret ? Convert.ToSingle(result) : 300f;
        }
        /// <summary>
        /// The software info is looked up through ss.Key with a null-conditional call, so a sensor
        /// without a device proxy is skipped without queuing anything.
        /// </summary>
        internal void sendSensorTriggerSettingsV2(SensorCompleteData scd)
        {
            TISF.SensorSettings ss = scd.sensorSettings;

            IDeviceSWInfo SWInfo = Master.GetDeviceProxy(ss.Key)?.SWInfo();
            if (SWInfo == null)
                return;

            DeviceBatch db = new DeviceBatch(SWInfo);

            // Index 2 acts as an all-or-nothing trigger mask: 0 when no triggers are configured,
            // otherwise 255 (all eight low bits set), whatever the number of triggers.
            db.AddUATEntry(3017, 2, ss.Triggers.Count == 0 ? 0 : 255, MessageType.write, 0, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);
            BatchHelper.AddDeviceBatch(db);
        }
        public void loadSensorTriggerSettingsV2_Fill(SensorCompleteData scd)
        {
            TISF.SensorSettings ss = scd.sensorSettings;

            IDeviceSWInfo SWInfo = Master.GetDeviceProxy(ss.Key)?.SWInfo();
            if (SWInfo == null)
                return;

            DeviceBatch db = new DeviceBatch(SWInfo);

            db.AddUATEntry(3017, 2, 0, MessageType.read, 0, 0, false, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);
            BatchHelper.AddDeviceBatch(db);
        }
        /// <summary>
        /// Reads back the reply to loadSensorTriggerSettingsV2_Fill and maps it through
        /// TriggerSettings.getFeatures. A missing reply gives ALL_FEATURES.
        /// </summary>
        public void loadSensorTriggerSettingsV2_GetValues(SensorCompleteData scd)
        {
            TISF.SensorSettings ss = scd.sensorSettings;

            object result = 0;
            IDeviceSWInfo SWInfo = Master.GetDeviceProxy(ss.Key)?.SWInfo();
            if (SWInfo == null)
                return;

            bool ret = BatchHelper.GetReceivedUATParameterValue(SWInfo.BusNr, SWInfo.DeviceID, 3017, 2, ref result, 0, 0, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value);
            ss.ActiveTriggerFeatures = ret ? (TriggerFeatures)TriggerSettings.getFeatures(Convert.ToInt32(result)) : TriggerFeatures.ALL_FEATURES;
        }

        public void sendSensorEKTSDGSettings(int sensorKey)
        {
            if (!tisf.Sensors.ContainsKey(sensorKey))
                return;

            TISF.SensorSettings ss = tisf.Sensors[sensorKey];

            int speedProximityOff = ss.EKTSDG.SpeedFilter;
            if (99 < speedProximityOff)
                speedProximityOff = 99;

            if (ss.EKTSDG.IsApproaching)
            {
                if (speedProximityOff > 0)
                    speedProximityOff += 100;
            }
        }
        public void sendSensorEKTSDGTargetsMode(int sensorKey)
        {
            if (!tisf.Sensors.ContainsKey(sensorKey))
                return;
        }
        public void loadSensorEKTSDGSettings_Fill(int sensorKey)
        {
            if (!tisf.Sensors.ContainsKey(sensorKey))
                return;
        }
        public void loadSensorEKTSDGSettings_GetValues(int sensorKey)
        {
            if (!tisf.Sensors.ContainsKey(sensorKey))
                return;

            TISF.SensorSettings ss = tisf.Sensors[sensorKey];

            ss.EKTSDG.SpeedFilter = 0;
            ss.EKTSDG.IsApproaching = true;
        }

        /// <summary>
        /// Create supplies the intended defaults. A plain new AuxTrackingPar() would hold the
        /// enum's zero value, false and 0 instead of CENTER, true and 180.
        /// </summary>
        internal struct AuxTrackingPar
        {
            public ObjectAnchorLengthwiseModes Anchor;
            public bool CenterOnLine;
            public float MaxHoldTime;
            public static AuxTrackingPar Create()
            {
                return new AuxTrackingPar()
                {
                    Anchor = ObjectAnchorLengthwiseModes.CENTER,
                    MaxHoldTime = 180.0f,
                    CenterOnLine = true
                };
            }
        }
        #region PolygonVersionConverter

        /// <summary>
        /// Every public method copies the source flags and the current target flags into the static
        /// fields, runs one conversion and writes the targets back, all inside converterLock. The
        /// lock is needed because the scratch fields are shared by all callers. Reading the current
        /// targets first keeps the bits the conversion does not map. Every method returns true.
        /// </summary>
        public static class PolygonVersionConverter
        {
            /// <summary>
            /// The four fields below hold meaningful values only while converterLock is held by one
            /// of the Convert methods.
            /// </summary>
            private static object converterLock = new object();
            private static uint sourceTrack;
            private static uint sourceTarget;
            private static uint targetTrack;
            private static uint targetRadarDetection;

            public static bool ConvertFlagsToSMv3(PolygonSettings polygon)
            {
                lock (converterLock)
                {
                    sourceTrack = polygon.PolygonTrackFlagsInSpeedRange;
                    sourceTarget = polygon.PolygonTargetFlags;
                    // The existing SMv3 values are loaded so that bits outside the mapping survive
                    // the conversion.
                    targetTrack = polygon.PolygonTrackFlagsInSpeedRangeSMv3;
                    targetRadarDetection = polygon.PolygonRadarDetectionFlagsSMv3;

                    DoConversionToSMv3Flags();

                    polygon.PolygonTrackFlagsInSpeedRangeSMv3 = targetTrack;
                    polygon.PolygonRadarDetectionFlagsSMv3 = targetRadarDetection;
                }
                return true;
            }
            public static bool ConvertFlagsToSMv3(SensorSettings sensor)
            {
                lock (converterLock)
                {
                    sourceTrack = sensor.GeneralTrackFlag;
                    sourceTarget = sensor.GeneralTargetFlag;
                    targetTrack = sensor.GeneralTrackFlagSMv3;
                    targetRadarDetection = sensor.GeneralRadarDetectionFlagSMv3;

                    DoConversionToSMv3Flags();

                    sensor.GeneralTrackFlagSMv3 = targetTrack;
                    sensor.GeneralRadarDetectionFlagSMv3 = targetRadarDetection;
                }
                return true;
            }
            /// <summary>
            /// In this direction the roles flip: sourceTarget holds the SMv3 radar detection flags,
            /// and targetRadarDetection holds the older target flags being rebuilt.
            /// </summary>
            public static bool ConvertFlagsFromSMv3(PolygonSettings polygon)
            {
                lock (converterLock)
                {
                    sourceTrack = polygon.PolygonTrackFlagsInSpeedRangeSMv3;
                    sourceTarget = polygon.PolygonRadarDetectionFlagsSMv3;
                    targetTrack = polygon.PolygonTrackFlagsInSpeedRange;
                    targetRadarDetection = polygon.PolygonTargetFlags;

                    DoConversionFromSMv3Flags();

                    polygon.PolygonTrackFlagsInSpeedRange = targetTrack;
                    polygon.PolygonTargetFlags = targetRadarDetection;
                }
                return true;
            }
            public static bool ConvertFlagsFromSMv3(SensorSettings sensor)
            {
                lock (converterLock)
                {
                    sourceTrack = sensor.GeneralTrackFlagSMv3;
                    sourceTarget = sensor.GeneralRadarDetectionFlagSMv3;
                    targetTrack = sensor.GeneralTrackFlag;
                    targetRadarDetection = sensor.GeneralTargetFlag;

                    DoConversionFromSMv3Flags();

                    sensor.GeneralTrackFlag = targetTrack;
                    sensor.GeneralTargetFlag = targetRadarDetection;
                }
                return true;
            }

            /// <summary>
            /// Inverse of DoConversionToSMv3Flags. SMv3 track bits 1, 2 and 4 become track bits 1,
            /// 2 and 16, and bit 16384 becomes 256. SMv3 track bits 1024 to 8192 map, inverted,
            /// onto target bits 16 to 128. Radar detection bits 1, 2 and 8 become target bits 1, 2
            /// and 4. For example, sourceTrack 1025 sets track bit 1, clears target bit 16 and sets
            /// target bits 32, 64 and 128.
            /// </summary>
            public static void DoConversionFromSMv3Flags()
            {
                //track ones
                targetTrack = HandleFlag(sourceTrack, 1u, targetTrack, 1u);
                targetTrack = HandleFlag(sourceTrack, 2u, targetTrack, 2u);
                targetTrack = HandleFlag(sourceTrack, 4u, targetTrack, 16u);
                //radar detection (default-inverted) ones
                targetRadarDetection = HandleFlagInverted(sourceTrack, 1024u, targetRadarDetection, 16u);
                targetRadarDetection = HandleFlagInverted(sourceTrack, 2048u, targetRadarDetection, 32u);
                targetRadarDetection = HandleFlagInverted(sourceTrack, 4096u, targetRadarDetection, 64u);
                targetRadarDetection = HandleFlagInverted(sourceTrack, 8192u, targetRadarDetection, 128u);
                //other track ones
                targetTrack = HandleFlag(sourceTrack, 16384u, targetTrack, 256u);
                //radar detection  ones
                targetRadarDetection = HandleFlag(sourceTarget, 1u, targetRadarDetection, 1u);
                targetRadarDetection = HandleFlag(sourceTarget, 2u, targetRadarDetection, 2u);
                targetRadarDetection = HandleFlag(sourceTarget, 8u, targetRadarDetection, 4u);
            }
            /// <summary>
            /// Builds the SMv3 flags. Track bits 1, 2 and 16 become 1, 2 and 4, and bit 256 becomes
            /// 16384. Target bits 16 to 128 are written, inverted, into track bits 1024 to 8192.
            /// Target bits 1, 2 and 4 become radar detection bits 1, 2 and 8. For example,
            /// sourceTarget 0 sets all four inverted bits, adding 15360 to targetTrack.
            /// </summary>
            public static void DoConversionToSMv3Flags()
            {
                //track ones
                targetTrack = HandleFlag(sourceTrack, 1u, targetTrack, 1u);
                targetTrack = HandleFlag(sourceTrack, 2u, targetTrack, 2u);
                targetTrack = HandleFlag(sourceTrack, 16u, targetTrack, 4u);
                //reception status (default-inverted) ones
                targetTrack = HandleFlagInverted(sourceTarget, 16u, targetTrack, 1024u);
                targetTrack = HandleFlagInverted(sourceTarget, 32u, targetTrack, 2048u);
                targetTrack = HandleFlagInverted(sourceTarget, 64u, targetTrack, 4096u);
                targetTrack = HandleFlagInverted(sourceTarget, 128u, targetTrack, 8192u);
                //other track ones
                targetTrack = HandleFlag(sourceTrack, 256u, targetTrack, 16384u);
                //radar detection ones
                targetRadarDetection = HandleFlag(sourceTarget, 1u, targetRadarDetection, 1u);
                targetRadarDetection = HandleFlag(sourceTarget, 2u, targetRadarDetection, 2u);
                targetRadarDetection = HandleFlag(sourceTarget, 4u, targetRadarDetection, 8u);
            }

            /// <summary>
            /// Copies one flag: targetFlag is set only when every bit of sourceFlag is present in
            /// source, and cleared otherwise. All other target bits are returned unchanged.
            /// </summary>
            private static uint HandleFlag(uint source, uint sourceFlag, uint target, uint targetFlag)
            {
                if ((source & sourceFlag) == sourceFlag)
                {
                    target |= targetFlag;
                }
                else
                {
                    target &= ~targetFlag;
                }
                return target;
            }
            /// <summary>
            /// Mirror of HandleFlag: a present sourceFlag clears targetFlag, and an absent one sets
            /// it. For example, source 0 with targetFlag 1024 sets bit 1024.
            /// </summary>
            private static uint HandleFlagInverted(uint source, uint sourceFlag, uint target, uint targetFlag)
            {
                if ((source & sourceFlag) == sourceFlag)
                {
                    target &= ~targetFlag;
                }
                else
                {
                    target |= targetFlag;
                }
                return target;
            }
        }
        #endregion
        public void activateDebug(int sensorKey)
        {
            this.setDebug(sensorKey, true);
        }
        public void deactivateDebug(int sensorKey)
        {
            this.setDebug(sensorKey, false);
        }
        /// <summary>
        /// Queues the debug output writes for one sensor. Invalid keys and missing software info
        /// are skipped. In the IsVersion(300, int.MaxValue) range, 2000/200 gets the target list
        /// value, and 2000/210 is written with 64 only when activating, so deactivating leaves 210
        /// as it was. Outside that range, only 2000/210 is written, with 64 or 0.
        /// </summary>
        private void setDebug(int sensorKey, bool activate)
        {
            if (!tisf.validSensorKey(sensorKey))
                return;

            IDeviceSWInfo SWInfo = Master.GetDeviceProxy(sensorKey)?.SWInfo();
            if (SWInfo == null)
                return;

            if (SWInfo.IsVersion(300, int.MaxValue))
            {
                BatchHelper.AddWriteUATToBatch(SWInfo.BusNr, SWInfo.DeviceID, 2000, 200, this.getOutputControlTargetListValue(SWInfo, activate), 0, 0, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value);
                if (activate)
                    BatchHelper.AddWriteUATToBatch(SWInfo.BusNr, SWInfo.DeviceID, 2000, 210, 64, 0, 0, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value);
            }
            else
            {
                BatchHelper.AddWriteUATToBatch(SWInfo.BusNr, SWInfo.DeviceID, 2000, 210, (activate ? 64 : 0), 0, 0, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value);
            }
        }
        internal void setDebugDirect(TISF.SensorSettings[] sensors, bool activate)
        {
            this.setDebugDirect(getKeys(sensors), activate);
        }
        /// <summary>
        /// A null or empty key list returns before any batch is run. Otherwise it queues every
        /// sensor, runs the batch and waits for it, pauses 250 without blocking, and then discards
        /// the received parameters collected by this run.
        /// </summary>
        internal void setDebugDirect(int[] sensorKeys, bool activate)
        {
            if (sensorKeys == null || !sensorKeys.Any())
                return;

            foreach (var sk in sensorKeys)
            {
                this.setDebug(sk, activate);
            }
            BatchHelper.StartAndWaitForBatch();
            App.Settings.Module.HW.Clock.NoBlockingWaitFor(250);
            BatchHelper.ClearAllReceivedParameter();
        }
        /// <summary>
        /// Sends single queries right away instead of queuing them. Unlike setDebug, it also writes
        /// 2000/210 on newer firmware when deactivating, with 0.
        /// </summary>
        private void setDebugDirect(IDeviceSWInfo SWInfo, bool activate)
        {
            if (SWInfo.IsVersion(300, int.MaxValue))
            {
                BatchHelper.SendSingleUATQuery(SWInfo.BusNr, SWInfo.DeviceID, 2000, 200, this.getOutputControlTargetListValue(SWInfo, activate), MessageType.write, 0, 0, SWInfo, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);
            }
            BatchHelper.SendSingleUATQuery(SWInfo.BusNr, SWInfo.DeviceID, 2000, 210, (activate ? 64 : 0), MessageType.write, 0, 0, SWInfo, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);
        }
        /// <summary>
        /// Returns 0 when deactivating. When activating it returns 1, except for a
        /// SensorAndonOSPS20E in the IsVersion(800, int.MaxValue) range, which gets 1 on XBeneV3
        /// communication and 2 otherwise.
        /// </summary>
        private int getOutputControlTargetListValue(IDeviceSWInfo SWInfo, bool activate)
        {
            int targetListValue = 0;
            if (activate)
            {
                if (SWInfo.UnitType == UnitType.SensorAndonOSPS20E && SWInfo.IsVersion(800, int.MaxValue))
                    targetListValue = (SWInfo.CommunicationType == CommunicationType.XBeneV3) ? 1 : 2;
                else
                    targetListValue = 1;
            }

            return targetListValue;
        }
        internal void setTrackingDirect(TISF.SensorSettings[] sensors, bool activate)
        {
            this.setTrackingDirect(getKeys(sensors), activate);
        }
        /// <summary>
        /// Same run, wait and clear sequence as setDebugDirect, but for object output.
        /// </summary>
        internal void setTrackingDirect(int[] sensorKeys, bool activate)
        {
            if (sensorKeys == null || !sensorKeys.Any())
                return;

            foreach (var sk in sensorKeys)
            {
                this.setObjects(sk, activate);
            }
            BatchHelper.StartAndWaitForBatch();
            App.Settings.Module.HW.Clock.NoBlockingWaitFor(250);
            BatchHelper.ClearAllReceivedParameter();
        }
        public void activateObjects(int sensorKey)
        {
            this.setObjects(sensorKey, true);
        }
        public void deactivateObjects(int sensorKey)
        {
            this.setObjects(sensorKey, false);
        }
        /// <summary>
        /// Mirrors setDebug: in the 300-and-up range, 2000/201 is written with 1 or 0, and 2000/211
        /// with 32 only when activating. Otherwise only 2000/211 is written, with 32 or 0.
        /// </summary>
        private void setObjects(int sensorKey, bool activate)
        {
            if (tisf.validSensorKey(sensorKey))
            {
                IDeviceSWInfo SWInfo = Master.GetDeviceProxy(sensorKey)?.SWInfo();
                if (SWInfo == null)
                    return;

                if (SWInfo.IsVersion(300, int.MaxValue))
                {
                    BatchHelper.AddWriteUATToBatch(SWInfo.BusNr, SWInfo.DeviceID, 2000, 201, (activate ? 1 : 0), 0, 0, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value);
                    if (activate)
                        BatchHelper.AddWriteUATToBatch(SWInfo.BusNr, SWInfo.DeviceID, 2000, 211, 32, 0, 0, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value);
                }
                else
                {
                    BatchHelper.AddWriteUATToBatch(SWInfo.BusNr, SWInfo.DeviceID, 2000, 211, (activate ? 32 : 0), 0, 0, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value);
                }
            }
        }
        /// <summary>
        /// Queues a write of 214/54 with 1 for on and 0 for off, addressed by the bus from tisf.Bus
        /// and the sensor's SensorID. Unknown keys and missing software info are skipped.
        /// </summary>
        public void sendSensorTrackingOnSplines(int sensorKey, bool trackingOnSplinesON)
        {
            if (!tisf.Sensors.ContainsKey(sensorKey))
                return;

            TISF.SensorSettings ss = tisf.Sensors[sensorKey];
            int bus = tisf.Bus(ss);
            int deviceid = ss.SensorID;
            uint data = (uint)(trackingOnSplinesON ? 1 : 0);
            IDeviceSWInfo SWInfo = Master.GetDeviceProxy(sensorKey)?.SWInfo();


            if (SWInfo == null)
                return;

            BatchHelper.AddUATToBatch(bus, deviceid, 214, 54, data, MessageType.write, SWInfo, 0, (InterfaceID)SWInfo.UserIfcID.Value);
        }
        /// <summary>
        /// Pairs a client id with its trigger assignment masks. The list starts empty, so it is not
        /// null after construction.
        /// </summary>
        private class entity
        {
            public string client_id { get; set; }
            public List<uint> trigger_assignment_mask { get; set; } = new List<uint>();
        }

        /// <summary>
        /// Holds the entity list, which also starts empty.
        /// </summary>
        private class comHubOutputMapping
        {
            public List<entity> entities { get; set; } = new List<entity>();
        }
        /// <summary>
        /// Passes the device array to the base arguments and adds an integer Flags value for the
        /// background work.
        /// </summary>
        public class BGWTMIBFlags : BGWDelegateArguments
        {
            public BGWTMIBFlags(object[] Devices) : base(Devices) { }
            public int Flags { get; set; }
        }

        /// <summary>
        /// Lines from resources joined by newlines, ending with the placeholder {13}. Any
        /// string.Format call using it must therefore supply at least fourteen arguments.
        /// </summary>
        private static string logFormat_2G = Properties.Resources.str_TWEthernet_LogFormat_ChangeSettings + Environment.NewLine +
                                                    Properties.Resources.str_TWEthernet_LogFormat_IDBus + Environment.NewLine +
                                                    Properties.Resources.str_TWEthernet_LogFormat_IPAddress + Environment.NewLine +
                                                    Properties.Resources.str_TWEthernet_LogFormat_Subnet + Environment.NewLine +
                                                    Properties.Resources.str_TWEthernet_LogFormat_Gateway + Environment.NewLine +
                                                    Properties.Resources.str_TWEthernet_LogFormat_TargetIP + Environment.NewLine +
                                                    Properties.Resources.str_TWEthernet_LogFormat_TargetPort + Environment.NewLine +
                                                    "Device is server: {13}";

        /// <summary>
        /// Same construction as the 2G format, except that the last line is fixed text combining
        /// the device label and the UDP mode string, with no placeholder.
        /// </summary>
        private static string logFormat_RR = Properties.Resources.str_TWEthernet_LogFormat_ChangeSettings + Environment.NewLine +
                                                   Properties.Resources.str_TWEthernet_LogFormat_IDBus + Environment.NewLine +
                                                   Properties.Resources.str_TWEthernet_LogFormat_IPAddress + Environment.NewLine +
                                                   Properties.Resources.str_TWEthernet_LogFormat_Port + Environment.NewLine +
                                                   Properties.Resources.str_TWEthernet_LogFormat_TargetClientID + Environment.NewLine +
                                                   Properties.Resources.str_TWEthernet_LogFormat_Subnet + Environment.NewLine +
                                                   Properties.Resources.str_TWEthernet_LogFormat_Gateway + Environment.NewLine +
                                                   Properties.Resources.str_Device + ": " + Properties.Resources.str_ethMode_UDP;

        /// <summary>
        /// Converts a sub-step fraction into overall dialog progress.
        /// </summary>
        internal class ComHubRebootContext : WaitConditionContext
        {
            public BGWArguments context;
            public int startPercentage;
            public int endPercentage;

            /// <summary>
            /// Maps percentage from 0..1 onto startPercentage..endPercentage and clamps the result
            /// to 0..100. For example, start 20, end 60 and 0.5 give 40. The update is marshalled
            /// through the dialog's Dispatcher. Without a dialog nothing happens. The method
            /// returns false in every case.
            /// </summary>
            public bool Continue(double percentage)
            {
                var dialog = context?.Dialog;
                if (dialog != null)
                {
                    int value = Convert.ToInt32(Math.Min(100.0, Math.Max(0.0, startPercentage + percentage * (endPercentage - startPercentage))));
                    dialog.Dispatcher.Invoke(new Action<int>(dialog.UpdateProgress), value);
                }
                return false;
            }

        }

        /// <summary>
        /// Wraps a set of EthernetWrapper objects as batch devices.
        /// </summary>
        internal class EthernetBGWDelegateArguments : BGWDelegateArguments
        {
            /// <summary>
            /// Rebuilt on every access from the wrappers that are SensorEthernetWrapper, in wrapper
            /// order.
            /// </summary>
            public override List<int> SensorKeys
            {
                get
                {
                    List<int> result = new List<int>();
                    foreach (EthernetWrapper wrapper in wrapperList)
                    {
                        if (wrapper is SensorEthernetWrapper)
                            result.Add(wrapper.Key);
                    }

                    return result;
                }
            }

            /// <summary>
            /// Rebuilt on every access from the wrappers that are ComHubEthernetWrapper.
            /// </summary>
            public override List<int> TMIBKeys
            {
                get
                {
                    List<int> result = new List<int>();
                    foreach (EthernetWrapper wrapper in wrapperList)
                    {
                        if (wrapper is ComHubEthernetWrapper)
                            result.Add(wrapper.Key);
                    }

                    return result;
                }
            }
            public BGWArguments bgwArguments { get; set; }
            public GlobalEthernetSettings globalEthernetSettings { get; private set; }

            public EthernetBGWDelegateArguments(EthernetWrapper[] wrappers, GlobalEthernetSettings globalEthernetSettings)
                : base(wrappers)
            {
                this.globalEthernetSettings = globalEthernetSettings;
            }
            /// <summary>
            /// Cast throws InvalidCastException if a batch device is not an EthernetWrapper. The
            /// constructor accepts only an EthernetWrapper array.
            /// </summary>
            public IEnumerable<EthernetWrapper> wrapperList => BatchDevices.Cast<EthernetWrapper>();
        }

        private partial class SensorUpdateDataManager
        {
            /// <summary>
            /// Gate guards DataToSend, which keeps one pending SensorUpdateData per sensor key, so
            /// repeated updates overwrite that entry instead of queuing more.
            /// </summary>
            private readonly View_TMEMConfigurator Master;
            private object Gate = new object();
            private Dictionary<int, SensorUpdateData> DataToSend = new Dictionary<int, SensorUpdateData>();
            private bool IsSending = false;
            public SensorUpdateDataManager(View_TMEMConfigurator master)
            {
                this.Master = master;
            }
            /// <summary>
            /// These two properties resolve through Master on each access rather than caching the
            /// helpers.
            /// </summary>
            private TISFBatchHelper tisfBatchHelper => Master.tisfBatchHelper;
            private DataPro.Commander.ParameterBatchHelper BatchHelper => Master.BatchHelper;
            /// <summary>
            /// Creates the key's entry on first use, overwrites position, angle and elevation, and
            /// marks the entry dirty under the lock. After the lock is released, it starts a new
            /// thread running Send when IsSending is false.
            /// </summary>
            internal void UpdateSensorPosition(int key, Point3D pos, float angle, float elevation)
            {
                lock (Gate)
                {
                    if (!DataToSend.ContainsKey(key))
                    {
                        DataToSend[key] = new SensorUpdateData()
                        {
                            Key = key
                        };
                    }

                    var data = DataToSend[key];
                    data.Position = pos;
                    data.Angle = angle;
                    data.Elevation = elevation;

                    data.isDirty = true;
                }

                if (!IsSending)
                {
                    new Thread(Send).Start();
                }
            }
        }
    }
}
