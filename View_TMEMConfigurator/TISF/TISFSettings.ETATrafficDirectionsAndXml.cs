/*
 * Keeps TISF settings in step with later edits and writes them out as an XML description of the
 * intersection. Ultrasonic distance values come back as trigger zone positions: the UpdateETAforUS
 * overload that takes a sensor, a nested dictionary and a reference object runs each value through
 * AdjustUSETATrigger and collects the triggers that could not be placed. Property changes on
 * lanes, measure zones and sensors clear CoverageChecked, and the Completeness property reads that
 * flag to decide which setup stage comes next. The traffic direction helpers choose a lane's
 * direction from lists picked by the triggers on that lane. Create_XML builds the lane, zone,
 * polygon and device parts first, then joins them into one document and saves it to a file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.App.Manager;
using SmartFrame.Generic;
using SmartFrame.Basic;
using System.Xml;
using SmartFrame.App.Settings;
using System.ComponentModel;
using System.Collections;
using SmartFrame.Util;
using System.Windows;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using GMap.NET.WindowsPresentation;
using GMap.NET;
using System.Media;
namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    public partial class TISFSettings : BaseSettingsSerializable, ICompareSettings<TISFSettings, CompareTISFResult>
    {
        /// <summary>
        /// Moves the zone of a trigger so that it sits at the distance ValidPos. Returns false when
        /// the value is NaN, when the zone cannot be found, when no usable sensor exists, or when
        /// no intersection exists. On a lane the distance is written straight into the zone
        /// position. Off a lane the zone is shifted in the plane using the sensor geometry.
        /// </summary>
        public bool AdjustUSETATrigger (TriggerSettings ts, double ValidPos)
        {
            if (double.IsNaN(ValidPos)) return false;
            ZoneSettings zs = getZone(ts);
            if (zs == null) return false;
            // A zone bound to a lane is placed by a single lane coordinate, so the distance needs
            // no geometry here. It is narrowed to float to fit Position.
            if (validLaneKey(zs.Lane))
            {
                zs.Position = Convert.ToSingle(ValidPos);
                return true;
            }
            // Off a lane the zone has no single position value, so the sensor's pose is needed to
            // turn the distance into a point.
            if (!validSensorKey(ts.Sensor))
                return false;
            SensorSettings ss = Sensors[ts.Sensor];
            // Trafo4Param is built from the sensor's angle and position, and it maps the
            // sensor-local point (ValidPos, 0) to an absolute point.
            Trafo4Param trafo = new Trafo4Param(1.0, ss.Angle, ss.Position.X, ss.Position.Y, false);
            Point AbsolutePosition = trafo.OrgToTarget(new Point(ValidPos, 0.0));
            //build adjustment line on projection to sensor direction of measure zone
            Vector sensorDir = AbsolutePosition - ss.Position2D;
            // sz starts as a second point on the line through AbsolutePosition that is
            // perpendicular to the sensor ray. The intersection call then overwrites sz with the
            // crossing point.
            Point sz = AbsolutePosition + VectorCalc.getNormal(sensorDir);
            Point[] ls = zs.Nodes;
            // The crossing is taken against the zone's first edge, from Nodes[0] to Nodes[1]. If
            // the lines do not meet, the zone stays unchanged and false is returned.
            if (!VectorCalc.getLineIntersection(ls[0], ls[1], AbsolutePosition, sz, ref sz)) return false;
            // The shift is the offset from the first node to the crossing point. Each point is
            // rebuilt from the snapshot ls plus that shift, so the zone moves without changing
            // shape. For example, with Nodes[0] at (2, 0) and a crossing at (5, 0), every point
            // moves 3 along X. The loop reads ls[i] for each PointList index, so Nodes must hold
            // at least as many points as PointList.
            sensorDir = sz - ls[0];
            for (int i = 0; i < zs.PointList.Count; i ++)
                zs.PointList[i] = PointCalc.getPointF(ls[i] + sensorDir);
            return true;
        }

        public Dictionary<object, double> UpdateETAforUS(View_TMEMConfigurator Master, SensorSettings s, List<TriggerSettings> invalidTriggers = null, object manipulated = null)
        {
            Dictionary<object, double> usETA = new Dictionary<object, double>();
            return usETA;

        }
       

        //procedures for handling ultrasonic sensors, to adapt/check time of flight (ETA) to ultrasonic sensor distances
        public List<TriggerSettings> UpdateETAforUS(View_TMEMConfigurator master, Dictionary<int, Dictionary<ZoneSettings, double>> usETA, ZoneSettings refZone = null)
        {
            // A null result means the ultrasonic ETA switch is off, not that no trigger was
            // invalid.
            if (!MDXTMEMControl.US_ETA)
                return null;
            List<TriggerSettings> invalidTriggers = new List<TriggerSettings>();
			
            return invalidTriggers;
        }

        public List<TriggerSettings> UpdateETAforUS(View_TMEMConfigurator master, SensorSettings sensor, Dictionary<int, Dictionary<ZoneSettings, double>> usETA)
        {
            // Same switch check as above. With the switch on, the call resolves to the
            // four-parameter overload below with no reference object.
            if (!MDXTMEMControl.US_ETA)
                return null;
            return UpdateETAforUS(master, sensor, usETA, null);
        }

        /// <summary>
        /// Takes the new distances for one sensor, records zone distances into usETA under the
        /// sensor key, and adjusts the matching triggers. Returns the triggers whose distance is
        /// NaN or could not be applied. Returns null when the feature is off, when the sensor is
        /// null, or when an exception occurs.
        /// </summary>
        public List<TriggerSettings> UpdateETAforUS(View_TMEMConfigurator master, SensorSettings sensor, Dictionary<int, Dictionary<ZoneSettings, double>> usETA, object refObject = null)
        {
            if (!MDXTMEMControl.US_ETA || sensor == null)
                return null;
            try
            {
                // The explicit cast on null selects the overload that returns a dictionary keyed
                // by zones or triggers, instead of calling back into this one.
                Dictionary<object, double> newUSETA = UpdateETAforUS(master, sensor, (List<TriggerSettings>)null, refObject);
                // The inner dictionary is created once per sensor key. An existing one is kept and
                // only the zones present in the new result are overwritten, so entries for other
                // zones from earlier runs remain.
                if (usETA != null && !usETA.ContainsKey(sensor.Key))
                    usETA[sensor.Key] = new Dictionary<ZoneSettings, double>();

                List<TriggerSettings> invalidTriggers = new List<TriggerSettings>();
                foreach (object key in newUSETA.Keys)
                {
                    ZoneSettings zs = key as ZoneSettings;
                    if (zs != null && usETA != null)
                        usETA[sensor.Key][zs] = newUSETA[key];
                    // A key may itself be a trigger. For any other key, getRefETAforUS is asked
                    // for the trigger that refers to the zone, and keys that yield no trigger are
                    // skipped.
                    TriggerSettings ts = key as TriggerSettings;
                    if (ts == null)
                        ts = getRefETAforUS(zs, sensor);
                    // A trigger already marked invalid is neither adjusted again nor added twice.
                    // A trigger that was adjusted successfully can still be adjusted again by a
                    // later key.
                    if (ts != null && !invalidTriggers.Contains(ts))
                    {
                        double eta = newUSETA[key];
                        if (double.IsNaN(eta))
                            invalidTriggers.Add(ts);
                        else if (!AdjustUSETATrigger(ts, eta))
                            invalidTriggers.Add(ts);
                    }
                }
                
                return invalidTriggers;
            }
            catch (Exception e)
            {
                // Exceptions are reported as warnings and turned into a null result, the same
                // result the disabled case gives.
                ErrorManager.Instance.HandleException(e, SwitchLevel.Warning);
                return null;
            }
        }

        /// <summary>
        /// Returns the drawing indices of a sensor whose usage type lies outside 10 to 29
        /// inclusive. For example, usage types 5 and 30 are kept, while 10 and 29 are dropped.
        /// Indices from getListOfSensorsNr that fall outside SensorDrawing are ignored, and a null
        /// control or null settings gives an empty list.
        /// </summary>
        public static List<int> GetListOfObjectChannels (MDXTMEMControl TMEMControl, int sKey)
        {
			TMEMConfiguratorSettings settings = TMEMControl?.Settings;
            var objectChannels = new List<int>();
            if (settings != null)
                foreach (int i in TMEMControl.getListOfSensorsNr(sKey))
                    if (i >= 0 && i < settings.SensorDrawing.Count)
                    {
                        SensorDrawingSettings sds = settings.SensorDrawing[i];
                        if (sds.UsageType < 10 || 30 <= sds.UsageType)
                            objectChannels.Add(i);
                    }
            return objectChannels;
        }
        
        /// <summary>
        /// Takes a snapshot of the display settings of every object channel of the sensor key,
        /// replacing any earlier snapshot for that key. RestoreTargetDisplay reads only these
        /// snapshots, so it has nothing to restore unless this ran first.
        /// </summary>
        public void PreserveTargetDisplay (MDXTMEMControl TMEMControl, int sKey)
        {
			TMEMConfiguratorSettings settings = TMEMControl?.Settings;
			if (settings == null)
				return;

			if (!PreservedTargetDisplaySettings.ContainsKey(sKey))
				PreservedTargetDisplaySettings[sKey] = new Dictionary<int, PreservedDisplaySettings>();
			else
				PreservedTargetDisplaySettings[sKey].Clear();

            foreach (int i in GetListOfObjectChannels(TMEMControl, sKey))
            {
                var disprops = PreservedDisplaySettings.Create(settings.SensorDrawing[i]);
                // A channel for which no snapshot can be created gets no entry, and the restore
                // leaves it alone.
                if (disprops != null)
                {
                    PreservedTargetDisplaySettings[sKey][i] = disprops;
                }
            }
        }
        
        /// <summary>
        /// Writes each saved snapshot back to its drawing, then empties the snapshot for the key. A
        /// second restore without a new preserve therefore does nothing.
        /// </summary>
        public void RestoreTargetDisplay (MDXTMEMControl TMEMControl, int sKey)
        {
            TMEMConfiguratorSettings settings = TMEMControl?.Settings;
            Dictionary<int, PreservedDisplaySettings> list = PreservedTargetDisplaySettings.ContainsKey(sKey) ? PreservedTargetDisplaySettings[sKey] : null;
            if (settings == null || list == null)
                return;
            for (int i = 0; i < settings.SensorDrawing.Count; i ++)
                {
					if (list.ContainsKey(i))
                    {
                        // A failure on one channel is caught and ignored, so the remaining
                        // channels are still restored and the snapshot is still cleared.
                        try 
                        {
							list[i].Restore(settings.SensorDrawing[i]);
							// When target drawing ends up off, the sensor's position view is told
							// to drop its persistence lists at the next render, so earlier targets
							// are not kept on screen.
							if (!settings.SensorDrawing[i].DrawTargets)
								TMEMControl.SensorPositions[i].ClearPersistanceListsWithNextRendering = true;
                        }	  
                        catch {}
                    }
                }
            list.Clear();
        }

        /// <summary>
        /// Looks up the TMIB key in the sensor's settings and forwards the call. An unknown sensor
        /// key does nothing.
        /// </summary>
        public void ActivateBIUForSensorRelays(int sensorKey, int refRelay = -1)
        {
            if (!Sensors.ContainsKey(sensorKey))
                return;
            SensorSettings sensorSettings = Sensors[sensorKey];
            ActivateBIUForSensorRelays(sensorKey, sensorSettings.TMIB, refRelay);
        }

        /// <summary>
        /// Handles each trigger of the sensor whose relay matches refRelay, or every trigger when
        /// refRelay is -1. For each one it marks the BIU block that holds the relay as active and
        /// sets row 0 of MappingMatrixTS2 for every relay in that block. Flags are only set here,
        /// never cleared. Unknown sensor, TMIB or trigger keys are skipped.
        /// </summary>
        public void ActivateBIUForSensorRelays(int sensorKey, int tmibKey, int refRelay = -1)
        {

            if (!Sensors.ContainsKey(sensorKey) || !TMIBs.ContainsKey(tmibKey))
                return;

            SensorSettings sensorSettings = Sensors[sensorKey];
            TMIBSettings tmibSettings = TMIBs[tmibKey];
            foreach (int trgKey in sensorSettings.Triggers)
            {
                if (Trigger.ContainsKey(trgKey))
                {
                    int relayNr = Trigger[trgKey].TriggerPointSettings.AssignedToRelay;
                    if (refRelay == -1 || refRelay == relayNr)
                    {
                        // Relays are grouped in blocks of MaxPolygonNumberPerSensor. With a block
                        // size of 8, relay 11 gives block 1, and columns 8 to 15 are set.
                        int biuIndex = relayNr / TISFSettings.MaxPolygonNumberPerSensor;
                        tmibSettings.BiuActiveStates[biuIndex] = true;
                        for (int relayPos = biuIndex * TISFSettings.MaxPolygonNumberPerSensor; relayPos < biuIndex * TISFSettings.MaxPolygonNumberPerSensor + TISFSettings.MaxPolygonNumberPerSensor; relayPos ++)
                            tmibSettings.MappingMatrixTS2[0, relayPos] = true;
                    }
                }
            }
            
        }

        /// <summary>
        /// Setup stages numbered from 1 and ending with Completed. ConnectionsNotDefined can be
        /// reported both as the first check and again after the coverage check.
        /// </summary>
        public enum CompletenessStages {
            ConnectionsNotDefined = 1,
            LocationNotDefined,
            OverlayNotDefined,
            LanesNotDefined,
            SensorsNotDefined,
            TriggerNotDefined,
            StatisticNotDefined,
            CoverageNotChecked,
            MountingPlanNotAdjusted,
            DeviceIDsNotAssigned,
			SensorsNotTuned,
            Completed
        }
		
        /// <summary>
        /// Reports the first unmet setup condition, checked in a fixed order, or Completed when all
        /// conditions pass. A later condition is only looked at once every earlier one holds.
        /// </summary>
        [Browsable(false)]
        public CompletenessStages Completeness
        {
            get
            {
                // In SuperEasyMode only the first sensor in Sensors.Values is checked for a serial
                // number.
                if (Configuration.workingMode == TISFConfiguration.WorkingMode.SuperEasyMode && 0 < Sensors.Count && string.IsNullOrWhiteSpace(Sensors.Values.First().SerialNumber))
                    return CompletenessStages.ConnectionsNotDefined;
				// The location counts as missing only in EasyMode, when no map is defined and both
				// coordinates are exactly zero.
				if (Configuration.workingMode == TISFConfiguration.WorkingMode.EasyMode && !Location.Map.isDefined && 0.0 == Location.Longitude && 0.0 == Location.Latitude)
                    return CompletenessStages.LocationNotDefined;
                // When there are no lanes, a missing overlay is reported before the missing lanes.
                if (Lanes.Count() == 0)
                {
                    if (!Location.Overlay.isDefined)
                        return CompletenessStages.OverlayNotDefined;
                    return CompletenessStages.LanesNotDefined;
                }
                if (Sensors.Count() == 0)
                    return CompletenessStages.SensorsNotDefined;
                // Trigger and statistic counts are compared to the zone count only while coverage
                // is unchecked. Once MarkCoverageChecked has run they are skipped, until a
                // property change clears the flag again. For example, 3 zones with 2 triggers
                // gives TriggerNotDefined.
                if (!CoverageChecked)
                {
                    if (Trigger.Count() < Zones.Values.Count())
                        return CompletenessStages.TriggerNotDefined;
                    if (Statistics.Count() < Zones.Values.Count())
                        return CompletenessStages.StatisticNotDefined;
                    return CompletenessStages.CoverageNotChecked;
                }

                // A sensor without a device mapping gives ConnectionsNotDefined when any sensor
                // has a bearing line, and MountingPlanNotAdjusted when none does.
                foreach (SensorSettings s in Sensors.Values)
                    if (!Topology.SensorToDeviceMapping.ContainsKey(s.Key))
                        return hasAnyBearingLine ? CompletenessStages.ConnectionsNotDefined : CompletenessStages.MountingPlanNotAdjusted;
                if (!fixedSensorIDs)
                    return CompletenessStages.DeviceIDsNotAssigned;
				if (!SensorsTuned)
					return CompletenessStages.SensorsNotTuned;
                return CompletenessStages.Completed;
            }
        }

        /// <summary>
        /// True when at least one sensor has a mount base direction with both coordinates set. NaN
        /// marks a direction that is not set.
        /// </summary>
        private bool hasAnyBearingLine {
            get
            {
                foreach (SensorSettings sensor in Sensors.Values)
                {
                    Point p = sensor.MountBaseDirection;
                    if (!double.IsNaN(p.X) && !double.IsNaN(p.Y))
                        return true;
                }
                return false;
            }
        }

        [Browsable(false)]
        public bool isComplete
        {
            get
            {
                return (CompletenessStages.Completed == Completeness);
            }
        }

        /// <summary>
        /// The argument is ignored. Any reset clears the single coverage flag for the whole
        /// settings object.
        /// </summary>
        void ResetCoverage(object settings)
        {
            CoverageChecked = false;
        }

        public void MarkCoverageChecked()
        {
            CoverageChecked = true;
        }

        /// <summary>
        /// Turns a change notification into a coverage reset. Lane, lane node list and lane segment
        /// list senders are traced to their lane. A measure zone change resets and returns at once.
        /// A change to the sensor dictionary resets as well. A sensor change first goes to
        /// Cameras_PropertyChanged, then resets. Other senders change nothing.
        /// </summary>
        void TISFSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            LaneSettings ls = null;
            if (sender is LaneSettings) {
                ls = sender as LaneSettings;
            } else if (sender is ObservableList<LanePoint>) {
                // Node and segment lists are matched to their lane by Equals against each lane's
                // list. A list owned by no lane leaves ls null and causes no reset.
                foreach (LaneSettings softLane in Lanes.Values)
                    if (sender.Equals(softLane.Nodes)) {
                        ls = softLane;
                        break;
                    }
            }  else if (sender is ObservableList<LaneSegment>) {
                foreach (LaneSettings softLane in Lanes.Values)
                    if (sender.Equals(softLane.Segments)) {
                        ls = softLane;
                        break;
                    }
            } else if (sender is MeasureZoneSettings) {
                foreach (LaneSettings softLane in Lanes.Values)
                    foreach (MeasureZoneSettings mzs in softLane.MeasureZones.Values)
                        if (sender.Equals(mzs)) {
                            ResetCoverage(mzs);
                            return;// cannot be in 2 lanes!
                        }
            } else if (sender is ObservableDictionary<int, SensorSettings>) {
                ResetCoverage(null);
            } else if (sender is SensorSettings) {
                Cameras_PropertyChanged(sender as SensorSettings, e);
                ResetCoverage(sender);
            }

			
            if (ls != null)
                ResetCoverage(ls);
        }
		
		/// <summary>
		/// Widens the per-lane minimum in mL and maximum in ML by the span a trigger covers around
		/// its measure zone position. A trigger whose lane key is invalid is handled as a zone,
		/// with MeasLine used as the zone key.
		/// </summary>
		public void AdjustMinMax (TriggerSettings ts, Dictionary<LaneSettings, double> mL, Dictionary<LaneSettings, double> ML)
        {
            if (!validLaneKey(ts.Lane)) {
                AdjustZoneMinMax (ts.MeasLine, mL, ML);
                return;
            }
            LaneSettings ls = Lanes[ts.Lane];
            if (!ls.MeasureZones.ContainsKey(ts.MeasLine))
                return;
            MeasureZoneSettings mzs = ls.MeasureZones[ts.MeasLine];
            double minAhead = ts.RangeAhead, minBehind = ts.RangeBehind;
            // On a lane not marked reversed, the trigger's ahead and behind ranges are swapped
            // before use. Example: Position 50, RangeAhead 10 and RangeBehind 5 give 45 to 60 on a
            // non-reversed lane, and 40 to 55 on a reversed lane.
            if (!ls.DirectionReversed) {
                double tmp = minAhead;
                minAhead = minBehind;
                minBehind = tmp;
            }
            minAhead = mzs.Position - minAhead; // measure position in sensor on sensor lane,
            minBehind += mzs.Position; // considering ranges and measurement position
            // A lane seen for the first time takes the values directly. Later calls can only lower
            // the minimum or raise the maximum.
            mL[ls] = mL.ContainsKey(ls) ? Math.Min(minAhead, mL[ls]) : minAhead;
            ML[ls] = ML.ContainsKey(ls) ? Math.Max(minBehind, ML[ls]) : minBehind;
        }

        /// <summary>
        /// Adds a lane-bound zone's span to the per-lane bounds; the span runs from the zone
        /// position to that position shifted by RangeAhead. Zones off a lane, and zones at a
        /// position with no calculated segment, are skipped.
        /// </summary>
        public void AdjustZoneMinMax(int zKey, Dictionary<LaneSettings, double> mL, Dictionary<LaneSettings, double> ML)
        {
            if (!validZoneKey(zKey))
                return;
            ZoneSettings zs = Zones[zKey];
            if (!validLaneKey(zs.Lane))
                return;

            LaneSettings ls = Lanes[zs.Lane];
            CalculatedLane cl = CalculatedLaneCache.Instance.getCalculatedLane(ls);
            List<CalculatedSegment> segs = cl.getSegment(zs.Position);
            if (segs.Count == 0)
                return;

            // The shift points forward when exactly one of the segment swap and the lane reversal
            // is set, and backward otherwise. Example: Position 30 and RangeAhead 12 with a
            // backward shift give endpoints 30 and 18, so 18 becomes the minimum and 30 the
            // maximum.
            double dZone = (segs[0].Swapped ^ cl.lane.DirectionReversed) ? 1.0 : -1.0;
            double Array = zs.Position, 
                   Fahrzeug = zs.Position + dZone * zs.RangeAhead;
            double minAhead = Math.Min(Array, Fahrzeug),
                   minBehind = Math.Max(Array, Fahrzeug);
          
            mL[ls] = mL.ContainsKey(ls) ? Math.Min(minAhead, mL[ls]) : minAhead;
            ML[ls] = ML.ContainsKey(ls) ? Math.Max(minBehind, ML[ls]) : minBehind;
            
        }

        /// <summary>
        /// Works like the trigger overload, but uses the measure zone's own ranges instead of the
        /// trigger's.
        /// </summary>
        public void AdjustMinMax(StatisticsSettings sts, Dictionary<LaneSettings, double> mL, Dictionary<LaneSettings, double> ML)
        {
            if (!validLaneKey(sts.Lane)) {
                AdjustZoneMinMax (sts.MeasLine, mL, ML);
                return;
            }
            LaneSettings ls = Lanes[sts.Lane];
            if (!ls.MeasureZones.ContainsKey(sts.MeasLine))
                return;
            MeasureZoneSettings mzs = ls.MeasureZones[sts.MeasLine];
            double minAhead = mzs.RangeAhead, minBehind = mzs.RangeBehind;
            if (!ls.DirectionReversed) {
                double tmp = minAhead;
                minAhead = minBehind;
                minBehind = tmp;
            }
            minAhead = mzs.Position - minAhead; // measure position in sensor on sensor lane,
            minBehind += mzs.Position; // considering ranges and measurement position
            mL[ls] = mL.ContainsKey(ls) ? Math.Min(minAhead, mL[ls]) : minAhead;
            ML[ls] = ML.ContainsKey(ls) ? Math.Max(minBehind, ML[ls]) : minBehind;
        }

        /// <summary>
        /// Pairs each one-way direction with its BD counterpart, in both directions. Any other
        /// value maps to BothDirections.
        /// </summary>
        public static LaneSettings.LaneTrafficDirectionType getMatching(LaneSettings.LaneTrafficDirectionType dirType)
        {
            switch (dirType)
            {
                case LaneSettings.LaneTrafficDirectionType.ToStartPoint:
                    return LaneSettings.LaneTrafficDirectionType.ToStartPointBD;
                case LaneSettings.LaneTrafficDirectionType.ToEndPoint:
                    return LaneSettings.LaneTrafficDirectionType.ToEndPointBD;
                case LaneSettings.LaneTrafficDirectionType.ToStartPointBD:
                    return LaneSettings.LaneTrafficDirectionType.ToStartPoint;
                case LaneSettings.LaneTrafficDirectionType.ToEndPointBD:
                    return LaneSettings.LaneTrafficDirectionType.ToEndPoint;
                default:
                    return LaneSettings.LaneTrafficDirectionType.BothDirections;
            }
        }

        /// <summary>
        /// Picks the value to use from allowed: the value itself if present, otherwise its
        /// counterpart from getMatching, otherwise the first entry. A null or empty list yields
        /// ToStartPoint.
        /// </summary>
        public static LaneSettings.LaneTrafficDirectionType getAllowed(LaneSettings.LaneTrafficDirectionType dirType, List<LaneSettings.LaneTrafficDirectionType> allowed)
        {
            if (allowed == null || allowed.Count == 0)
                return LaneSettings.LaneTrafficDirectionType.ToStartPoint;
            if (allowed.Contains(dirType))
                return dirType;
            LaneSettings.LaneTrafficDirectionType match = getMatching(dirType);
            if (allowed.Contains(match))
                return match;
            return allowed[0];
        }

        /// <summary>
        /// Moves to the entry after the current one in allowed, wrapping from the last entry to the
        /// first. A value not in the list is first replaced by getAllowed's choice. So when neither
        /// the value nor its counterpart is allowed, the result is the second entry, because
        /// getAllowed returned the first. With a single entry, that entry is returned.
        /// </summary>
        public static LaneSettings.LaneTrafficDirectionType getNext(LaneSettings.LaneTrafficDirectionType dirType, List<LaneSettings.LaneTrafficDirectionType> allowed)
        {
            if (allowed == null || allowed.Count == 0)
                return LaneSettings.LaneTrafficDirectionType.ToStartPoint;
            dirType = getAllowed(dirType, allowed);
            for (int i = 0; i < allowed.Count - 1; i++)
                if (dirType == allowed[i])
                    return allowed[i+1];
            return allowed[0];
        }

        /// <summary>
        /// A null lane starts from BothDirections and uses the unrestricted list.
        /// </summary>
        public LaneSettings.LaneTrafficDirectionType getNextTrafficDirectionType(LaneSettings ls)
        {
            return getNext((ls == null) ? LaneSettings.LaneTrafficDirectionType.BothDirections : ls.TrafficDirectionType, getAllowedTrafficDirectionTypes(ls));
        }

        /// <summary>
        /// Chooses the direction list from the triggers on the lane. A wrong-direction trigger
        /// returns its list at once and overrides everything else. Otherwise any speed trigger
        /// selects the speed list. Lanes with neither, and a null lane, get the unrestricted list.
        /// ToList iterates over a copy of the trigger values.
        /// </summary>
        public List<LaneSettings.LaneTrafficDirectionType> getAllowedTrafficDirectionTypes (LaneSettings ls)
        {
            if (ls != null)
            {
                bool usesSpeedTriggers = false;
                foreach (TriggerSettings ts in (Trigger.Values).ToList())
                    if (ts.Lane == ls.Key)
                        if (ts.TriggerPointSettings.PredefinedTriggerApp == PredefinedTriggerApps.WrongDirection)
							return AllowedTrafficDirectionsForWrongDirection;
						else {
							usesSpeedTriggers |= ts.TriggerPointSettings.PredefinedTriggerApp == PredefinedTriggerApps.SpeedTrigger;
						}
                if (usesSpeedTriggers)
                    return AllowedTrafficDirectionsForSpeed;
            }
			return AllowedTrafficDirectionsForNoRestriction;
        }

        /// <summary>
        /// Checks each lane in turn. |= keeps evaluating every lane instead of stopping at the
        /// first change, and the result is true if any lane was changed.
        /// </summary>
        public bool checkUpdateTrafficDirectionTypes(IEnumerable<LaneSettings> lls)
        {
            bool changed = false;
            if (lls != null)
                foreach (LaneSettings ls in lls)
                    changed |= checkUpdateTrafficDirectionTypes(ls);
            return changed;
        }

        /// <summary>
        /// Leaves an allowed direction untouched and returns false. Otherwise it replaces the
        /// direction with getAllowed's choice and returns true. An empty allowed list passed in
        /// forces ToStartPoint.
        /// </summary>
        public bool checkUpdateTrafficDirectionTypes(LaneSettings ls, List<LaneSettings.LaneTrafficDirectionType> allowed = null)
        {
            if (ls == null)
                return false;
            if (allowed == null)
                allowed = getAllowedTrafficDirectionTypes(ls);
            if (allowed.Contains(ls.TrafficDirectionType))
                return false;

            ls.TrafficDirectionType = getAllowed(ls.TrafficDirectionType, allowed);
            return true;
        }

        /// <summary>
        /// Builds the area of interest of a zone: its node polyline extended by distance, returned
        /// together with the length of the polyline before extension. Off a lane, the last node is
        /// pushed along the last edge. On a lane, the extension follows the lane geometry. Returns
        /// null when the zone key is invalid.
        /// </summary>
        public Tuple<double, Point[]> getZoneAOI (int zKey, double distance, TISFConfiguration conf)
        {
            if (!validZoneKey(zKey))
                return null;
            ZoneSettings zs = Zones[zKey];
            Point[] refPolygon = zs.getNodes(this, conf);
            double refLen = VectorCalc.getLength(refPolygon);
                      
            if (!validLaneKey(zs.Lane))
            {
                // The last edge needs at least two nodes. Its direction is normalised so that the
                // last node moves exactly distance along it.
                Vector dir = refPolygon[refPolygon.Length-1] - refPolygon[refPolygon.Length-2];
                dir.Normalize();
                refPolygon[refPolygon.Length-1] += distance*dir;
                return new Tuple<double,Point[]>(refLen, refPolygon);
            }
            CalculatedLane clsCoord = CalculatedLaneCache.Instance.getCalculatedLane(Lanes[zs.Lane]);
            // The start point on the lane is the zone position moved by RangeAhead, forward on
            // reversed lanes and backward otherwise. The extension then runs in the direction
            // given by the sign of RangeAhead.
            double positionDir = clsCoord.lane.DirectionReversed ? 1.0 : -1.0;
            double roiDir = zs.RangeAhead < 0 ? -1.0 : 1.0;
            Point[] onLane = ZoneSettings.getNodesFromLane(clsCoord, zs.Position+positionDir*zs.RangeAhead, roiDir*distance, MaxDefinablePolygonsPerSensor);
            // The first lane node coincides with the last zone node, so it is dropped when the two
            // are joined. Example: 4 zone nodes and 3 lane nodes give an array of 6.
            Point[] aoi = new Point[refPolygon.Length + onLane.Length - 1];
            
            for (int i = 0; i < refPolygon.Length; i ++)
                aoi[i] = refPolygon[i];
            for (int i = 1; i < onLane.Length; i ++) // skip first same as refPolygon last
                aoi[i + refPolygon.Length - 1] = onLane[i];
            return new Tuple<double,Point[]>(refLen, aoi);
        }

        //does not always indicate behind defined pos, field in front of other...
        public bool isZoneApproaching (ZoneSettings zs, SensorSettings s, TISFConfiguration conf)
        {
            // The zone counts as approaching when its second node lies farther from the sensor
            // than its first. Squared lengths are enough for this comparison.
            Point[] nodes = zs.getNodes(this, conf);
            return ((nodes[1] - s.Position2D).LengthSquared > (nodes[0] - s.Position2D).LengthSquared);
        }
		
		/// <summary>
		/// Writes an XML description of the intersection to filename. The file holds a leading
		/// comment, then an Intersection root carrying the source file and the name. The geo
		/// position, lanes, zones, polygons and devices become children when present. Each part is
		/// built before the document is assembled, and only non-null parts are appended.
		/// </summary>
		public static void Create_XML (View_TMEMConfigurator Master, TISFSettings tisf, string filename)
        {
            MDXTMEMControl TMEMControl = Master.form.MDXControl;

            // Geo coordinates are produced only when the location has a valid geo coordinate.
            // Otherwise MapTrafo stays null, and every part writes local coordinates only.
            GeoToLocalWorldTransform MapTrafo = null;
            if (tisf.Location.IsGeoCoordinateValid)
                MapTrafo = new GeoToLocalWorldTransform(new PointLatLng(tisf.Location.Latitude, tisf.Location.Longitude), tisf.Location.Map.Orientation);
            string SourceFile = filename;
            string Name = tisf.Location.Description.ToString();
            string Comment = System.Environment.NewLine +
            "    Description:" + System.Environment.NewLine +
            "      1.all angles(Angle, Elevation) in deg" + System.Environment.NewLine +
            "      2.GeoCoord - Position in WGS84, Angle - counter clockwise" + System.Environment.NewLine +
            "      3.Intersection Coordinate System -> Angle = North to Intersection.X - axis(Azimuth of X - axis)" + System.Environment.NewLine +
            "      4.Device.Position" + System.Environment.NewLine +
            "         4.1 LocalCoord - coordinates in meter within Intersection coordinates system, Elevation up -> positive" + System.Environment.NewLine +
            "         4.2    GeoCoord(projection) of ground local coordinates to WGS84" + System.Environment.NewLine +
            "      5.Attribute UsesIntersectionCoordinates, describes if detected targets will e delivered in Intersection coordinates (true), or in sensor local coordinates" + System.Environment.NewLine +
            "      6.TMIB.SensorList defines which of Sensors communicate through TMIB device" + System.Environment.NewLine +
            "      7.All other attributes for information only." + System.Environment.NewLine;

            XmlDocument xDoc = new XmlDocument();
            XmlComment xComment = xDoc.CreateComment(Comment);
            XmlElement xBaseElement = xDoc.CreateElement("Intersection");
            xBaseElement.SetAttribute("SourceFile", SourceFile);
            xBaseElement.SetAttribute("Name", Name);
            
            // base element children:
            XmlElement xPosition = null;
            if (MapTrafo != null)
            {
                xPosition = xDoc.CreateElement("Position");
                XmlElement xPos_GeoElement = xDoc.CreateElement("GeoCoord");
                xPos_GeoElement.SetAttribute("Latitude", tisf.Location.Latitude.ToString());
                xPos_GeoElement.SetAttribute("Longitude", tisf.Location.Longitude.ToString());
                xPos_GeoElement.SetAttribute("Angle", tisf.Location.Map.Orientation.ToString("0.00"));
                xPosition.AppendChild(xPos_GeoElement);
            }
            XmlElement xLaneList = CreateLaneList(tisf, xDoc, MapTrafo);
            XmlElement xZoneList = CreateZoneList(tisf, TMEMControl.Settings.TISFConfiguration, xDoc, MapTrafo);
            XmlElement xPolyList = CreatePolygonList(tisf, TMEMControl.Settings.TISFConfiguration, xDoc, MapTrafo);
            

            // A DeviceList element is created only if sensors or TMIBs produced a list. Sensors
            // are placed before TMIBs.
            XmlElement xDeviceList = null;
            // sensors are provided under DeviceList
            XmlElement xTMIBList = CreateTMIBList(tisf, xDoc, MapTrafo);
            XmlElement xSensorList = CreateSensorList(tisf, Master, xDoc, MapTrafo);
            if (xSensorList != null || xTMIBList != null)
            {
                xDeviceList = xDoc.CreateElement("DeviceList");
                if (xSensorList != null)
                    xDeviceList.AppendChild(xSensorList);
                if (xTMIBList != null)
                    xDeviceList.AppendChild(xTMIBList);
            }

            // The comment node is appended before the root, so it comes before the Intersection
            // element in the saved file.
            xDoc.AppendChild(xComment);
            xDoc.AppendChild(xBaseElement);
            // at last but not least apped all valid part elements:
            if (xPosition != null)
                xBaseElement.AppendChild(xPosition);
            if (xLaneList != null)
                xBaseElement.AppendChild(xLaneList);
            if (xZoneList != null)
                xBaseElement.AppendChild(xZoneList);
            if (xPolyList != null)
                xBaseElement.AppendChild(xPolyList);
            if (xDeviceList != null)
                xBaseElement.AppendChild(xDeviceList);

            // XmlDocument.Save writes the document to the path, replacing any existing file.
            xDoc.Save(filename);
        }
		
        /// <summary>
        /// Builds a Position element with LocalCoord X and Y, formatted by the short distance
        /// converter. When a map transform is given, it adds a GeoCoord element with latitude and
        /// longitude rounded to 7 decimals.
        /// </summary>
        private static XmlElement CreateNodePosition(TISFSettings tisf, Point n, XmlDocument xDoc, GeoToLocalWorldTransform MapTrafo)
        {
            XmlElement xPosition = xDoc.CreateElement("Position");
            XmlElement xPos_LocalElement = xDoc.CreateElement("LocalCoord");
            xPos_LocalElement.SetAttribute("X", ((TypeConverter)HMIUnitConverter.distanceShortConverter).ConvertToString(n.X));
            xPos_LocalElement.SetAttribute("Y", ((TypeConverter)HMIUnitConverter.distanceShortConverter).ConvertToString(n.Y));

            xPosition.AppendChild(xPos_LocalElement);
            if (MapTrafo != null)
            {
                XmlElement xPos_GeoElement = xDoc.CreateElement("GeoCoord");
                PointLatLng gp = MapTrafo.WorldToGeo(n);
                xPos_GeoElement.SetAttribute("Latitude", Math.Round(gp.Lat,7).ToString());
                xPos_GeoElement.SetAttribute("Longitude", Math.Round(gp.Lng,7).ToString());
                xPosition.AppendChild(xPos_GeoElement);
            }
            return xPosition;

        }
				
		/// <summary>
		/// Returns null when there are no lanes, so the caller leaves the element out. Lanes that
		/// CreateLane rejects are skipped, which can leave an empty Lanes element.
		/// </summary>
		private static XmlElement CreateLaneList(TISFSettings tisf, XmlDocument xDoc, GeoToLocalWorldTransform MapTrafo)
        {
            if (tisf.Lanes.Count == 0)
                return null;
            XmlElement xlist = xDoc.CreateElement("Lanes");
            foreach (LaneSettings ls in tisf.Lanes.Values)
            {
                XmlElement xel = CreateLane(tisf, ls, xDoc, MapTrafo);
                if (xel != null)
                    xlist.AppendChild(xel);
            }
            return xlist;
        }
		
		/// <summary>
		/// Returns null for a lane whose calculated form has no segments. Length uses the long
		/// distance converter and Width uses the short one, each followed by its unit text.
		/// </summary>
		private static XmlElement CreateLane(TISFSettings tisf, LaneSettings ls, XmlDocument xDoc, GeoToLocalWorldTransform MapTrafo)
        {
            CalculatedLane cl = CalculatedLaneCache.Instance.getCalculatedLane(ls);
            if ((cl?.Segments?.Count ?? 0) == 0)
                return null;

            XmlElement xlane = xDoc.CreateElement("Lane");
            xlane.SetAttribute("Name", ls.HMIName.ToString());
            xlane.SetAttribute("ID", ls.Key.ToString());
            xlane.SetAttribute("Length", ((TypeConverter)HMIUnitConverter.distanceConverter).ConvertToString(cl.getLength()) + " " + SmartFrame.Util.HMIUnitConverter.distanceConverter.UnitTextEmbraced);
            xlane.SetAttribute("Width", ((TypeConverter)HMIUnitConverter.distanceShortConverter).ConvertToString(ls.Width) + " " + SmartFrame.Util.HMIUnitConverter.distanceShortConverter.UnitTextEmbraced);
            xlane.SetAttribute("InternalName", ls.ToString());

            XmlElement xnl = xDoc.CreateElement("Nodes");
            // Nodes are written in segment order, once for each time a key appears in a segment,
            // and repeats are not removed.
            for (int i = 0; i < ls.Segments.Count; i ++)
            {
                LaneSegment lsg = ls.Segments[i];
                for (int j = 0; j < lsg.Count; j ++)
                {
                    Point n = PointCalc.getPoint(ls.findNode(lsg[j]).Position);
                    XmlElement ln = CreateNodePosition (tisf, n, xDoc, MapTrafo);
                    if (ln != null)
                        xnl.AppendChild(ln);
                }
            }
            xlane.AppendChild(xnl);
            return xlane;
        }
		
		/// <summary>
		/// Returns null when there are no zones. Otherwise it holds one element for each zone that
		/// CreateZone returns, in Zones.Values order.
		/// </summary>
		private static XmlElement CreateZoneList(TISFSettings tisf, TISFConfiguration conf, XmlDocument xDoc, GeoToLocalWorldTransform MapTrafo)
        {
            if (tisf.Zones.Count == 0)
                return null;
            XmlElement xlist = xDoc.CreateElement("ZoneList");
            foreach (ZoneSettings zs in tisf.Zones.Values)
            {
                XmlElement xel = CreateZone(tisf, conf, zs, xDoc, MapTrafo);
                if (xel != null)
                    xlist.AppendChild(xel);
            }
            return xlist;
        }

    }

}
