/*
 * Reads lane splines and measure zones from a sensor device in request-then-read steps, turns the
 * answers into lane and zone settings, hands them to `tisf`, and writes zones back. Request steps
 * queue `smGet` entries through `BatchHelper`. Later steps read the answers with
 * `GetReceivedUATParameterValue`, keyed by bus, sensor ID, parameter, sub-index and one or two
 * indices, so each read must use the same key as its request. The data lives in the
 * `SensorCompleteData` objects returned by `TMEMControl`: the load data for reading and
 * committing, the sensor data for sending. Each public zone entry point checks for an SMv2 device
 * and then calls the V3 variant for SMv3 proxies and the V2 variant otherwise.
 */
using SmartFrame.App.Manager;
using SmartFrame.Basic;
using SmartFrame.Generic;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Dynamic;
using System.Linq;
using System.Windows;

namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
    using ParameterEntryID = UInt16;
    using SubParameterIndex = UInt16;
    using SmartFrame.Modules.View.RALBETOCommand.Batch;

    public partial class TISFBatchHelper : IDisposable
    {
        /// <summary>
        /// Queues get requests for the full spline data of each lane whose first node is already
        /// known to be valid. It uses the bitmask and first-node x values that were received
        /// earlier, and requests exactly the keys `loadLaneSettingsExt_GetValues` later reads back.
        /// </summary>
        private void loadExtLaneSettings_Fill(int sensorKey)
        {
            DeviceProxy proxy = Master.GetDeviceProxy(sensorKey);
            // Only a known proxy that is not SMv2 stops here; a null proxy continues.
            if (proxy != null && !DeviceProxyUtil.IsSMv2(proxy))
                return;

            SensorCompleteData scdLoad = TMEMControl.getSensorLoadData(sensorKey);
            if (scdLoad == null)
                return;

            bool support3 = false;
            if (DeviceProxyUtil.IsSMv3(proxy))
                support3 = true;

            IDeviceSWInfo device = SmartFrame.Modules.DataPro.Commander.DeviceProxyUtil.SWInfo(proxy);
            SPLINE_STATUS_TAG splineStatusTag = SmartFrame.Modules.DataPro.Commander.DeviceProxyUtil.SplineStatus(proxy);

            var detector = scdLoad.sensorSettings;
            int detectorUID = detector.SensorID;
            int bus = scdLoad.bus;

            // `value1` is reused as the output buffer for every read in this method.
            object value1 = 0;
            // Nothing is queued unless a spline status exists and it supports splines v2 or the
            // device is SMv3.
            if (splineStatusTag != null && (splineStatusTag.SupportsSplinesV2 || support3))
            {
                // When parameter 306, sub-index 4 has been received, it replaces `ValidBitmask`.
                // The value is converted through `UInt32` so a boxed numeric of another type
                // becomes a 64-bit mask. If it was not received, the mask from `SplineStatus`
                // stays.
                if (BatchHelper.GetReceivedUATParameterValue(bus, detectorUID, (UInt16)306, 4, ref value1, 0, 0, device, 0, (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value))
                    splineStatusTag.ValidBitmask = Convert.ToUInt64(Convert.ToUInt32(value1));

                for (ushort i = 0; i < splineStatusTag.MaxNumber; i++)
                {
                    // A lane slot is requested only if its bit is set, its node-0 x (301/0) was
                    // received, and that x is below 2047. For example, mask 0b101 with `MaxNumber`
                    // 3 considers slots 0 and 2 only.
                    if (CalcUtil.IsBitSet(splineStatusTag.ValidBitmask, i)
                        && BatchHelper.GetReceivedUATParameterValue(bus, detectorUID, (UInt16)301, 0, ref value1, i, 0, device, 0, (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value)
                        && IsValidCtrlPoint(Convert.ToSingle(value1)))
                    {
                        // Sub-indices 0 to 5 of 302 are requested for lane `i` with node index 0.
                        // `GetValues` reads the same six keys.
                        BatchHelper.AddUATToBatch(bus, detectorUID, (UInt16)302, 0, 0, MessageType.smGet, i, 0, device, 0, (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value);
                        BatchHelper.AddUATToBatch(bus, detectorUID, (UInt16)302, 1, 0, MessageType.smGet, i, 0, device, 0, (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value);
                        BatchHelper.AddUATToBatch(bus, detectorUID, (UInt16)302, 2, 0, MessageType.smGet, i, 0, device, 0, (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value);
                        BatchHelper.AddUATToBatch(bus, detectorUID, (UInt16)302, 3, 0, MessageType.smGet, i, 0, device, 0, (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value);
                        BatchHelper.AddUATToBatch(bus, detectorUID, (UInt16)302, 4, 0, MessageType.smGet, i, 0, device, 0, (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value);
                        BatchHelper.AddUATToBatch(bus, detectorUID, (UInt16)302, 5, 0, MessageType.smGet, i, 0, device, 0, (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value);
                        // Sub-index 6 is requested only for SMv3 or a tracking version of at least
                        // 53. A missing tracking device or an undefined version counts as 0.
                        // `GetValues` uses the identical condition, so the two must change
                        // together.
                        if (support3 || (SmartFrame.Modules.DataPro.Commander.DeviceProxyUtil.TrackingDevice(proxy)?.TrackingVersion is IDefinedValue<int> trackingVersion ? (int)trackingVersion : 0) >= 53)
                            BatchHelper.AddUATToBatch(bus, detectorUID, (UInt16)302, 6, 0, MessageType.smGet, i, 0, device, 0, (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value);

                        // X and y are requested for every node slot up to `MaxNumberOfNodes`,
                        // including unused ones. The reader stops at the first invalid x.
                        for (ushort j = 0; j < splineStatusTag.MaxNumberOfNodes; j++)
                        {
                            BatchHelper.AddUATToBatch(bus, detectorUID, (UInt16)301, 0, 0F, MessageType.smGet, i, j, device, 0, (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value);
                            BatchHelper.AddUATToBatch(bus, detectorUID, (UInt16)301, 1, 0F, MessageType.smGet, i, j, device, 0, (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value);
                        }
                    }
                }
                return;
            }
        }

        /// <summary>
        /// Read attribut values from tmem or an already received batch.
        /// </summary>
        /// <param name="sensorKey"></param>
        public void loadLaneSettings_GetValues(int sensorKey)
        {
            // Delegates unchanged to the extended reader.
            loadLaneSettingsExt_GetValues(sensorKey);
        }

        /// <summary>
        /// Read attribut values from tmem or an already received batch.
        /// </summary>
        /// <param name="sensorKey"></param>
        public void loadLaneSettingsExt_GetValues(int sensorKey)
        {
            DeviceProxy proxy = Master.GetDeviceProxy(sensorKey);
            if (proxy != null && !DeviceProxyUtil.IsSMv2(proxy))
                return;

            SensorCompleteData sensorData = TMEMControl.getSensorLoadData(sensorKey);
            if (sensorData == null)
                return;

            bool support3 = false;
            if (DeviceProxyUtil.IsSMv3(proxy))
                support3 = true;


            IDeviceSWInfo device = SmartFrame.Modules.DataPro.Commander.DeviceProxyUtil.SWInfo(proxy);
            SPLINE_STATUS_TAG splineStatusTag = SmartFrame.Modules.DataPro.Commander.DeviceProxyUtil.SplineStatus(proxy);

            // Reading stops without a spline status, or when its `Version` is below 2 on a
            // non-SMv3 device.
            if (splineStatusTag == null || (splineStatusTag.Version < 2u && !support3))
                return;

            SensorSettings detector = sensorData.sensorSettings;

            int detectorUID = detector.SensorID;
            int bus = sensorData.bus;

            // In global coordinates the default `Trafo4Param` is used. Otherwise the transform is
            // built from the sensor's azimuth and position. Every node is mapped through it from
            // device to user coordinates.
            var trafo = DeviceProxyUtil.UseGlobalCoordinates(detector)
                ? new Trafo4Param()
                : new Trafo4Param(1d, (double)detector.Azimuth, detector.Position.X, detector.Position.Y, false);

            object value1 = null;
            // The list is cleared first, so it ends up holding only lanes rebuilt in this pass. A
            // slot that yields fewer than two points adds nothing.
            sensorData.lanes.Clear();

            for (ushort i = 0; i < splineStatusTag.MaxNumber; i++)
            {
                if (!CalcUtil.IsBitSet(splineStatusTag.ValidBitmask, i))
                    continue;

                // 2047 is the fallback that `IsValidCtrlPoint` rejects, so an unread coordinate
                // never counts as valid.
                Single x = 2047;
                Single y = 2047;

                //lane is used check if ctrlx at j = 0 is not 2047
                if (BatchHelper.GetReceivedUATParameterValue(
                    bus,
                    detectorUID,
                    (ParameterEntryID)301,
                    0, ref value1,
                    i, 0,
                    device,
                    0,
                    (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value) == false)
                    continue;
                else
                    x = Convert.ToSingle(value1);

                if (!IsValidCtrlPoint(x))
                    continue;

                var lane = new LaneSettings();
                // This default is used when sub-index 6 is not received on a device that supports
                // it: 350 / 100 gives a width of 3.5.
                UInt16 laneWidth = 350;
                bool laneBiDirectional = false;

                // Get all spline info: formerly known as SmartLanes

                if (BatchHelper.GetReceivedUATParameterValue(
                    bus,
                    detectorUID,
                    (ParameterEntryID)302,
                    0,
                    ref value1,
                    i,
                    0,
                    device,
                    0,
                    (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value))
                {
                    var value = Convert.ToUInt16(value1);
                }

                if (BatchHelper.GetReceivedUATParameterValue(
                    bus,
                    detectorUID,
                    (ParameterEntryID)302,
                    1,
                    ref value1,
                    i,
                    0,
                    device,
                    0,
                    (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value))
                {
                    var value = Convert.ToUInt16(value1);
                }

                if (BatchHelper.GetReceivedUATParameterValue(
                    bus,
                    detectorUID,
                    (ParameterEntryID)302,
                    2,
                    ref value1,
                    i,
                    0,
                    device,
                    0,
                    (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value))
                {
                    var value = Convert.ToUInt16(value1);
                }

                if (BatchHelper.GetReceivedUATParameterValue(
                    bus,
                    detectorUID,
                    (ParameterEntryID)302,
                    3,
                    ref value1,
                    i,
                    0,
                    device,
                    0,
                    (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value))
                {
                    var value = Convert.ToUInt16(value1);
                }

                if (BatchHelper.GetReceivedUATParameterValue(
                    bus,
                    detectorUID,
                    (ParameterEntryID)302,
                    4,
                    ref value1,
                    i,
                    0,
                    device,
                    0,
                    (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value))
                {
                    // Sub-index 4 sets `BiDirectional` on the lane directly.
                    lane.BiDirectional = Convert.ToBoolean(value1);
                }

                if (BatchHelper.GetReceivedUATParameterValue(
                    bus,
                    detectorUID,
                    (ParameterEntryID)302,
                    5,
                    ref value1,
                    i,
                    0,
                    device,
                    0,
                    (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value))
                {
                    // Sub-index 5 is kept locally and only chooses the `TrafficType` below.
                    laneBiDirectional = Convert.ToBoolean(value1);
                }

                // This is the same condition under which `loadExtLaneSettings_Fill` requested
                // sub-index 6, so only keys that were queued are read.
                if (support3
                    || (SmartFrame.Modules.DataPro.Commander.DeviceProxyUtil.TrackingDevice(proxy)?.TrackingVersion is IDefinedValue<int> trackingVersion ? (int)trackingVersion : 0) >= 53)
                {
                    if (BatchHelper.GetReceivedUATParameterValue(
                        bus,
                        detectorUID,
                        (ParameterEntryID)302,
                        6,
                        ref value1,
                        i,
                        (UInt16)0,
                        device,
                        0,
                        (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value))
                    {
                        laneWidth = Convert.ToUInt16(value1);
                    }

                    // Converts hundredths to units: 350 becomes 3.5f and 425 becomes 4.25f. On
                    // devices that fail the condition, `Width` keeps the `LaneSettings` default.
                    lane.Width = laneWidth / 100f;
                }

                // True maps to `Oncoming` and false to `NoRestriction`.
                lane.TrafficType = laneBiDirectional ? LaneSettings.LaneTrafficType.Oncoming : LaneSettings.LaneTrafficType.NoRestriction;
                // Every lane built by this reader is marked with a reversed direction.
                lane.DirectionReversed = true;

                var ctrlPoints = new List<PointF>();

                // Read the spline control points and convert them into the users coordinate system
                for (ushort j = 0; j < splineStatusTag.MaxNumberOfNodes; j++)
                {
                    // `x` is reset for each node, so a node whose x was not received ends the lane
                    // instead of reusing the previous node's x.
                    x = 2047;
                    if (BatchHelper.GetReceivedUATParameterValue(
                        bus,
                        detectorUID,
                        (ParameterEntryID)301,
                        0,
                        ref value1,
                        i,
                        j,
                        device,
                        0,
                        (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value))
                    {
                        x = Convert.ToSingle(value1);
                    }

                    // The first invalid node ends the lane, and later nodes are ignored. For
                    // example, with nodes 0 to 2 valid and node 3 at 2047, the lane has three
                    // points even if node 4 is valid.
                    if (!IsValidCtrlPoint(x))
                        break;

                    if (BatchHelper.GetReceivedUATParameterValue(
                        bus,
                        detectorUID,
                        (ParameterEntryID)301,
                        1,
                        ref value1,
                        i,
                        j,
                        device,
                        0,
                        (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value))
                    {
                        y = Convert.ToSingle(value1);
                    }

                    // Converts the device coordinate into the user coordinate system and stores it
                    // as a `PointF`.
                    ctrlPoints.Add(trafo.OrgToTarget(new System.Windows.Point(x, y)).getPointF());
                }

                // At least two points are needed to form a segment; a lane with fewer is not
                // added.
                if (ctrlPoints.Count() >= 2)
                {
                    // Nodes are numbered 0 to n-1 in read order, and one segment lists all of them
                    // in that order. For example, three points give `LanePoint`s 0, 1 and 2 and a
                    // segment [0, 1, 2].
                    var nodeList = new ObservableList<LanePoint>();
                    var segment = new LaneSegment();
                    int nodeIndex = 0;
                    for (int j = 0; j < ctrlPoints.Count; j++)
                    {
                        nodeList.Add(new LanePoint(nodeIndex, ctrlPoints[j]));
                        segment.Add(nodeIndex);
                        nodeIndex++;
                    }

                    lane.Nodes.AddRange(nodeList);
                    lane.Segments.Add(segment);

                    sensorData.lanes.Add(lane);
                }
            }
        }

        /// <summary>
        /// Refresh lane cache in control and transfer changed values.
        /// </summary>
        public void loadLaneSettings_CommitValues(int sensorKey)
        {
            // The lock is held across both invalidating and re-adding the lanes.
            lock (tisf.Lanes)
            {
                // Remove renderes with invalid lanes
                foreach (var lane in tisf.Lanes.Values)
                    TMEMControl.lanesRenderer.Invalidate(lane);

                // Push TISF lanes to local and tmem buffer
                var scdLoad = TMEMControl.getSensorLoadData(sensorKey);
                // The sensor settings come from the current sensor data, not the load data, and
                // are passed to every `addExtLane` call.
                var sensor = TMEMControl.getSensorData(sensorKey).sensorSettings;
                for (int i = 0; i < scdLoad.lanes.Count; i++)
                    scdLoad.lanes[i] = tisf.addExtLane(scdLoad.lanes[i], sensor);

                // Push TISF lanes to auxiliary sensor if existing and in sync
                if (scdLoad.auxLanes != null)
                    for (int i = 0; i < scdLoad.auxLanes.Count; i++)
                        tisf.addExtLane(scdLoad.auxLanes[i], sensor);
            }
        }

        /// <summary>
        /// A coordinate is valid only when it is strictly below 2047. 2047, larger values and NaN
        /// fail, while 2046.9 and negative values pass.
        /// </summary>
        public static bool IsValidCtrlPoint(float value)
        {
            return value < 2047;
        }

        /// <summary>
        /// Sends zones from the current sensor data, not the load data. An SMv3 proxy takes the V3
        /// path; any other proxy, including null, takes the V2 path.
        /// </summary>
        public void sendMeasureZoneSettings(int sensorKey)
        {
            DeviceProxy proxy = Master.GetDeviceProxy(sensorKey);
            if (proxy != null && !DeviceProxyUtil.IsSMv2(proxy))
                return;

            SensorCompleteData scd = TMEMControl.getSensorData(sensorKey);
            if (scd == null)
                return;

            if (proxy != null && DeviceProxyUtil.IsSMv3(proxy))
                this.sendMeasureZoneSettingsV3(proxy, scd);
            else
                this.sendMeasureZoneSettingsV2(proxy, scd);
        }

        /// <summary>
        /// First zone read step: queues one point-count request per zone slot. The V2 and V3
        /// variants build the same request.
        /// </summary>
        public void loadMeasureZoneSettings_PreFill(int sensorKey)
        {
            DeviceProxy proxy = Master.GetDeviceProxy(sensorKey);
            if (proxy != null && !DeviceProxyUtil.IsSMv2(proxy))
                return;

            SensorCompleteData scdLoad = TMEMControl.getSensorLoadData(sensorKey);
            if (scdLoad == null)
                return;

            if (proxy != null && DeviceProxyUtil.IsSMv3(proxy))
                this.loadMeasureZoneSettingsV3_PreFill(proxy, scdLoad);
            else
                this.loadMeasureZoneSettingsV2_PreFill(proxy, scdLoad);
        }

        /// <summary>
        /// Second zone read step: uses the counts received from the first step to size each zone
        /// and queue width and point requests.
        /// </summary>
        public void loadMeasureZoneSettings_Fill(int sensorKey)
        {
            DeviceProxy proxy = Master.GetDeviceProxy(sensorKey);
            if (proxy != null && !DeviceProxyUtil.IsSMv2(proxy))
                return;

            SensorCompleteData scdLoad = TMEMControl.getSensorLoadData(sensorKey);
            if (scdLoad == null)
                return;

            if (proxy != null && DeviceProxyUtil.IsSMv3(proxy))
                this.loadMeasureZoneSettingsV3_Fill(proxy, scdLoad);
            else
                this.loadMeasureZoneSettingsV2_Fill(proxy, scdLoad);
        }

        /// <summary>
        /// Third zone read step: copies the received width and point values into the loaded zone
        /// settings.
        /// </summary>
        public void loadMeasureZoneSettings_GetValues(int sensorKey)
        {
            DeviceProxy proxy = Master.GetDeviceProxy(sensorKey);
            if (proxy != null && !DeviceProxyUtil.IsSMv2(proxy))
                return;

            SensorCompleteData scdLoad = TMEMControl.getSensorLoadData(sensorKey);
            if (scdLoad == null)
                return;

            if (proxy != null && DeviceProxyUtil.IsSMv3(proxy))
                this.loadMeasureZoneSettingsV3_GetValues(proxy, scdLoad);
            else
                this.loadMeasureZoneSettingsV2_GetValues(proxy, scdLoad);
        }

        // commit all pending changes of lane settings to TISF
        public string loadMeasureZoneSettings_CommitValues(int sensorKey)
        {
            DeviceProxy proxy = Master.GetDeviceProxy(sensorKey);
            if (proxy != null && !DeviceProxyUtil.IsSMv2(proxy))
                return string.Empty;

            SensorCompleteData scd = TMEMControl.getSensorData(sensorKey);
            SensorCompleteData scdLoad = TMEMControl.getSensorLoadData(sensorKey);
            if (scd == null || scdLoad == null)
                return string.Empty;

            this.loadLaneSettings_CommitValues(sensorKey);

            if (proxy != null && DeviceProxyUtil.IsSMv3(proxy))
                return this.loadMeasureZoneSettingsV3_CommitValues(proxy, scd, scdLoad);
            else
                return this.loadMeasureZoneSettingsV2_CommitValues(proxy, scd, scdLoad);
        }

        // send all zone settings to TMEM
        void sendMeasureZoneSettingsV2(DeviceProxy proxy, SensorCompleteData scd)
        {
            // Without software info, no batch is built and nothing is sent.
            var device = SmartFrame.Modules.DataPro.Commander.DeviceProxyUtil.SWInfo(proxy); //TM device
            if (device == null)
                return;

            var info = scd.sensorSettings;
            // A null transform means points are sent as they are. Otherwise each point is mapped
            // back from user to device coordinates before being written.
            var trafo = DeviceProxyUtil.UseGlobalCoordinates(info)
                ? null
                : new Trafo4Param(1.0, info.Azimuth, info.Position.X, info.Position.Y, false);

            // `zoneIdx` counts only non-null zones. `pointIdx` is one flat index shared by all
            // zones in the V2 point table.
            ushort zoneIdx = 0;
            ushort pointIdx = 0;
            var batch = new DeviceBatch(device);

            foreach (var t in scd.ZoneSettings)
            {
                var zs = (ZoneSettings)t;
                // A null zone is skipped before the `try`, so the `finally` does not run and it
                // uses no zone index. For example, zones [A, null, B] are written as indices 0 and
                // 1.
                if (zs == null)
                    continue;

                try
                {
                    var points = zs.getNodes(tisf, Master.settings.TISFConfiguration);

                    // exceeding the number of segments available
                    if (pointIdx + points.Length > 128)
                    {
                        scd.tooManySegments = true;
                        break;
                    }

                    // For each zone index, parameter 3018 holds the point count at sub-index 0 and
                    // the width at sub-index 4.
                    batch.AddUATEntry(
                        (UInt16)3018,
                        0,
                        points.Length,
                        MessageType.smSet,
                        zoneIdx,
                        0,
                        false,
                        0,
                        (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value);

                    batch.AddUATEntry(
                        (UInt16)3018,
                        4,
                        zs.getWidth(tisf),
                        MessageType.smSet,
                        zoneIdx,
                        0,
                        false,
                        0,
                        (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value);

                    // The points are converted in place into device coordinates before their
                    // entries are queued.
                    if (trafo != null)
                        for (int i = 0; i < points.Length; i++)
                            points[i] = trafo.TargetToOrg(points[i]);

                    foreach (var point in points)
                    {
                        // Each point is written to parameter 3019 at the flat `pointIdx`, x at
                        // sub-index 0 and y at sub-index 1. For example, zones of 3 and 2 points
                        // use slots 0 to 2 and 3 to 4.
                        batch.AddUATEntry(
                            (UInt16)3019,
                            0,
                            (float)point.X,
                            MessageType.smSet,
                            pointIdx,
                            0,
                            false,
                            0,
                            (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value);

                        batch.AddUATEntry(
                            (UInt16)3019,
                            1,
                            (float)point.Y,
                            MessageType.smSet,
                            pointIdx,
                            0,
                            false,
                            0,
                            (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value);

                        pointIdx++;
                    }
                }
                catch
                {
                    continue;
                }
                finally
                {
                    zoneIdx++;
                }
            }

            // The batch is handed to `BatchHelper` once, after the loop, even when the loop
            // stopped early.
            this.BatchHelper.AddDeviceBatch(batch);
        }

        void loadMeasureZoneSettingsV2_PreFill(DeviceProxy proxy, SensorCompleteData scd)
        {
            var device = SmartFrame.Modules.DataPro.Commander.DeviceProxyUtil.SWInfo(proxy); //TM device
            if (device == null)
                return;

            var batch = new DeviceBatch(device);

            // Requests are indexed by list position, null entries included, which matches how
            // `Fill` and `GetValues` index zones. An empty list still adds an empty batch.
            for (int zoneKey = 0; zoneKey < scd.ZoneSettings.Count; zoneKey++)
                batch.AddUATEntry(
                    (UInt16)3018,
                    0,
                    0,
                    MessageType.smGet,
                    (ushort)zoneKey,
                    0,
                    false,
                    0,
                    (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value);

            this.BatchHelper.AddDeviceBatch(batch);
        }

        /// <summary>
        /// Reads the per-zone counts requested by `PreFill`, pads each zone's `PointList` to that
        /// size, and queues width and flat point-table requests for `GetValues`.
        /// </summary>
        void loadMeasureZoneSettingsV2_Fill(DeviceProxy proxy, SensorCompleteData scd)
        {
            var deviceAdd = SmartFrame.Modules.DataPro.Commander.DeviceProxyUtil.SWInfo(proxy); //TM device
            if (deviceAdd == null)
                return;

            var detector = scd.sensorSettings;
            int detectorUID = detector.SensorID;
            int bus = scd.bus;

            int totalNumPoints = 0;
            object value = 0;

            var batch = new DeviceBatch(deviceAdd);

            for (int zoneKey = 0; zoneKey < scd.ZoneSettings.Count; zoneKey++)
            {
                var zs = scd.ZoneSettings[zoneKey] as ZoneSettings;
                // A missing count throws with the sensor's HMI name. No batch is added, because
                // `AddDeviceBatch` runs only after the loop.
                if (!this.BatchHelper.GetReceivedUATParameterValue(
                    bus,
                    detectorUID,
                    (UInt16)3018,
                    0,
                    ref value,
                    (ushort)zoneKey,
                    0,
                    deviceAdd,
                    0,
                    (SMSInterfaceUtils.InterfaceID)((IVersionDevice)deviceAdd).UserIfcID.Value))
                    throw new Exception(string.Format(Resources.err_CorruptedZoneStructure, detector.HMIName));

                // The count decides how many placeholder points the zone gets. `GetValues` later
                // uses `PointList.Count` to find the zone's slots in the flat table.
                int numPoints = Convert.ToInt32(value);
                totalNumPoints += numPoints;

                for (int pointIdx = 0; pointIdx < numPoints; pointIdx++)
                    zs.PointList.Add(new PointF());

                // Width (3018, sub-index 4) is requested for each zone.
                batch.AddUATEntry(
                    (UInt16)3018,
                    4,
                    0.0f,
                    MessageType.smGet,
                    (ushort)zoneKey,
                    0,
                    false,
                    0,
                    (SMSInterfaceUtils.InterfaceID)((IVersionDevice)deviceAdd).UserIfcID.Value);
            }

            // The flat table is requested from slot 0 up to the total of all counts. For example,
            // counts 3 and 2 give x and y requests for slots 0 to 4.
            for (int pointIdx = 0; pointIdx < totalNumPoints; pointIdx++)
            {
                batch.AddUATEntry(
                    (UInt16)3019,
                    0,
                    0.0f,
                    MessageType.smGet,
                    (ushort)pointIdx,
                    0,
                    false,
                    0,
                    (SMSInterfaceUtils.InterfaceID)((IVersionDevice)deviceAdd).UserIfcID.Value);

                batch.AddUATEntry(
                    (UInt16)3019,
                    1,
                    0.0f,
                    MessageType.smGet,
                    (ushort)pointIdx,
                    0,
                    false,
                    0,
                    (SMSInterfaceUtils.InterfaceID)((IVersionDevice)deviceAdd).UserIfcID.Value);
            }

            this.BatchHelper.AddDeviceBatch(batch);
        }

        void loadMeasureZoneSettingsV2_GetValues(DeviceProxy proxy, SensorCompleteData scd)
        {
            var device = SmartFrame.Modules.DataPro.Commander.DeviceProxyUtil.SWInfo(proxy); //TM device
            if (device == null)
                return;

            var info = scd.sensorSettings;
            var trafo = DeviceProxyUtil.UseGlobalCoordinates(info)
                ? null
                : new Trafo4Param(1.0, info.Azimuth, info.Position.X, info.Position.Y, false);

            // The sensor ID is used as the node key, the same value `Fill` used as `detectorUID`.
            int nodeId = info.SensorID;
            int bus = scd.bus;
            // `index` is the running offset into the flat point table, taken in list order to
            // mirror the sum built in `Fill`.
            ushort index = 0;
            object value = 0;

            for (int zoneKey = 0; zoneKey < scd.ZoneSettings.Count; zoneKey++)
            {
                var zs = scd.ZoneSettings[zoneKey] as ZoneSettings;

                // width
                if (this.BatchHelper.GetReceivedUATParameterValue(
                    bus,
                    nodeId,
                    (ushort)3018,
                    4,
                    ref value,
                    (ushort)zoneKey,
                    0,
                    device,
                    0,
                    (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value))
                {
                    // Width is overwritten only when it was received; otherwise the existing value
                    // stays.
                    zs.Width = Convert.ToSingle(value);
                }

                // `start` is this zone's first flat slot. `index` is advanced by the whole count
                // up front, so the next zone's offset is right even if this zone stops early. For
                // example, counts 3 and 4 give slots 0 to 2 and 3 to 6.
                ushort start = index;
                index += Convert.ToUInt16(zs.PointList.Count);

                // points
                for (int pointIdx = 0; pointIdx < zs.PointList.Count; pointIdx++)
                {
                    // NaN marks a coordinate that was not received.
                    float x = float.NaN;
                    float y = float.NaN;

                    if (this.BatchHelper.GetReceivedUATParameterValue(
                        bus,
                        nodeId,
                        (ushort)3019,
                        0,
                        ref value,
                        start,
                        0,
                        device,
                        0,
                        (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value))
                        x = Convert.ToSingle(value);

                    if (this.BatchHelper.GetReceivedUATParameterValue(
                        bus,
                        nodeId,
                        (ushort)3019,
                        1,
                        ref value,
                        start,
                        0,
                        device,
                        0,
                        (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value))
                        y = Convert.ToSingle(value);

                    // A missing coordinate raises a warning, removes the zone by nulling its list
                    // entry, and skips its remaining points. Later zones are still read at their
                    // own offsets.
                    if (float.IsNaN(x) || float.IsNaN(y))
                    {
                        ErrorManager.Warning(string.Format(Resources.err_InvalidZoneData, info.HMIName, zoneKey));
                        scd.ZoneSettings[zoneKey] = null;
                        break;
                    }

                    // Converts from device to user coordinates unless global coordinates are used.
                    zs.PointList[pointIdx] = trafo == null
                        ? new PointF(x, y)
                        : trafo.OrgToTarget(new System.Windows.Point(x, y)).getPointF();

                    start++;
                }
            }
        }

        string loadMeasureZoneSettingsV2_CommitValues(DeviceProxy proxy, SensorCompleteData scd, SensorCompleteData scdLoad)
        {
            // `tisf.Zones` is locked across invalidating and re-adding the zones.
            lock (tisf.Zones)
            {
                // Remove invalid renderers
                foreach (var zone in tisf.Zones.Values)
                    TMEMControl.zonesRenderer.Invalidate(zone);

                // Each loaded zone is replaced by the result of `addExtZone`, cast back to
                // `MeasureZoneSettings`.
                for (int i = 0; i < scdLoad.ZoneSettings.Count; i++)
                    scdLoad.ZoneSettings[i] = (MeasureZoneSettings)tisf.addExtZone(scdLoad.ZoneSettings[i] as ZoneSettings, Master.settings.TISFConfiguration, true);
            }
            // The V2 commit always returns an empty string.
            return string.Empty;
        }

        // send all zone settings to TMEM
        void sendMeasureZoneSettingsV3(DeviceProxy proxy, SensorCompleteData scd)
        {
            var device = SmartFrame.Modules.DataPro.Commander.DeviceProxyUtil.SWInfo(proxy); //TM device
            if (device == null)
                return;

            var info = scd.sensorSettings;
            var trafo = DeviceProxyUtil.UseGlobalCoordinates(info)
                ? null
                : new Trafo4Param(1.0, info.Azimuth, info.Position.X, info.Position.Y, false);

            // Unlike V2, V3 addresses points by zone index plus a point index within the zone, not
            // through one flat table.
            ushort zoneIdx = 0;
            ushort pointIdx = 0;
            var batch = new DeviceBatch(device);

            foreach (var t in scd.ZoneSettings)
            {
                var zs = (ZoneSettings)t;
                if (zs == null)
                    continue;

                try
                {
                    var points = zs.getNodes(tisf, Master.settings.TISFConfiguration);
                    // The point index restarts at 0 for every zone.
                    pointIdx = 0;

                    // V3 allows at most 8 points per zone. A 9-point zone sets `tooManySegments`
                    // and stops the loop, while zones already queued are still sent.
                    if (points.Length > 8)
                    {
                        scd.tooManySegments = true;
                        break;
                    }

                    batch.AddUATEntry(
                        (UInt16)3018,
                        0,
                        points.Length,
                        MessageType.smSet,
                        zoneIdx,
                        0,
                        false,
                        0,
                        (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value);

                    batch.AddUATEntry(
                        (UInt16)3018,
                        4,
                        zs.getWidth(tisf),
                        MessageType.smSet,
                        zoneIdx,
                        0,
                        false,
                        0,
                        (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value);

                    if (trafo != null)
                        for (int i = 0; i < points.Length; i++)
                            points[i] = trafo.TargetToOrg(points[i]);

                    foreach (var point in points)
                    {
                        // The point is addressed as (zone, point). For example, the third point of
                        // the second written zone goes to indices (1, 2).
                        batch.AddUATEntry(
                            (UInt16)3019,
                            0,
                            (float)point.X,
                            MessageType.smSet,
                            zoneIdx,
                            pointIdx,
                            false,
                            0,
                            (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value);

                        batch.AddUATEntry(
                            (UInt16)3019,
                            1,
                            (float)point.Y,
                            MessageType.smSet,
                            zoneIdx,
                            pointIdx,
                            false,
                            0,
                            (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value);

                        pointIdx++;
                    }
                }
                catch
                {
                    continue;
                }
                finally
                {
                    zoneIdx++;
                }
            }

            this.BatchHelper.AddDeviceBatch(batch);
        }

        void loadMeasureZoneSettingsV3_PreFill(DeviceProxy proxy, SensorCompleteData scd)
        {
            var device = SmartFrame.Modules.DataPro.Commander.DeviceProxyUtil.SWInfo(proxy); //TM device
            if (device == null)
                return;

            var batch = new DeviceBatch(device);

            // Queues the same one-count-per-slot requests as the V2 `PreFill`, indexed by list
            // position.
            for (int zoneKey = 0; zoneKey < scd.ZoneSettings.Count; zoneKey++)
                batch.AddUATEntry(
                    (UInt16)3018,
                    0,
                    0,
                    MessageType.smGet,
                    (ushort)zoneKey,
                    0,
                    false,
                    0,
                    (SMSInterfaceUtils.InterfaceID)((IVersionDevice)device).UserIfcID.Value);

            this.BatchHelper.AddDeviceBatch(batch);
        }
    }
}
