/*
 * Holds the consistency, admission, comparison and conversion logic of the settings class. One
 * part keeps sensor and TMIB cross references consistent and decides whether a zone, trigger,
 * statistic or sensor frequency setup may be added. Another compares two settings objects section
 * by section and merges the per-section results into one CompareTISFResult, either in memory or
 * against a binary file. A third converts and synchronizes data in both directions between these
 * settings, the older TMConfiguratorSettings and the drawing control. The IsSupported and
 * LastSupportingVersion getters are not read-only: they can rewrite inactive TMIB unit types.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;

using SmartFrame.App.Manager;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Generics.Manager;
using SmartFrame.Modules.View.TargetDraw.Settings;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.WPF.Controls;
using TMConfiguratorSettings = SmartFrame.App.Settings.Module.View.TMConfiguratorSettings;


namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
	public partial class TISFSettings : BaseSettingsSerializable, ICompareSettings<TISFSettings, CompareTISFResult>
	{
		/// <summary>
		/// Repairs the two-sided link between sensors and TMIBs, where a TMIB lists sensor keys and
		/// a sensor stores one TMIB key. First it prunes each TMIB's list, then it clears sensor
		/// back references that no TMIB confirms.
		/// </summary>
		public void CheckRepairSensorsTMIBConnection()
		{
			// The whole repair runs under a lock on the Sensors collection, so other code that
			// locks the same object cannot change it in between.
			lock (Sensors)
			{
				// Keys are copied once, so the lookups below test a fixed snapshot.
				List<int> sensorList = new List<int>(Sensors.Keys);

				// ToList iterates a copy of the TMIB's list, so entries can be removed from the
				// live list while looping. A key listed twice and invalid is met twice and removed
				// twice.
				foreach (var tmib in TMIBs.Values)
				{
					//  check correctness of TMIB <-> sensors assignments
					foreach (int sKey in tmib.Sensors.ToList())
					{
						if (!sensorList.Contains(sKey))
						{ // sensor key not found as assigned to connected to any TMIB
							tmib.Sensors.Remove(sKey); // no sensor associated to this TMIB -> remove
						}
						else
						{
							// A sensor listed here but pointing to another TMIB loses this
							// listing; its own TMIB field is kept and checked in the last loop.
							if (Sensors[sKey].TMIB != tmib.Key)
							{ // the sensor association is wrong -> remove association in TMIB
								tmib.Sensors.Remove(sKey);
							}
						}
					}

					// remove eventually existing duplicates
					foreach (int sKey in sensorList)
					{
						// Removes the first occurrence until one is left. For example, [3, 5, 3]
						// becomes [5, 3].
						while (tmib.Sensors.Where(a => (a == sKey)).Count() > 1)
						{
							var nIndex = tmib.Sensors.IndexOf(sKey);
							if (0 > nIndex)
							{
								break;
							}
							tmib.Sensors.RemoveAt(nIndex);
						}
					}
				}

				// Runs after all TMIB lists are pruned, so a sensor is kept only if the final list
				// of its TMIB contains it. Negative TMIB values mean "unassigned" and are not
				// checked.
				foreach (SensorSettings s in Sensors.Values)
				{
					if (s.TMIB >= 0)
					{
						if (!validTMIBKey(s.TMIB) || !TMIBs[s.TMIB].Sensors.Contains(s.Key))
						{ // sensor is not assigned to the TMIB -> remove also this information
							s.TMIB = -1;
							continue;
						}
					}
				}
			}
		}

		/// <summary>
		/// Counts the new zones per valid lane key. Each entry pairs the sensor-local lane index
		/// from scd with the number of zones on that lane. Zones on lanes [2, 2, 5] give {2: (lane,
		/// 2), 5: (lane, 1)}. Zones with invalid lane keys are skipped.
		/// </summary>
		private Dictionary<int, Tuple<int, int>> getNeedMLines(SensorCompleteData scd, List<ZoneSettings> newZones)
		{
			Dictionary<int, Tuple<int, int>> needMLines = new Dictionary<int, Tuple<int, int>>();
			foreach (ZoneSettings zs in newZones)
			{
				if (validLaneKey(zs.Lane))
				{
					if (!needMLines.ContainsKey(zs.Lane))
					{
						needMLines[zs.Lane] = new Tuple<int, int>(scd.getSensorLane(Lanes[zs.Lane].Key), 1);
					}
					else
					{
						needMLines[zs.Lane] = new Tuple<int, int>(needMLines[zs.Lane].Item1, needMLines[zs.Lane].Item2 + 1);
					}
				}
			}
			return needMLines;
		}

		/// <summary>
		/// Checks in a fixed order and returns (false, message) on the first failure, or (true,
		/// empty) on success: missing sensor data, missing zone, zone complexity, no relay chosen,
		/// relay not available on this sensor.
		/// </summary>
		public Tuple<bool, string> canAddTrigger(SensorCompleteData scd, ZoneSettings zs, int relay, TISFConfiguration config, List<ZoneSettings> newZones = null)
		{
			if (scd == null)
			{
				// No sensor name is known here, so the default prefix plus "xxx" fills the
				// message.
				return new Tuple<bool, string>(false, string.Format(Resources.IWTrigger_ErrorUndefinedSensor, SensorSettings.DefaultNamePrefix + "xxx"));
			}
			if (zs == null)
			{
				return new Tuple<bool, string>(false, string.Format(Resources.IWTrigger_ErrorUndefinedZone, ZoneSettings.DefaultNamePrefix + "xxx"));
			}
			var s = scd.sensorSettings;
			bool valid = 
				!scd.tooManyMLines &&
				!scd.tooManySegments;

			if (valid)
			{
				// A zone the sensor already holds adds no new load, so the zone-count and node
				// limits are checked only for zones not yet in scd.ZoneSettings.
				bool newShape = !scd.ZoneSettings.Contains(zs);

				if (newShape)
				{
					valid &= scd.ZoneSettings.Count < MaxZonesNumberPerSensor;
					var pts = zs.getNodes(this, config);
					// The sensor's total node count, including the new zone, must stay at or below
					// 128. With 120 existing nodes, a 10-node zone gives 130 and is rejected.
					valid &= (scd.nbNodes + pts.Length) <= 128;
				}
			}
			if (!valid)
			{
				return new Tuple<bool, string>(false, string.Format(Resources.IWTrigger_WarningTooComplexZones, Resources.str_TriggerElement, s.HMIName));
			}

			// A negative relay means none was selected.
			if (relay < 0)
			{
				return new Tuple<bool, string>(false, Resources.IWTriggers_AssignRelay);
			}

			if (!scd.canAddRelayAssignment(relay))
			{
				return new Tuple<bool, string>(false, string.Format(Resources.IW_Triggers_NoMoreFreeRelays, relay.ToString(), s.HMIName, MaxPolygonNumberPerSensor));
			}

			return new Tuple<bool, string>(true, String.Empty);
		}

		/// <summary>
		/// Uses the same sensor, zone and complexity checks as canAddTrigger, but has no relay
		/// checks. The complexity message names the statistics element instead of the trigger
		/// element.
		/// </summary>
		public Tuple<bool, string> canAddStatistics(SensorCompleteData scd, ZoneSettings zs, TISFConfiguration config, List<ZoneSettings> newZones = null)
		{
			if (scd == null)
			{
				return new Tuple<bool, string>(false, string.Format(Resources.IWTrigger_ErrorUndefinedSensor, SensorSettings.DefaultNamePrefix + "xxx"));
			}
			if (zs == null)
			{
				return new Tuple<bool, string>(false, string.Format(Resources.IWTrigger_ErrorUndefinedZone, ZoneSettings.DefaultNamePrefix + "xxx"));
			}
			var s = scd.sensorSettings;
			bool valid =
				!scd.tooManyMLines &&
				!scd.tooManySegments;

			if (valid)
			{
				bool newShape = !scd.ZoneSettings.Contains(zs);

				if (newShape)
				{
					valid &= scd.ZoneSettings.Count < MaxZonesNumberPerSensor;
					var pts = zs.getNodes(this, config);
					valid &= (scd.nbNodes + pts.Length) <= 128;
				}
			}
			if (!valid)
			{
				return new Tuple<bool, string>(false, string.Format(Resources.IWTrigger_WarningTooComplexZones, Resources.str_Statistics, s.HMIName));
			}
			return new Tuple<bool, string>(true, String.Empty);
		}

		// is this addition of a sensor valid
		internal bool AllowedFullPowerInSet(int FB, List<string> restrictions, UnitItem item, int FWConfigID)
		{
			// When more than two sensors are already active and the restrictions are FCC, the
			// request is refused before the general full-power rule is asked. In every other case
			// the shared rule decides alone.
			if (ActiveSensors.Count() > 2)
			{ // this means, this would be the 3 sensor (the presentation has only been tested until now for 2 sensors)
				// do not allow more than 2 sensors with FCC. The reason is, that the sensor detectability are quite low.
				// due to this fact, the area, which can be measured simultaneously (see beam crossing area) becomes too small
				if (SensorFrequencyUtil.isFCC(restrictions))
				{ // test FCC restricted sensor
					return false;
				}
			}
			return SensorFrequencyUtil.AllowedFullPower(FB, restrictions, item, FWConfigID);
		}

		// are frequency band definitions (according to working mode) valid
		internal bool ValidFrequencySettingsInSet(UnitItem item, List<string> restrictions, int ID, int FWConfigID)
		{
			// Adds one rule to the shared frequency check: a high-power unit under FCC
			// restrictions is rejected even when the shared check accepts it.
			bool success = SensorFrequencyUtil.ValidFrequencySettings(item, restrictions, ID, FWConfigID); // return false, if not valid
			if (success && SensorFrequencyUtil.isFCC(restrictions) && item.isHighPower)
			{
				// we are running into too high self heterodyn signals at the receivers -> reject this configuration
				return false;
			}
			return success;
		}

		/// <summary>
		/// Returns the first camera whose IsSimilar accepts cam, in dictionary enumeration order.
		/// Returns null when cam is null or when no camera matches.
		/// </summary>
		internal CameraSettings FindCamera(ICamItem cam)
		{
			if (cam == null)
			{
				return null;
			}
			foreach (var csettings in Cameras.Values)
			{
				if (csettings.IsSimilar(cam))
				{
					return csettings;
				}
			}
			return null;
		}

		/// <summary>
		/// Only a change to position, azimuth, alignment, angle or serial number is passed on.
		/// Every camera then recomputes against the changed sensor.
		/// </summary>
		internal void Cameras_PropertyChanged(SensorSettings s, PropertyChangedEventArgs e)
		{
			if (!EventHelper.IsProperty(e, nameof(s.Position),
				nameof(s.Azimuth), nameof(s.Alignment), nameof(s.Angle), nameof(s.SerialNumberAsUInt32)))
				return;

			foreach (var camerasetting in Cameras.Values)
			{
				camerasetting.Update(s);
			}
		}

		#region Compare

		public CompareTISFResult CompareSettings(TISFSettings other)
		{
			return ComapreTISF(this, other);
		}

		/// <summary>
		/// Loads settings from a binary file through the custom deserialization binder and compares
		/// them with this instance. Returns null if the content is not a TISFSettings, if it is not
		/// supported, or if deserializing throws, because the catch swallows every exception. The
		/// FileStream is opened outside the try, so a missing or locked file still throws to the
		/// caller. FileShare.None keeps others from opening the file while it is read.
		/// </summary>
		public CompareTISFResult CompareSettings(string TISFSettingsPath)
		{
			using (FileStream fs = new FileStream(TISFSettingsPath, FileMode.Open, FileAccess.Read, FileShare.None))
			{
				try
				{
					TISFSettings readTISF = new BinaryFormatter { Binder = new SFDeserializationBinder() }.Deserialize(fs) as TISFSettings;

					// IsSupported can change unit types of inactive TMIBs in the loaded object
					// before the comparison.
					if (readTISF?.IsSupported == true)
					{
						return ComapreTISF(this, readTISF);
					}
				}
				catch { }
				finally
				{
					fs.Close();
				}
			}
			return null;
		}

		/// <summary>
		/// Returns null when either side is null. The same instance gives a fresh, untouched
		/// result. Otherwise the eleven section comparers run in this order and each of their
		/// results is merged into one.
		/// </summary>
		public static CompareTISFResult ComapreTISF(TISFSettings tisf1, TISFSettings tisf2)
		{
			if (tisf1 == null || tisf2 == null)
			{
				return null;
			}
			CompareTISFResult result = new CompareTISFResult();

			if (tisf1 == tisf2)
			{
				return result;
			}
			result.Merge(CompareLanesSettings(tisf1, tisf2));
			result.Merge(CompareLocationsSettings(tisf1, tisf2));
			result.Merge(ComparePolygoneSettings(tisf1, tisf2));
			result.Merge(CompareSensorsSettings(tisf1, tisf2));
			result.Merge(CompareServerSettings(tisf1, tisf2));
			result.Merge(CompareStatisticsSettings(tisf1, tisf2));
			result.Merge(CompareTMIBSettings(tisf1, tisf2));
			result.Merge(CompareTopologySettings(tisf1, tisf2));
			result.Merge(CompareTriggerSettings(tisf1, tisf2));
			result.Merge(CompareZoneSettings(tisf1, tisf2));
			result.Merge(CompareCameraSettings(tisf1, tisf2));
			return result;
		}

		/// <summary>
		/// Lanes are compared one by one only when both sides have the same number of lanes. A lane
		/// key missing from tisf2 marks the lanes as different, and the loop continues with the
		/// next lane.
		/// </summary>
		public static CompareTISFResult CompareLanesSettings(TISFSettings tisf1, TISFSettings tisf2)
		{
			if (tisf1 == null || tisf2 == null)
			{
				return null;
			}
			CompareTISFResult result = new CompareTISFResult();

			if (tisf1 == tisf2)
			{
				return result;
			}

			if (tisf1.Lanes.Count == tisf2.Lanes.Count)
			{
				foreach (LaneSettings lane1 in tisf1.Lanes.Values)
				{
					if (!tisf2.Lanes.ContainsKey(lane1.Key))
					{
						result.HasEqualLanes = false;
						continue;
					}
					LaneSettings lane2 = tisf2.Lanes[lane1.Key];
					// A lane comparison can also report measure-zone differences, which is why the
					// early exit checks both flags.
					result.Merge(lane1.CompareSettings(lane2));

					// Once both lanes and measure zones are known to differ, the remaining lanes
					// cannot change the outcome, so the loop stops.
					if (!result.HasEqualLanes && !result.HasEqualMeasureZones)
					{
						break;
					}
				}
			}
			else
			{
				result.HasEqualLanes = false;
			}
			return result;
		}

		public static CompareTISFResult CompareLocationsSettings(TISFSettings tisf1, TISFSettings tisf2)
		{
			if (tisf1 == null || tisf2 == null)
			{
				return null;
			}

			if (tisf1 == tisf2)
			{
				return new CompareTISFResult();
			}
			return tisf1.Location.CompareSettings(tisf2.Location);
		}

		public static CompareTISFResult ComparePolygoneSettings(TISFSettings tisf1, TISFSettings tisf2)
		{
			if (tisf1 == null || tisf2 == null)
			{
				return null;
			}
			CompareTISFResult result = new CompareTISFResult();

			if (tisf1 == tisf2)
			{
				return result;
			}
			// Stops at the first missing key or the first polygon difference.
			if (tisf1.Polygons.Count != tisf2.Polygons.Count)
			{
				result.HasEqualPolygones = false;
			}
			else
			{
				foreach (PolygonSettings polygon1 in tisf1.Polygons.Values)
				{
					if (!tisf2.Polygons.ContainsKey(polygon1.Key))
					{
						result.HasEqualPolygones = false;
						break;
					}
					PolygonSettings polygon2 = tisf2.Polygons[polygon1.Key];
					result.Merge(polygon1.CompareSettings(polygon2));
					if (!result.HasEqualPolygones)
					{
						break;
					}
				}
			}
			return result;
		}

		public static CompareTISFResult CompareSensorsSettings(TISFSettings tisf1, TISFSettings tisf2)
		{
			if (tisf1 == null || tisf2 == null)
			{
				return null;
			}
			CompareTISFResult result = new CompareTISFResult();

			if (tisf1 == tisf2)
			{
				return result;
			}

			// A count mismatch flags a CAN spec reload and a beam re-init. The loop still runs so
			// that sensors present on both sides add their own results. A sensor that exists only
			// in tisf2 is detected only through this count.
			if (tisf1.Sensors.Count != tisf2.Sensors.Count)
			{
				result.NeedsCANSpecReload = true;
				result.NeedsBeamReinit = true;
				result.HasEqualSensors = false;
			}

			foreach (SensorSettings s1 in tisf1.Sensors.Values)
			{
				if (!tisf2.Sensors.ContainsKey(s1.Key))
				{
					result.NeedsCANSpecReload = true;
					result.NeedsBeamReinit = true;
					result.HasEqualSensors = false;
					continue;
				}
				SensorSettings s2 = tisf2.Sensors[s1.Key];

				result.Merge(s1.CompareSettings(s2));
			}
			return result;
		}

		public static CompareTISFResult CompareServerSettings(TISFSettings tisf1, TISFSettings tisf2)
		{
			if (tisf1 == null || tisf2 == null)
			{
				return null;
			}
			if (tisf1 == tisf2)
			{
				return new CompareTISFResult();
			}
			return tisf1.TMIBServer.CompareSettings(tisf2.TMIBServer);
		}

		/// <summary>
		/// Unlike the other section comparers, it has no null check and no same-instance shortcut,
		/// so both arguments must be non-null.
		/// </summary>
		public static CompareTISFResult CompareStatisticsSettings(TISFSettings tisf1, TISFSettings tisf2)
		{
			CompareTISFResult result = new CompareTISFResult();

			if (tisf1.Statistics.Count != tisf2.Statistics.Count)
			{
				result.HasEqualStatistics = false;
			}
			else
			{
				foreach (StatisticsSettings statistics1 in tisf1.Statistics.Values)
				{
					if (!tisf2.Statistics.ContainsKey(statistics1.Key))
					{
						result.HasEqualStatistics = false;
					}
					// This check comes before the indexer, so a key missing from tisf2 ends the
					// loop instead of throwing.
					if (!result.HasEqualStatistics)
					{
						break;
					}
					StatisticsSettings statistics2 = tisf2.Statistics[statistics1.Key];
					result.Merge(statistics1.CompareSettings(statistics2));
				}
			}
			return result;
		}

		public static CompareTISFResult CompareTMIBSettings(TISFSettings tisf1, TISFSettings tisf2)
		{
			if (tisf1 == null || tisf2 == null)
			{
				return null;
			}
			CompareTISFResult result = new CompareTISFResult();
			if (tisf1 == tisf2)
			{
				return result;
			}
			// After a count mismatch, HasEqualTMIBs is false, so the loop below breaks on its
			// first pass. Individual TMIBs are therefore compared only when the counts match.
			if (tisf1.TMIBs.Count != tisf2.TMIBs.Count)
			{
				result.HasEqualTMIBs = false;
				result.NeedsCANSpecReload = true;
				result.NeedsHWDevicesReinit = true;
			}
			foreach (TMIBSettings tmib1 in tisf1.TMIBs.Values)
			{
				if (!tisf2.TMIBs.ContainsKey(tmib1.Key))
				{
					result.HasEqualTMIBs = false;
					result.NeedsCANSpecReload = true;
					result.NeedsHWDevicesReinit = true;
				}
				if (!result.HasEqualTMIBs)
				{
					break;
				}
				TMIBSettings tmib2 = tisf2.TMIBs[tmib1.Key];
				result.Merge(tmib1.CompareSettings(tmib2));
			}
			return result;
		}

		/// <summary>
		/// Any exception thrown by the topology comparison is swallowed and turned into a null
		/// result.
		/// </summary>
		public static CompareTISFResult CompareTopologySettings(TISFSettings tisf1, TISFSettings tisf2)
		{
			try
			{
				if (tisf1 == null || tisf2 == null)
				{
					return null;
				}

				if (tisf1 == tisf2)
				{
					return new CompareTISFResult();
				}

				return tisf1.Topology.CompareSettings(tisf2.Topology);
			}
			catch { }
			return null;
		}

		public static CompareTISFResult CompareTriggerSettings(TISFSettings tisf1, TISFSettings tisf2)
		{
			if (tisf1 == null || tisf2 == null)
			{
				return null;
			}
			CompareTISFResult result = new CompareTISFResult();

			if (tisf1 == tisf2)
			{
				return result;
			}
			// Same pattern as for statistics: a count or key mismatch stops the loop, and
			// otherwise each trigger pair is merged in turn.
			if (tisf1.Trigger.Count != tisf2.Trigger.Count)
			{
				result.HasEqualTriggers = false;
			}
			else
			{
				foreach (TriggerSettings trigger1 in tisf1.Trigger.Values)
				{
					if (!tisf2.Trigger.ContainsKey(trigger1.Key))
					{
						result.HasEqualTriggers = false;
					}
					if (!result.HasEqualTriggers)
					{
						break;
					}
					TriggerSettings trigger2 = tisf2.Trigger[trigger1.Key];
					result.Merge(trigger1.CompareSettings(trigger2));
				}
			}
			return result;
		}

		public static CompareTISFResult CompareZoneSettings(TISFSettings tisf1, TISFSettings tisf2)
		{
			if (tisf1 == null || tisf2 == null)
			{
				return null;
			}
			CompareTISFResult result = new CompareTISFResult();
			if (tisf1 == tisf2)
			{
				return result;
			}

			// A zone count or key mismatch clears HasEqualMeasureZones, the same flag that lane
			// comparisons can set.
			if (tisf1.Zones.Count != tisf2.Zones.Count)
			{
				result.HasEqualMeasureZones = false;
			}
			else
			{
				foreach (ZoneSettings zone1 in tisf1.Zones.Values)
				{
					if (!tisf2.Zones.ContainsKey(zone1.Key))
					{
						result.HasEqualMeasureZones = false;
					}
					if (!result.HasEqualMeasureZones)
					{
						break;
					}
					ZoneSettings zone2 = tisf2.Zones[zone1.Key];
					result.Merge(zone1.CompareSettings(zone2));
				}
			}
			return result;
		}

		public static CompareTISFResult CompareCameraSettings(TISFSettings tisf1, TISFSettings tisf2)
		{
			if (tisf1 == null || tisf2 == null)
			{
				return null;
			}
			CompareTISFResult result = new CompareTISFResult();

			if (tisf1 == tisf2)
			{
				return result;
			}
			// Cameras follow the same count, key and per-item pattern as triggers and zones.
			if (tisf1.Cameras.Count != tisf2.Cameras.Count)
			{
				result.HasEqualCameras = false;
			}
			else
			{
				foreach (CameraSettings cam1 in tisf1.Cameras.Values)
				{
					if (!tisf2.Cameras.ContainsKey(cam1.Key))
					{
						result.HasEqualCameras = false;
					}
					if (!result.HasEqualCameras)
					{
						break;
					}
					CameraSettings cam2 = tisf2.Cameras[cam1.Key];
					result.Merge(cam1.CompareSettings(cam2));
				}
			}
			return result;
		}

		#endregion

		[Browsable(false)]
		public TISFConfiguration Configuration
		{
			// The getter passes the base class a factory that creates a new TISFConfiguration.
			get => GetValue(() => new TISFConfiguration()); set => SetValue(value);
		}

		/// <summary>
		/// Imports TMConfigurator settings into this instance. If the settings hold a nested
		/// "TISFSettings" entry, that entry's SettingsList is adopted and the method returns.
		/// Otherwise, if the settings are supported, the method rebuilds sensors, lanes, polygons
		/// and TMIBs from the older layout.
		/// </summary>
		public void convertFromTMCSettings(TMConfiguratorSettings settings, TISFConfiguration config)
		{
			if (settings.SettingsList.ContainsKey("TISFSettings"))
			{ // according to current information -> use nested TISFSettings !!!
				// When the nested entry is missing, of another type or unsupported, nothing is
				// imported, but the method still returns here.
				if (settings.SettingsList["TISFSettings"] is TISFSettings tisfSettings && tisfSettings.IsSupported)
				{
					tisfSettings.CheckConvertOldVersion(config);
					tisfSettings.Version = 3; // last version supporting the old TMC
					this.SettingsList = tisfSettings.SettingsList;
				}
				return;
			}

			if (!settings.IsSupported)
			{ // nothing to do anymore
				return;
			}
			//*****************************************************************************************************
			// old method to convert TMC configurator settings to TISF settings: 
			// NO Nested TISFSettings available!
			//*****************************************************************************************************

			SynchronizeSensors(this, settings);

			//re-calibrate sensor detections, because of different projections offset
			var TS1_TS2Mappings = this.getOrgRelayMapping();

			// During lane synchronization, each mapped sensor uses fresh mapping matrices of
			// MaxPolygonNumberPerSensor and 64 entries. The saved matrices are put back
			// afterwards, and the trigger map is adjusted to the new lanes.
			foreach (var s in TS1_TS2Mappings.Keys)
			{
				s.CheckAndSetValidBeamType();
				s.MappingMatrixTS1 = SensorSettings.createTSMapping(TISFSettings.MaxPolygonNumberPerSensor);
				s.MappingMatrixTS2 = SensorSettings.createTSMapping(64);
			}

			SynchronizeLanes(this, settings);

			foreach (var s in TS1_TS2Mappings.Keys)
			{
				var v = TS1_TS2Mappings[s];
				s.MappingMatrixTS1 = v.Item1;
				s.MappingMatrixTS2 = v.Item2;
				adjustSensorTriggerMap(s);
			}

			SynchronizePolygons(this, settings);

			SynchronizeTMIBs(this, settings);

			foreach (var s in Sensors.Values)
			{
				// force invalidation of the target recorder output and Positioning input to update its preview
				s.Angle = s.Angle;
			}
			CheckConvertOldVersion(config);
			Version = 3;
		}

		/// <summary>
		/// Converts triggers first, then measurement zones.
		/// </summary>
		public void CheckConvertOldVersion(TISFConfiguration config)
		{
			CheckConvertTrigger();
			CheckConvertMeasurementZones(config);
		}

		/// <summary>
		/// Returns the version string of the first element that limits compatibility. Sensors are
		/// checked first: a sensor outside the 0C_11 family gives str_v2, and one outside the RR
		/// family gives str_v3. TMIBs are checked next: M2 gives str_v2 and M3 gives str_v3.
		/// Returns an empty string when nothing limits the version.
		/// </summary>
		public string LastSupportingVersion
		{
			get
			{
				foreach (SensorSettings s in Sensors.Values)
				{
					if (!Unit.IsFamilyUMRR_0C_11(s.UnitType))
					{
						return str_v2;
					}
					if (!Unit.IsFamilyUMRR_RR(s.UnitType))
					{
						return str_v3;
					}
				}
				foreach (TMIBSettings tmib in TMIBs.Values)
				{
					string maxVersion = string.Empty;

					if (tmib.UnitType == UnitType.MURA_CAN_M2)
					{
						maxVersion = str_v2;
					}
					else if (tmib.UnitType == UnitType.MURA_CAN_M3)
					{
						maxVersion = str_v3;
					}
					if (!string.IsNullOrWhiteSpace(maxVersion))
					{
						if (tmib.IsActive)
						{
							return maxVersion;
						}
						// not active TMIB should not confuse working mode upgrades
						if (Configuration.workingMode != TISFConfiguration.WorkingMode.SuperEasyMode)
						{
							return maxVersion;
						}
						// information loss: not active TMIB base device should not confuse the upgrade to supereasymode, therfore just switch to MRR
						tmib.UnitType = UnitType.MURR;
					}
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// False when any sensor is outside the RR family, or when an M2 or M3 TMIB is active, or
		/// is inactive outside SuperEasyMode. In SuperEasyMode, an inactive M2 or M3 TMIB is
		/// switched to MURR and checking continues, so reading this property can modify the
		/// settings.
		/// </summary>
		public bool IsSupported
		{
			get
			{
				foreach (SensorSettings s in Sensors.Values)
				{
					if (!Unit.IsFamilyUMRR_RR(s.UnitType))
					{
						return false;
					}
				}
				foreach (TMIBSettings tmib in TMIBs.Values)
				{
					if (tmib.UnitType == UnitType.MURA_CAN_M2 || tmib.UnitType == UnitType.MURA_CAN_M3)
					{
						if (tmib.IsActive)
						{
							return false;
						}
						// not active TMIB should not confuse upward compatibility
						if (Configuration.workingMode != TISFConfiguration.WorkingMode.SuperEasyMode)
						{
							return false;
						}
						// information loss: not active TMIB should not confuse upwards migration
						tmib.UnitType = UnitType.MURR;
					}
				}
				return true;
			}
		}

		#region Synchronization with Settings
		/// <summary>
		/// Does nothing unless the key exists both in the control's sensor settings and in this
		/// TISF. After copying, it raises the sensor-sync notification for that sensor.
		/// </summary>
		public static void SynchronizeSensor(MDXTMEMControl control, TISFSettings tisf, int key, bool forceSensorBeamRecalc)
		{
			if (!control.Settings.SensorSettings.ContainsKey(key) || !tisf.validSensorKey(key))
			{
				return;
			}
			_synchronizeSensor(control, tisf, key, forceSensorBeamRecalc);
			control.NotifyPropertyChanged(tisf.Sensors[key], PropertySensorSync);
		}

		/// <summary>
		/// Control sensors with no TISF counterpart lose their stored position. All others are
		/// synchronized one by one. One final notification is raised for the control itself.
		/// </summary>
		public static void SynchronizeSensors(MDXTMEMControl control, TISFSettings tisf, bool forceSensorBeamRecalc)
		{
			foreach (SpecificSensorSettings s in control.Settings.SensorSettings.Values)
			{
				if (!tisf.Sensors.ContainsKey(s.Key))
				{
					if (control.SensorPositions.ContainsKey(s.SensorNr))
					{
						control.SensorPositions.Remove(s.SensorNr);
					}
					continue;
				}
				SynchronizeSensor(control, tisf, s.Key, forceSensorBeamRecalc);
			}
			control.NotifyPropertyChanged(control, PropertySensorSync);
		}

		/// <summary>
		/// Copies one TISF sensor into the control's sensor settings. The steps run in order:
		/// identity and communication, then position and drawing state, then the lanes and
		/// measurement lines derived from fresh sensor data.
		/// </summary>
		private static void _synchronizeSensor(MDXTMEMControl control, TISFSettings tisf, int key, bool forceSensorBeamRecalc)
		{
			SpecificSensorSettings s = control.Settings.SensorSettings[key];
			SensorSettings tisfSensSetting = tisf.Sensors[key];
			control.sensorRenderer.Invalidate(tisfSensSetting);

			s.SensorID = tisfSensSetting.SensorID;
			s.CoProcessorID = tisfSensSetting.CoProcessorID;
			s.BusNr = tisf.Bus(tisf.Sensors[key]);
			s.UnitType = tisfSensSetting.UnitType;
			// USB is chosen when the sensor's TMIB key exists among the TMIBs. Otherwise the
			// topology's device type for the sensor is cast to CommunicationType.
			s.CommunicationType = tisf.TMIBs.ContainsKey(tisfSensSetting.TMIB) ? CommunicationType.USB : (CommunicationType)tisf.Topology.getSensorDevType(key);
			s.Name = tisfSensSetting.HMIName;

			control.UpdateSensorPosition(s.SensorNr, (float)tisfSensSetting.Position.X, (float)tisfSensSetting.Position.Y, tisfSensSetting.Angle);

			control.UpdateSensorAlignment(s.SensorNr, 0);

			// Grows the drawing list until SensorNr is a valid index. With a count of 2 and
			// SensorNr 4, three entries are added.
			while (control.Settings.SensorDrawing.Count <= s.SensorNr)
			{
				control.Settings.SensorDrawing.Add(new SensorDrawingSettings());
			}
			// The beam type is compared before it is overwritten. A recalculation is forced only
			// when the type changes and the caller asked for it.
			if (control.Settings.SensorDrawing[s.SensorNr].SensorBeamType != tisfSensSetting.SensorType && forceSensorBeamRecalc)
			{
				control.ForceRecalculateSensorBeam(s.SensorNr, RedoIfInCalc: true); // force recalculation of sensor beam (memorized nodes have to be updated !!!)
			}
			control.Settings.SensorDrawing[s.SensorNr].SensorBeamType = tisfSensSetting.SensorType;

			control.Settings.SensorDrawing[s.SensorNr].WaveFormIndex = tisfSensSetting.FrequencyBand;

			control.UpdateSensorHeightAndElevation(s.SensorNr, (float)tisfSensSetting.Position.Z, tisfSensSetting.Elevation, forceSensorBeamRecalc);

			control.resetSensorData(key); // force recalculation of MeasLineData and matching lanes/polygons !!!!
										  // to ensure correct CopyLaneSettingsToSensorSettings calculations
			var scd = control.getSensorData(key);
			// Without sensor data, the existing lane and measurement-line lists are left
			// unchanged.
			if (scd == null)
			{
				return;
			}
			s.LaneSettings.LaneBending = true;
			s.LaneSettings.LaneList.Clear();
			foreach (LaneSettings laneSettings in scd.lanes)
			{
				var sublanes = getLane(laneSettings, tisfSensSetting, false);
				// lane data generation might not be successful due to other intersections
				if (sublanes != null)
				{
					foreach (var lane in sublanes)
					{
						s.LaneSettings.LaneList.Add(lane);
					}
				}
			}
			s.MeasLineSettings.MeasLineList.Clear();
			foreach (var measureZone in scd.ZoneSettings)
			{
				MeasLine mL = new MeasLine();
				mL.CountingZoneEnd = -measureZone.RangeAhead; // convert to sensor CS
				mL.CountingZoneStart = measureZone.RangeBehind; // convert to sensor CS

				// Width and XPos both take the zone's Position value, and YPos is fixed at 0.
				mL.Width = measureZone.Position;

				mL.XPos = measureZone.Position;
				mL.YPos = 0;
				s.MeasLineSettings.MeasLineList.Add(mL);
			}
			s.StatisticsSetupSettings.ActiveStatisticFeatures = 63;
			s.StatisticsSetupSettings.ReportInterval = tisfSensSetting.ReportInterval;
		}

		/// <summary>
		/// Updates bus numbers for all sensors, then for all TMIBs, through one key-based helper.
		/// </summary>
		public static void SynchronizeBus(TMConfiguratorSettings settings, TISFSettings tisf)
		{
			foreach (SensorSettings s in tisf.Sensors.Values)
			{
				_synchronizeBus(settings, tisf, s.Key);
			}
			foreach (TMIBSettings tmib in tisf.TMIBs.Values)
			{
				_synchronizeBus(settings, tisf, tmib.Key);
			}
		}

		/// <summary>
		/// A sensor key takes priority: a key present in both Sensors and TMIBs is always handled
		/// as a sensor. Keys that are missing on either side are skipped.
		/// </summary>
		private static void _synchronizeBus(TMConfiguratorSettings settings, TISFSettings tisf, int key)
		{
			if (tisf.Sensors.ContainsKey(key) && settings.SensorSettings.ContainsKey(key))
			{
				settings.SensorSettings[key].BusNr = tisf.Bus(tisf.Sensors[key]);
			}
			else if (tisf.TMIBs.ContainsKey(key) && settings.TMIBSensorSettings.ContainsKey(key))
			{
				settings.TMIBSensorSettings[key].BusNr = tisf.Bus(tisf.TMIBs[key]);
			}
		}
		#endregion
		#region Synchronization with Other Settings

		/// <summary>
		/// TMC to TISF direction. Copies the background image and its coordinates into the location
		/// map, converting them from decimal to double, and then imports the rest through
		/// convertFromTMCSettings. Unsupported settings leave the TISF untouched.
		/// </summary>
		public static void Synchronize(TISFSettings tisf, TMConfiguratorSettings settings, MDXTMEMControl control)
		{
			if (!settings.IsSupported)
			{
				return;
			}
			TISFSettings.Synchronize(tisf.Location.Map, settings.BackGroundImageSettings);
			tisf.Location.Longitude = (double)settings.BackGroundImageSettings.Longitude;
			tisf.Location.Latitude = (double)settings.BackGroundImageSettings.Latitude;

			tisf.convertFromTMCSettings(settings, control.Settings.TISFConfiguration);
		}

		/// <summary>
		/// TISF to TMC direction. The overlay is used as the background source when it names an
		/// image file; otherwise the map is used.
		/// </summary>
		public static void Synchronize(TMConfiguratorSettings settings, TISFSettings tisf, MDXTMEMControl control, bool isExport)
		{
			TISFSettings.Synchronize(settings.BackGroundImageSettings, string.IsNullOrWhiteSpace(tisf.Location.Overlay.ImageFile) ? tisf.Location.Map : tisf.Location.Overlay);

			settings.BackGroundImageSettings.Longitude = (decimal)tisf.Location.Longitude;
			settings.BackGroundImageSettings.Latitude = (decimal)tisf.Location.Latitude;

			// The old sensor objects are disposed and the dictionary is cleared before new objects
			// replace it.
			if (settings.SensorSettings != null)
			{ // release all memory before reusing
				foreach (SpecificSensorSettings s in settings.SensorSettings.Values)
				{
					s.Dispose();
				}
				settings.SensorSettings.Clear();
			}
			settings.SensorSettings = tisf.getSpecificSensorSettings();
			SynchronizeLanes(settings, tisf, control);
			SynchronizePolygons(settings, tisf);
			settings.TMIBSensorSettings = tisf.getTMIBSettings();

			// since project Form may not exist when loading could result in wrong calculation of lanes/polygons -> force recalculation of MeasLineData information !
			if (control != null && control.Settings != null && control.Settings == settings)
			{
				SynchronizeSensors(control, tisf, true);
			}
		}

		/// <summary>
		/// Builds sensor entries in ascending key order. Sensors for which getSensor returns null
		/// get no entry.
		/// </summary>
		private Dictionary<int, SpecificSensorSettings> getSpecificSensorSettings()
		{
			Dictionary<int, SpecificSensorSettings> dict = new Dictionary<int, SpecificSensorSettings>();
			foreach (SensorSettings specific in Sensors.Values.OrderBy(a => a.Key)) // ensure raising keys
			{
				var spec = getSensor(specific, this);
				if (spec != null)
				{
					dict[specific.Key] = spec;
				}
			}
			return dict;
		}

		/// <summary>
		/// Same as getSpecificSensorSettings, but for TMIBs, built through getTMIB.
		/// </summary>
		private Dictionary<int, SpecificSensorSettings> getTMIBSettings()
		{
			Dictionary<int, SpecificSensorSettings> dict = new Dictionary<int, SpecificSensorSettings>();
			foreach (TMIBSettings specific in TMIBs.Values.OrderBy(a => a.Key)) // ensure raising keys
			{
				var spec = getTMIB(specific, this);
				if (spec != null)
				{
					dict[specific.Key] = spec;
				}
			}
			return dict;
		}

		#endregion
	}
}
