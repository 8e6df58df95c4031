/*
 * Checks how well each sensor covers its measurement zones and turns every shortfall into a
 * MountingIssuesItemSource for the configuration wizard. The trigger and statistics checks sample
 * sensor power over the two halves of a zone and compare it with required and class-dependent
 * levels. The AOI check walks a reference line and a parallel check line, grouping runs of low
 * power into areas to draw. The traffic-angle checks measure the angle between the sensor's line
 * of sight and the zone or lane path and grade it 0, 1 or 2. All of them read the shared tisf and
 * settings objects and add issues mostly to contextOfWizard.CoverageIssues.
 */
using SmartFrame.App.Module;
using SmartFrame.Generic;
using SmartFrame.Generics.Manager;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Util;
using SmartFrame.Basic;
using SmartFrame.WPF.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

using PointWin = System.Windows.Point;
using SensorHMIType = SmartFrame.Modules.View.TMConfigurator.SensorHMIType;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    public partial class View_TMEMConfigurator : TargetDraw.View_TargetDraw, SmartFrame.Modules.DataPro.Commander.IDeviceFoster, ISettingsLoader, IOriginator<TISFSettings>, IViewTMEMConfigurator, IModuleIdentifier, INotifyPropertyChanged, IGetSetParam, IDisposable, ICamSubscriber, ICamStatusInfoSubscriber, IWizardMaster
    {
        /// <summary>
        /// For each zone tied to the sensor, takes the first trigger of this sensor in that zone,
        /// samples power over both zone halves and files at most one issue per zone. Returns true
        /// when any issue was added; an exception ends the loop and returns false, but issues
        /// already added stay in their lists.
        /// </summary>
        private bool CheckTriggerCoverage(SensorSettings s, ObservableList<MountingIssuesItemSource> coverageIssues)
        {
            try
            {
                // The sensor data is used only to look up the sensor zone for the item label; with
                // no data, int.MinValue is passed on instead.
                var data = getSensorData(s.Key);
                // Only the keys (zones) of this dictionary are used here; zones without a trigger
                // for this sensor are skipped below.
                var z2tsDict = tisf.ZonesOfSensor(s.Key);
                var sensorBeamType = new SensorHMIType() { beam = s.SensorType };
                // Required minimum level for the current working mode; falling below it is the
                // first and most severe case checked.
                var reqMinLevel = settings.GetCoverageConfiguration(settings.TISFConfiguration.workingMode).MinLevel;
                bool result = false;

                //check each trigger zone of this sensor
                foreach (var zone in z2tsDict.Keys)
                {
                    //trigger points are checked for compliance with their assigned classes
                    List<TriggerSettings> z2tList = zone.getTrigger(tisf, s.Key); if (z2tList.Count == 0) continue;
                    // The class-dependent level is taken from the first trigger only, even when
                    // the zone lists several.
                    var minPowerLevel = getMinPowerLevel(z2tList[0]);
                    // Label used in every issue title for this zone: the trigger word, the
                    // trigger's string form and the text from ConnectedObjects.
                    var item = SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.str_Trigger
                        + " " + z2tList[0] + " "
                        + ConnectedObjects(tisf, z2tList[0].Sensor, z2tList[0].Lane, z2tList[0].MeasLine, data?.getSensorZone(z2tList[0].MeasLine) ?? int.MinValue);
                    // Half the zone width, handed to SplitZonePoints together with the zone nodes.
                    var zoneWidth = zone.getWidth(tisf) / 2d;

                    //retrieving trigger zone nodes
                    PointWin[] triggerZone = zone.getNodes(tisf, settings.TISFConfiguration);
                    //splitting up the trigger zone in two halves
                    List<PointWin> leftHalf, rightHalf;
                    SplitZonePoints(triggerZone, zoneWidth, out leftHalf, out rightHalf);
                    //calculation of the power intensity of the points at 1 tics in the trigger zone halves
                    TISFSettings.SensorRelPositionFromWorld(s, leftHalf);
                    // Both halves are converted to sensor-relative positions before
                    // getPowerAtPlane reads them, so this order must be kept.
                    TISFSettings.SensorRelPositionFromWorld(s, rightHalf);
                    List<double> leftPowerlist = s.getPowerAtPlane(leftHalf);
                    List<double> rightPowerlist = s.getPowerAtPlane(rightHalf);
                    // Item1 is used as the lowest and Item2 as the highest power found over both
                    // halves.
                    var minMaxPowerCheck = getMinMaxIgnoreZero(leftPowerlist, rightPowerlist);
                    // Three exclusive cases, each with a 0.1 tolerance: below the required
                    // minimum, then the whole zone (even its highest value) below the class level,
                    // then only some points below it. Example: reqMinLevel 3 and minPowerLevel 5
                    // with min 2.95 and max 6 matches none of the first two but the third, because
                    // 2.95 < 4.9.
                    if (minMaxPowerCheck.Item1 < reqMinLevel - 0.1)
                    {
                        contextOfWizard.CoverageIssues.Add(
                            new MountingIssuesItemSource(
                            String.Format(Properties.Resources.coverage_ZoneBeyondMinDetectionLevel_Item, item)
                            , zone, s)
                            {
                                Crucial = true,
                                Description = string.Format(Properties.Resources.coverage_ZoneBeyondMinDetectionLevel_Description, getColorName(getPowerColor(reqMinLevel)))
                            });
                        // One issue per zone at most; the flag only records that something was
                        // found.
                        result = true;
                    }
                    else if (minMaxPowerCheck.Item2 < minPowerLevel - 0.1)
                    {
                        contextOfWizard.CoverageIssues.Add(
                            new MountingIssuesItemSource(
                            string.Format(Properties.Resources.coverage_ZoneBeyondClassLevelZone_Item, item, getPowerCheckInfo(minPowerLevel))
                            , zone, s)
                            {
                                // Marked crucial only when even the lowest point is under
                                // CarDetectionLevel; in that case the description gets a second
                                // line naming that level.
                                Crucial = minMaxPowerCheck.Item1 < SmartFrame.Modules.View.TMEMConfigurator.View_TMEMConfigurator.CarDetectionLevel,
                                Description = string.Format(Properties.Resources.coverage_ZoneBeyondClassLevelZone_Description, getPowerCheckInfo(minPowerLevel), getColorName(getPowerColor(minPowerLevel)))
                                    + (minMaxPowerCheck.Item1 < SmartFrame.Modules.View.TMEMConfigurator.View_TMEMConfigurator.CarDetectionLevel
                                        ? Environment.NewLine + string.Format(Properties.Resources.coverage_Target_Insufficient_Item, item, getPowerCheckInfo(SmartFrame.Modules.View.TMEMConfigurator.View_TMEMConfigurator.CarDetectionLevel))
                                        : string.Empty)
                            });
                        result = true;
                    }
                    else if (minMaxPowerCheck.Item1 < minPowerLevel - 0.1)
                    {
                        // Unlike the two cases above, this one goes to the list passed in rather
                        // than to the wizard context's list.
                        coverageIssues.Add(
                            new MountingIssuesItemSource(
                            String.Format(Properties.Resources.coverage_Target_Insufficient_Item, item, getPowerCheckInfo(minPowerLevel))
                            , zone, s)
                            {
                                Crucial = minMaxPowerCheck.Item1 < SmartFrame.Modules.View.TMEMConfigurator.View_TMEMConfigurator.CarDetectionLevel,
                                Description = Properties.Resources.coverage_Target_Insufficient_Description
                            });
                        result = true;
                    }
                }
                return result;
            }
            catch { }
            return false;
        }
        
        /// <summary>
        /// Same procedure as CheckTriggerCoverage, but the first statistics element of this sensor
        /// in each zone supplies the class level and the label. Returns true when any issue was
        /// added and false on exception.
        /// </summary>
        private bool CheckStatisticsCoverage(SensorSettings s, ObservableList<MountingIssuesItemSource> coverageIssues)
        {
            try
            {
                var data = getSensorData(s.Key);
                var z2sDict = tisf.ZonesOfSensor(s.Key);
                var sensorBeamType = new SensorHMIType { beam = s.SensorType };
                var reqMinLevel = settings.GetCoverageConfiguration(settings.TISFConfiguration.workingMode).MinLevel;
                bool result = false;

                //check each statistics zone of this sensor
                foreach (var zone in z2sDict.Keys)
                {
                    //statistics points are checked for compliance with their assigned classes
                    List<StatisticsSettings> z2sList = zone.getStatistics(tisf, s.Key); if (z2sList.Count == 0) continue;
                    // Only the first statistics element of the zone decides the class level.
                    double minPowerLevel = getMinPowerLevel(z2sList[0]);
                    string item = Properties.Resources.str_Statistics + " " + z2sList[0] + " "
                        + ConnectedObjects(tisf, z2sList[0].Sensor, z2sList[0].Lane, z2sList[0].MeasLine, data?.getSensorZone(z2sList[0].MeasLine) ?? int.MinValue);
                    var zoneWidth = zone.getWidth(tisf) / 2d;

                    //retrieving statistics zone nodes
                    PointWin[] statisticsZone = zone.getNodes(tisf, settings.TISFConfiguration); 
                    //splitting up the statistics zone in two halves
                    List<PointWin> leftHalf, rightHalf;
                    SplitZonePoints(statisticsZone, zoneWidth, out leftHalf, out rightHalf);
                    //calculation of the power intensity of the points at 1 tics in the statistics zone halves
                    TISFSettings.SensorRelPositionFromWorld(s, leftHalf);
                    TISFSettings.SensorRelPositionFromWorld(s, rightHalf);
                    List<double> leftPowerlist = s.getPowerAtPlane(leftHalf);
                    List<double> rightPowerlist = s.getPowerAtPlane(rightHalf);
                    var minMaxPowerCheck = getMinMaxIgnoreZero(leftPowerlist, rightPowerlist);
                    // Same exclusive order and 0.1 tolerance as in the trigger check, so both
                    // checks grade zones identically.
                    if (minMaxPowerCheck.Item1 < reqMinLevel - 0.1)
                    {
                        contextOfWizard.CoverageIssues.Add(
                            new MountingIssuesItemSource(
                            String.Format(Properties.Resources.coverage_ZoneBeyondMinDetectionLevel_Item, item)
                            , zone, s)
                            {
                                Crucial = true,
                                Description = String.Format(Properties.Resources.coverage_ZoneBeyondMinDetectionLevel_Description, getColorName(getPowerColor(reqMinLevel)))
                            });
                        result = true;
                    }
                    else if (minMaxPowerCheck.Item2 < minPowerLevel - 0.1)
                    {
                        contextOfWizard.CoverageIssues.Add(
                            new MountingIssuesItemSource(
                            String.Format(Properties.Resources.coverage_ZoneBeyondClassLevelZone_Item, item, getPowerCheckInfo(minPowerLevel))
                            , zone, s)
                            {
                                Crucial = minMaxPowerCheck.Item1 < SmartFrame.Modules.View.TMEMConfigurator.View_TMEMConfigurator.CarDetectionLevel,
                                Description = string.Format(Properties.Resources.coverage_ZoneBeyondClassLevelZone_Description, getPowerCheckInfo(minPowerLevel), getColorName(getPowerColor(minPowerLevel)))
                                    + (minMaxPowerCheck.Item1 < SmartFrame.Modules.View.TMEMConfigurator.View_TMEMConfigurator.CarDetectionLevel
                                        ? Environment.NewLine + String.Format(Properties.Resources.coverage_Target_Insufficient_Item, item, getPowerCheckInfo(SmartFrame.Modules.View.TMEMConfigurator.View_TMEMConfigurator.CarDetectionLevel))
                                        : string.Empty)
                            });
                        result = true;
                    }
                    else if (minMaxPowerCheck.Item1 < minPowerLevel - 0.1)
                    {
                        // The third case again goes to the list passed in, while the first two go
                        // to the wizard context.
                        coverageIssues.Add(
                            new MountingIssuesItemSource(
                            String.Format(Properties.Resources.coverage_Target_Insufficient_Item, item, getPowerCheckInfo(minPowerLevel))
                            , zone, s)
                            {
                                Crucial = minMaxPowerCheck.Item1 < SmartFrame.Modules.View.TMEMConfigurator.View_TMEMConfigurator.CarDetectionLevel,
                                Description = Properties.Resources.coverage_Target_Insufficient_Description
                            });
                        result = true;
                    }
                }
                return result;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Adds outlines only for valid triggers with a reference lane, the SBO predefined app and
        /// a zone whose absolute Position does not exceed CarDetectionLevel. Two outlines of the
        /// zone are built: a widened one into list and a normal one into reflist, the latter
        /// registered in refs.
        /// </summary>
        private void AddSBCorners(TriggerSettings ts, List<PointWin> list, List<PointWin> reflist, Dictionary<object, ObjectCornerDescriptor> refs)
        {
            if (!tisf.validSettings(ts))
                return;
            LaneSettings ls = tisf.getReferenceLane(ts);
            if (ls == null) return;
            var z = tisf.Zones[ts.MeasLine];
            if (ts.TriggerPointSettings.PredefinedTriggerApp != SmartFrame.Modules.View.TMConfigurator.Settings.PredefinedTriggerApps.SBO || Math.Abs(z.Position) > CarDetectionLevel)
                return;
            
            // The extra 6 widens this outline on each side; refs is null, so no descriptor is kept
            // for it.
            AddCorners(ts, list, null, z, 0, z.getWidth(tisf) * 0.48 + 6);
            AddCorners(ts, reflist, refs, z, 0, z.getWidth(tisf) * 0.48);

        }
        /// <summary>
        /// Appends the zone's node line shifted by -w and then by +w to list, so one outline is
        /// stored as two consecutive runs. When refs is given, records under o where its points
        /// start and how many were added.
        /// </summary>
        private void AddCorners(object o, List<PointWin> list, Dictionary<object, ObjectCornerDescriptor> refs, ZoneSettings zs, double Pos, double w)
        {
            PointWin[] a = zs.getNodes(tisf, settings.TISFConfiguration);
            // A zone without nodes adds nothing and leaves refs untouched.
            if (a == null || a.Length == 0)
                return;
            if (o is SmartFrame.Modules.View.TMEMConfigurator.TISF.TriggerSettings)
            {
                // Custom trigger points shorten the node line to Pos only when Pos is shorter than
                // the line's length as checked here.
                if ((o as SmartFrame.Modules.View.TMEMConfigurator.TISF.TriggerSettings).TriggerPointSettings.isCustom && Pos < VectorCalc.getLength(a))
                {
                    // For a custom trigger the node line is cut to its first Pos units; Pos at or
                    // beyond the line length keeps the full line.
                    a = VectorCalc.getSubsegment(a, 0, Pos);
                }
            }
            // Start index of this object's points; if list already held 4 points and 6 are
            // appended, the descriptor becomes start 4, count 6.
            int i = list.Count;
            foreach (var p in VectorCalc.getParallel(a, -w))
                list.Add(p);
            foreach (var p in VectorCalc.getParallel(a, w))
                list.Add(p);
            // No descriptor when nothing was appended; an existing entry for the same object is
            // replaced.
            if (refs != null && i<list.Count)
                refs[o] = new ObjectCornerDescriptor(o, i, list.Count - i);

        }

        /// <summary>
        /// Triggers use their RangeBehind as the cut length for custom trigger points. The 0.48
        /// factor keeps the outline inside the zone: width 10 gives offsets of ±4.8, a band 9.6
        /// wide.
        /// </summary>
        private void AddCorners(TriggerSettings ts, List<PointWin> list, Dictionary<object, ObjectCornerDescriptor> refs)
        {
            if (!tisf.validSettings(ts))
                return;
            var z = tisf.Zones[ts.MeasLine];
            AddCorners(ts, list, refs, z, ts.RangeBehind, z.getWidth(tisf) * 0.48);
             
        }
        /// <summary>
        /// Statistics use Pos 0, which has no effect since only trigger settings are shortened.
        /// </summary>
        private void AddCorners(StatisticsSettings sts, List<PointWin> list, Dictionary<object, ObjectCornerDescriptor> refs)
        {
            if (!tisf.validSettings(sts))
                return;
            var z = tisf.Zones[sts.MeasLine];
            AddCorners(sts, list, refs, z, 0, z.getWidth(tisf) * 0.48);

        }

        #region PerimeterTest

        /// <summary>
        /// Runs the AOI check on every sensor that ShallCheckSensor accepts, without stopping at
        /// the first hit, so issues from all sensors are collected in the wizard's list.
        /// </summary>
        private bool CheckZoneAOI(double AOIDistance, double MinWarningLevel, double MaxWarningLevel)
        {
            bool result = false;
            foreach (var s in tisf.Sensors.Values)
            {
                if (!ShallCheckSensor(s))
                    continue;
                if (CheckAOICoverage(s, AOIDistance, MinWarningLevel, MaxWarningLevel, contextOfWizard.CoverageIssues))
                    result = true;
            }
            return result;
        }

        /// <summary>
        /// For each zone of the sensor, compares power on a line offset by AOIDistance along the
        /// zone path with the two warning levels and builds drawable areas where it falls short.
        /// Returns true if any zone had a mismatch; an exception returns false.
        /// </summary>
        private bool CheckAOICoverage(SensorSettings s, double AOIDistance, double MinWarningLevel, double MaxWarningLevel, ObservableList<MountingIssuesItemSource> coverageIssues)
        {
            try
            {
                var data = getSensorData(s.Key);
                var z2sDict = tisf.ZonesOfSensor(s.Key);
                Dictionary <ZoneSettings, Tuple< double, PointWin[]>> zones = new Dictionary<ZoneSettings, Tuple< double, PointWin[]>>();

                //save zones with reference points and AOI points
                foreach (var zone in z2sDict.Keys)
                {
                    // Item1 serves as the reference length and Item2 as the node line; zones with
                    // fewer than two nodes are left out.
                    Tuple<double, PointWin[]> hlp = tisf.getZoneAOI(zone.Key, AOIDistance, settings.TISFConfiguration);
                    if (hlp != null && hlp.Item2.Length >= 2)
                        zones[zone] = hlp;
                }
                
                bool b = false;
                foreach (var zone in zones.Keys)
                {
                    //split the zone points in a line of reference points and a line of points to check
                    List<PointWin> pointList1, pointList2;
                    // pointList1 holds reference points for drawing in world coordinates;
                    // pointList2 holds the points where power is measured.
                    splitAOIPoints(zones[zone].Item2, zones[zone].Item1, AOIDistance, out pointList1, out pointList2);
                    // An empty reference list ends the whole method with false, skipping remaining
                    // zones and earlier findings.
                    if (pointList1.Count == 0)
                        return false;
                    // Only the check points are converted to sensor-relative positions; the
                    // reference points stay in world coordinates for the area bounds.
                    TISFSettings.SensorRelPositionFromWorld(s, pointList2);
                    List<double> powerList = s.getPowerAtPlane(pointList2);
                    bool warning = false;
                    bool critical = false;
                    bool mismatch = false;
                    bool criticalRegion = false;
                    AOIElement toWarning = null;
                    AOIElement toCritical = null;
                    Dictionary<object, List<AOIElement>> elementList = new Dictionary<object, List<AOIElement>>();

                    // A power strictly between the two levels opens an area tracked by
                    // critical/toCritical; a power below MinWarningLevel opens one tracked by
                    // warning/toWarning, flagged isCritical, which makes the issue crucial. The
                    // first closes once power exceeds MaxWarningLevel, the second once it exceeds
                    // MinWarningLevel. Example with Min 2, Max 4 and powers 5,3,1,1,5: an area
                    // opens at reference 1, closes at 2 where a below-Min area opens, which closes
                    // at 4.
                    for (int idx = 0; idx < powerList.Count; idx++)
                    {
                        var p = powerList[idx];
                        // Power exactly equal to either level matches no branch and leaves open
                        // areas unchanged.
                        if (p < MaxWarningLevel && p > MinWarningLevel && !critical)
                        {
                            if (warning)
                            {
                                //close area
                                warning = !CloseArea(zone, elementList, ref toWarning, pointList1[idx]);
                            }
                            //init new area
                            toCritical = new AOIElement(pointList1[idx]);
                            critical = true;
                            mismatch = true;
                        }
                        else if (p < MinWarningLevel && !warning)
                        {
                            if (critical)
                            {
                                //close area
                                critical = !CloseArea(zone, elementList, ref toCritical, pointList1[idx]);
                            }
                            toWarning = new AOIElement(pointList1[idx]);
                            toWarning.isCritical = true;
                            warning = true;
                            criticalRegion = true;
                            mismatch = true;
                        }
                        else if (p > MinWarningLevel && warning)
                        {
                            warning = !CloseArea(zone, elementList, ref toWarning, pointList1[idx]);
                        }
                        else if (p > MaxWarningLevel && critical)
                        {
                            critical = !CloseArea(zone, elementList, ref toCritical, pointList1[idx]);
                        }
                    }
                    // Areas still open after the last sample are closed at the last reference
                    // point.
                    if (warning)
                    {
                        CloseArea(zone, elementList, ref toWarning, pointList1[pointList1.Count - 1]);
                    }
                    if (critical)
                    {
                        CloseArea(zone, elementList, ref toCritical, pointList1[pointList1.Count - 1]);
                    }

                    // mismatch is set only when an area opens, and every opened area is closed
                    // above, so elementList has an entry for this zone here. A background element
                    // from the first zone node to the last reference point is placed first, then
                    // the areas.
                    if (mismatch && pointList1.Count > 1)
                    {
                        //draw areas, add to issues
                        var issue = new MountingIssuesItemSource(string.Format(Properties.Resources.coverage_ZoneAOI_Margin_Item, zone.HMIName, s.HMIName), zone, s)
                        {
                            AOI = true,
                            Crucial = criticalRegion,
                            Description = string.Format(Properties.Resources.coverage_ZoneAOI_Margin_Description, s.HMIName)
                        };
                        issue.AOIElementsList = new Dictionary<object, List<AOIElement>>();
                        issue.AOIElementsList[zone] = new List<AOIElement>()
                        {
                            new AOIElement(zones[zone].Item2[0], pointList1[pointList1.Count - 1])
                                {isCritical = false, isBackground=true }
                        };
                        foreach (var areal in elementList[zone])
                        {
                            issue.AOIElementsList[zone].Add(areal);
                        }
                        coverageIssues.Add(issue);
                    }
                    // Findings from all zones are combined; one mismatching zone is enough for
                    // true.
                    b = b || mismatch;
                }
                return b;

            }
            catch { }
            return false;
        }

        /// <summary>
        /// splits a list of reference points into two lists of points, one line is for reference pooints and 
        /// the other is for points to be checked
        /// the lines are parrallel with a distance of checkDistance
        /// </summary>
        private void splitAOIPoints(PointWin[] nodes, double refLength, double checkDistance, out List<PointWin> refPoints, out List<PointWin> checkPoints)
        {
            double l = VectorCalc.getLength(nodes);
            // Sampling step along the node line: 0.5 when the line has more than two nodes,
            // otherwise 1.
            double dist = nodes.Length > 2 ? 0.5 : 1;

            // Sampling starts checkDistance before the reference length, but never before 0.
            double m = Math.Max(0d, refLength - checkDistance);
            // Example: refLength 10, checkDistance 3, two nodes gives step 1, start 7 and 5
            // samples, with reference points at 7 to 11 and check points at 10 to 14. With four
            // nodes the step is 0.5 and the count becomes 8.
            int num = Convert.ToInt32(Math.Floor((refLength - m) / dist)) + 2;
            refPoints = new List<PointWin>();
            checkPoints = new List<PointWin>();
            // The direction returned by getPointAt is not needed and is overwritten on each call.
            for (Vector aux = default(Vector); num > 0; m += dist)
            {
                refPoints.Add(VectorCalc.getPointAt(m, nodes, out aux));
                // Each check point lies checkDistance further along the same node line as its
                // reference point, so both lists have the same length.
                checkPoints.Add(VectorCalc.getPointAt(m + checkDistance, nodes, out aux));
                num--;
            }
        }

        /// <summary>
        /// adds the last point from the points list to the aoibuilder then adds the builder to the list
        /// </summary>
        /// <returns>true all the time, to abbreviate the code for closing listed areas</returns>
        private bool CloseArea(object oKey, Dictionary<object, List<AOIElement>> elementList, ref AOIElement aoie, PointWin end)
        {
            // Sets the end of the area and appends it under oKey, creating that key's list on
            // first use. Always returning true lets callers reset their open-area flag with a
            // single negation.
            aoie.Max = end;
            if (!elementList.ContainsKey(oKey))
                elementList[oKey] = new List<AOIElement>();
            elementList[oKey].Add(aoie);
            return true;
        }

        /// <summary>
        /// adds points in a certain area of a lane to a list
        /// </summary>
        private void AddAOIPoints(LaneSettings ls, double m, double M, List<PointWin> points)
        {
            // Samples positions from m to M on the calculated lane and adds every point its
            // segments return at each position.
            var cl = form.MDXControl.lanesRenderer.getCalculatedLane(ls);
            // Step at most about 5 and never below 1. Example: m 0, M 12 gives 12 / (2 + 1) = 4,
            // so samples at 0, 4, 8 and 12; m 0, M 3 gives step 3, samples at 0 and 3.
            double d = Math.Max(1, (M - m) / (Math.Floor((M - m) / 5d) + 1));
            // The bound M + 1 makes sure M itself is sampled when the step lands on it.
            for (double i = m; i < M + 1; i += d)
            {
                foreach (var cs in cl.getSegment(i))
                {
                    PointWin p;Vector v;
                    if(cs.getPositionAt(i,out p ,out v))
                        points.Add(p);
                }
            }
        }
        #endregion

        #region TrafficAngleCoverageTest

        /// <summary>
        /// Runs the traffic-angle check for every sensor that ShallCheckSensor accepts, with limits
        /// chosen by the sensor's reference beam type. A type without entry gets
        /// default-constructed limits. Returns true if any sensor produced an issue.
        /// </summary>
        private bool CheckTrafficAngle(Dictionary<SensorBeamTypes, SmartFrame.App.Settings.Module.View.TrafficAngleCoverageTest.TrafficAngleLimits> limits)
        {
            bool result = false;

            //check all standard beam sensors
            foreach (var sensor in tisf.Sensors.Values)
            {
                if (!ShallCheckSensor(sensor))
                    continue;
                var ht = SensorBeamUtil.ReferenceBeamType(sensor.SensorType);
                var tshold = limits.ContainsKey(ht) ? limits[ht] : new SmartFrame.App.Settings.Module.View.TrafficAngleCoverageTest.TrafficAngleLimits();
                if (CheckTrafficAngle(sensor, tshold, contextOfWizard.CoverageIssues))
                    result = true;
            }
            return result;
        }

        /// <summary>
        /// For each zone of the sensor, grades the angle along the zone path and adds an issue when
        /// the grade is 1 or 2. An invalid zone key yields -1 and an exception yields 0, neither of
        /// which adds an issue.
        /// </summary>
        private bool CheckTrafficAngle(SensorSettings s, SmartFrame.App.Settings.Module.View.TrafficAngleCoverageTest.TrafficAngleLimits Limits, ObservableList<MountingIssuesItemSource> coverageIssues)
        {
            try
            {
                var data = getSensorData(s.Key);
                var z2sDict = tisf.ZonesOfSensor(s.Key);
                bool result = false;

                //check each trigger and statistics zone of this sensor
                var itemDesc = string.Format(Properties.Resources.coverage_AngleToTarget_Description, Limits.MaxLimitWarning, Limits.MaxLimit);
                foreach (var zone in z2sDict.Keys)
                {
                    double angle = 0.0;
                    var degree = CheckTrafficAngle(s, zone.Key, Limits.MaxLimitWarning, Limits.MaxLimit, ref angle);
                    if (0 < degree) //angle violation
                    {
                        result = true;
                        var zPair = z2sDict[zone];
                        // Item1 of the zone's value is named as a trigger element and Item2 as
                        // statistics; when both exist they are joined with a comma, otherwise only
                        // the present one appears.
                        var tString = zPair.Item1 != null ? Properties.Resources.str_TriggerElement + '[' + zPair.Item1.ToString() + ']' : string.Empty;
                        if (zPair.Item2 != null)
                            tString = tString + (string.IsNullOrEmpty(tString) ? string.Empty : ", ")
                                + Properties.Resources.str_Statistics + '[' + zPair.Item2.ToString() + ']';
                        contextOfWizard.CoverageIssues.Add(
                            new MountingIssuesItemSource(
                                String.Format(Properties.Resources.coverage_AngleToTarget_Item, (int)(Math.Round(angle)), zone.HMIName, tString)
                                , zone, s)
                            {
                                // Grade 2 makes the issue crucial; grade 1 only warns.
                                Crucial = 1 < degree,
                                Description = itemDesc
                            });
                    }
                }

                return result;
            }
            catch { }
            return false;

        }

        /// <summary>
        /// Uses the limits of the first TrafficAngleCoverageTest in the current working mode's
        /// coverage tests. Returns 0 when there is no such test.
        /// </summary>
        internal int CheckTrafficAngle(SensorSettings s, int Lane, int MLine, double v, double h, ref double angle)
        {
            foreach (var test in settings.GetCoverageConfiguration(settings.TISFConfiguration.workingMode).CoverageTests)
            {
                if (test is SmartFrame.App.Settings.Module.View.TrafficAngleCoverageTest)
                {
                    var ctest = test as SmartFrame.App.Settings.Module.View.TrafficAngleCoverageTest;
                    var ht = SensorBeamUtil.ReferenceBeamType(s.SensorType);
                    var tshold = ctest.TrafficAngleCoverageLimits.ContainsKey(ht)
                        ? ctest.TrafficAngleCoverageLimits[ht]
                        : new SmartFrame.App.Settings.Module.View.TrafficAngleCoverageTest.TrafficAngleLimits();
                    return CheckTrafficAngle(s, Lane, MLine, v, h, tshold.MaxLimitWarning, tshold.MaxLimit, ref angle);
                }
            }
            return 0;
        }

        /// <summary>
        /// Grades the lane stretch around a measure zone: v units ahead of and h behind its
        /// position. Returns -1 when the lane has no such measure line, 0 on exception, otherwise
        /// the worst grade over all segments.
        /// </summary>
        internal int CheckTrafficAngle(SensorSettings s, int Lane, int MLine, double v, double h, double lowerTrafficAngleBoundary, double upperTrafficAngleBoundary, ref double angle)
        {
            try
            {
                // Lane -1 that is not a valid lane key means MLine is treated as a zone key and
                // the zone overload is used.
                if (!tisf.validLaneKey(Lane) && Lane == -1)
                {
                    return CheckTrafficAngle(s, MLine, lowerTrafficAngleBoundary, upperTrafficAngleBoundary, ref angle);
                }
                LaneSettings ls = tisf.Lanes[Lane];
                if (!ls.MeasureZones.ContainsKey(MLine))
                {
                    return -1;
                }

                MeasureZoneSettings mls = ls.MeasureZones[MLine];
                // NaN for either range falls back to the measure zone's own RangeAhead or
                // RangeBehind.
                if (double.IsNaN(v))
                    v = mls.RangeAhead;
                if (double.IsNaN(h))
                    h = mls.RangeBehind;
                CalculatedLane cl = form.MDXControl.lanesRenderer.getCalculatedLane(ls);
                var calcSeg = cl.getSegment(mls.Position);
                int result = 0;
                foreach (var cs in calcSeg)
                {
                    // Polarity is 1 when exactly one of segment swap and lane reversal holds,
                    // otherwise -1. Example: Position 50, v 10, h 5 with polarity -1 gives start
                    // 60 and end 45, swapped to 45 to 60; with polarity 1 it gives 40 to 55.
                    double polarity = ((cs.Swapped && !cl.lane.DirectionReversed) || (!cs.Swapped && cl.lane.DirectionReversed)) ? 1 : -1;
                    double start = mls.Position - polarity * v;
                    double end = mls.Position + polarity * h;
                    if (start > end)
                        OpUtil.Swap(ref start, ref end);
                    // Grade 2 on any segment ends the search at once; grade 1 is kept while the
                    // rest are checked.
                    switch (CheckTrafficAngle(s, cs.getEnclosedSubsegment(start, end), lowerTrafficAngleBoundary, upperTrafficAngleBoundary, ref angle))
                    {
                            // do not care
                        case 0: break;
                            // warning found
                        case 1: result = 1; break;
                            // critical found
                        case 2: return 2;
                    }
                }
                return result;
            }
            catch { }
            return 0;

        }

        /// <summary>
        /// Zone variant of the configuration lookup: uses the first TrafficAngleCoverageTest's
        /// limits for the sensor's reference beam type and returns 0 when none exists.
        /// </summary>
        internal int CheckTrafficAngle(SensorSettings s, int Zone, ref double angle)
        {
            foreach (var test in settings.GetCoverageConfiguration(settings.TISFConfiguration.workingMode).CoverageTests)
            {
                if (test is SmartFrame.App.Settings.Module.View.TrafficAngleCoverageTest)
                {
                    var ctest = test as SmartFrame.App.Settings.Module.View.TrafficAngleCoverageTest;
                    var ht = SensorBeamUtil.ReferenceBeamType(s.SensorType);
                    var tshold = ctest.TrafficAngleCoverageLimits.ContainsKey(ht)
                        ? ctest.TrafficAngleCoverageLimits[ht]
                        : new SmartFrame.App.Settings.Module.View.TrafficAngleCoverageTest.TrafficAngleLimits();
                    return CheckTrafficAngle(s, Zone, tshold.MaxLimitWarning, tshold.MaxLimit, ref angle);
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns -1 for an invalid zone key and 0 on exception; otherwise grades the zone's node
        /// line.
        /// </summary>
        internal int CheckTrafficAngle(SensorSettings s, int Zone, double lowerTrafficAngleBoundary, double upperTrafficAngleBoundary, ref double angle)
        {
            try
            {
                if (!tisf.validZoneKey(Zone))
                {
                    return -1;
                }
                ZoneSettings zs = tisf.Zones[Zone];
                return CheckTrafficAngle(s, zs.getNodes(settings.TISF, settings.TISFConfiguration),
                    lowerTrafficAngleBoundary, upperTrafficAngleBoundary, ref angle);

            }
            catch { }
            return 0;
        }

        /// <summary>
        /// Grades a polyline against a sensor: 2 if any segment's angle lies strictly between the
        /// upper limit and 180 minus it, else 1 if any lies strictly between the lower limit and
        /// 180 minus it, else 0. Fewer than two points or a null sensor returns 0 and leaves
        /// retAngle as it was.
        /// </summary>
        private int CheckTrafficAngle(SensorSettings s, PointWin[] points, double lowerTrafficAngleBoundary, double upperTrafficAngleBoundary, ref double retAngle)
        {
            try
            {
                var result = 0;
                if (s == null || points == null || 2 > points.Length)
                {
                    return result;
                }
                retAngle = 0;
                for (int i = 1; i < points.Length; i++)
                {
                    // Angle in degrees between the line from the sensor to the segment start and
                    // the segment direction; 0 or 180 means travel straight along the line of
                    // sight.
                    double angle = Math.Abs(Vector.AngleBetween(points[i - 1] - s.Position2D, points[i] - points[i - 1]));
                    if (angle > upperTrafficAngleBoundary && angle < (180 - upperTrafficAngleBoundary))
                    {
                        result = 2;
                    }
                    // The result < 1 guard keeps an earlier 2 from being lowered. Example with
                    // lower 30 and upper 45: 120 gives 2 because 120 lies between 45 and 135,
                    // while 40 gives only 1.
                    if (angle > lowerTrafficAngleBoundary && angle < (180 - lowerTrafficAngleBoundary) && result < 1)
                    {
                        result = 1;
                    }
                    // Both angles are folded into 0 to 90, so 120 counts as 60 and the largest
                    // folded value is returned.
                    double aa = retAngle > 90 ? 180 - retAngle : retAngle;
                    double ba = angle > 90 ? 180 - angle : angle;
                    if (ba > aa)
                    {
                        retAngle = ba;
                    }
                }
                return result;
            }
            catch { }
            return 0;
        }

        #endregion TrafficAngleCoverageTest

        #region CoverageIssues

        /// <summary>
        /// Adds one issue for each zone that NotCoveredZones reports and one for each zone with
        /// neither trigger nor statistics elements, so a zone can appear twice. Issues here carry
        /// no zone or sensor reference.
        /// </summary>
        private void CheckZones()
        {
            var zonesWithNoTS = tisf.NotCoveredZones(-1, this).ToList<ZoneSettings>();

            foreach (var item in zonesWithNoTS)
            {
                contextOfWizard.CoverageIssues.Add(
                            new MountingIssuesItemSource(
                            String.Format(Properties.Resources.coverage_ZoneNotCovered, item.HMIName))
                            );
            }
            foreach (var item in tisf.Zones.Values)
            {
                // Passes -1 as the sensor argument for both lookups, as CheckZones does
                // throughout.
                if (item.getTrigger(tisf, -1).Count == 0 && item.getStatistics(tisf, -1).Count == 0)
                {
                    contextOfWizard.CoverageIssues.Add(
                            new MountingIssuesItemSource(
                                String.Format(Properties.Resources.coverage_ZoneHasNoTriggerOrStatistics, item.HMIName)
                            )
                        );
                }
            }
        }
        #endregion
    }
}
