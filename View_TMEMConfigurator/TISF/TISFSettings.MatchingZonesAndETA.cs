/*
 * Matches TISF configuration objects against templates within fixed numeric tolerances, and
 * relates sensors to the zones and points their beam covers. The areEqual overloads compare lanes,
 * measure zones, trigger points, triggers, statistics, polygons and zones field by field. The find
 * methods scan the owning dictionaries (Lanes, Trigger, Statistics, Polygons, Zones) for the first
 * item such a comparison accepts, and some of them copy flags or ranges into the match. Coverage
 * checks move world points into the sensor frame and compare the sensor's power values with a
 * threshold. The uservideo region looks up an isUSRestricted trigger for a sensor, starting from a
 * trigger, a zone or a lane, while holding a lock on Lanes or Trigger.
 */
using SmartFrame.App.Settings;
using SmartFrame.Basic;
using SmartFrame.Generic;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using Point = System.Windows.Point;

namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
	public partial class TISFSettings : BaseSettingsSerializable, ICompareSettings<TISFSettings, CompareTISFResult>
	{
        /// <summary>
        /// Decides whether a lane with two or more nodes follows a straight two-node lane closely
        /// enough to count as the same lane.
        /// </summary>
        internal static bool matchesStraightLane(LaneSettings curved, LaneSettings straigth)
		{
			// By C# precedence, the width test rejects only when the widths differ by more than
			// 0.3 and both lanes have the same loadedSpline flag. The straight lane must also have
			// exactly two nodes, and both lanes must pass areEqualBothDirection.
			if (curved == null || straigth == null || Math.Abs(curved.Width - straigth.Width) > 0.3f && curved.loadedSpline == straigth.loadedSpline || curved.Nodes.Count < 2 || straigth.Nodes.Count != 2 || !areEqualBothDirection(curved, straigth))
			{
				return false;
			}

			// The per-direction point lists are paired by index, so both lanes must yield the same
			// number of directions.
			List<List<PointF>> cp = getPointsOfDirection(curved);
			List<List<PointF>> sp = getPointsOfDirection(straigth);

			if (cp.Count != sp.Count)
			{
				return false;
			}



			// If either lane has no defined direction, the endpoints may also match in reversed
			// order.
			bool dirNotDefined = curved.DirectionNotDefined || straigth.DirectionNotDefined;

			for (int i = 0; i < cp.Count; i++)
			{
				Point s = new Point(sp[i][0].X, sp[i][0].Y);
				Point e = new Point(sp[i][1].X, sp[i][1].Y);
				// Adds the Manhattan distances of both ends. For example, a start off by 0.5 in X
				// and an end off by 0.4 in Y give 0.9, which is within the 1.2 limit.
				if (Math.Abs(cp[i][0].X - s.X) + Math.Abs(cp[i][0].Y - s.Y) + Math.Abs(cp[i][cp[i].Count - 1].X - e.X) + Math.Abs(cp[i][cp[i].Count - 1].Y - e.Y) > 1.2)
				{
					if (!dirNotDefined)
					{
						return false;
					}

					// Reverse check, comparing the curved start with the straight end and the
					// curved end with the straight start.
					if (Math.Abs(cp[i][0].X - e.X) + Math.Abs(cp[i][0].Y - e.Y) + Math.Abs(cp[i][cp[i].Count - 1].X - s.X) + Math.Abs(cp[i][cp[i].Count - 1].Y - s.Y) > 1.2)
					{
						return false;
					}
				}

				// Each inner point of the curved lane must lie within 0.5 of the line through s
				// and e, as measured by VectorCalc.distancePointLine. The endpoints were already
				// checked above.
				for (int j = 1; j < cp[i].Count - 1; j++)
				{
					if (0.5 < VectorCalc.distancePointLine(new Point(cp[i][j].X, cp[i][j].Y), s, e))
					{
						return false;
					}
				}
			}
			return true;
		}
		/// <summary>
		/// True when two lanes with different node counts but the same segment count describe the
		/// same path. A pair that includes a two-node lane is handed to matchesStraightLane.
		/// </summary>
		internal static bool matchesWithFewerNodes(LaneSettings l1, LaneSettings l2)
		{
			// Lanes with equal node counts are not handled here and always give false.
			if (l1 == null || l2 == null || l1.Nodes.Count == l2.Nodes.Count || l1.Segments.Count != l2.Segments.Count)
			{
				return false;
			}

			// Whichever parameter holds the lane with more than two nodes, that lane is passed as
			// the curved argument.
			if (l1.Nodes.Count > 2 && l2.Nodes.Count == 2)
			{
				return matchesStraightLane(l1, l2);
			}
			else if (l2.Nodes.Count > 2 && l1.Nodes.Count == 2)
			{
				return matchesStraightLane(l2, l1);
			}

			LaneSettings moreNodesLane, fewerNodesLane;
			if (l1.Nodes.Count > l2.Nodes.Count)
			{
				moreNodesLane = l2;
				fewerNodesLane = l1;
			}
			else
			{
				moreNodesLane = l1;
				fewerNodesLane = l2;
			}

			// Same width and direction guard as the opening test of matchesStraightLane.
			if (Math.Abs(moreNodesLane.Width - fewerNodesLane.Width) > 0.3f && moreNodesLane.loadedSpline == fewerNodesLane.loadedSpline || !areEqualBothDirection(moreNodesLane, fewerNodesLane))
			{
				return false;
			}

			// Segments are paired by index, and the guard above ensures both lanes have the same
			// number of them. The Swapped flags must agree per pair.
			for (int i = 0; i < fewerNodesLane.Segments.Count; i++)
			{
				if (fewerNodesLane.Segments[i].Swapped != moreNodesLane.Segments[i].Swapped)
				{
					return false;
				}

				// Every node referenced by a segment of fewerNodesLane must lie within 0.3
				// (Euclidean) of some non-empty node in the same-index segment of moreNodesLane.
				// Nodes that appear only in moreNodesLane are not checked.
				for (int j = 0; j < fewerNodesLane.Segments[i].Count; j++)
				{
					LanePoint onNode = fewerNodesLane.findNode(fewerNodesLane.Segments[i][j]);
					bool foundOnNode = false;

					for (int k = 0; k < moreNodesLane.Segments[i].Count; k++)
					{
						LanePoint onOtherNode = moreNodesLane.findNode(moreNodesLane.Segments[i][k]);

						if (!onNode.isEmpty && !onOtherNode.isEmpty && (PointCalc.getPoint(onNode.Position) - PointCalc.getPoint(onOtherNode.Position)).Length < 0.3)
						{
							foundOnNode = true;
							break;
						}
					}

					if (!foundOnNode)
					{
						return false;
					}
				}
			}

			return true;
		}
		/// <summary>
		/// Returns the first stored lane that areEqual accepts or that matchesWithFewerNodes
		/// accepts, or null if there is none. Because each lane is checked both ways in turn, the
		/// dictionary order decides between candidates.
		/// </summary>
		internal LaneSettings findLane(LaneSettings laneTemplate)
		{
			foreach (LaneSettings l in Lanes.Values)
			{
				if (areEqual(laneTemplate, l))
				{
					// If the stored lane was loaded from a spline and the template was not, the
					// template replaces it in Lanes under the stored key, and the template is
					// returned.
					if (l.loadedSpline && !laneTemplate.loadedSpline)
					{
						laneTemplate.Key = l.Key;
						Lanes[l.Key] = laneTemplate;

						laneTemplate.DirectionNotDefined |= l.DirectionNotDefined; //take over setting

						return laneTemplate;
					}

					// Otherwise the stored lane is kept and returned, and it also picks up the
					// template's DirectionNotDefined flag.
					l.DirectionNotDefined |= laneTemplate.DirectionNotDefined; //take over setting

					return l;
				}
				else if (matchesWithFewerNodes(laneTemplate, l))
				{
					// For a fewer-nodes match the flag flows the other way, into the template,
					// while the stored lane is returned.
					laneTemplate.DirectionNotDefined |= l.DirectionNotDefined; //take over setting

					return l;
				}
			}
			return null;
		}
		/// <summary>
		/// Positions may differ by up to 2.5 inclusive, while the ranges must differ by strictly
		/// less than 1.5. For example, RangeAhead values of 3 and 4.6 fail because 1.6 is not below
		/// 1.5.
		/// </summary>
		internal static bool areEqual(MeasureZoneSettings l1, MeasureZoneSettings l2, bool rangesToo = true)
		{
			if (l1 == null || l2 == null)
			{
				return false;
			}
			if (Math.Abs(l1.Position - l2.Position) > 2.5f)
			{
				return false;
			}
			if (!rangesToo)
			{
				return true;
			}

			return Math.Abs(l1.RangeAhead - l2.RangeAhead) < 1.5f && Math.Abs(l1.RangeBehind - l2.RangeBehind) < 1.5f;
		}
		/// <summary>
		/// Returns the first measure zone of the lane that matches either fully or, when
		/// allowAdjust is set, by position alone. A position-only match has its ranges overwritten
		/// with the template's, so the iteration order decides which zone gets changed.
		/// </summary>
		internal MeasureZoneSettings findMLine(MeasureZoneSettings mLineTemplate, LaneSettings ls, bool allowAdjust = true)
		{
			foreach (MeasureZoneSettings l in ls.MeasureZones.Values)
			{
				if (areEqual(mLineTemplate, l))
				{
					return l;
				}
				else if (allowAdjust && l.MeasureZoneFunction != MeasureZoneFunctions.ADS && l.MeasureZoneFunction != MeasureZoneFunctions.STATISTICS && areEqual(mLineTemplate, l, rangesToo: false))
				{
					//don't allow adjust if it's an ADS or a statistics MZ!
					l.RangeAhead = mLineTemplate.RangeAhead;
					l.RangeBehind = mLineTemplate.RangeBehind;
					return l;
				}
			}
			return null;
		}
		/// <summary>
		/// Requires everything areEqualButMZS checks, plus both range offsets within 0.5.
		/// </summary>
		internal static bool areEqual(SmartFrame.Modules.View.TMConfigurator.Settings.TriggerPointSettings l1, SmartFrame.Modules.View.TMConfigurator.Settings.TriggerPointSettings l2)
		{
			if (l1 == null || l2 == null || !areEqualButMZS(l1, l2))
			{
				return false;
			}
			if (Math.Abs(l1.RangeOffsetMax - l2.RangeOffsetMax) > 0.5f || Math.Abs(l1.RangeOffsetMin - l2.RangeOffsetMin) > 0.5f)
			{
				return false;
			}
			return true;
		}
		internal static bool areEqualButMZS(SmartFrame.Modules.View.TMConfigurator.Settings.TriggerPointSettings l1, SmartFrame.Modules.View.TMConfigurator.Settings.TriggerPointSettings l2)
		{
			if (l1 == null || l2 == null)
			{
				return false;
			}
			// Relay, predefined app and vehicle-class bits must match exactly, while the minimum
			// and maximum speeds may each differ by up to 1.0.
			if (l1.AssignedToRelay != l2.AssignedToRelay || l1.PredefinedTriggerApp != l2.PredefinedTriggerApp || Math.Abs(l1.SpeedMin - l2.SpeedMin) > 1.0 || Math.Abs(l1.SpeedMax - l2.SpeedMax) > 1.0 || l1.VehicleClassesBits != l2.VehicleClassesBits)
			{
				return false;
			}
			// Time offsets are compared only when l1 is custom or ETA; l2's flag is not consulted.
			if (l1.isCustomOrETA && (Math.Abs(l1.TimeOffsetMin - l2.TimeOffsetMin) > 1.0 || Math.Abs(l1.TimeOffsetMax - l2.TimeOffsetMax) > 1.0))
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Compares only the sensor key. HaveSameReferences adds the measure line on top of this.
		/// </summary>
		internal static bool HaveSameReferencesButMZS(TriggerSettings l1, TriggerSettings l2)
		{
			return l1.Sensor == l2.Sensor;
		}
		internal static bool HaveSameReferences(TriggerSettings l1, TriggerSettings l2)
		{
			return HaveSameReferencesButMZS(l1, l2) && l1.MeasLine == l2.MeasLine;
		}
		/// <summary>
		/// Trigger mode and sensor must match, and the trigger points must be equal including range
		/// offsets. The measure line is not compared.
		/// </summary>
		internal static bool areEqual(TriggerSettings l1, TriggerSettings l2)
		{
			if (l1 == null || l2 == null)
			{
				return false;
			}
			if (l1.TriggerLineMode != l2.TriggerLineMode)
			{
				return false;
			}
			if (!HaveSameReferencesButMZS(l1, l2))
			{
				return false;
			}
			return areEqual(l1.TriggerPointSettings, l2.TriggerPointSettings);
		}
		/// <summary>
		/// Finds a stored trigger on the template's sensor. When exact is false, the first trigger
		/// on the same measure line is returned at once. Otherwise the trigger points must agree
		/// apart from range offsets, and any offset difference must be explained by the distance
		/// between the candidate's measure zone and mzs.
		/// </summary>
		internal TriggerSettings findTrigger(TriggerSettings triggerTemplate, LaneSettings ls, MeasureZoneSettings mzs, bool exact)
		{
			// Sign used to turn offset differences into positions along the lane: +1 for a
			// reversed lane, -1 otherwise.
			float dirMul = ls.DirectionReversed ? 1 : -1;

			foreach (TriggerSettings l in Trigger.Values)
			{
				if (HaveSameReferencesButMZS(triggerTemplate, l))
				{
					if (!exact && triggerTemplate.MeasLine == l.MeasLine)
					{
						return l;
					}

					if (areEqualButMZS(triggerTemplate.TriggerPointSettings, l.TriggerPointSettings) && ls.MeasureZones.ContainsKey(l.MeasLine))
					{
						float lsOffset = ls.MeasureZones[l.MeasLine].Position - mzs.Position; //lsOffset + this = Other

						// Example with dirMul -1: if the candidate's zone lies 5 beyond mzs
						// (lsOffset 5) and its RangeOffsetMax is 5 larger than the template's,
						// then 5 + (-1 × 5) = 0, which is under 1. The Max offset and the Min
						// offset must both pass.
						if (1 > Math.Abs(lsOffset + (dirMul * (l.TriggerPointSettings.RangeOffsetMax - triggerTemplate.TriggerPointSettings.RangeOffsetMax))) && 1 > Math.Abs(lsOffset + (dirMul * (l.TriggerPointSettings.RangeOffsetMin - triggerTemplate.TriggerPointSettings.RangeOffsetMin))))
						{
							return l;
						}
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Builds a bit mask of the relays assigned to the sensor's valid triggers. For example,
		/// relays 0 and 3 give 9. A null sensor gives 0, and relay numbers outside 0..63 are
		/// skipped because they do not fit in 64 bits.
		/// </summary>
		internal UInt64 getSensorDefinedRelays(SensorSettings s)
		{
			UInt64 res = 0;

			if (s != null)
			{
				foreach (int tKey in s.Triggers)
				{
					if (validTriggerKey(tKey))
					{
						int rNum = Trigger[tKey].TriggerPointSettings.AssignedToRelay;

						if (0 <= rNum && 64 > rNum)
						{
							// The cast makes the shift 64-bit. An int shift uses only the low five
							// bits of the count, so relay 35 would set bit 3.
							res |= (((UInt64)1) << rNum);
						}
					}
				}
			}

			return res;
		}
		/// <summary>
		/// Statistics reference a sensor, a lane and a measure line, and all three are compared by
		/// key.
		/// </summary>
		internal static bool HaveSameReferences(StatisticsSettings l1, StatisticsSettings l2)
		{
			return l1.Sensor == l2.Sensor && l1.Lane == l2.Lane && l1.MeasLine == l2.MeasLine;
		}
		internal static bool areEqual(StatisticsSettings l1, StatisticsSettings l2)
		{
			if (l1 == null || l2 == null)
			{
				return false;
			}
			if (!HaveSameReferences(l1, l2))
			{
				return false;
			}
			if (l1.VehicleClassesBits != l2.VehicleClassesBits || l1.ActiveStatisticsFeatures != l2.ActiveStatisticsFeatures)
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// A non-exact search accepts the first entry with the same references. An exact search
		/// also requires the same vehicle classes and active features.
		/// </summary>
		internal StatisticsSettings findStatistics(StatisticsSettings statisticsTemplate, bool exact)
		{
			foreach (StatisticsSettings l in Statistics.Values)
			{
				if (!exact && HaveSameReferences(statisticsTemplate, l))
				{
					return l;
				}
				else if (areEqual(statisticsTemplate, l))
				{
					return l;
				}
			}
			return null;
		}
		/// <summary>
		/// Collects the sensor's valid polygons whose node count is within MaxNumberOfNodes, in the
		/// sensor's order, then keeps at most MaxNumber of them. An invalid key yields an empty
		/// list, and a null PolygonStatus is replaced by a default-constructed tag.
		/// </summary>
		public List<PolygonSettings> PolygonsOfSensor(int Key, DataPro.Interpretation.POLYGON_STATUS_TAG PolygonStatus)
		{
			List<PolygonSettings> Polygons = new List<PolygonSettings>();
			if (!validSensorKey(Key))
			{
				return Polygons;
			}

			if (PolygonStatus == null)
			{
				PolygonStatus = new DataPro.Interpretation.POLYGON_STATUS_TAG();
			}

			foreach (int pKey in this.Sensors[Key].Polygons)
			{
				if (validPolygonKey(pKey) && this.Polygons[pKey].PointList.Count <= PolygonStatus.MaxNumberOfNodes)
				{
					Polygons.Add(this.Polygons[pKey]);
				}
			}

			if (Polygons.Count > PolygonStatus.MaxNumber)
			{
				// Keeps the leading entries. For example, 7 eligible polygons with MaxNumber 5
				// lose indices 5 and 6.
				Polygons.RemoveRange((int)PolygonStatus.MaxNumber, Polygons.Count - (int)PolygonStatus.MaxNumber);
			}

			return Polygons;
		}
		/// <summary>
		/// Argument order matters here, because the type exception and the direction check look
		/// only at p1's type.
		/// </summary>
		internal static bool areEqual(PolygonSettings template, PolygonSettings p1)
		{
			if (template == null || p1 == null)
			{
				return false;
			}
			if (p1.Type != template.Type)
			{
				// A LIMIT polygon may stand in for a DIRECTION template when its Y speeds and
				// headings are within 1 of the defaults and one X bound is within 1 of zero. That
				// is either XSpeedMax near zero with XSpeedMin at its default, or XSpeedMin near
				// zero with XSpeedMax at its default.
				if (p1.Type == PolygonType.LIMIT && template.Type == PolygonType.DIRECTION
					&& ((1 > Math.Abs(p1.XSpeedMin - PolygonSettings.DefaultSpeedXMin) && 1 > Math.Abs(p1.XSpeedMax) && 1 > Math.Abs(p1.YSpeedMin - PolygonSettings.DefaultSpeedYMin)
						&& 1 > Math.Abs(p1.YSpeedMax - PolygonSettings.DefaultSpeedYMax) && 1 > Math.Abs(p1.HeadingMin - PolygonSettings.DefaultHeadingMin) && 1 > Math.Abs(p1.HeadingMax - PolygonSettings.DefaultHeadingMax))
					|| (1 > Math.Abs(p1.XSpeedMin) && 1 > Math.Abs(p1.XSpeedMax - PolygonSettings.DefaultSpeedXMax) && 1 > Math.Abs(p1.YSpeedMin - PolygonSettings.DefaultSpeedYMin)
						&& 1 > Math.Abs(p1.YSpeedMax - PolygonSettings.DefaultSpeedYMax) && 1 > Math.Abs(p1.HeadingMin - PolygonSettings.DefaultHeadingMin) && 1 > Math.Abs(p1.HeadingMax - PolygonSettings.DefaultHeadingMax))))
				{
					//ok
				}
				else
				{
					return false;
				}
			}

			// Direction is compared only when p1 is a DIRECTION polygon. The point count and all
			// flag sets must match.
			if (p1.Type == PolygonType.DIRECTION && template.Direction != p1.Direction || template.PointList.Count != p1.PointList.Count || template.PolygonTargetFlags != p1.PolygonTargetFlags
				|| template.PolygonTrackFlagsInSpeedRange != p1.PolygonTrackFlagsInSpeedRange || template.PolygonTrackFlagsOutOfSpeedRange != p1.PolygonTrackFlagsOutOfSpeedRange)
			{
				return false;
			}
			// Speed and heading limits are ignored for DISABLE polygons; otherwise each may differ
			// from the template by at most 1.
			if (p1.Type != PolygonType.DISABLE)
			{
				if (1 < Math.Abs(template.XSpeedMin - p1.XSpeedMin) || 1 < Math.Abs(template.XSpeedMax - p1.XSpeedMax) || 1 < Math.Abs(template.YSpeedMin - p1.YSpeedMin) || 1 < Math.Abs(template.YSpeedMax - p1.YSpeedMax) || 1 < Math.Abs(template.HeadingMin - p1.HeadingMin) || 1 < Math.Abs(template.HeadingMax - p1.HeadingMax))
				{
					return false;
				}
			}
			// Points are paired by index, so the same outline with a different start point or
			// winding does not match.
			for (int i = 0; i < p1.PointList.Count; i++)
			{
				if (1 < (PointCalc.getPoint(p1.PointList[i]) - PointCalc.getPoint(template.PointList[i])).Length)
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Searches the sensor's own valid polygons first and then all the others, so a match owned
		/// by the sensor is preferred. With a null sensor, only the second pass runs, over every
		/// polygon.
		/// </summary>
		internal PolygonSettings findPolygon(PolygonSettings polygonTemplate, SensorSettings s)
		{
			HashSet<int> owned = new HashSet<int>();
			if (s != null)
			{
				foreach (int pKey in s.Polygons)
				{
					if (validPolygonKey(pKey))
					{
						owned.Add(pKey);
						if (areEqual(polygonTemplate, Polygons[pKey]))
						{
							return Polygons[pKey];
						}
					}
				}
			}

			foreach (PolygonSettings p in Polygons.Values)
			{
				if (!owned.Contains(p.Key) && areEqual(polygonTemplate, p))
				{
					return p;
				}
			}
			return null;
		}
		public Dictionary<ZoneSettings, Tuple<TriggerSettings, StatisticsSettings>> ZonesOfSensor(int Key)
		{
			return ZonesOfSensor(Key, MaxZonesNumberPerSensor);
		}
		/// <summary>
		/// Maps each zone used by the sensor to a (trigger, statistics) pair. Triggers come from
		/// all of the sensor's valid triggers; statistics come only from entries with a valid zone
		/// and no valid lane. If several triggers share a zone, the last one enumerated wins.
		/// </summary>
		public Dictionary<ZoneSettings, Tuple<TriggerSettings, StatisticsSettings>> ZonesOfSensor(int Key, int MaxNumber)
		{
			Dictionary<ZoneSettings, Tuple<TriggerSettings, StatisticsSettings>> result = new Dictionary<ZoneSettings, Tuple<TriggerSettings, StatisticsSettings>>();

			foreach (TriggerSettings t in Trigger.Values)
			{
				if (validSettings(t) && t.Sensor == Key)
				{
					ZoneSettings mz = Zones[t.MeasLine];
					if (!result.ContainsKey(mz))
					{
						result[mz] = new Tuple<TriggerSettings, StatisticsSettings>(t, null);
					}
					else
					{
						// Tuples are immutable, so a new one is built that keeps the statistics
						// item already stored.
						result[mz] = new Tuple<TriggerSettings, StatisticsSettings>(t, result[mz].Item2);
					}
				}
			}

			foreach (StatisticsSettings t in Statistics.Values)
			{
				if (t.Sensor == Key && validZoneKey(t.MeasLine) && !validLaneKey(t.Lane))
				{
					ZoneSettings mz = Zones[t.MeasLine];
					if (!result.ContainsKey(mz))
					{
						result[mz] = new Tuple<TriggerSettings, StatisticsSettings>(null, t);
					}
					else
					{
						result[mz] = new Tuple<TriggerSettings, StatisticsSettings>(result[mz].Item1, t);
					}
				}
			}

			if (result.Count > MaxNumber)
			{
				List<ZoneSettings> l = result.Keys.ToList();
				l.Sort(CompareZonesByKey);
				// Zones are removed from the end of the sorted list. For example, 12 zones with
				// MaxNumber 10 lose sorted indices 11 and 10.
				for (int i = l.Count - 1; i >= MaxNumber; i--)
				{
					result.Remove(l[i]);
				}
			}

			return result;
		}
		public Dictionary<ZoneSettings, Tuple<TriggerSettings, StatisticsSettings>> ZonesOfSensorBeam(int Key, View_TMEMConfigurator Master)
		{
			if (!validSensorKey(Key))
			{
				return new Dictionary<ZoneSettings, Tuple<TriggerSettings, StatisticsSettings>>();
			}

			return ZonesOfSensorBeam(Sensors[Key], Master);
		}
		/// <summary>
		/// Starts from the zones the sensor already has settings for, capped at
		/// MaxDefinablePolygonsPerSensor, then adds every other zone its beam covers with a (null,
		/// null) pair.
		/// </summary>
		public Dictionary<ZoneSettings, Tuple<TriggerSettings, StatisticsSettings>> ZonesOfSensorBeam(SensorSettings s, View_TMEMConfigurator Master)
		{
			var coverageConfiguration = Master.settings.GetCoverageConfiguration(Master.settings.TISFConfiguration.workingMode);
			// The threshold is the coverage configuration's MinLevel, or 10 when there is none,
			// but never below 5. For example, a MinLevel of 3 gives 5.
			double minLevel = Math.Max(5.0, coverageConfiguration?.MinLevel ?? 10.0);

			Dictionary<ZoneSettings, Tuple<TriggerSettings, StatisticsSettings>> result = ZonesOfSensor(s.Key, MaxDefinablePolygonsPerSensor);
			foreach (ZoneSettings zs in Zones.Values)
			{
				if (result.ContainsKey(zs) || !ZoneValidForSensor(s, zs, Master, minLevel))
				{
					continue;
				}

				result[zs] = new Tuple<TriggerSettings, StatisticsSettings>(null, null);
			}

			return result;
		}
		/// <summary>
		/// Derives the threshold the same way from an optional configuration, so omitting it gives
		/// 10.
		/// </summary>
		public bool ZoneValidForSensor(SensorSettings s, ZoneSettings zs, View_TMEMConfigurator Master, SmartFrame.App.Settings.Module.View.CoverageConfigurationSettings coverageConfiguration = null)
		{
			if (s == null || zs == null)
			{
				return false;
			}
			return ZoneValidForSensor(s, zs, Master, Math.Max(5.0, coverageConfiguration?.MinLevel ?? 10.0));
		}

		/// <summary>
		/// A zone counts as covered if any point of its node list reaches minLevel, or any point of
		/// either list that SplitZonePoints derives from the nodes and half the zone width.
		/// </summary>
		public bool ZoneValidForSensor(SensorSettings s, ZoneSettings zs, View_TMEMConfigurator Master, double minLevel)
		{
			if (s == null || zs == null)
			{
				return false;
			}
			var nodes = zs.getNodes(this, Master.settings.TISFConfiguration);

			// ToList hands over a copy, because PointsCoveredBySensorBeam overwrites its list in
			// place. This keeps nodes in world coordinates for SplitZonePoints.
			if (this.PointsCoveredBySensorBeam(s, nodes.ToList(), minLevel)) return true;

			double width = zs.getWidth(this) / 2;
			View_TMEMConfigurator.SplitZonePoints(nodes, width, out List<Point> result1, out List<Point> result2);
			if (this.PointsCoveredBySensorBeam(s, result1, minLevel)) return true;
			if (this.PointsCoveredBySensorBeam(s, result2, minLevel)) return true;

			return false;
		}

		/// <summary>
		/// Converts the given list in place to sensor-relative coordinates, then returns true as
		/// soon as any power value from getPowerAtPlane reaches minLevel. An empty list gives
		/// false.
		/// </summary>
		public bool PointsCoveredBySensorBeam(SensorSettings s, List<Point> points, double minLevel)
		{
			if (points.Count == 0) return false;

			SensorRelPositionFromWorld(s, points);
			var psSample = s.getPowerAtPlane(points, 1.0f);

			foreach (var ps in psSample)
			{
				if (ps >= minLevel)
				{
					return true;
				}
			}

			return false;
		}
		/// <summary>
		/// Starts with all zones and removes those covered by the chosen sensor's beam. If Key is
		/// not a valid sensor key, zones covered by any sensor are removed. The loop stops early
		/// once the list is empty.
		/// </summary>
		public List<ZoneSettings> NotCoveredZones(int Key, View_TMEMConfigurator Master)
		{
			List<ZoneSettings> result = Zones.Values.ToList();

			foreach (SensorSettings s in Sensors.Values)
			{
				if (result.Count == 0)
				{
					break;
				}
				if (!validSensorKey(Key) || Key == s.Key)
				{
					foreach (ZoneSettings zs in ZonesOfSensorBeam(s, Master).Keys)
					{
						result.Remove(zs);
					}
				}
			}
			return result;
		}
		public List<SensorSettings> SensorsOfPoints(List<Point> points, double minLevel)
		{
			List<SensorSettings> result = new List<SensorSettings>();

			foreach (SensorSettings s in Sensors.Values)
			{
				// A fresh copy is needed for each sensor because the coverage check overwrites it
				// with sensor-relative points.
				var points2 = new List<Point>(points);
				if (PointsCoveredBySensorBeam(s, points2, minLevel))
				{
					result.Add(s);
				}
			}

			return result;
		}
		/// <summary>
		/// Collects the distinct sensors of valid triggers and statistics whose measure zone has
		/// the given key, sorted with CompareSensorsByKey.
		/// </summary>
		public List<SensorSettings> SensorsOfZone(int Key)
		{
			List<SensorSettings> result = new List<SensorSettings>();

			foreach (TriggerSettings t in Trigger.Values)
			{
				if (validSettings(t) && Zones[t.MeasLine].Key == Key)
				{
					SensorSettings s = Sensors[t.Sensor];
					if (!result.Contains(s))
					{
						result.Add(s);
					}
				}
			}

			foreach (StatisticsSettings t in Statistics.Values)
			{
				if (validSettings(t) && Zones[t.MeasLine].Key == Key)
				{
					SensorSettings s = Sensors[t.Sensor];
					if (!result.Contains(s))
					{
						result.Add(s);
					}
				}
			}

			result.Sort(CompareSensorsByKey);
			return result;
		}
		/// <summary>
		/// The arrays must have equal length, and each index pair must lie within 0.5 in Manhattan
		/// distance. For example, offsets of 0.2 and 0.25 sum to 0.45 and pass.
		/// </summary>
		internal static bool areEqualNodes(Point[] ll1, Point[] ll2)
		{
			if (ll1.Length != ll2.Length)
			{
				return false;
			}

			for (int i = 0; i < ll1.Length; i++)
			{
				if (Math.Abs(ll1[i].X - ll2[i].X) + Math.Abs(ll1[i].Y - ll2[i].Y) > 0.5f)
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Widths must agree within 0.3, the lane must match unless butLane is set, and the trigger
		/// and statistics key lists must match unless butAttachments is set. The nodes are then
		/// compared with areEqualNodes.
		/// </summary>
		internal bool areEqual(ZoneSettings z1, ZoneSettings z2, TISFConfiguration config, bool butLane, bool butAttachments)
		{
			if (z1 == null || z2 == null)
			{
				return false;
			}

			if (Math.Abs(z1.getWidth(this) - z2.getWidth(this)) > 0.3f)
			{
				return false;
			}

			if (!butLane && z1.Lane != z2.Lane)
			{
				return false;
			}

			if (!butAttachments)
			{
				// The key lists must have equal counts, and every key of z1 must be present in z2.
				if (z1.Trigger.Count != z2.Trigger.Count || z1.Statistics.Count != z2.Statistics.Count)
				{
					return false;
				}

				foreach (int tKey in z1.Trigger)
				{
					if (!z2.Trigger.Contains(tKey))
					{
						return false;
					}
				}

				foreach (int sKey in z1.Statistics)
				{
					if (!z2.Statistics.Contains(sKey))
					{
						return false;
					}
				}
			}

			return areEqualNodes(z1.getNodes(this, config), z2.getNodes(this, config));
		}
		/// <summary>
		/// Returns the first zone that areEqual accepts under the same flags, or null.
		/// </summary>
		internal ZoneSettings findZone(ZoneSettings zoneTemplate, TISFConfiguration config, bool butLane, bool butAttachments)
		{

			foreach (ZoneSettings zs in Zones.Values)
			{
				if (areEqual(zoneTemplate, zs, config, butLane, butAttachments))
				{
					return zs;
				}
			}
			return null;
		}

		#region loadSensorDATA
		public SensorCompleteData getSensorLoadData(SensorCompleteData master)
		{
			return SensorCompleteData.Create(master);
		}

		#endregion

		#region SensorCalc
		/// <summary>
		/// Adds the alignment to the sensor network's XOri and normalises the sum with Angle180180.
		/// AlignmentFromAzimuth reverses this.
		/// </summary>
		public static float AzimuthFromAlignment(SmartFrame.Modules.View.TMConfigurator.Settings.SpecificSensorSettings sss, float alignment)
		{
			return (float)new Angle180180(sss.SensorNetworkSettings.XOri + alignment).Deg;
		}

		public static float AlignmentFromAzimuth(SmartFrame.Modules.View.TMConfigurator.Settings.SpecificSensorSettings sss, float azimuth)
		{
			return (float)new Angle180180(azimuth - sss.SensorNetworkSettings.XOri).Deg;
		}
		public static Point SensorRelPositionFromWorld(SensorSettings s, Point worldPos)
		{
			return SensorRelPositionFromWorld(s, worldPos.X, worldPos.Y);
		}
		/// <summary>
		/// Translates to the sensor origin, then rotates by -Azimuth. For example, a sensor at
		/// (0,0) with Azimuth 90 maps the world point (0,5) to (5,0).
		/// </summary>
		public static Point SensorRelPositionFromWorld(SensorSettings s, double worldPosX, double worldPosY)
		{
			Point rel = new Point(worldPosX - s.Position.X, worldPosY - s.Position.Y);
			double angle = new Angle180180(-s.Azimuth).Rad;
			double cAngle = Math.Cos(angle);
			double sAngle = Math.Sin(angle);

			return new Point(rel.X * cAngle - rel.Y * sAngle, rel.X * sAngle + rel.Y * cAngle);
		}
		/// <summary>
		/// Inverse of SensorRelPositionFromWorld: rotates each point by +Azimuth, adds the sensor
		/// position, and overwrites the point in place.
		/// </summary>
		public static void WorldPositionFromSensor(SensorSettings s, IList<PointF> points)
		{
			Point spos = new Point(s.Position.X, s.Position.Y);
			double angle = new Angle180180(s.Azimuth).Rad;
			double cAngle = Math.Cos(angle);
			double sAngle = Math.Sin(angle);

			for (int i = 0; i < points.Count; i++)
			{
				points[i] = PointCalc.getPointF(spos + new Vector(points[i].X * cAngle - points[i].Y * sAngle, points[i].X * sAngle + points[i].Y * cAngle));
			}
		}
		/// <summary>
		/// List overload that rewrites each point in place; PointsCoveredBySensorBeam depends on
		/// this.
		/// </summary>
		public static void SensorRelPositionFromWorld(SensorSettings s, IList<Point> points)
		{
			double angle = new Angle180180(-s.Azimuth).Rad;
			double cAngle = Math.Cos(angle);
			double sAngle = Math.Sin(angle);

			for (int i = 0; i < points.Count; i++)
			{
				Point rel = new Point(points[i].X - s.Position.X, points[i].Y - s.Position.Y);
				points[i] = new Point(rel.X * cAngle - rel.Y * sAngle, rel.X * sAngle + rel.Y * cAngle);
			}
		}
		/// <summary>
		/// Same transform for PointF lists, narrowing each result to float.
		/// </summary>
		public static void SensorRelPositionFromWorld(SensorSettings s, IList<PointF> points)
		{
			double angle = new Angle180180(-s.Azimuth).Rad;
			double cAngle = Math.Cos(angle);
			double sAngle = Math.Sin(angle);

			for (int i = 0; i < points.Count; i++)
			{
				Point rel = new Point(points[i].X - s.Position.X, points[i].Y - s.Position.Y);
				points[i] = new PointF((float)(rel.X * cAngle - rel.Y * sAngle), (float)(rel.X * sAngle + rel.Y * cAngle));
			}
		}
		#endregion

		#region uservideo
		public TriggerSettings getRefETAforUS(object laneOrMLineOrTrigger, int sKey, List<TriggerSettings> TriggerToDelete)
		{
			if (!validSensorKey(sKey))
			{
				return null;
			}

			return getRefETAforUS(laneOrMLineOrTrigger, Sensors[sKey], TriggerToDelete);
		}

		/// <summary>
		/// Returns the trigger found from the given object unless TriggerToDelete lists it. Next
		/// comes a sensor-wide isUSRestricted trigger that is not being deleted, and otherwise
		/// whichever was found, even one being deleted. With a null TriggerToDelete, only result ??
		/// s1 decides.
		/// </summary>
		public TriggerSettings getRefETAforUS(object laneOrMLineOrTrigger, SensorSettings s, List<TriggerSettings> TriggerToDelete)
		{
			// C# locks are re-entrant, so the called overload locking Lanes again does not block
			// this thread.
			lock (Lanes)
			{
				TriggerSettings result = getRefETAforUS(laneOrMLineOrTrigger, s);

				if (result != null && TriggerToDelete != null && !TriggerToDelete.Contains(result))
				{
					return result;
				}

				TriggerSettings s1 = getRefETAforUS(s.Key, TriggerToDelete);
				if (s1 != null && TriggerToDelete != null && !TriggerToDelete.Contains(s1))
				{
					return s1;
				}

				return result ?? s1;
			}
		}

		public TriggerSettings getRefETAforUS(object laneOrMLineOrTrigger, int sKey)
		{
			if (!validSensorKey(sKey))
			{
				return null;
			}

			return getRefETAforUS(laneOrMLineOrTrigger, Sensors[sKey]);
		}

		/// <summary>
		/// Resolves a trigger, a lane or a zone. A trigger is returned if it belongs to the sensor
		/// and is isUSRestricted. A lane is searched zone by zone over the zones whose Lane is its
		/// key. Any other object is treated as a zone, and a non-zone gives null through the as
		/// cast.
		/// </summary>
		public TriggerSettings getRefETAforUS(object laneOrMLineOrTrigger, SensorSettings s)
		{
			lock (Lanes)
			{
				// The as cast turns non-trigger objects into null, so getETAforUS returns null and
				// the search continues.
				TriggerSettings result = getETAforUS(laneOrMLineOrTrigger as TriggerSettings, s.Key);
				if (result != null)
				{
					return result;
				}

				if (laneOrMLineOrTrigger is LaneSettings ls)
				{
					foreach (var zs in Zones.Values.Where(a => a.Lane == ls.Key))
					{
						result = getRefETAforUS(zs, s);

						if (result != null)
						{
							return result;
						}
					}

					return null;
				}

				return getRefETAforUS(laneOrMLineOrTrigger as ZoneSettings, s);
			}
		}

		/// <summary>
		/// Scans every trigger for isUSRestricted ones on the sensor. It returns the first one not
		/// in TriggerToDelete, or else the first one found; with a null list, that is only after
		/// the full scan.
		/// </summary>
		public TriggerSettings getRefETAforUS(int sKey, List<TriggerSettings> TriggerToDelete)
		{
			lock (Trigger)
			{
				TriggerSettings result = null;
				foreach (TriggerSettings ts in Trigger.Values)
				{
					if (getETAforUS(ts, sKey) != null)
					{
						if (TriggerToDelete != null && !TriggerToDelete.Contains(ts))
						{
							return ts;
						}

						if (result == null)
						{
							result = ts;
						}
					}
				}

				return result;
			}
		}

		private TriggerSettings getRefETAforUS(ZoneSettings zs, SensorSettings s)
		{
			if (zs != null)
			{
				foreach (int tKey in zs.Trigger)
				{
					if (validTriggerKey(tKey))
					{
						TriggerSettings result = getETAforUS(Trigger[tKey], s.Key);

						// Only triggers whose MeasLine is this zone's key count, so a trigger
						// listed in the zone but attached to another measure line is skipped.
						if (result != null && zs.Key == result.MeasLine)
						{
							return result;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Acts as a filter: returns the trigger itself, or null unless it belongs to the sensor
		/// and its trigger point is isUSRestricted.
		/// </summary>
		public TriggerSettings getETAforUS(TriggerSettings ts, int sensorKey)
		{
			if (ts == null || ts.Sensor != sensorKey || !ts.TriggerPointSettings.isUSRestricted)
			{
				return null;
			}

			return ts;
		}

		/// <summary>
		/// Moves offset along the lane from refPos, forward when dir is true and backward
		/// otherwise. For example, refPos 10 with offset 3 gives 13 or 7.
		/// </summary>
		private double getPosOnLane(bool dir, double refPos, double offset)
		{
			if (dir)
			{
				return refPos + offset;
			}
			return refPos - offset;
		}
		#endregion

	}
}
