/*
 * Keeps a per-bus registry of active sensor and TMIB settings, and queues UAT parameter reads and
 * writes into the master's ParameterBatchHelper for a device's lane splines and static IP client
 * streams. Master and TMEMControl are set in the constructor, the helper properties read through
 * them on every access, and Dispose clears the registry and drops both, so every queuing call has
 * to come before Dispose. InitDevices or registerDevice fill the registry busDevices, and
 * ActiveBusCollection and getDevices read it, each under a lock on the dictionary itself. Lane
 * sending turns each lane's first segment into a spline of sensor-local points, links the splines,
 * then queues connection, flag, width and point writes per spline index. Static IP clients go
 * through three steps: a fill step queues reads, a get-values step maps received client IDs onto
 * per-stream flags, and a send step writes those flags back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SmartFrame.Modules.View.SMSCommand;
using System.Windows;
using SmartFrame.Generic;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.TMConfigurator.Controls.Lanes;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;

namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
  public partial class TISFBatchHelper : IDisposable
  {
    /// <summary>
    /// Owning view, set in the constructor and cleared by Dispose.
    /// </summary>
    private View_TMEMConfigurator Master { get; set; }
    /// <summary>
    /// Supplies sensor data and TISF settings; it is taken once from Master.form.MDXControl in the
    /// constructor.
    /// </summary>
    private MDXTMEMControl TMEMControl { get; set; }

    /// <summary>
    /// Read through TMEMControl on each access, so it reflects the current settings but throws once
    /// Dispose has set TMEMControl to null.
    /// </summary>
    private TISFSettings tisf
    {
      get
      {
        return TMEMControl.Settings.TISF;
      }
    }

    /// <summary>
    /// Null when Master is null; the queuing methods below dereference the result directly, so
    /// Master must still be set when they run.
    /// </summary>
    private ParameterBatchHelper BatchHelper
    {
      get
      {
        return Master?.BatchHelper;
      }
    }

    // Starter Message: „DetectorKey : 1“
    // K ... Detectorkey
    // C ... Clientkey
    // S ... SensorID

    // Ziel: Liste :  << t(SensorID, Clientkey) , t(SensorID, Clientkey), ... >> 

    private Dictionary<int, List<Tuple<int, uint>>> BufferedSerialMapping { get; set; } = new Dictionary<int, List<Tuple<int, uint>>>();

    /// <summary>
    /// Maps a bus number to the settings objects registered on that bus; every method in this file
    /// that touches it locks on the dictionary itself.
    /// </summary>
    private Dictionary<int, List<object>> busDevices = new Dictionary<int, List<object>>();
    private Dictionary<int, int> readStoreModes = new Dictionary<int, int>();

    public SensorPostionsFlags SensorPostionsToHandle = SensorPostionsFlags.All;

    /// <summary>
    /// Master.form must be non-null, because its MDXControl is cached here.
    /// </summary>
    public TISFBatchHelper(View_TMEMConfigurator Master)
    {
      this.Master = Master;
      TMEMControl = Master.form.MDXControl;
    }

    /// <summary>
    /// Empties the bus registry and releases both references; the helper properties and queuing
    /// methods can't be used afterwards.
    /// </summary>
    public void Dispose()
    {
      busDevices.Clear();
      TMEMControl = null;
      Master = null;
    }

    /// <summary>
    /// Returns null when Master is gone or no proxy exists for the key, otherwise the proxy's
    /// software info.
    /// </summary>
    internal IDeviceSWInfo DeviceVersion(int key)
    {
      var device = Master?.GetDeviceProxy(key);
      return device == null ? null : device.SWInfo();
    }

    public void ResetDevices()
    {
      lock (busDevices)
      {
        busDevices.Clear();
      }
    }
    /// <summary>
    /// Rebuilds the registry from the current settings: active sensors first, then active real
    /// TMIBs, each on the bus the TISF settings assign to it. The nested lock on the same object
    /// inside ResetDevices does not block, because C# locks are re-entrant for the owning thread.
    /// When Master.settings is null the registry ends up empty.
    /// </summary>
    public void InitDevices()
    {
      lock (busDevices)
      {
        ResetDevices();
        if (Master.settings != null)
        {
          foreach (SmartFrame.Modules.View.TMEMConfigurator.TISF.SensorSettings s in Master.settings.TISF.Sensors.Values)
          {
            if (s.IsActive)
            {
              registerDevice(Master.settings.TISF.Bus(s), s);
            }
          }
          {
            foreach (SmartFrame.Modules.View.TMEMConfigurator.TISF.TMIBSettings t in Master.settings.TISF.RealTMIBs)
            {
              if (t.IsActive)
              {
                registerDevice(Master.settings.TISF.Bus(t), t);
              }
            }
          }
        }
      }
    }
    /// <summary>
    /// Creates the list on a bus's first registration; later calls add the object only if the list
    /// does not already contain it by Equals, so registering the same settings twice leaves one
    /// entry.
    /// </summary>
    public void registerDevice(int bus, object o)
    {
      lock (busDevices)
      {
        if (!busDevices.ContainsKey(bus))
        {
          busDevices[bus] = new List<object>() { o };
        }
        else
        {
          if (!busDevices[bus].Contains(o))
          {
            busDevices[bus].Add(o);
          }
        }
      }
    }

    /// <summary>
    /// With ForceDiscovery set, returns the bus list from the TISF settings whatever has been
    /// registered; otherwise returns the registry's Keys collection, which is a live view of the
    /// dictionary rather than a copy.
    /// </summary>
    public System.Collections.Generic.ICollection<int> ActiveBusCollection
    {
      get
      {
        lock (busDevices)
        {
          return Master.settings.TISF.ForceDiscovery ? Master.settings.TISF.getActiveBusList() : busDevices.Keys;
        }
      }
    }

    /// <summary>
    /// Returns the stored list itself, so changes made by the caller land in the registry; an
    /// unknown bus gives null, not an empty collection.
    /// </summary>
    public System.Collections.Generic.ICollection<object> getDevices(int bus)
    {
      lock (busDevices)
      {
        if (busDevices.ContainsKey(bus))
        {
          return busDevices[bus];
        }
        else
        {
          return null;
        }
      }
    }

    /// <summary>
    /// Public entry point; it forwards to sendExtLaneSettings.
    /// </summary>
    public void sendLaneSettings(int sensorKey)
    {
      sendExtLaneSettings(sensorKey);
    }

    /// <summary>
    /// Queues all spline writes for one sensor. It collects regular and auxiliary lanes and turns
    /// each lane's first segment into a spline of 4 or more sensor-local points. It then links the
    /// splines and writes, per spline index j1, the connection and flag values under 0x012E and the
    /// X and Y of each node under 0x012D. Nothing is queued when the proxy or sensor data is
    /// missing, or when the device reports fewer than 4 nodes per spline.
    /// </summary>
    private void sendExtLaneSettings(int sensorKey)
    {
      DeviceProxy deviceProxy = Master.GetDeviceProxy(sensorKey);
      // Lane data is only sent when a proxy exists and it is SMv2. Otherwise the method returns.
      SensorCompleteData sensorData = (deviceProxy == null || deviceProxy.IsSMv2()) ? TMEMControl.getSensorData(sensorKey) : null;
      if (sensorData == null || deviceProxy == null) { return; }

      IDeviceSWInfo SWInfo = deviceProxy.SWInfo();

      SmartFrame.Modules.DataPro.Interpretation.SPLINE_STATUS_TAG splineStatus = deviceProxy.SplineStatus();
      bool splinesV2 = splineStatus?.SupportsSplinesV2 ?? false;
      bool useManyNodes = false;
      // SMv3 devices always use the V2 parameters and the many-nodes width write, whatever the
      // reported spline status says.
      if (deviceProxy.IsSMv3())
      {
        splinesV2 = true;
        useManyNodes = true;
      }

      // A missing spline status gives 0 here, which ends the method at the next check.
      uint MaxNumLaneNodes = splineStatus?.MaxNumberOfNodes ?? 0;

      if (MaxNumLaneNodes < 4)
      {
        return; /* protocol version does not support _any_ spline mode (old UDP or TCP) - should already be filtered elsewhere so we just leave here */
      }
      // The bus comes from the TISF settings for this sensor, and SensorID is the address used in
      // every write below.
      SensorSettings s = sensorData.sensorSettings;
      int SensorID = s.SensorID;
      int bus = Master.settings.TISF.Bus(s);
      // Identity transform for global coordinates; otherwise scale 1 with the sensor's azimuth and
      // position, so that TargetToOrg maps map points into the sensor's own frame.
      SmartFrame.Generic.Trafo4Param sensorF = DeviceProxyUtil.UseGlobalCoordinates(s) ? new SmartFrame.Generic.Trafo4Param() : new SmartFrame.Generic.Trafo4Param(1.0, s.Azimuth, s.Position.X, s.Position.Y, false);

      /* handle lanes */
      List<LaneSettings> lanes = new List<LaneSettings>(sensorData.lanes);
      // Auxiliary lanes are requested up to the device's maximum spline count and appended after
      // the regular lanes.
      lanes.AddRange(sensorData.getAuxLanes(Master.settings.TISF, Convert.ToInt32(splineStatus.MaxNumber)));

      // Bring the polys/lanes to a well defined order
      lanes.Sort((LaneSettings a, LaneSettings b) => { return a.Key.CompareTo(b.Key); });
      // A spline's position in this list becomes its index j1 on the device, so the sort by Key
      // above keeps the indices stable between sends of the same lanes.
      List<SplinePar> splines = new List<SplinePar>();
      int i = 0;

      /* auslesen der Lanes */
      foreach (LaneSettings ls in lanes)
      {
        CalculatedLane calculatedLane = Master.form.MDXControl.lanesRenderer.getCalculatedLane(ls);
        bool laneFlipped = false;
        if (calculatedLane != null)
        {
          List<CalculatedSegment> segs = calculatedLane.getSegment(0.0);
          if (segs.Count > 0)
          {
            CalculatedSegment s1 = segs[0];
            System.Windows.Point p;
            System.Windows.Vector v;
            if (s1.getPositionAt(0.0, out p, out v))
            {
              v = VectorCalc.getNormal(v);
              if (!s1.Swapped) { v = -v; }

              double vecToLaneAngle = System.Windows.Vector.AngleBetween(new System.Windows.Vector(10, 0), v);
              laneFlipped = Math.Abs(new SmartFrame.Basic.Angle180180(s.Angle - vecToLaneAngle).Deg) >= 90;
            }
          }
        }

        /* put lane positions from native map coordinates (e.g. UTM) to local SMv2-Coordinates */
        sensorF.TargetToOrg(ls.Nodes[0].Position.getPoint());

        // Without a calculated lane the length counts as 0.
        float laneDirection = calculatedLane != null ? (float)calculatedLane.getLength() : 0f;
        if (laneFlipped) { laneDirection = -laneDirection; }

        /* convert lane to SMv2 splines */
        bool needFlagAdditionalArrow = true; /* there just is one... wtf! */

        // needFlagAdditionalArrow is cleared on the first pass and the second pass breaks, so only
        // the first segment of each lane becomes a spline; a lane with no segments adds none.
        foreach (LaneSegment seg in ls.Segments)
        {
          if (!needFlagAdditionalArrow) { break; }
          needFlagAdditionalArrow = false;
          int spNodes = seg.Count;
          List<System.Windows.Point> pts = new List<System.Windows.Point>();

          // Example: p1=(0,0) and p2=(3,6) give v=(1,2), pI1=(1,2) and pI2=(2,4); the inner points
          // sit at the thirds of the straight line, so the 4-point spline stays straight.
          if (spNodes == 2)
          {
            /* convert 2 pts to 4 pts spline with linear interpolation on intermediate points */
            SmartFrame.Modules.View.TMEMConfigurator.TISF.LanePoint cpt;
            // Each point is found through the segment's node reference and mapped into the sensor
            // frame before use.
            cpt = ls.findNode(seg[0]);
            System.Windows.Point p1 = sensorF.TargetToOrg(cpt.Position.getPoint());
            cpt = ls.findNode(seg[1]);
            System.Windows.Point p2 = sensorF.TargetToOrg(cpt.Position.getPoint());

            System.Windows.Vector v = (p2 - p1) / 3.0;
            System.Windows.Point pI1 = p1 + v;
            System.Windows.Point pI2 = p2 - v;

            // Without DirectionReversed both pairs swap, so the example above is sent as (3,6),
            // (2,4), (1,2), (0,0).
            if (!ls.DirectionReversed)
            {
              OpUtil.Swap(ref p1, ref p2);
              OpUtil.Swap(ref pI1, ref pI2);
            }
            spNodes = 4;
            pts.Add(p1);
            pts.Add(pI1);
            pts.Add(pI2);
            pts.Add(p2);
          }
          else if (spNodes == 3)
          {
            /* convert 3 pts to 4 pts spline by doubling the intermediate point */
            SmartFrame.Modules.View.TMEMConfigurator.TISF.LanePoint cpt;
            cpt = ls.findNode(seg[0]);
            System.Windows.Point p1 = sensorF.TargetToOrg(cpt.Position.getPoint());
            cpt = ls.findNode(seg[1]);
            System.Windows.Point pI1 = sensorF.TargetToOrg(cpt.Position.getPoint());
            cpt = ls.findNode(seg[2]);
            System.Windows.Point p2 = sensorF.TargetToOrg(cpt.Position.getPoint());

            // Only the ends swap; the middle point stays in place, so the order becomes last,
            // middle, middle, first.
            if (!ls.DirectionReversed)
            {
              OpUtil.Swap(ref p1, ref p2);
            }
            spNodes = 4;
            pts.Add(p1);
            // The middle point is added twice to fill the 4-point shape, serving as both inner
            // points.
            pts.Add(pI1); pts.Add(pI1);
            pts.Add(p2);
          }
          else
          {
            /* interleave the spline points; for DirectionReversed use them in order, otherwise downness counts down .. sigh. */
            for (int k = 0; k < spNodes * 2; k += 2)
            {
              // k runs 0, 2, 4, ..., so k/2 walks 0 to spNodes-1, and without DirectionReversed j
              // is spNodes-1-k/2; with 5 nodes, reversed picks 0,1,2,3,4 and otherwise 4,3,2,1,0.
              int j = ((ls.DirectionReversed ? k : (2 * spNodes - 2 - k)) / 2);
              SmartFrame.Modules.View.TMEMConfigurator.TISF.LanePoint cpt = ls.findNode(seg[j]);
              System.Windows.Point pB = sensorF.TargetToOrg(cpt.Position.getPoint());
              pts.Add(pB);
            }

            // Drops the middle point until the count fits the device limit, keeping both ends;
            // with 6 points and a limit of 4, index 3 goes first, then index 2 of the remaining 5.
            while (pts.Count > MaxNumLaneNodes) { pts.RemoveAt((pts.Count) / 2); }
          }

          // Lane width in metres rounded up to whole centimetres: 2.25 gives 225, and 2.251 gives
          // 226 because 225.1 is rounded up.
          int LaneStrokeThicknessCM = (int)Math.Ceiling(ls.Width * 100);
          // The index is the current count, so indices run 0, 1, 2, ... in sorted lane order; the
          // bike/pedestrian flag is set for NoCars lanes.
          splines.Add(new SplinePar((ushort)splines.Count, pts, true, ls.BiDirectional, ls.TrafficType == SmartFrame.Modules.View.TMEMConfigurator.TISF.LaneSettings.LaneTrafficType.NoCars, LaneStrokeThicknessCM));
        }
        i++;
      }

      for (int j1 = 0; j1 < splines.Count; j1++)
      {
        // Pairs (j1, l) with l >= j1 are checked, so across the outer loop each unordered pair,
        // and each spline with itself, is checked exactly once.
        for (int l = j1; l < splines.Count; l++)
        {
          splines[j1].checkSetConnection(splines[l]);
        }


        // I only set these parameters when using the newer spline commands
        if (splinesV2)
        {
          // At most two predecessors and two successors are sent; a missing one is sent as 0x270f,
          // and any entries beyond the second are not sent.
          ushort Pred1Num = (splines[j1].Predecessors.Count > 0 ? splines[j1].Predecessors[0] : (ushort)0x270f);
          ushort Pred2Num = (splines[j1].Predecessors.Count > 1 ? splines[j1].Predecessors[1] : (ushort)0x270f);
          ushort Succ1Num = (splines[j1].Successors.Count > 0 ? splines[j1].Successors[0] : (ushort)0x270f);
          ushort Succ2Num = (splines[j1].Successors.Count > 1 ? splines[j1].Successors[1] : (ushort)0x270f);
          ushort W = (ushort)splines[j1].Width;
          // Subindices 0 to 3 carry the two predecessor and two successor numbers, 4 the
          // bidirectional flag and 5 the bike/pedestrian flag, all at index j1.
          BatchHelper.AddUATToBatch(bus, SensorID, 0x012E, 0, Pred1Num, SMSCommand.MessageType.UATWriteAck, (ushort)j1, 0,
                    SWInfo, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)(SWInfo.UserIfcID.Value));

          BatchHelper.AddUATToBatch(bus, SensorID, 0x012E, 1, Pred2Num, SMSCommand.MessageType.UATWriteAck, (ushort)j1, 0,
                    SWInfo, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)(SWInfo.UserIfcID.Value));


          BatchHelper.AddUATToBatch(bus, SensorID, 0x012E, 2, Succ1Num, SMSCommand.MessageType.UATWriteAck, (ushort)j1, 0,
                    SWInfo, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)(SWInfo.UserIfcID.Value));

          BatchHelper.AddUATToBatch(bus, SensorID, 0x012E, 3, Succ2Num, SMSCommand.MessageType.UATWriteAck, (ushort)j1, 0,
                    SWInfo, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)(SWInfo.UserIfcID.Value));


          BatchHelper.AddUATToBatch(bus, SensorID, 0x012E, 4, splines[j1].IsBidirectional ? 1 : 0, SMSCommand.MessageType.UATWriteAck, (ushort)j1, 0,
                    SWInfo, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)(SWInfo.UserIfcID.Value));


          BatchHelper.AddUATToBatch(bus, SensorID, 0x012E, 5, splines[j1].BikePedestrianLane ? 1 : 0, SMSCommand.MessageType.UATWriteAck, (ushort)j1, 0,
                    SWInfo, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)(SWInfo.UserIfcID.Value));

          // The width at subindex 6 is written for SMv3, or when the tracking version is at least
          // 53; a missing tracking device or version counts as 0 and skips the write.
          bool value_6_spline = useManyNodes;
          if (!value_6_spline)
          {
            var protocolVersion = deviceProxy.TrackingDevice()?.TrackingVersion;
            value_6_spline = (protocolVersion != null ? (int)protocolVersion : 0) >= 53;
          }

          if (value_6_spline)
          {
            BatchHelper.AddUATToBatch(bus, SensorID, 0x012E, 6, W, SMSCommand.MessageType.UATWriteAck, (ushort)j1, 0, // line width in cm
                      SWInfo, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)(SWInfo.UserIfcID.Value));
          }
        }
        // k is declared outside the loop so that its final value, the number of points, can be
        // used after it.
        ushort k;
        // Each node k writes X to subindex 0 and Y to subindex 1 of 0x012D as floats, at index j1
        // and node k.
        for (k = 0; k < splines[j1].Points.Count; k++)
        {
          System.Windows.Point p = splines[j1].Points[k];
          BatchHelper.AddUATToBatch(bus, SensorID, 0x012D, 0, (float)p.X, SMSCommand.MessageType.UATWriteAck, (ushort)j1, (ushort)k,
                                                    SWInfo, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)(SWInfo.UserIfcID.Value));

          BatchHelper.AddUATToBatch(bus, SensorID, 0x012D, 1, (float)p.Y, SMSCommand.MessageType.UATWriteAck, (ushort)j1, (ushort)k,
                                                    SWInfo, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)(SWInfo.UserIfcID.Value));
        }

        // When the spline has fewer points than the device's node limit, 2047 is written as X of
        // the next node index; with 4 points and a limit of 8 that is node 4.
        if (k < splineStatus.MaxNumberOfNodes)
        {
          BatchHelper.AddUATToBatch(bus, SensorID, 0x012D, 0, 2047f, SMSCommand.MessageType.UATWriteAck, (ushort)j1, k,
                                                    SWInfo, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)(SWInfo.UserIfcID.Value));
        }
      }

      // Spline slots from the current count up to the device maximum get 2047 as X of node 0, and
      // only for V2 devices; with 3 splines and a maximum of 5 that covers indices 3 and 4.
      for (i = splines.Count; i < splineStatus.MaxNumber; i++)
      {
        if (splinesV2)
        {
          BatchHelper.AddUATToBatch(bus, SensorID, 0x012D, 0, 2047f, SMSCommand.MessageType.UATWriteAck, (ushort)i, 0,
                                                    SWInfo, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)(SWInfo.UserIfcID.Value));
        }
      }
    }
    /// <summary>
    /// Queues the reads that come before a lane load: subindex 4 of 0x132, then a read-with-ack of
    /// node 0 X for every spline slot up to the device maximum. It uses the same proxy and
    /// sensor-data guard as the send path, but takes the bus from sensorData.bus.
    /// </summary>
    public void loadLaneSettings_PreFill(int sensorKey)
    {
      DeviceProxy deviceProxy = Master.GetDeviceProxy(sensorKey);
      SensorCompleteData sensorData = (deviceProxy == null || deviceProxy.IsSMv2()) ? TMEMControl.getSensorData(sensorKey) : null;
      if (sensorData == null || deviceProxy == null) { return; }
      bool useManyNodes = false;

      if (deviceProxy.IsSMv3())
      {
        useManyNodes = true;
      }

      IDeviceSWInfo SWInfo = deviceProxy.SWInfo();
      SmartFrame.Modules.DataPro.Interpretation.SPLINE_STATUS_TAG splineStatus = deviceProxy.SplineStatus();
      int SensorID = sensorData.sensorSettings.SensorID;
      int bus = sensorData.bus;

      // Reads only happen when the spline status is known and spline V2 is supported or the
      // device is SMv3.
      if (splineStatus != null && (splineStatus.SupportsSplinesV2 || useManyNodes))
      {
        BatchHelper.AddUATToBatch(bus, SensorID, 0x132, 4, 0, SMSCommand.MessageType.UATRead, 0, 0,
                                  SWInfo, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)(SWInfo.UserIfcID.Value));
        for (ushort i = 0; i < splineStatus.MaxNumber; i++)
        {
          BatchHelper.AddUATToBatch(bus, SensorID, 0x012D, 0, 0f, SMSCommand.MessageType.UATReadAck, i, 0,
                                    SWInfo, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)(SWInfo.UserIfcID.Value));
        }
      }
    }
    /// <summary>
    /// Forwards to loadExtLaneSettings_Fill.
    /// </summary>
    public void loadLaneSettings_Fill(int sensorKey)
    {
      loadExtLaneSettings_Fill(sensorKey);
    }

    /// <summary>
    /// Queues read-with-ack requests for subindices 0x00 to 0x0F and 0x14 of the
    /// destination-clients section at index mapNb, 17 reads in all, addressed to SWInfo.DeviceID;
    /// LoadStaticIPClientsBatchRR_GetValues later looks the answers up with the same keys.
    /// </summary>
    private void createLoadStaticIPClientsBatchRR_Fill(IDeviceSWInfo SWInfo, int bus, int deviceID,  ushort mapNb)
    {
      int feature;
      SmartFrame.Basic.SMSInterfaceUtils.InterfaceID ID;
      // Both values are filled by GetFeatureInterface and passed with every request, so the queued
      // entries match the ones looked up in the get-values step.
      GetFeatureInterface(SWInfo, out feature, out ID);

      int destinationAdr = SWInfo.DeviceID;
      int root = SmartFrame.Basic.CANSpecUtils.RRParameter.DestinationClientsParameter.Section;

      // Label: DetectorSL  => 2025

      BatchHelper.AddUATToBatch(bus, destinationAdr, root, 0x00, 0, MessageType.UATReadAck, mapNb, 0, SWInfo, feature, ID);
      BatchHelper.AddUATToBatch(bus, destinationAdr, root, 0x01, 0, MessageType.UATReadAck, mapNb, 0, SWInfo, feature, ID);
      BatchHelper.AddUATToBatch(bus, destinationAdr, root, 0x02, 0, MessageType.UATReadAck, mapNb, 0, SWInfo, feature, ID);
      BatchHelper.AddUATToBatch(bus, destinationAdr, root, 0x03, 0, MessageType.UATReadAck, mapNb, 0, SWInfo, feature, ID);
      BatchHelper.AddUATToBatch(bus, destinationAdr, root, 0x04, 0, MessageType.UATReadAck, mapNb, 0, SWInfo, feature, ID);
      BatchHelper.AddUATToBatch(bus, destinationAdr, root, 0x05, 0, MessageType.UATReadAck, mapNb, 0, SWInfo, feature, ID);
      BatchHelper.AddUATToBatch(bus, destinationAdr, root, 0x06, 0, MessageType.UATReadAck, mapNb, 0, SWInfo, feature, ID);
      BatchHelper.AddUATToBatch(bus, destinationAdr, root, 0x07, 0, MessageType.UATReadAck, mapNb, 0, SWInfo, feature, ID);
      BatchHelper.AddUATToBatch(bus, destinationAdr, root, 0x08, 0, MessageType.UATReadAck, mapNb, 0, SWInfo, feature, ID);
      BatchHelper.AddUATToBatch(bus, destinationAdr, root, 0x09, 0, MessageType.UATReadAck, mapNb, 0, SWInfo, feature, ID);
      BatchHelper.AddUATToBatch(bus, destinationAdr, root, 0x0A, 0, MessageType.UATReadAck, mapNb, 0, SWInfo, feature, ID);
      BatchHelper.AddUATToBatch(bus, destinationAdr, root, 0x0B, 0, MessageType.UATReadAck, mapNb, 0, SWInfo, feature, ID);
      BatchHelper.AddUATToBatch(bus, destinationAdr, root, 0x0C, 0, MessageType.UATReadAck, mapNb, 0, SWInfo, feature, ID);
      BatchHelper.AddUATToBatch(bus, destinationAdr, root, 0x0D, 0, MessageType.UATReadAck, mapNb, 0, SWInfo, feature, ID);
      BatchHelper.AddUATToBatch(bus, destinationAdr, root, 0x0E, 0, MessageType.UATReadAck, mapNb, 0, SWInfo, feature, ID);
      BatchHelper.AddUATToBatch(bus, destinationAdr, root, 0x0F, 0, MessageType.UATReadAck, mapNb, 0, SWInfo, feature, ID);

      BatchHelper.AddUATToBatch(bus, destinationAdr, root, 0x14, 0, MessageType.UATReadAck, mapNb, 0, SWInfo, feature, ID);
    }

    /// <summary>
    /// Reads back the answers queued by the fill step and updates ActiveStreams of the map at
    /// mapNb: subindex n sets stream n, except 0x14, which sets stream 20. A subindex with no
    /// received value leaves its stream flag unchanged, and the order of the checks does not matter
    /// because each one touches a different stream.
    /// </summary>
    private void LoadStaticIPClientsBatchRR_GetValues(IDeviceSWInfo SWInfo, SensorSettings s, ushort mapNb)
    {
      int feature;
      SmartFrame.Basic.SMSInterfaceUtils.InterfaceID ID;
      GetFeatureInterface(SWInfo, out feature, out ID);
      // Shared by all lookups below and read only after a lookup reports success.
      object value = null;
      int bus = SWInfo.BusNr;
      int destinationAdr = SWInfo.DeviceID;

      int root = SmartFrame.Basic.CANSpecUtils.RRParameter.DestinationClientsParameter.Section;


      // Label: DetectorSL
      // Index: Detector

      StaticIPMap ipMap = s.StaticIPMapping[mapNb];
      // Corresponding to the Manual´s code
      if (BatchHelper.GetReceivedUATParameterValue(bus, destinationAdr, root, 0x00, ref value, mapNb, 0, SWInfo, feature, ID))
      { IsStreamActive(Convert.ToUInt32(value), 0, ipMap); }
      if (BatchHelper.GetReceivedUATParameterValue(bus, destinationAdr, root, 0x01, ref value, mapNb, 0, SWInfo, feature, ID))
      { IsStreamActive(Convert.ToUInt32(value), 1, ipMap); }
      if (BatchHelper.GetReceivedUATParameterValue(bus, destinationAdr, root, 0x02, ref value, mapNb, 0, SWInfo, feature, ID))
      { IsStreamActive(Convert.ToUInt32(value), 2, ipMap); }
      if (BatchHelper.GetReceivedUATParameterValue(bus, destinationAdr, root, 0x03, ref value, mapNb, 0, SWInfo, feature, ID))
      { IsStreamActive(Convert.ToUInt32(value), 3, ipMap); }
      if (BatchHelper.GetReceivedUATParameterValue(bus, destinationAdr, root, 0x04, ref value, mapNb, 0, SWInfo, feature, ID))
      { IsStreamActive(Convert.ToUInt32(value), 4, ipMap); }
      if (BatchHelper.GetReceivedUATParameterValue(bus, destinationAdr, root, 0x05, ref value, mapNb, 0, SWInfo, feature, ID))
      { IsStreamActive(Convert.ToUInt32(value), 5, ipMap); }
      if (BatchHelper.GetReceivedUATParameterValue(bus, destinationAdr, root, 0x06, ref value, mapNb, 0, SWInfo, feature, ID))
      { IsStreamActive(Convert.ToUInt32(value), 6, ipMap); }
      if (BatchHelper.GetReceivedUATParameterValue(bus, destinationAdr, root, 0x07, ref value, mapNb, 0, SWInfo, feature, ID))
      { IsStreamActive(Convert.ToUInt32(value), 7, ipMap); }
      if (BatchHelper.GetReceivedUATParameterValue(bus, destinationAdr, root, 0x08, ref value, mapNb, 0, SWInfo, feature, ID))
      { IsStreamActive(Convert.ToUInt32(value), 8, ipMap); }
      if (BatchHelper.GetReceivedUATParameterValue(bus, destinationAdr, root, 0x09, ref value, mapNb, 0, SWInfo, feature, ID))
      { IsStreamActive(Convert.ToUInt32(value), 9, ipMap); }
      if (BatchHelper.GetReceivedUATParameterValue(bus, destinationAdr, root, 0x0A, ref value, mapNb, 0, SWInfo, feature, ID))
      { IsStreamActive(Convert.ToUInt32(value), 10, ipMap); }
      if (BatchHelper.GetReceivedUATParameterValue(bus, destinationAdr, root, 0x0B, ref value, mapNb, 0, SWInfo, feature, ID))
      { IsStreamActive(Convert.ToUInt32(value), 11, ipMap); }
      if (BatchHelper.GetReceivedUATParameterValue(bus, destinationAdr, root, 0x0C, ref value, mapNb, 0, SWInfo, feature, ID))
      { IsStreamActive(Convert.ToUInt32(value), 12, ipMap); }
      if (BatchHelper.GetReceivedUATParameterValue(bus, destinationAdr, root, 0x0D, ref value, mapNb, 0, SWInfo, feature, ID))
      { IsStreamActive(Convert.ToUInt32(value), 13, ipMap); }
      if (BatchHelper.GetReceivedUATParameterValue(bus, destinationAdr, root, 0x14, ref value, mapNb, 0, SWInfo, feature, ID))
      { IsStreamActive(Convert.ToUInt32(value), 20, ipMap); }
      if (BatchHelper.GetReceivedUATParameterValue(bus, destinationAdr, root, 0x0E, ref value, mapNb, 0, SWInfo, feature, ID))
      { IsStreamActive(Convert.ToUInt32(value), 14, ipMap); }
      if (BatchHelper.GetReceivedUATParameterValue(bus, destinationAdr, root, 0x0F, ref value, mapNb, 0, SWInfo, feature, ID))
      { IsStreamActive(Convert.ToUInt32(value), 15, ipMap); }
    }

    /// <summary>
    /// Writes the stream activation of map mapNb to the same 17 subindices through
    /// SetStreamActivation, with subindex 0x14 carrying stream 20; as in the get-values step, bus
    /// and destination come from SWInfo.
    /// </summary>
    private void SendStaticIPClientsBatchRR(IDeviceSWInfo SWInfo, SensorSettings s, ushort mapNb)
    {
      int feature;
      SmartFrame.Basic.SMSInterfaceUtils.InterfaceID ID;
      GetFeatureInterface(SWInfo, out feature, out ID);

      int bus = SWInfo.BusNr;
      int destinationAdr = SWInfo.DeviceID;
      int root = SmartFrame.Basic.CANSpecUtils.RRParameter.DestinationClientsParameter.Section;

      StaticIPMap ipMap = s.StaticIPMapping[mapNb];

      BatchHelper.AddUATToBatch(bus, destinationAdr, root, 0x00, SetStreamActivation(0, ipMap), MessageType.UATWriteAck, mapNb, 0, SWInfo, feature, ID);
      BatchHelper.AddUATToBatch(bus, destinationAdr, root, 0x01, SetStreamActivation(1, ipMap), MessageType.UATWriteAck, mapNb, 0, SWInfo, feature, ID);
      BatchHelper.AddUATToBatch(bus, destinationAdr, root, 0x02, SetStreamActivation(2, ipMap), MessageType.UATWriteAck, mapNb, 0, SWInfo, feature, ID);
      BatchHelper.AddUATToBatch(bus, destinationAdr, root, 0x03, SetStreamActivation(3, ipMap), MessageType.UATWriteAck, mapNb, 0, SWInfo, feature, ID);
      BatchHelper.AddUATToBatch(bus, destinationAdr, root, 0x04, SetStreamActivation(4, ipMap), MessageType.UATWriteAck, mapNb, 0, SWInfo, feature, ID);
      BatchHelper.AddUATToBatch(bus, destinationAdr, root, 0x05, SetStreamActivation(5, ipMap), MessageType.UATWriteAck, mapNb, 0, SWInfo, feature, ID);
      BatchHelper.AddUATToBatch(bus, destinationAdr, root, 0x06, SetStreamActivation(6, ipMap), MessageType.UATWriteAck, mapNb, 0, SWInfo, feature, ID);
      BatchHelper.AddUATToBatch(bus, destinationAdr, root, 0x07, SetStreamActivation(7, ipMap), MessageType.UATWriteAck, mapNb, 0, SWInfo, feature, ID);
      BatchHelper.AddUATToBatch(bus, destinationAdr, root, 0x08, SetStreamActivation(8, ipMap), MessageType.UATWriteAck, mapNb, 0, SWInfo, feature, ID);
      BatchHelper.AddUATToBatch(bus, destinationAdr, root, 0x09, SetStreamActivation(9, ipMap), MessageType.UATWriteAck, mapNb, 0, SWInfo, feature, ID);
      BatchHelper.AddUATToBatch(bus, destinationAdr, root, 0x0A, SetStreamActivation(10, ipMap), MessageType.UATWriteAck, mapNb, 0, SWInfo, feature, ID);
      BatchHelper.AddUATToBatch(bus, destinationAdr, root, 0x0B, SetStreamActivation(11, ipMap), MessageType.UATWriteAck, mapNb, 0, SWInfo, feature, ID);
      BatchHelper.AddUATToBatch(bus, destinationAdr, root, 0x0C, SetStreamActivation(12, ipMap), MessageType.UATWriteAck, mapNb, 0, SWInfo, feature, ID);
      BatchHelper.AddUATToBatch(bus, destinationAdr, root, 0x0D, SetStreamActivation(13, ipMap), MessageType.UATWriteAck, mapNb, 0, SWInfo, feature, ID);
      BatchHelper.AddUATToBatch(bus, destinationAdr, root, 0x0E, SetStreamActivation(14, ipMap), MessageType.UATWriteAck, mapNb, 0, SWInfo, feature, ID);
      BatchHelper.AddUATToBatch(bus, destinationAdr, root, 0x0F, SetStreamActivation(15, ipMap), MessageType.UATWriteAck, mapNb, 0, SWInfo, feature, ID);
      BatchHelper.AddUATToBatch(bus, destinationAdr, root, 0x14, SetStreamActivation(20, ipMap), MessageType.UATWriteAck, mapNb, 0, SWInfo, feature, ID);
    }

    /// <summary>
    /// A stream counts as active only when the device reports a nonzero client equal to the map's
    /// TargetClientID; with TargetClientID 5, a reported 5 gives true, while 0 or 7 give false.
    /// </summary>
    private void IsStreamActive(uint client, int streamNb, StaticIPMap ipMap)
    { ipMap.ActiveStreams[streamNb] = (client != 0) && (client == ipMap.TargetClientID); }

    /// <summary>
    /// Inverse of IsStreamActive: sends TargetClientID for an enabled stream of an active map with
    /// a nonzero target, otherwise 0. Writing and then reading back with target 5 restores each
    /// flag, while an inactive map writes 0 everywhere and reads back as all false.
    /// </summary>
    private uint SetStreamActivation(int streamNb, StaticIPMap ipMap)
    {
      return (ipMap.MapActive && (ipMap.TargetClientID != 0) && ipMap.ActiveStreams[streamNb])
          ? ipMap.TargetClientID
          : 0;
    }
  }
}
