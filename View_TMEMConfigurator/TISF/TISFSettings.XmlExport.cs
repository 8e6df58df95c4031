/*
 * Builds XML elements that describe a TISF setup for export: zones with their node geometry,
 * polygons, active sensors with their positions and the zone and polygon measurements bound to
 * them, and active TMIB units with their connected sensors. Every builder creates its nodes
 * through the caller's XmlDocument and returns an element for the caller to attach. Most builders
 * return null when there is nothing worth writing, and callers skip null results. List builders
 * walk the settings dictionaries and call the per-item builders, which hand each coordinate to
 * CreateNodePosition together with the optional GeoToLocalWorldTransform. The static
 * BeamTypeConverter is shared state that is reassigned for each sensor before its text is read.
 */
using SmartFrame.App.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Windows;
using SmartFrame.Util;
using SmartFrame.Generic;
using SmartFrame.App.Properties;
using System.Drawing;
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using System.Xml;
using GMap.NET.WindowsPresentation;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;

using SmartFrame.Modules.View.TMConfigurator;
namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    public partial class TISFSettings : BaseSettingsSerializable, ICompareSettings<TISFSettings, CompareTISFResult>
    {
        #region Filter

        /// <summary>
        /// File-dialog filter strings in the "description |*extension" form, built from a localized
        /// resource name and the SMSFiles extension constant; tisfFilter uses the TISF extension
        /// and setFilter the SET extension.
        /// </summary>
        public static string tisfFilter = SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.str_TISF_NameOfFiles + " |*" + SMSFiles.EXT_TISF;
        public static string setFilter = SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.str_SET_NameOfFiles + " |*" + SMSFiles.EXT_SET;

        #endregion

        #region Completeness Checker


        #endregion

        #region Sensors

        /// <summary>
        /// Property name strings for the three sensor states: synchronized, attached, and both
        /// attached and synchronized.
        /// </summary>
        public static string
            PropertySensorSync = "SensorSynchronized",
            PropertySensorAttached = "SensorAttached",
            PropertySensorAttachedAndSync = "SensorAttachedAndSync";

        #endregion

        #region Lanes


        /// <summary>
        /// The wrong-direction list holds only the two BD direction variants.
        /// </summary>
        private static List<LaneSettings.LaneTrafficDirectionType> AllowedTrafficDirectionsForWrongDirection
            = new List<LaneSettings.LaneTrafficDirectionType>
            {
                        LaneSettings.LaneTrafficDirectionType.ToStartPointBD,
                        LaneSettings.LaneTrafficDirectionType.ToEndPointBD
            };

        /// <summary>
        /// The speed list holds ToStartPoint, BothDirections and ToEndPoint, the same three entries
        /// as the no-restriction list below.
        /// </summary>
        private static List<LaneSettings.LaneTrafficDirectionType> AllowedTrafficDirectionsForSpeed
            = new List<LaneSettings.LaneTrafficDirectionType>
            {
                        LaneSettings.LaneTrafficDirectionType.ToStartPoint,
                        LaneSettings.LaneTrafficDirectionType.BothDirections,
                        LaneSettings.LaneTrafficDirectionType.ToEndPoint
            };

        private static List<LaneSettings.LaneTrafficDirectionType> AllowedTrafficDirectionsForNoRestriction
    = new List<LaneSettings.LaneTrafficDirectionType>
    {
                LaneSettings.LaneTrafficDirectionType.ToStartPoint,
                LaneSettings.LaneTrafficDirectionType.BothDirections,
                LaneSettings.LaneTrafficDirectionType.ToEndPoint
    };

        #endregion

        #region XML

        #region Sensors

        /// <summary>
        /// A single converter instance reused for every sensor. CreateSensor assigns its beam field
        /// before calling ToString, so the AntennaType text always reflects the sensor currently
        /// being written.
        /// </summary>
        private static SensorHMITypeWithPower BeamTypeConverter = new SensorHMITypeWithPower();

        #endregion

        /// <summary>
        /// Writes one zone as a Zone element with name, key, length, width and internal name
        /// attributes, plus a Nodes child built from the zone's geometry. The geometry comes from
        /// zs.getNodes, which takes both the settings and the configuration.
        /// </summary>
        private static XmlElement CreateZone(TISFSettings tisf, TISFConfiguration conf, ZoneSettings zs, XmlDocument xDoc, GeoToLocalWorldTransform MapTrafo)
        {
            System.Windows.Point[] nodes = zs.getNodes(tisf, conf);
            // A zone needs at least two nodes to form a line. A null array counts as length 0
            // through ?. and ??, so both a null result and a single node return null, and the zone
            // is left out.
            if (2 > (nodes?.Length ?? 0))
            {
                return null;
            }
            XmlElement eZone = xDoc.CreateElement("Zone");
            eZone.SetAttribute("Name", zs.HMIName.ToString());
            eZone.SetAttribute("ID", zs.Key.ToString());
            // The length is the path length over all nodes, not just the distance between the
            // endpoints. It is formatted by the short-distance converter and followed by that
            // converter's unit text.
            eZone.SetAttribute("Length", HMIUnitConverter.distanceShortConverter.ConvertToString(VectorCalc.getLength(nodes)) + " " + HMIUnitConverter.distanceShortConverter.UnitTextEmbraced);
            // The width comes from the zone's own getWidth against this TISF and uses the same
            // unit formatting as Length.
            eZone.SetAttribute("Width", HMIUnitConverter.distanceShortConverter.ConvertToString(zs.getWidth(tisf)) + " " + HMIUnitConverter.distanceShortConverter.UnitTextEmbraced);
            eZone.SetAttribute("InternalName", zs.ToString());
            if (tisf.validLaneKey(zs.Lane))
            {
                // attribut nur setzen, wenn es sich um eine einmalige Zuordnung handelt. 
                // Befindet sich die Zone an einer Mergepoint👿 wird die Zuordnung zur Lane in der XML über
                // Links ausgedrückt, die man mittels zoneDefault bzw. zoneMerge bekommt
                eZone.SetAttribute("AttachedToLane", zs.Lane.ToString());
            }
            XmlElement eNodes = xDoc.CreateElement("Nodes");

            // Every node goes through CreateNodePosition. Nodes for which it returns null are
            // dropped, so a zone can end up with fewer Node entries than the array holds.
            foreach (System.Windows.Point v in nodes)
            {
                XmlElement eNode = CreateNodePosition(tisf, v, xDoc, MapTrafo);
                if (eNode != null)
                {
                    eNodes.AppendChild(eNode);
                }
            }
            eZone.AppendChild(eNodes);

            return eZone;

        }

        /// <summary>
        /// Wraps every exportable polygon in a PolygonList. The result is null only when the
        /// dictionary is empty. If every polygon is rejected by CreatePolygon, an empty PolygonList
        /// is still returned, unlike the sensor and TMIB lists.
        /// </summary>
        private static XmlElement CreatePolygonList(TISFSettings tisf, TISFConfiguration conf, XmlDocument xDoc, GeoToLocalWorldTransform MapTrafo)
        {
            if (0 == tisf.Polygons.Count)
                return null;

            XmlElement ePolygonList = xDoc.CreateElement("PolygonList");

            foreach (PolygonSettings ps in tisf.Polygons.Values)
            {
                XmlElement ePolygon = CreatePolygon(tisf, conf, ps, xDoc, MapTrafo);
                if (null != ePolygon)
                {
                    ePolygonList.AppendChild(ePolygon);
                }
            }
            return ePolygonList;

        }

        private static XmlElement CreatePolygon(TISFSettings tisf, TISFConfiguration conf, PolygonSettings ps, XmlDocument xDoc, GeoToLocalWorldTransform MapTrafo)
        {
            // A polygon needs at least three points. A null PointList counts as zero points and
            // also returns null.
            if (3 > (ps.PointList?.Count ?? 0))
                return null;

            XmlElement ePolygon = xDoc.CreateElement("Polygon");

            ePolygon.SetAttribute("Name", ps.HMIName.ToString());
            ePolygon.SetAttribute("ID", ps.Key.ToString());
            ePolygon.SetAttribute("Type", ps.Type.ToString());

            XmlElement eNodes = xDoc.CreateElement("Nodes");

            foreach (PointF pf in ps.PointList)
            {
                // PointF values are widened into System.Windows.Point so the same node builder
                // serves both zones and polygons.
                XmlElement eNode = CreateNodePosition(tisf, new System.Windows.Point(pf.X, pf.Y), xDoc, MapTrafo);
                if (null != eNode)
                {
                    eNodes.AppendChild(eNode);
                }
            }
            ePolygon.AppendChild(eNodes);

            return ePolygon;
        }

        /// <summary>
        /// Returns null when there are no sensors, and also when every sensor was skipped because
        /// it is inactive. The caller therefore never receives an empty SensorList.
        /// </summary>
        private static XmlElement CreateSensorList(TISFSettings tisf, View_TMEMConfigurator Master, XmlDocument xDoc, GeoToLocalWorldTransform MapTrafo)
        {
            if (0 == tisf.Sensors.Count)
                return null;
            bool hasAtLeastOneSensor = false;
            XmlElement eSensorList = xDoc.CreateElement("SensorList");

            foreach (SensorSettings s in tisf.Sensors.Values)
            {
                // DeviceProxyUtil decides per sensor whether its coordinates are global. The
                // result is passed through only as the UsesIntersectionCoordinates attribute.
                XmlElement eSensor = CreateSensor(tisf, s, DeviceProxyUtil.UseGlobalCoordinates(s), xDoc, MapTrafo);
                if (null != eSensor)
                {
                    eSensorList.AppendChild(eSensor);
                    hasAtLeastOneSensor = true;
                }
            }
            if (false == hasAtLeastOneSensor)
                return null;
            return eSensorList;
        }

        /// <summary>
        /// Writes one active sensor with identification, network and type attributes, a Position
        /// block, and the zone and polygon measurements that belong to it. Inactive sensors return
        /// null.
        /// </summary>
        private static XmlElement CreateSensor(TISFSettings tisf, SensorSettings s, bool useGlobalCoord, XmlDocument xDoc, GeoToLocalWorldTransform MapTrafo)
        {
            if (false == s.IsActive)
                return null;

            XmlElement eSensor = xDoc.CreateElement("Sensor");
            // This must run before BeamTypeConverter.ToString below; otherwise the antenna text
            // would belong to the previously exported sensor.
            BeamTypeConverter.beam = s.SensorType;

            eSensor.SetAttribute("Name", s.HMIName);
            eSensor.SetAttribute("ID", s.Key.ToString());
            eSensor.SetAttribute("InternalName", s.ToString());
            // The port is appended only for server sensors. A server on port 5000 yields its
            // address followed by ":5000", while a non-server gets the bare address.
            eSensor.SetAttribute("IPAddress", s.NetworkAddress.ToString() + (s.IsServer ? (":" + s.Port.ToString()) : ""));
            eSensor.SetAttribute("SerialNumber", s.SerialNumber);

            eSensor.SetAttribute("UsesIntersectionCoordinates", useGlobalCoord.ToString());
            eSensor.SetAttribute("AntennaType", Brand.Translate(BeamTypeConverter.ToString()));
            eSensor.SetAttribute("Type", Brand.Translate(s.UnitType.ToString()));
            eSensor.SetAttribute("NetworkID", s.SensorID.ToString());

            XmlElement ePosition = xDoc.CreateElement("Position");

            // Geographic coordinates are written only when a map transform is supplied. LocalCoord
            // is always written, so every Position block has at least local data.
            if (null != MapTrafo)
            {
                XmlElement eGeo = xDoc.CreateElement("GeoCoord");
                eGeo.SetAttribute("Latitude", s.SensorLatitude.ToString());
                eGeo.SetAttribute("Longitude", s.SensorLongitude.ToString());
                // The geo angle is the sensor's local angle plus the map's north offset, passed
                // through Angle180180 and formatted with two decimals. The local angle below uses
                // the raw s.Angle.
                eGeo.SetAttribute("Angle", String.Format(EMCONSTS.FORMATSTRING_FLOAT_2DECIMALS, new Angle180180(s.Angle + tisf.Location.Map.North).Deg));
                ePosition.AppendChild(eGeo);
            }
            XmlElement eLocal = xDoc.CreateElement("LocalCoord");
            eLocal.SetAttribute("X", HMIUnitConverter.distanceShortConverter.ConvertToString(s.Position.X));
            eLocal.SetAttribute("Y", HMIUnitConverter.distanceShortConverter.ConvertToString(s.Position.Y));
            eLocal.SetAttribute("Z", HMIUnitConverter.distanceShortConverter.ConvertToString(s.Position.Z));
            eLocal.SetAttribute("Angle", String.Format(EMCONSTS.FORMATSTRING_FLOAT_2DECIMALS, s.Angle));
            eLocal.SetAttribute("Elevation", s.Elevation.ToString());
            ePosition.AppendChild(eLocal);


            eSensor.AppendChild(ePosition);

            bool hasAtLeastOneZoneMeasurement = false;
            XmlElement eZoneList = xDoc.CreateElement("ZoneList");
            // For each zone, this takes the first trigger and the first statistics entry that
            // match this sensor and zone key and that are not tied to a valid lane. Lane-bound
            // measurements are not listed here. Because of the break, later matches in dictionary
            // order are ignored.
            foreach (ZoneSettings zs in tisf.Zones.Values)
            {
                XmlElement eTrigger = null, eStatistics = null;
                foreach (TriggerSettings ts in tisf.Trigger.Values)
                {
                    if (ts.Sensor == s.Key && ts.MeasLine == zs.Key && false == tisf.validLaneKey(ts.Lane))
                    {
                        eTrigger = CreateTrigger(tisf, ts, xDoc);
                        break;
                    }
                }
                foreach (StatisticsSettings sts in tisf.Statistics.Values)
                {
                    if (sts.Sensor == s.Key && sts.MeasLine == zs.Key && false == tisf.validLaneKey(sts.Lane))
                    {
                        eStatistics = CreateStatistics(tisf, sts, xDoc);
                        break;
                    }
                }
                // A Zone entry carries only the ID plus the found Trigger and Statistics children.
                // Zones with neither are left out, and the whole ZoneList is attached only when at
                // least one zone qualified.
                if (null != eTrigger || null != eStatistics)
                {
                    hasAtLeastOneZoneMeasurement = true;
                    XmlElement eZone = xDoc.CreateElement("Zone");
                    eZone.SetAttribute("ID", zs.Key.ToString());
                    if (null != eTrigger)
                    {
                        eZone.AppendChild(eTrigger);
                    }
                    if (null != eStatistics)
                    {
                        eZone.AppendChild(eStatistics);
                    }
                    eZoneList.AppendChild(eZone);
                }

            }
            if (hasAtLeastOneZoneMeasurement)
            {
                eSensor.AppendChild(eZoneList);
            }

            XmlElement ePolygonList = xDoc.CreateElement("PolygonList");
            bool hasAtLeastOnePolygonMeasurement = false;
            // A polygon is referenced by ID whenever this sensor's key is in its Sensors
            // collection. As with the zones, the PolygonList is attached only when at least one
            // polygon matched.
            foreach (PolygonSettings ps in tisf.Polygons.Values)
            {
                if (ps.Sensors.Contains(s.Key))
                {
                    XmlElement ePolygon = xDoc.CreateElement("Polygon");
                    ePolygon.SetAttribute("ID", ps.Key.ToString());
                    ePolygonList.AppendChild(ePolygon);
                    hasAtLeastOnePolygonMeasurement = true;
                }
            }

            if (hasAtLeastOnePolygonMeasurement)
            {
                eSensor.AppendChild(ePolygonList);
            }

            return eSensor;
        }

        /// <summary>
        /// Statistics entries carry only their internal name and key; the tisf argument is not
        /// read.
        /// </summary>
        private static XmlElement CreateStatistics(TISFSettings tisf, StatisticsSettings sts, XmlDocument xDoc)
        {
            XmlElement eStatistics = xDoc.CreateElement("Statistics");
            eStatistics.SetAttribute("InternalName", sts.ToString());
            eStatistics.SetAttribute("ID", sts.Key.ToString());

            return eStatistics;
        }

        private static XmlElement CreateTrigger(TISFSettings tisf, TriggerSettings ts, XmlDocument xDoc)
        {
            XmlElement eTrigger = xDoc.CreateElement("Trigger");
            eTrigger.SetAttribute("InternalName", ts.ToString());
            eTrigger.SetAttribute("ID", ts.Key.ToString());
            // The relay index is written one-based: relay 0 is exported as Output "1".
            eTrigger.SetAttribute("Output", (ts.TriggerPointSettings.AssignedToRelay + 1).ToString());
            String eventTriggerFunction = String.Empty;
            // The named cases map to fixed export texts, for example AdvancePresence becomes
            // "Advance Presence" with a space, and ETA and WDETA both become "ETA".
            switch (ts.TriggerPointSettings.PredefinedTriggerApp)
            {
                case (PredefinedTriggerApps.ETA):
                case (PredefinedTriggerApps.WDETA):
                    eventTriggerFunction = "ETA";
                    break;
                case (PredefinedTriggerApps.SpeedRestriction):
                case (PredefinedTriggerApps.WrongDirection):
                    eventTriggerFunction = "WrongDirection";
                    break;
                case (PredefinedTriggerApps.AdvancePresence):
                    eventTriggerFunction = "Advance Presence";
                    break;
                case (PredefinedTriggerApps.SpeedTrigger):
                    eventTriggerFunction = "SpeedTrigger";
                    break;
                case (PredefinedTriggerApps.Queue):
                    eventTriggerFunction = "Queue";
                    break;
                default:
                    // Enum.GetName returns null for a value that is not a defined member. The
                    // whitespace check below then skips the attribute rather than writing an empty
                    // one.
                    eventTriggerFunction = System.Enum.GetName(typeof(PredefinedTriggerApps), ts.TriggerPointSettings.PredefinedTriggerApp); //default case return the current name
                    break;
            }

            if (!string.IsNullOrWhiteSpace(eventTriggerFunction))
            {
                eTrigger.SetAttribute("EventTriggerFunction", eventTriggerFunction);
            }

            return eTrigger;
        }

        /// <summary>
        /// Same pattern as the sensor list: null when there are no TMIBs or when every TMIB was
        /// inactive.
        /// </summary>
        private static XmlElement CreateTMIBList(TISFSettings tisf, XmlDocument xDoc, GeoToLocalWorldTransform MapTrafo)
        {
            if (0 == tisf.TMIBs.Count)
                return null;
            bool hasAtLeastOneTMIB = false;
            XmlElement eTMIBList = xDoc.CreateElement("TMIBList");

            foreach (TMIBSettings TMIB in tisf.TMIBs.Values)
            {
                XmlElement eTMIB = CreateTMIB(tisf, TMIB, xDoc, MapTrafo);
                if (null != eTMIB)
                {
                    hasAtLeastOneTMIB = true;
                    eTMIBList.AppendChild(eTMIB);
                }
            }
            if (false == hasAtLeastOneTMIB)
                return null;
            return eTMIBList;
        }

        private static XmlElement CreateTMIB(TISFSettings tisf, TMIBSettings TMIB, XmlDocument xDoc, GeoToLocalWorldTransform MapTrafo)
        {
            if (false == TMIB.IsActive)
                return null;

            XmlElement eTMIB = xDoc.CreateElement("TMIB");

            eTMIB.SetAttribute("Name", TMIB.HMIName.ToString());
            eTMIB.SetAttribute("ID", TMIB.Key.ToString());

            // The TMIB position uses the same node builder as zone and polygon nodes. If that
            // builder returns null, the TMIB is written without a position.
            XmlElement ePosition = CreateNodePosition(tisf, TMIB.Position, xDoc, MapTrafo);
            if (null != ePosition)
            {
                eTMIB.AppendChild(ePosition);
            }

            // The first pass only finds out whether any listed sensor key is valid, active and
            // connected to the TMIB. This keeps an empty SensorList from being written when none
            // qualify.
            bool hasActiveDevices = false;
            foreach (int key in TMIB.Sensors)
            {
                if (tisf.validSensorKey(key))
                {
                    SensorSettings s = tisf.Sensors[key];
                    if (s.IsActive && s.isConnectedToTMIB)
                    {
                        hasActiveDevices = true;
                        break;
                    }
                }
            }
            if (hasActiveDevices)
            {
                XmlElement eSensorList = xDoc.CreateElement("SensorList");
                // The second pass applies the same three checks and writes one Sensor entry with
                // only the ID for each key that passes. Unknown keys are silently skipped in both
                // passes.
                foreach (int skey in TMIB.Sensors)
                {
                    if (tisf.validSensorKey(skey))
                    {
                        SensorSettings s = tisf.Sensors[skey];
                        if (s.IsActive && s.isConnectedToTMIB)
                        {
                            XmlElement eSensor = xDoc.CreateElement("Sensor");
                            eSensor.SetAttribute("ID", skey.ToString());
                            eSensorList.AppendChild(eSensor);
                        }
                    }
                }
                eTMIB.AppendChild(eSensorList);
            }
            return eTMIB;
        }


        #endregion //XML

    }
}
