/*
 * Translates each sensor's lane list into numbered sensor parameters that are queued with
 * AddParameterToBatch, and rebuilds the lane list from the values read back. Sensors whose
 * TrackingModuleVersion is 0 use the per-lane parameter blocks of type 69 plus spline types 100+i.
 * Newer sensors go through the extended paths, which write splines to types 101 onward and can
 * append lanes of other sensors, ranked by importance and transformed into this sensor's frame.
 * Loading happens in three steps: PreFillBatch asks for the lane count, FillBatch reads it, stores
 * it in numberOfLanes and queues the per-lane queries, and GetReceivedValues turns the answers
 * into Lane objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows;

using SmartFrame.App.Manager.Helper;
using SmartFrame.Modules.View.TMConfigurator.Controls;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using SmartFrame.Modules.View.TargetDraw;
using SmartFrame.Generic;

using Point = System.Windows.Point;

namespace SmartFrame.Modules.View.TMConfigurator.Controls.Lanes
{
    /// <summary>
    /// Lane page of the configurator: it drives the send, load and save sequence of the generic
    /// configure control for LaneSettingsPerSensor and supplies the lane-specific parameter layout.
    /// </summary>
    public class ConfigureLanesControlsFLP : ConfigureControlsFLP<LaneSettingsPerSensor>
    {
        /// <summary>
        /// Created in InitControls and also stored as customConfigurationControl. The load methods
        /// lock its buffered line and string collections and call UpdateTable on it, so
        /// InitControls must run before any load.
        /// </summary>
        private ConfigureLanesControl configureLanesControl = null;
        /// <summary>
        /// Lane count per sensor key, read from the sensor during a load. FillBatch writes it and
        /// GetReceivedValues reads it; GetReceivedValues returns false for a key that has no entry
        /// yet.
        /// </summary>
        private Dictionary<int, int> numberOfLanes = new Dictionary<int, int>();

        /// <summary>
        /// Passes the batch helper and configurator control to the base. InitializeComponent
        /// creates the components container that Dispose releases.
        /// </summary>
        public ConfigureLanesControlsFLP(DataPro.Commander.ParameterBatchHelper parameterBatchHelper, MDXControl.MDXTMConfiguratorControl mdxConfigControl, TMConfiguratorBaseForm tmConfigForm) : base(parameterBatchHelper, mdxConfigControl)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the three control slots kept by the base class. The lane control is held twice, as
        /// the typed field and as the generic customConfigurationControl, so both refer to one
        /// instance.
        /// </summary>
        public override void InitControls(MDXControl.MDXTMConfiguratorControl mdxConfigControl)
        {
            activationControl = new ActivationControl(DalraVio.Properties.Resources.stringConfigure, SmartFrameConfigurator.Properties.Resources.stringLanes);
            configureLanesControl = new ConfigureLanesControl(mdxConfigControl);
            customConfigurationControl = configureLanesControl;
            setSaveToSensorControl = new SetnSaveToSensorControl(true, true, false, true);
        }

        /// <summary>
        /// Parameter numbers inside type 69. NRLANES (8) is the lane-count parameter and also the
        /// width of each per-lane block, so blocks are YPos 15–22, Width 23–30, XOffset 31–38,
        /// Length 39–46 and Dir 47–54; for example, lane 3's width is 23+3=26.
        /// </summary>
        private const int LANE_PARNR_NRLANES = 8;
        private const int LANE_PARNR_YPOS = 15;
        private const int LANE_PARNR_WIDTH = 23;
        private const int LANE_PARNR_XOFFSET = 31;
        private const int LANE_PARNR_LENGTH = 39;
        private const int LANE_PARNR_DIR = 47;
        [Obsolete]
        private int GetParTypeAndLaneIndex(int parNr, out int laneIndex)
        {
            // The blocks are tried in ascending order. Because they are contiguous and do not
            // overlap, at most one can match.
            int parNrOfType = LANE_PARNR_YPOS;
            bool found = CheckParTypeGetLaneIndex(parNr, parNrOfType, out laneIndex);
            if (!found)
            {
                parNrOfType = LANE_PARNR_WIDTH;
                found = CheckParTypeGetLaneIndex(parNr, parNrOfType, out laneIndex);
            }
            if (!found)
            {
                parNrOfType = LANE_PARNR_XOFFSET;
                found = CheckParTypeGetLaneIndex(parNr, parNrOfType, out laneIndex);
            }
            if (!found)
            {
                parNrOfType = LANE_PARNR_LENGTH;
                found = CheckParTypeGetLaneIndex(parNr, parNrOfType, out laneIndex);
            }
            if (!found)
            {
                parNrOfType = LANE_PARNR_DIR;
                found = CheckParTypeGetLaneIndex(parNr, parNrOfType, out laneIndex);
            }
            if (!found)
                return -1;

            // laneIndex is always below 8 after a match, so the loop adds lanes until Count is
            // laneIndex+1; lane 2 with an empty list adds three lanes.
            while (laneIndex >= mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList.Count && laneIndex < LANE_PARNR_NRLANES)
                mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList.Add(new Lane());

            return parNrOfType;
        }

        /// <summary>
        /// Half-open range test [parNrOfType, parNrOfType+8); laneIndex is the offset inside the
        /// block, or 0 if there is no match.
        /// </summary>
        private bool CheckParTypeGetLaneIndex(int parNr, int parNrOfType, out int laneIndex)
        {
            if (parNr >= parNrOfType && parNr < parNrOfType + LANE_PARNR_NRLANES)
            {
                laneIndex = parNr - parNrOfType;
                return true;
            }
            else
            {
                laneIndex = 0;
                return false;
            }
        }

        /// <summary>
        /// After the base activation, every sensor's lane drawing is refreshed so the view matches
        /// the current settings.
        /// </summary>
        public override void ActivateCustom()
        {
            base.ActivateCustom();
            //Maybe be the SEnsor has changed the configuration, so the lanes changed
            foreach (SpecificSensorSettings ssc in MainSettings.SensorSettings.Values)
                ssc.LaneSettings.ForceLanesRedraw();
        }
        /// <summary>
        /// Refreshes every sensor's lanes in the same way on deactivation.
        /// </summary>
        public override void DeactivateCustom()
        {
            base.DeactivateCustom();
            //Maybe be the SEnsor has changed the configuration, so the lanes changed
            foreach (SpecificSensorSettings ssc in MainSettings.SensorSettings.Values)
                ssc.LaneSettings.ForceLanesRedraw();
        }

        /// <summary>
        /// Unknown sensor keys stop the send before the base step runs.
        /// </summary>
        public override bool SendToSensor_PreFillBatch(int sensorKey)
        {
            if (!mainSettings.SensorSettings.ContainsKey(sensorKey)) return false;
            return base.SendToSensor_PreFillBatch(sensorKey);
        }

        /// <summary>
        /// Builds the write batch for one sensor. Missing settings or hardware data give false.
        /// Sensors with a tracking module are handed over entirely to SendExtSplinesParameter, and
        /// the rest use the legacy layout below.
        /// </summary>
        public override bool SendToSensor_FillBatch(int sensorKey)
        {
            if (!mainSettings.SensorSettings.ContainsKey(sensorKey)) return false;
            ConfigurationSelectionControl.SensorHWParameter HWPar = getSensorHWData(sensorKey);
            if (HWPar == null) return false;

            // The statistics module version gates features: above 2 enables splines and polygon-0
            // profiles, above 4 adds the spline reverse flag.
            int SWvers = HWPar.StatisticsModuleVersion;
            if (HWPar.TrackingModuleVersion > 0) return SendExtSplinesParameter(HWPar, sensorKey);

            int parType = 69;
            int parNr = LANE_PARNR_NRLANES;
            SpecificSensorSettings ssc = MainSettings.SensorSettings[sensorKey];
            //Enable the 0 polygon

            if (SWvers > 2)
            {
                // With auto profiles on, the three flag sets of polygon 0 are overwritten locally
                // and sent as type 72 parameters 2, 18 and 34. The "splines" defaults apply with
                // lane bending and the "hypoaxes" defaults without it.
                if (mainSettings.EnablePolygon0AutoProfiles)
                {
                    if (ssc.LaneSettings.LaneBending == true)
                    {
                        if ((ssc != null) && (ssc.PolygonSettings.PolygonList.Count > 0))
                        {
                            var polygon = ssc.PolygonSettings.PolygonList[0];
                            polygon.PolygonTrackFlagsInSpeedRange = Polygon.PolygonDefaultFlags["splines"][0];
                            polygon.PolygonTrackFlagsOutOfSpeedRange = Polygon.PolygonDefaultFlags["splines"][1];
                            polygon.PolygonTargetFlags = Polygon.PolygonDefaultFlags["splines"][2];
                            AddParameterToBatch(ssc.BusNr, ssc.SensorID, 72, 2, (int)Polygon.PolygonDefaultFlags["splines"][0]);  //Poly_TrackFlagInRange[0]
                            AddParameterToBatch(ssc.BusNr, ssc.SensorID, 72, 18, (int)Polygon.PolygonDefaultFlags["splines"][1]); //Poly_TrackFlagNotInRange[0]
                            AddParameterToBatch(ssc.BusNr, ssc.SensorID, 72, 34, (int)Polygon.PolygonDefaultFlags["splines"][2]); //Poly_TargetFlagInRange[0]
                        }
                    }
                    else
                    {

                        if ((ssc != null) && (ssc.PolygonSettings != null) && (ssc.PolygonSettings.PolygonList.Count > 0))
                        {
                            var polygon = ssc.PolygonSettings.PolygonList[0];
                            polygon.PolygonTrackFlagsInSpeedRange = Polygon.PolygonDefaultFlags["hypoaxes"][0];
                            polygon.PolygonTrackFlagsOutOfSpeedRange = Polygon.PolygonDefaultFlags["hypoaxes"][1];
                            polygon.PolygonTargetFlags = Polygon.PolygonDefaultFlags["hypoaxes"][2];
                            AddParameterToBatch(ssc.BusNr, ssc.SensorID, 72, 2, (int)Polygon.PolygonDefaultFlags["hypoaxes"][0]);  //Poly_TrackFlagInRange[0]
                            AddParameterToBatch(ssc.BusNr, ssc.SensorID, 72, 18, (int)Polygon.PolygonDefaultFlags["hypoaxes"][1]); //Poly_TrackFlagNotInRange[0]
                            AddParameterToBatch(ssc.BusNr, ssc.SensorID, 72, 34, (int)Polygon.PolygonDefaultFlags["hypoaxes"][2]); //Poly_TargetFlagInRange[0]
                        }
                    }
                }
            }
            // The lane count goes to 69/8, followed by each lane's five block values at block base
            // plus lane index.
            AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, parNr, ssc.LaneSettings.LaneList.Count, false, "NrLo");

            for (int i = 0; i < ssc.LaneSettings.LaneList.Count; i++)
            {
                Lane l = ssc.LaneSettings.LaneList[i];
                parType = 69;
                //YPos
                parNr = LANE_PARNR_YPOS + i;
                AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, parNr, l.YPos, false, "YPos");
                //Width
                parNr = LANE_PARNR_WIDTH + i;
                AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, parNr, l.Width, false, "Width");
                //XOffset
                parNr = LANE_PARNR_XOFFSET + i;
                AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, parNr, l.XPos, false, "Xpos");
                //Length
                parNr = LANE_PARNR_LENGTH + i;
                AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, parNr, l.Length, false, "Len");
                //Traffic Direction
                parNr = LANE_PARNR_DIR + i;
                // Direction is encoded as 1 for going and -1 for every other case; the load side
                // treats only 1 as going.
                int value = (l.DirGoing == true) ? 1 : -1;
                AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, parNr, value, false, "Dir");
                if (SWvers > 2)
                {
                    // The Use_Splines switch 69/131 is queued once per lane. Lane i's spline then
                    // goes to type 100+i, with control point i2 at parameters 4*i2 (X) and 4*i2+1
                    // (Y). Example: point 2 uses parameters 8 and 9.
                    if (ssc.LaneSettings.LaneBending == true)
                    {
                        //set the switch first
                        AddParameterToBatch(ssc.BusNr, ssc.SensorID, 69, 131, 1, false, "Use_Splines");
                        parType = 100 + i;
                        for (int i2 = 0; i2 < l.CPoints.Count; i2++)
                        {
                            // For indices above 6, a zero pair is queued first and is then
                            // followed by the real coordinates for the same two parameters.
                            if (i2 > 6)
                            {
                                AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, i2 * 4, (float)0, false, "XPosCtrl");
                                AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, (i2 * 4) + 1, (float)0, false, "YPosCtrl");
                            }
                            // Control points are stored relative to the lane origin, so XPos/YPos
                            // are added to send absolute coordinates.
                            AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, (i2 * 4), (l.CPoints[i2].X + l.XPos), false, "XPosCtrl");
                            AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, (i2 * 4) + 1, (l.CPoints[i2].Y + l.YPos), false, "YPosCtrl");
                        }
                        // SplineRev is 0 for going lanes and 1 otherwise; it is sent only to
                        // statistics versions above 4.
                        if (SWvers > 4)
                        {
                            parNr = 99;
                            AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, parNr, (l.DirGoing == true) ? 0 : 1, false, "SplineRev");
                        }
                        parNr = 100;
                        // The control-point count is capped at 6, even when more points were
                        // written above. Order 3 and 10 dots are fixed values.
                        AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, parNr, (l.CPoints.Count > 6) ? 6 : l.CPoints.Count, false, "Nof_Ctrl");
                        parNr = 101;
                        AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, parNr, 3, false, "Order");
                        parNr = 102;
                        AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, parNr, 10, false, "Nof_Dots");
                    }
                    else
                    {
                        // Without bending, the lane's spline is given zero control points and the
                        // switch is turned off.
                        AddParameterToBatch(ssc.BusNr, ssc.SensorID, 100 + i, 100, 0, false, "Nof_Ctrl");
                        AddParameterToBatch(ssc.BusNr, ssc.SensorID, 69, 131, 0, false, "Use_Splines");
                    }
                }
            }
            // Clears the control-point count of every unused slot up to lane 7. Example: with 3
            // lanes, types 103 to 107 get Nof_Ctrl 0, so splines left over from an earlier, larger
            // configuration are not kept.
            if (SWvers > 2)
            {
                for (int i = ssc.LaneSettings.LaneList.Count; i < LANE_PARNR_NRLANES; i++)
                {
                    AddParameterToBatch(ssc.BusNr, ssc.SensorID, 100 + i, 100, 0, false, "Nof_Ctrl");
                }
            }
            return true;
        }

        /// <summary>
        /// Extended layout for sensors with a tracking module. Own lanes plus ranked lanes of
        /// neighbouring sensors become splines at consecutive types starting at 101. Each spline
        /// ends with a 2047 terminator, and the splines are then linked through predecessor and
        /// successor parameters.
        /// </summary>
        private bool SendExtSplinesParameter(ConfigurationSelectionControl.SensorHWParameter HWPar, int sensorKey)
        {
            if ((HWPar == null) || (HWPar.TrackingModuleVersion == 0)) return false;

            int parType = 69;
            int parNr = LANE_PARNR_NRLANES;
            SpecificSensorSettings ssc = MainSettings.SensorSettings[sensorKey];
            List<SplinePar> sps = new List<SplinePar>();
            SensorPosition currSensorPos;

            // Null when this sensor has no stored position.
            currSensorPos = mdxConfigControl.SensorPositions.ContainsKey(ssc.SensorNr) ? mdxConfigControl.SensorPositions[ssc.SensorNr] : null;
            //Enable the 0 polygon
            if (mainSettings.EnablePolygon0AutoProfiles)
            {
                if (ssc.LaneSettings.LaneBending == true)
                {
                    if ((ssc != null) && (ssc.PolygonSettings.PolygonList.Count > 0))
                    {
                        var polygon = ssc.PolygonSettings.PolygonList[0];
                        polygon.PolygonTrackFlagsInSpeedRange = Polygon.PolygonDefaultFlags["splines"][0];
                        polygon.PolygonTrackFlagsOutOfSpeedRange = Polygon.PolygonDefaultFlags["splines"][1];
                        polygon.PolygonTargetFlags = Polygon.PolygonDefaultFlags["splines"][2];
                        AddParameterToBatch(ssc.BusNr, ssc.SensorID, 72, 2, Polygon.PolygonDefaultFlags["splines"][0]);  //Poly_TrackFlagInRange[0]
                        AddParameterToBatch(ssc.BusNr, ssc.SensorID, 72, 18, Polygon.PolygonDefaultFlags["splines"][1]); //Poly_TrackFlagNotInRange[0]
                        AddParameterToBatch(ssc.BusNr, ssc.SensorID, 72, 34, Polygon.PolygonDefaultFlags["splines"][2]); //Poly_TargetFlagInRange[0]
                    }
                }
                else
                {
                    if ((ssc != null) && (ssc.PolygonSettings != null) && (ssc.PolygonSettings.PolygonList.Count > 0))
                    {
                        var polygon = ssc.PolygonSettings.PolygonList[0];
                        polygon.PolygonTrackFlagsInSpeedRange = Polygon.PolygonDefaultFlags["hypoaxes"][0];
                        polygon.PolygonTrackFlagsOutOfSpeedRange = Polygon.PolygonDefaultFlags["hypoaxes"][1];
                        polygon.PolygonTargetFlags = Polygon.PolygonDefaultFlags["hypoaxes"][2];
                        AddParameterToBatch(ssc.BusNr, ssc.SensorID, 72, 2, Polygon.PolygonDefaultFlags["hypoaxes"][0]);  //Poly_TrackFlagInRange[0]
                        AddParameterToBatch(ssc.BusNr, ssc.SensorID, 72, 18, Polygon.PolygonDefaultFlags["hypoaxes"][1]); //Poly_TrackFlagNotInRange[0]
                        AddParameterToBatch(ssc.BusNr, ssc.SensorID, 72, 34, Polygon.PolygonDefaultFlags["hypoaxes"][2]); //Poly_TargetFlagInRange[0]
                    }
                }
            }

            // Only the sensor's own lanes are counted in NrLo; borrowed lanes appear as splines
            // only.
            AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, parNr, ssc.LaneSettings.LaneList.Count, false, "NrLo");
            parType = 100;

            // Hardware limits: the total number of splines and the number of nodes per spline.
            int NrLanesMax = HWPar.MaxNumberOfSplines;
            int Sply_NrPointsMax = HWPar.MaxNumberOfSplineNodes;
            //copy Lanes so that foreign lanes can be added
            List<Tuple<int, Lane>> lanescpy = new List<Tuple<int, Lane>>();
            // Own lanes come first, so list indices below the own-lane count always refer to this
            // sensor's lanes. This ordering is what the block check further down relies on.
            foreach (Lane l in ssc.LaneSettings.LaneList)
            {
                lanescpy.Add(new Tuple<int, Lane>(ssc.Key, l));
            }
            // Unlike the legacy layout, the switch is sent once for the whole sensor.
            if (ssc.LaneSettings.LaneBending == true)
            {
                AddParameterToBatch(ssc.BusNr, ssc.SensorID, 69, 131, 1, false, "Use_Splines");
            }
            else
            {
                AddParameterToBatch(ssc.BusNr, ssc.SensorID, 69, 131, 0, false, "Use_Splines");
            }
            // Borrowed lanes fill the remaining spline budget; see getAuxLanes.
            lanescpy.AddRange(getAuxLanes(sensorKey, NrLanesMax));

            for (int LaneIdx = 0; LaneIdx < lanescpy.Count; LaneIdx++)
            {
                // Entries whose source sensor has been removed from the settings are skipped
                // without a spline.
                if (MainSettings.SensorSettings.ContainsKey(lanescpy[LaneIdx].Item1))
                {
                    Lane addLane = lanescpy[LaneIdx].Item2;
                    SensorPosition sourceSensor;
                    // Only own lanes, and at most 8 of them, get the type-69 block values.
                    // Borrowed lanes contribute geometry only.
                    if (LaneIdx < ssc.LaneSettings.LaneList.Count && LaneIdx < LANE_PARNR_NRLANES)
                    {
                        parType = 69;
                        //YPos
                        parNr = LANE_PARNR_YPOS + LaneIdx;
                        AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, parNr, addLane.YPos, false, "YPos");
                        //Width
                        parNr = LANE_PARNR_WIDTH + LaneIdx;
                        AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, parNr, addLane.Width, false, "Width");
                        //XOffset
                        parNr = LANE_PARNR_XOFFSET + LaneIdx;
                        AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, parNr, addLane.XPos, false, "Xpos");
                        //Length
                        parNr = LANE_PARNR_LENGTH + LaneIdx;
                        AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, parNr, addLane.Length, false, "Len");
                        //Traffic Direction
                        parNr = LANE_PARNR_DIR + LaneIdx;
                        int value = (addLane.DirGoing == true) ? 1 : -1;
                        AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, parNr, value, false, "Dir");
                    }
                    sourceSensor = null;
                    // A borrowed lane whose source sensor has no stored position is skipped,
                    // because its points cannot be transformed.
                    if (lanescpy[LaneIdx].Item1 != ssc.Key)
                    {
                        if (!MainSettings.SensorSettings.ContainsKey(lanescpy[LaneIdx].Item1))
                            continue;
                        int NrOfForeignSensor = MainSettings.SensorSettings[lanescpy[LaneIdx].Item1].SensorNr;
                        if (!mdxConfigControl.SensorPositions.ContainsKey(NrOfForeignSensor)) continue;
                        sourceSensor = mdxConfigControl.SensorPositions[NrOfForeignSensor];
                    }
                    // The type number is based on the number of splines already built, not on the
                    // list index, so types stay consecutive when entries are skipped. Example:
                    // with 2 own lanes and the first borrowed lane skipped, the next borrowed lane
                    // uses type 103.
                    parType = 101 + sps.Count;
                    List<Point> pointsOfLane = new List<Point>();

                    for (int PointIdx = 0; PointIdx < Sply_NrPointsMax; PointIdx++)
                    {
                        // Nodes use parameters 2*PointIdx and 2*PointIdx+1. For lanes that are not
                        // going, the points are walked backwards (index Count-1-PointIdx; with 4
                        // points, step 0 reads point 3), so the spline always runs in traffic
                        // direction.
                        if (PointIdx < addLane.CPoints.Count)
                        {
                            //check if the order has to be changed
                            int i3 = addLane.DirGoing == true ? PointIdx : addLane.CPoints.Count - 1 - PointIdx;
                            Point retp = new Point(addLane.CPoints[i3].X + addLane.XPos, addLane.CPoints[i3].Y + addLane.YPos);
                            // Points of borrowed lanes are moved from their own sensor's frame
                            // into this sensor's frame.
                            if (lanescpy[LaneIdx].Item1 != ssc.Key)
                                retp = getPointFromSensor(currSensorPos, retp, sourceSensor); // transform point
                            pointsOfLane.Add(retp);
                            AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, 2 * PointIdx, Convert.ToSingle(retp.X), false, "XPosCtrl");
                            AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, (2 * PointIdx) + 1, Convert.ToSingle(retp.Y), false, "YPosCtrl");
                        }
                        else
                        {
                            // The first free node slot gets 2047/2047 as an end marker and the
                            // loop stops. A lane with at least the maximum number of nodes has no
                            // marker, and any further points are dropped.
                            AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, 2 * PointIdx, (float)2047, false, "XPosCtrl");
                            AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, (2 * PointIdx) + 1, (float)2047, false, "YPosCtrl");
                            break;
                        }
                    }
                    // The spline id equals its position in sps, which matches the type offset
                    // 101+id used above.
                    sps.Add(new SplinePar((UInt16)sps.Count, pointsOfLane, true, addLane.TrafficDirectionType == Lane.LaneTrafficDirectionType.BothDirections, addLane.TrafficType == Lane.LaneTrafficType.NoRestriction, 350));
                }
            }
            // Each spline is checked against itself and every later spline before its predecessor
            // (12) and successor (13) values are written to its type.
            for (int si1 = 0; si1 < sps.Count; si1++)
            {
                for (int si2 = si1; si2 < sps.Count; si2++)
                {
                    sps[si1].checkSetConnection(sps[si2]);
                }
                parType = 101 + si1;
                AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, 12, sps[si1].Par12, false, "Predecessor");
                AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, 13, sps[si1].Par13, false, "Successor");
            }
            // Remaining spline slots up to the hardware limit get 2047 as their first X, which the
            // load side reads as an empty spline.
            for (int si1 = sps.Count; si1 < HWPar.MaxNumberOfSplines; si1++)
            {
                AddParameterToBatch(ssc.BusNr, ssc.SensorID, 101 + si1, 0, (float)2047, false, "XPosCtrl invalid");
            }
            return true;
        }

        /// <summary>
        /// No lane-specific save steps; it delegates to the base.
        /// </summary>
        public override bool SaveInSensor(int sensorKey)
        {
            return base.SaveInSensor(sensorKey);
        }
        /// <summary>
        /// post settings for polygons
        /// </summary>
        /// <param name="sensorKey"></param>
        /// <returns></returns>
        public override bool SendToSensor_PostFillBatch(int sensorKey)
        {
            // Runs after the lane writes. It queues 70/1=1, labelled as reinitialising the
            // polygons for the lanes, and returns false for an unknown key.
            if (!MainSettings.SensorSettings.ContainsKey(sensorKey)) return false;
            SpecificSensorSettings ssc = MainSettings.SensorSettings[sensorKey];
            AddParameterToBatch(ssc.BusNr, ssc.SensorID, 70, 1, 1, false, "reinit polygons for lanes");
            return true;
        }

        /// <summary>
        /// Extra step after a completed send only. For statistics versions above 4 it blocks the
        /// calling thread for 2 seconds, then sends 0x000C to 130/0 as its own batch and waits for
        /// it. The trailing argument is true only when the tracking module version is above 1. The
        /// base handler always runs afterwards.
        /// </summary>
        public override void OnBatchFininshed(int sensorKey, ConfigureControlsFLP<LaneSettingsPerSensor>.ConfigurationActions configAction)
        {
            if (configAction == ConfigureControlsFLP<LaneSettingsPerSensor>.ConfigurationActions.SendToSensor)
            {
                if (!MainSettings.SensorSettings.ContainsKey(sensorKey))
                    return;
                SpecificSensorSettings ssc = MainSettings.SensorSettings[sensorKey];
                ConfigurationSelectionControl.SensorHWParameter HWPar = getSensorHWData(sensorKey);
                if (HWPar.StatisticsModuleVersion > 4)
                {
                    System.Threading.Thread.Sleep(2 * 1000);
                    AddParameterToBatch(ssc.BusNr, ssc.SensorID, 130, 0, 0X000C, false, "ResetSplineTracking", ((1 < HWPar.TrackingModuleVersion)));
                    StartAndWaitForBatch();
                }
            }
            base.OnBatchFininshed(sensorKey, configAction);
        }

        /// <summary>
        /// First load step: queues only the lane count, with the read flag that every load call
        /// here passes as true. FillBatch needs this answer before it can size the per-lane
        /// queries.
        /// </summary>
        public override bool LoadFromSensor_PreFillBatch(int sensorKey)
        {
            if (!mainSettings.SensorSettings.ContainsKey(sensorKey)) return false;
            SpecificSensorSettings ssc = MainSettings.SensorSettings[sensorKey];

            int parType = 69;
            int parNr = LANE_PARNR_NRLANES;
            AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, parNr, 0, true, "NrLa");

            return true;
        }

        /// <summary>
        /// Second load step. It reads the lane count answered by the previous batch, stores it for
        /// GetReceivedValues and queues every per-lane value. Tracking-module sensors go to
        /// LoadExtSplinesParameter_Fill instead.
        /// </summary>
        public override bool LoadFromSensor_FillBatch(int sensorKey)
        {
            if (!mainSettings.SensorSettings.ContainsKey(sensorKey)) return false;
            ConfigurationSelectionControl.SensorHWParameter HWPar = getSensorHWData(sensorKey);

            int SWvers = HWPar.StatisticsModuleVersion;
            if (HWPar.TrackingModuleVersion > 0) return LoadExtSplinesParameter_Fill(HWPar, sensorKey);

            SpecificSensorSettings ssc = MainSettings.SensorSettings[sensorKey];
            int parType = 69;
            int parNr = LANE_PARNR_NRLANES;
            // returnValue is a shared slot that every GetReceivedParameterValue and
            // SendSingleQuery call overwrites, so each value is copied out right after it is read.
            if (!GetReceivedParameterValue(sensorKey, parType, parNr, ref returnValue))
            {
                return false;
            }
            int NrLanes = (int)returnValue;

            // Adds or replaces the entry, so a repeated load overwrites the earlier count.
            if (!numberOfLanes.ContainsKey(sensorKey))
            {
                numberOfLanes.Add(sensorKey, NrLanes);
            }
            else
            {
                numberOfLanes[sensorKey] = NrLanes;
            }

            for (int i = 0; i < NrLanes; i++)
            {
                parType = 69;
                parNr = LANE_PARNR_YPOS + i;
                AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, parNr, (float)0, true, "YPos");
                parNr = LANE_PARNR_WIDTH + i;
                AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, parNr, (float)0, true, "Width");
                parNr = LANE_PARNR_XOFFSET + i;
                AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, parNr, (float)0, true, "Xpos");
                parNr = LANE_PARNR_LENGTH + i;
                AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, parNr, (float)0, true, "Len");
                parNr = LANE_PARNR_DIR + i;
                AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, parNr, 0, true, "Dir");
                // Use_Splines is queued once per lane. The control-point count is fetched
                // immediately rather than batched, because it decides how many point queries
                // follow, each at 4*i2 and 4*i2+1 like the send side.
                if (SWvers > 2)
                {
                    AddParameterToBatch(ssc.BusNr, ssc.SensorID, 69, 131, 0, true, "Use_Splines");
                    parType = 100 + i;
                    SendSingleQuery(ssc.BusNr, ssc.SensorID, parType, 100, 0, true, "Nof_Ctrl", ref returnValue);
                    int nrp = (int)returnValue;
                    for (int i2 = 0; i2 < nrp; i2++)
                    {
                        AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, i2 * 4, (float)0, true, "XPos");
                        AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, (i2 * 4) + 1, (float)0, true, "YPos");
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Extended-layout counterpart of FillBatch. Use_Splines is queued once; for each lane it
        /// queues the five block values, then every node slot of type 101+i up to the hardware node
        /// limit, plus the predecessor and successor parameters 12 and 13.
        /// </summary>
        private bool LoadExtSplinesParameter_Fill(ConfigurationSelectionControl.SensorHWParameter HWPar, int sensorKey)
        {
            if ((HWPar == null) || (!mainSettings.SensorSettings.ContainsKey(sensorKey))) return false;
            SpecificSensorSettings ssc = MainSettings.SensorSettings[sensorKey];
            int parType = 69;
            int parNr = LANE_PARNR_NRLANES;
            if (!GetReceivedParameterValue(sensorKey, parType, parNr, ref returnValue)) return false;
            int NrLanes = (int)returnValue;

            if (!numberOfLanes.ContainsKey(sensorKey))
            {
                numberOfLanes.Add(sensorKey, NrLanes);
            }
            else
            {
                numberOfLanes[sensorKey] = NrLanes;
            }
            int NpointsMax = HWPar.MaxNumberOfSplines;
            int Sply_NrPointsMax = HWPar.MaxNumberOfSplineNodes;
            parType = 100;
            AddParameterToBatch(ssc.BusNr, ssc.SensorID, 69, 131, 0, true, "Use_Splines");
            for (int i = 0; i < NrLanes; i++)
            {
                parType = 69;
                parNr = LANE_PARNR_YPOS + i;
                AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, parNr, (float)0, true, "YPos");
                parNr = LANE_PARNR_WIDTH + i;
                AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, parNr, (float)0, true, "Width");
                parNr = LANE_PARNR_XOFFSET + i;
                AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, parNr, (float)0, true, "Xpos");
                parNr = LANE_PARNR_LENGTH + i;
                AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, parNr, (float)0, true, "Len");
                parNr = LANE_PARNR_DIR + i;
                AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, parNr, 0, true, "Dir");
                parType = 101 + i; // spline par tpye
                // i2 steps by 2 over X/Y pairs, so a limit of 6 nodes queries parameters 0 to 11.
                for (int i2 = 0; i2 < Sply_NrPointsMax * 2; i2 += 2)
                {
                    AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, i2, (float)0, true, "XPos");
                    AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, (i2) + 1, (float)0, true, "YPos");
                }
                AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, 12, 0, true, "Predecessor");
                AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, 13, 0, true, "Successor");
            }
            return true;
        }

        /// <summary>
        /// Final legacy load step. It discards the current lanes and cached drawing buffers, then
        /// builds one Lane per counted lane from the received answers. A missing value returns
        /// false and leaves the list partly filled.
        /// </summary>
        public override bool LoadFromSensor_GetReceivedValues(int sensorKey)
        {
            if (!numberOfLanes.ContainsKey(sensorKey) || !mdxConfigControl.Settings.SensorSettings.ContainsKey(sensorKey)) return false;
            ConfigurationSelectionControl.SensorHWParameter HWPar = getSensorHWData(sensorKey);

            int SWvers = HWPar.StatisticsModuleVersion;
            if (HWPar.TrackingModuleVersion > 0) return LoadExtSplinesGetReceivedValues(HWPar, sensorKey);

            int parType = 69;
            int parNr = LANE_PARNR_NRLANES;
            int NrLanes = numberOfLanes[sensorKey];

            mdxConfigControl.Settings.SensorSettings[sensorKey].LaneSettings.LaneList.Clear();
            // Both buffer locks are taken in the same nested order in both load paths, Lines
            // before Strings; any new code that takes both should use this order as well.
            lock (configureLanesControl.BufferedLanesLines)
            lock (configureLanesControl.BufferedLanesStrings)
            {
                configureLanesControl.BufferedLanesLines.Clear();
                configureLanesControl.BufferedLanesStrings.Clear();
            }

            for (int i = 0; i < NrLanes; i++)
            {
                parType = 69;
                // The bending switch is global but is re-read on every pass; each pass reads the
                // same 69/131 answer.
                if (SWvers > 2)
                {
                    if (!GetReceivedParameterValue(sensorKey, 69, 131, ref returnValue))
                    {
                        return false;
                    }
                    int value = (int)returnValue;
                    mdxConfigControl.Settings.SensorSettings[sensorKey].LaneSettings.LaneBending = ((value == 1) ? true : false);
                }

                parNr = LANE_PARNR_YPOS + i;
                if (!GetReceivedParameterValue(sensorKey, parType, parNr, ref returnValue))
                {
                    return false;
                }
                float ypos = (float)returnValue;
                parNr = LANE_PARNR_WIDTH + i;
                if (!GetReceivedParameterValue(sensorKey, parType, parNr, ref returnValue))
                {
                    return false;
                }
                float width = (float)returnValue;
                parNr = LANE_PARNR_XOFFSET + i;
                if (!GetReceivedParameterValue(sensorKey, parType, parNr, ref returnValue))
                {
                    return false;
                }
                float xoffset = (float)returnValue;
                parNr = LANE_PARNR_LENGTH + i;
                if (!GetReceivedParameterValue(sensorKey, parType, parNr, ref returnValue))
                {
                    return false;
                }
                float length = (float)returnValue;
                parNr = LANE_PARNR_DIR + i;
                if (!GetReceivedParameterValue(sensorKey, parType, parNr, ref returnValue))
                {
                    return false;
                }
                // Only 1 counts as going; the -1 written by the send side and any other value mean
                // the opposite direction.
                bool dirgoing = (((int)returnValue) == 1);
                // Constructor argument order is x offset, y position, width, length, unlike the
                // read order.
                Lane l = new Lane(xoffset, ypos, width, length);
                l.DirGoing = dirgoing;

                if ((SWvers > 2) && (mdxConfigControl.Settings.SensorSettings[sensorKey].LaneSettings.LaneBending == true))
                {
                    parType = 100 + i;
                    parNr = 100;
                    if (!GetReceivedParameterValue(sensorKey, parType, parNr, ref returnValue))
                    {
                        return false;
                    }
                    int nrp = (int)returnValue;
                    //get the controlpoints
                    List<float> xp = new List<float>();
                    List<float> yp = new List<float>();
                    for (int i2 = 0; i2 < nrp; i2++)
                    {
                        // Only the first 7 points (indices 0–6) are read. For each point beyond
                        // that, the code queues writes of zero coordinates and a control-point
                        // count of 6 instead of reading it.
                        if (i2 > 6)
                        {
                            if (!MainSettings.SensorSettings.ContainsKey(sensorKey))
                                break;
                            SpecificSensorSettings ssc = MainSettings.SensorSettings[sensorKey];
                            AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, i2 * 4, (float)0, false, "XPosCtrl");
                            AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, (i2 * 4) + 1, (float)0, false, "YPosCtrl");
                            AddParameterToBatch(ssc.BusNr, ssc.SensorID, parType, 100, 6, false, "Nof_Ctrl");
                        }
                        else
                        {
                            if (!GetReceivedParameterValue(sensorKey, parType, (i2 * 4), ref returnValue))
                            {
                                return false;
                            }
                            xp.Add((float)returnValue);
                            if (!GetReceivedParameterValue(sensorKey, parType, (i2 * 4) + 1, ref returnValue))
                            {
                                return false;
                            }
                            yp.Add((float)returnValue);
                        }

                    }
                    // A two-point spline is widened to four Bezier points at 0, 0.33, 0.66 and 1
                    // along the segment. Example: (0,0)–(30,60) gives (0,0), (9.9,19.8),
                    // (19.8,39.6), (30,60).
                    if (nrp == 2)
                    {
                        float diffx = xp[1] - xp[0];
                        float diffy = yp[1] - yp[0];
                        List<PointF> np = new List<PointF>();
                        np.Add(new PointF(xp[0], yp[0]));
                        np.Add(new PointF(xp[0] + (diffx * 0.33f), yp[0] + (diffy * 0.33f)));
                        np.Add(new PointF(xp[0] + (diffx * 0.66f), yp[0] + (diffy * 0.66f)));
                        np.Add(new PointF(xp[1], yp[1]));
                        l.setBezierPoints(np);
                    }
                    else if (nrp >= 3)
                    {
                        List<PointF> np = new List<PointF>();
                        for (int i2 = Math.Max(xp.Count, yp.Count), i3 = 0; i3 < i2; i3++)
                        {
                            np.Add(new PointF(xp[i3], yp[i3]));
                        }
                        l.setBezierPoints(np);
                    }
                }
                mdxConfigControl.Settings.SensorSettings[sensorKey].LaneSettings.LaneList.Add(l);
            }
            //Change the table
            configureLanesControl.UpdateTable(true);
            return true;
        }

        /// <summary>
        /// Final step of the extended load. The bending switch is read once, at most 8 lanes are
        /// rebuilt, splines are read up to their 2047 end marker, and lanes whose spline start does
        /// not meet the lane origin are dropped.
        /// </summary>
        private bool LoadExtSplinesGetReceivedValues(ConfigurationSelectionControl.SensorHWParameter HWPar, int sensorKey)
        {
            if (!numberOfLanes.ContainsKey(sensorKey) || !mdxConfigControl.Settings.SensorSettings.ContainsKey(sensorKey)) return false;

            int parType = 69;
            int parNr = LANE_PARNR_NRLANES;
            int NrLanes = numberOfLanes[sensorKey];

            mdxConfigControl.Settings.SensorSettings[sensorKey].LaneSettings.LaneList.Clear();
            lock (configureLanesControl.BufferedLanesLines)
            lock (configureLanesControl.BufferedLanesStrings)
            {
                configureLanesControl.BufferedLanesLines.Clear();
                configureLanesControl.BufferedLanesStrings.Clear();
            }
            if (!GetReceivedParameterValue(sensorKey, 69, 131, ref returnValue))
            {
                return false;
            }
            int value = (int)returnValue;

            for (int i = 0; i < NrLanes; i++)
            {
                parType = 69;
                // Lanes past the 8 type-69 blocks are ignored, even if the stored count is higher.
                if (i >= LANE_PARNR_NRLANES) break;
                mdxConfigControl.Settings.SensorSettings[sensorKey].LaneSettings.LaneBending = ((value == 1) ? true : false);

                parNr = LANE_PARNR_YPOS + i;
                if (!GetReceivedParameterValue(sensorKey, parType, parNr, ref returnValue))
                {
                    return false;
                }
                float ypos = (float)returnValue;
                parNr = LANE_PARNR_WIDTH + i;
                if (!GetReceivedParameterValue(sensorKey, parType, parNr, ref returnValue))
                {
                    return false;
                }
                float width = (float)returnValue;
                parNr = LANE_PARNR_XOFFSET + i;
                if (!GetReceivedParameterValue(sensorKey, parType, parNr, ref returnValue))
                {
                    return false;
                }
                float xoffset = (float)returnValue;
                parNr = LANE_PARNR_LENGTH + i;
                if (!GetReceivedParameterValue(sensorKey, parType, parNr, ref returnValue))
                {
                    return false;
                }
                float length = (float)returnValue;
                parNr = LANE_PARNR_DIR + i;
                if (!GetReceivedParameterValue(sensorKey, parType, parNr, ref returnValue))
                {
                    return false;
                }
                bool dirgoing = (((int)returnValue) == 1);
                Lane l = new Lane(xoffset, ypos, width, length);
                l.DirGoing = dirgoing;
                bool valid = true;
                if (mdxConfigControl.Settings.SensorSettings[sensorKey].LaneSettings.LaneBending == true)
                {
                    parType = 100;
                    int SplyNrMax = HWPar.MaxNumberOfSplineNodes;
                    List<float> xp = new List<float>();
                    List<float> yp = new List<float>();
                    int rnr = SplyNrMax;
                    //get the splines
                    for (int i2 = 0; i2 < (SplyNrMax * 2); i2 += 2)
                    {

                        // X is read before Y so that the end marker can be detected. Example:
                        // nodes A, B, C followed by 2047 at i2=6 give rnr=3, with four X values
                        // (marker included) but three Y values; this is why Min is used further
                        // down.
                        if (!GetReceivedParameterValue(sensorKey, 101 + i, i2, ref returnValue))
                        {
                            return false;
                        }
                        xp.Add((float)returnValue);
                        if ((float)returnValue >= 2046.9f)
                        {
                            rnr = i2 / 2;
                            break;
                        }
                        if (!GetReceivedParameterValue(sensorKey, 101 + i, i2 + 1, ref returnValue))
                        {
                            return false;
                        }
                        yp.Add((float)returnValue);
                    }
                    List<PointF> np = new List<PointF>();
                    // Two nodes are widened to four Bezier points as in the legacy path, in
                    // reverse order for lanes that are not going. This undoes the reversal applied
                    // when sending.
                    if (rnr == 2)
                    {
                        float diffx = xp[1] - xp[0];
                        float diffy = yp[1] - yp[0];

                        if (dirgoing == true)
                        {
                            np.Add(new PointF(xp[0], yp[0]));
                            np.Add(new PointF(xp[0] + (diffx * 0.33f), yp[0] + (diffy * 0.33f)));
                            np.Add(new PointF(xp[0] + (diffx * 0.66f), yp[0] + (diffy * 0.66f)));
                            np.Add(new PointF(xp[1], yp[1]));
                        }
                        else
                        {
                            np.Add(new PointF(xp[1], yp[1]));
                            np.Add(new PointF(xp[0] + (diffx * 0.66f), yp[0] + (diffy * 0.66f)));
                            np.Add(new PointF(xp[0] + (diffx * 0.33f), yp[0] + (diffy * 0.33f)));
                            np.Add(new PointF(xp[0], yp[0]));
                        }
                        l.setBezierPoints(np);
                    }
                    else if (rnr >= 3)
                    {
                        // Uses Min so the marker X value is left out. Points are reversed back for
                        // lanes that are not going.
                        for (int i2 = Math.Min(xp.Count, yp.Count), i3 = 0; i3 < i2; i3++)
                        {
                            int i4 = dirgoing == true ? i3 : i2 - 1 - i3;
                            np.Add(new PointF(xp[i4], yp[i4]));
                        }
                        // If the first point is off the lane origin by more than 1 but the last
                        // point matches in both X and Y, the list is reversed so that the spline
                        // starts at the origin.
                        if (!(IsEqualWithEps(l.XPos, np[0].X)) || !IsEqualWithEps(l.YPos, np[0].Y))
                        {
                            if (IsEqualWithEps(l.XPos, np[np.Count - 1].X))
                            {
                                if (IsEqualWithEps(l.YPos, np[np.Count - 1].Y))
                                {
                                    List<PointF> revlist = new List<PointF>();
                                    for (int k = 0; k < np.Count; k++)
                                    {
                                        int j = np.Count - 1 - k;
                                        revlist.Add(new PointF(np[j].X, np[j].Y));
                                    }
                                    np.Clear();
                                    np = revlist;
                                }
                            }
                        }
                        l.setBezierPoints(np);
                        // Only splines starting within 1 of the origin are accepted; the origin is
                        // then snapped to that exact point. Lanes without bending, or with fewer
                        // than three nodes, stay valid.
                        valid = IsEqualWithEps(l.XPos, np[0].X) && IsEqualWithEps(l.YPos, np[0].Y);
                        if (valid)
                        {
                            l.XPos = np[0].X;
                            l.YPos = np[0].Y;
                        }
                    }
                }
                // Bit 4096 of the predecessor value marks a bidirectional lane, and bit 4096 of
                // the successor value marks unrestricted traffic. A failed read only leaves the
                // default and does not abort.
                if (GetReceivedParameterValue(sensorKey, 101 + i, 12, ref returnValue) && (((int)returnValue & 4096) == 4096))
                {
                    l.BiDirectional = true;
                }
                if (GetReceivedParameterValue(sensorKey, 101 + i, 13, ref returnValue) && (((int)returnValue & 4096) == 4096))
                {
                    l.TrafficType = Lane.LaneTrafficType.NoRestriction;
                }
                if (valid)
                {
                    mdxConfigControl.Settings.SensorSettings[sensorKey].LaneSettings.LaneList.Add(l);
                }
            }
            //Change the table
            configureLanesControl.UpdateTable(true);
            return true;
        }

        /// <summary>
        /// Tolerance of 1.0, inclusive: 10 and 11 count as equal, 10 and 11.01 do not.
        /// </summary>
        private bool IsEqualWithEps(float a, float b)
        {
            return Math.Abs(a - b) <= 1.0;
        }

        /// <summary>
        /// Returns the highest-ranked lanes of other sensors, up to the budget left after this
        /// sensor's own lanes. Example: a maximum of 8 with 5 own lanes allows 3. The list is empty
        /// if the key is unknown, the sensor has no position, or no budget is left.
        /// </summary>
        public List<Tuple<int, Lane>> getAuxLanes(int SensorID, int maxLanes)
        {
            List<Tuple<int, Lane>> retlist = new List<Tuple<int, Lane>>();
            if (mdxConfigControl.Settings.SensorSettings.ContainsKey(SensorID))
            {
                SpecificSensorSettings ssc = mdxConfigControl.Settings.SensorSettings[SensorID];
                maxLanes -= ssc.LaneSettings.LaneList.Count;
                if (maxLanes > 0 && mdxConfigControl.SensorPositions.ContainsKey(ssc.SensorNr))
                {
                    foreach (var iLaneEntry in getEvaluationOfLanes(ssc.AlignmentSettings, mdxConfigControl.SensorPositions[ssc.SensorNr]))
                    {
                        if (maxLanes <= 0) break;
                        maxLanes--;
                        retlist.Add(iLaneEntry.Value);
                    }
                }
            }
            return retlist;
        }

        /// <summary>
        /// Scores how visible another sensor's lane is to forSensor; returns 0 if any input is
        /// null. The lane is rebuilt as a Bezier curve from absolute control points and sampled
        /// every 5 units, plus its end point.
        /// </summary>
        private static double getLaneImportance(AlignmentSettingsPerSensor s, SensorPosition forSensor, SensorPosition ofSensor, Lane ls)
        {
            if (ls == null || ofSensor == null || forSensor == null) return 0;

            List<Point> pointsOfLane = new List<Point>();
            List<double> diffAngles = new List<double>();
            //transform the points into the NEW rotated Sensor view
            BezierLane curve = new BezierLane();
            List<PointF> controlpoints = new List<PointF>();
            for (int i = 0; i < ls.CPoints.Count; i++)
            {
                controlpoints.Add(new PointF(ls.CPoints[i].X + ls.XPos, ls.CPoints[i].Y + ls.YPos));
            }
            curve.setPoints(controlpoints);
            double length = curve.Length;
            double cos = Math.Cos(ofSensor.XOffsetAngleRad);
            double sin = Math.Sin(ofSensor.XOffsetAngleRad);
            Vector sensor = new Vector((double)(ofSensor.Position.X - forSensor.Position.X), (double)(ofSensor.Position.Y - forSensor.Position.Y));
            // The loop stops 2.5 short of the end, so the end point is not sampled twice. Example:
            // length 12 samples 0 and 5, then the end at 12.
            for (double i = 0; i < length - 2.5; i += 5)
            {
                Point curvePoint = new Point();
                Vector curveVector = new Vector();
                curve.getPointAt(i, out curvePoint, out curveVector);
                // Each sample is rotated by the source sensor's angle and shifted by its offset
                // from forSensor. Its angle to the curve normal is stored, with NaN or infinity
                // replaced by 0. pointsOfLane gets the inversely rotated, untranslated point.
                Point transform = new Point(cos * curvePoint.X - sin * curvePoint.Y, cos * curvePoint.Y + sin * curvePoint.X) + sensor;
                Vector newCurveVector = new Vector(cos * curveVector.X - sin * curveVector.Y, cos * curveVector.Y + sin * curveVector.X);
                double AngleDiff = Vector.AngleBetween((Vector)transform, VectorCalc.getNormal(curveVector));
                diffAngles.Add(double.IsNaN(AngleDiff) || double.IsInfinity(AngleDiff) ? 0 : AngleDiff);
                pointsOfLane.Add(new Point(cos * curvePoint.X + sin * curvePoint.Y, cos * curvePoint.Y - sin * curvePoint.X));
            }
            Point curvePoint2 = new Point();
            Vector curveVector2 = new Vector();
            curve.getPointAt(length, out curvePoint2, out curveVector2);
            Point transform2 = new Point(cos * curvePoint2.X - sin * curvePoint2.Y, cos * curvePoint2.Y + sin * curvePoint2.X) + sensor;
            Vector newCurveVector2 = new Vector(cos * curveVector2.X - sin * curveVector2.Y, cos * curveVector2.Y + sin * curveVector2.X);
            double AngleDiff2 = Vector.AngleBetween((Vector)transform2, VectorCalc.getNormal(curveVector2));
            diffAngles.Add(double.IsNaN(AngleDiff2) || double.IsInfinity(AngleDiff2) ? 0 : AngleDiff2);
            pointsOfLane.Add(new Point(cos * curvePoint2.X + sin * curvePoint2.Y, cos * curvePoint2.Y - sin * curvePoint2.X));
            //transform back
            return getLaneImportance(s, pointsOfLane, diffAngles);
        }

        /// <summary>
        /// Passes the height, elevation, roll and antenna type of the evaluating sensor's alignment
        /// to the beam model, which computes the actual score.
        /// </summary>
        private static double getLaneImportance(AlignmentSettingsPerSensor s, List<Point> pointsOfLane, List<double> diffAngles)
        {
            return TargetDraw.BeamVis.BeamOnPlane.getLaneImportance(s.SensorHeightF, s.Elevation, s.Roll, s.AntennaType, -1, pointsOfLane, diffAngles);
        }

        /// <summary>
        /// Ranks the lanes of all other sensors that have a stored position, highest score first;
        /// other sensors are told apart by a different alignment-settings object. Only positive
        /// scores are kept.
        /// </summary>
        private SortedDictionary<double, Tuple<int, Lane>> getEvaluationOfLanes(AlignmentSettingsPerSensor s, SensorPosition forSensor)
        {
            SortedDictionary<double, Tuple<int, Lane>> retdict = new SortedDictionary<double, Tuple<int, Lane>>(Comparer<double>.Create((x, y) => x > y ? -1 : (x < y ? 1 : 0)));
            foreach (SpecificSensorSettings ssc in mdxConfigControl.Settings.SensorSettings.Values)
            {
                if (ssc.AlignmentSettings != s && mdxConfigControl.SensorPositions.ContainsKey(ssc.SensorNr))
                {
                    SensorPosition ofSensor = mdxConfigControl.SensorPositions[ssc.SensorNr];
                    foreach (var lane in ssc.LaneSettings.LaneList)
                    {
                        double value = getLaneImportance(s, forSensor, ofSensor, lane);
                        if (0 < value)
                        {
                            while (retdict.ContainsKey(value)) value += 0.1;
                            retdict[value] = new Tuple<int, Lane>(ssc.Key, lane);
                        }
                    }
                }
            }
            return retdict;
        }

        /// <summary>
        /// Converts a point from one sensor's frame to another's. The point is rotated by the
        /// source angle, shifted by the source-minus-target offset, then rotated back by the target
        /// angle. Both positions are dereferenced.
        /// </summary>
        private Point getPointFromSensor(SensorPosition to, Point src, SensorPosition from)
        {
            //First the source Sensor coordinate have to be transformed into the world coordinate system / rotation 1
            //Second the rotated global coordinate system have to be compensated 
            double c = Math.Cos(from.XOffsetAngleRad);
            double s = Math.Sin(from.XOffsetAngleRad);
            double c2 = Math.Cos(to.XOffsetAngleRad);
            double s2 = Math.Sin(to.XOffsetAngleRad);
            Vector sensor = new Vector((double)(from.Position.X - to.Position.X), (double)(from.Position.Y - to.Position.Y));
            Point result = new Point(c * src.X - s * src.Y, c * src.Y + s * src.X) + sensor;
            return new Point(c2 * result.X + s2 * result.Y, c2 * result.Y - s2 * result.X);
        }

        /// <summary>
        /// Lines are redrawn only once the last sensor is gone.
        /// </summary>
        protected override void HandleSensorRemoved(int sensorKey)
        {
            if (mdxConfigControl.Settings.SensorSettings.Count == 0)
                UpdateLines();
        }

        /// <summary>
        /// Disposes the designer container when called from Dispose, then the base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer container, created in InitializeComponent.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Vom Komponenten-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }



        #endregion
    }
}
