/*
 * Turns decoded sensor targets into vehicle-count commands and maintains the TMIB, zone and lane
 * parts of the shared TISF settings in this partial view class. SendPerVehicleCountData reads
 * timestamps and per-target signals, resolves zone-based targets to lanes through the sensor's
 * zone settings, and raises one command per target on commandOutput. The TMIB, zone and lane
 * methods edit the tisf dictionaries and the parallel settings entries together, call
 * settings.BackupTISF after most changes, and invalidate the map renderers so the view redraws.
 * Zone and lane removal lock tisf.Lanes before tisf.Zones, and TakeoverZone reuses addZone and
 * AttachZone to copy zones, triggers and statistics between lanes.
 */
using GMap.NET;
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Generic;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.DataRecorder;
using SmartFrame.Modules.View.DebugRecorder;
using SmartFrame.Modules.View.Sensor3DPosition;
using SmartFrame.Modules.View.TMEMConfigurator;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using SmartFrame.WPF.Controls;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
	using LaneAssignment = View_TMEMConfigurator.LaneAssignment;

	public partial class View_TMEMConfigurator : TargetDraw.View_TargetDraw, IDeviceFoster, ISettingsLoader, Basic.IOriginator<TISF.TISFSettings>, IViewTMEMConfigurator, App.Module.IModuleIdentifier, INotifyPropertyChanged, App.Module.IGetSetParam, IDisposable, Generics.Manager.ICamSubscriber, Generics.Manager.ICamStatusInfoSubscriber, IWizardMaster
	{
		#region MainForm Methods
		/// <summary>
		/// Send sensor data to SmartFrame
		/// </summary>
		/// <param name="sensor"></param>
		private void SendPerVehicleCountData(Sensor sensor)
		{
			// With no targets there is nothing to report, so no command is raised.
			if (sensor.TargetSignals.Count == 0)
			{
				return;
			}

			// Seconds come from the first signal name that exists; an int is used as is, and any
			// other type (or a missing value) leaves 0.
			int _seconds = 0;
			object oseconds = sensor.GetValue("Seconds", "Seconds_Unix-time", "UnixTime", "u32_Seconds");
			if (oseconds is int isec)
			{
				_seconds = Convert.ToInt32(isec);
			}
			else if (oseconds is uint iusec)
			{
				// Unsigned values at or above int.MaxValue are reduced by int.MaxValue so they fit
				// an Int32, e.g. 2147483650 becomes 3.
				if (iusec >= int.MaxValue)
				{
					iusec -= int.MaxValue;
				}
				_seconds = Convert.ToInt32(iusec);
			}
			int sensorKey = Convert.ToInt32(sensor.GetValue("network_ID") ?? 0);
			int _ms = Convert.ToInt32(sensor.GetValue("miliseconds", "Milliseconds") ?? 0);
			int _us = Convert.ToInt32(sensor.GetValue("Microseconds") ?? 0);
			// When only microseconds are given, whole milliseconds are split out: 2500 us becomes
			// 2 ms and 500 us.
			if (_ms == 0)
			{
				if (_us >= 1000)
				{
					_ms = _us / 1000;
					_us -= _ms * 1000;
				}
			}
			// One command object is reused for every target; its parameter list is cleared and
			// refilled per target before each event is raised.
			SFCommand logC = new SFCommand(SFCommandSwitch.VehicleCount_RawData);
			DataEventArgs de = null;
			foreach (var targetSignal in sensor.TargetSignals)
			{
				try
				{
					int pSensor = sensorKey;
					int objNr = Convert.ToInt32(InterpretedCANData.GetSignalValue(targetSignal, "Object_Number") ?? 0);
					int objID = Convert.ToInt32(InterpretedCANData.GetSignalValue(targetSignal, "Object_ID", "Object_Object_ID") ?? 0);
					float objLength = Convert.ToSingle(InterpretedCANData.GetSignalValue(targetSignal, "Object_length", "Object_Length", "Length", "Object_Object_Length") ?? float.NaN);
					// A "Zone" signal marks a zone-based target: pLine holds the zone index and
					// pLane stays -1. Otherwise the lane and measuring line come from the lane
					// signals.
					int pLane = -1, pLine = -1;
					oseconds = InterpretedCANData.GetSignalValue(targetSignal, "Zone");
					if (oseconds != null)
					{
						pLine = Convert.ToInt32(oseconds);
					}
					else
					{
						pLane = Convert.ToInt32(InterpretedCANData.GetSignalValue(targetSignal, "Lane", "Spline"));
						pLine = Convert.ToInt32(InterpretedCANData.GetSignalValue(targetSignal, "mLine"));
					}
					int objClass = Convert.ToInt32(InterpretedCANData.GetSignalValue(targetSignal, "Class", "ObjectClass") ?? 0);
					float objSpeed = Convert.ToSingle(InterpretedCANData.GetSignalValue(targetSignal, "Speed", "Speed_Magn") ?? 0.0f);
					// Heading is read only for zone-based targets and is NaN for lane-based ones.
					float heading = pLane < 0 ? Convert.ToSingle(InterpretedCANData.GetSignalValue(targetSignal, "Heading_deg", "Heading") ?? float.NaN) : float.NaN;
					int refAssign = -1;
					if (pLane < 0)
					{
						// For zone-based targets the zone index is mapped to the lane its zone is
						// attached to, using this sensor's stored zone settings.
						var sSettings = getSensorData(settings.getSensorKey(sensor.SensorName));
						if (sSettings != null)
						{
							// An out-of-range zone index leaves the whole method, so any remaining
							// targets of this sensor are not sent.
							if (pLine >= sSettings.ZoneSettings.Count)
							{
								return;
							}
							// Only a zone bound to an existing lane changes the output: the sensor
							// number from settings replaces network_ID and refAssign becomes that
							// lane key; otherwise refAssign stays -1.
							if (tisf.validLaneKey((sSettings.ZoneSettings[pLine] as TISF.ZoneSettings)?.Lane ?? -1))
							{
								pSensor = sSettings.sensorSettings.SensorNr;
								refAssign = ((TISF.ZoneSettings)sSettings.ZoneSettings[pLine]).Lane;
							}
						}
					}
					else
					{
						refAssign = pLane;
					}
					// Parameters are positional, so inserting or reordering one shifts the index
					// of every later value.
					logC.Parameters.Clear();
					logC.Parameters.Add(pSensor);//0
					logC.Parameters.Add(_ms);
					logC.Parameters.Add(_seconds);
					logC.Parameters.Add(objNr);
					logC.Parameters.Add(objID);
					logC.Parameters.Add(pLane);//5
					logC.Parameters.Add(pLine);
					logC.Parameters.Add(objClass);//7
					logC.Parameters.Add(objSpeed);
					logC.Parameters.Add(sensor.BusNr);
					logC.Parameters.Add(heading);//10
					logC.Parameters.Add(refAssign);
					logC.Parameters.Add(objLength);
					logC.Parameters.Add(settings.getSensorKey(sensor.SensorName));//13, to set timestamp by sensorconfiguration, if data has not set by hardware
					/*incoming data*/
					de = new DataEventArgs(logC);
					commandOutput.RaiseNewDataEvent(de);
				}
				catch { }
			}
		}
		#endregion

		#region TMIBs

		/// <summary>
		/// Returns null when the computed ID is already used or the TMIB limit is reached;
		/// otherwise registers the TMIB in tisf, settings and the status proxy, then redraws and
		/// backs up.
		/// </summary>
		public TISF.TMIBSettings addNewTMIB(UnitType type)
		{
			ushort key = calcDeviceID();
			if (tisf.validTMIBKey(key) || tisf.TMIBs.Count >= settings.MaxTMIBNumber)
			{
				return null;
			}
			TISF.TMIBSettings newTMIB = new TISF.TMIBSettings();
			newTMIB.Key = key;
			newTMIB.DeviceID = key;
			newTMIB.UnitType = type;
			byte[] ipAddress = calcNextNetworkAddress().AsIPAddress.GetAddressBytes();
			// CTRT units get a shifted last octet, e.g. base octet 10 and key 1 give (10 + 198 +
			// 1) % 255 = 209.
			if (type == UnitType.CTRT)
			{
				ipAddress[3] = (byte)((ipAddress[3] + 198 + key) % 255);
				newTMIB.NetworkAddress = new NetworkAddress(new System.Net.IPAddress(ipAddress));
			}
			tisf.TMIBs.Add(key, newTMIB);
			// An existing settings entry for this key is reused and updated; otherwise a new one
			// is created.
			TMConfigurator.Settings.SpecificSensorSettings ssspecSetting = settings.TMIBSensorSettings.ContainsKey(key) ? settings.TMIBSensorSettings[key] : new TMConfigurator.Settings.SpecificSensorSettings(key);
			ssspecSetting.SensorID = newTMIB.DeviceID;
			ssspecSetting.BusNr = newTMIB.Bus;
			ssspecSetting.isTMIBSensor = true;
			settings.TMIBSensorSettings[key] = ssspecSetting;
			SensorStatusProxy.addTMIBStatus(newTMIB);
			UpdateFlagsAndInfoBox();
			form.MDXControl.tmibRenderer.Invalidate(newTMIB);
			form.MDXControl.Invalidate();
			settings.BackupTISF();
			return newTMIB;
		}
		/// <summary>
		/// Refuses unknown keys and never lets the TMIB count drop below settings.MinTMIBNumber.
		/// </summary>
		public void removeTMIB(int key)
		{
			if (!tisf.validTMIBKey(key) || tisf.TMIBs.Count <= settings.MinTMIBNumber)
			{
				return;
			}
			// The TMIB object is kept before removal so the renderer can still invalidate its
			// drawing afterwards.
			var tmib = tisf.TMIBs[key];
			// All sensors linked to this TMIB are released before the TMIB itself is removed.
			disconnectTMIBFromSensor(key);
			if (settings.TMIBSensorSettings.ContainsKey(key))
			{
				settings.RemoveTMIB(key);
			}
			tisf.TMIBs.Remove(key);
			SensorStatusProxy.removeTMIBStatus(key);
			settings.BackupTISF();
			UpdateFlagsAndInfoBox();
			form.MDXControl.tmibRenderer.Invalidate(tmib);
			form.MDXControl.Invalidate();
		}
		/// <summary>
		/// Links both sides: the TMIB's sensor list gets the sensor key (no duplicates) and the
		/// sensor's TMIB field points back.
		/// </summary>
		public void connectTMIBWithSensor(int tmibKey, int sensorKey)
		{
			if (!tisf.validTMIBKey(tmibKey) || !tisf.validSensorKey(sensorKey))
			{
				return;
			}
			TISF.TMIBSettings tmib = tisf.TMIBs[tmibKey];
			TISF.SensorSettings sensor = tisf.Sensors[sensorKey];
			if (!tmib.Sensors.Contains(sensorKey))
			{
				tmib.Sensors.Add(sensorKey);
			}
			sensor.TMIB = tmibKey;
			// Moxa devices pass their server mode on to the sensor and give it a port not used by
			// another sensor on the same TMIB.
			if (tmib.IsMoxa)
			{
				sensor.IsServer = tisf.TMIBs[tmibKey].IsServer;
				setFirstFreePort(sensor, tmib);
			}
			// The settings side is updated only when both settings entries exist; the sensor then
			// has exactly one connection, this TMIB, and uses Moxa communication.
			if (settings.TMIBSensorSettings.ContainsKey(tmibKey) && settings.SensorSettings.ContainsKey(sensorKey))
			{
				tisf.Topology.SensorToDeviceMapping[sensorKey] = CommunicationHelper.DeviceType.ETHERNET;
				if (!settings.TMIBSensorSettings[tmibKey].ConnectedSensors.Contains(sensorKey))
				{
					settings.TMIBSensorSettings[tmibKey].ConnectedSensors.Add(sensorKey);
				}
				settings.SensorSettings[sensorKey].ConnectedSensors.Clear();
				settings.SensorSettings[sensorKey].ConnectedSensors.Add(tmibKey);
				settings.SensorSettings[sensorKey].CommunicationType = SmartFrame.CommunicationType.eMoxa;
				settings.SensorSettings[sensorKey].BusNr = tisf.Bus(tisf.Sensors[sensorKey]);
				tisf.ActivateBIUForSensorRelays(sensorKey, tmibKey);
				settings.BackupTISF();
				UpdateFlagsAndInfoBox();
			}
		}

		/// <summary>
		/// Returns a list whith all ports, used by a TMIB
		/// </summary>
		/// <param name="tmib">TMIB to check</param>
		/// <returns>List whith ports used by a TMIB</returns>
		private List<ushort> usedPorts(TISF.TMIBSettings tmib, TISF.SensorSettings butOfSensor = null)
		{
			// Keys of sensors that no longer exist are skipped, and the excluded sensor's own port
			// does not count as occupied.
			List<ushort> list = new List<ushort>();
			foreach (int s in tmib.Sensors)
			{
				if (!tisf.validSensorKey(s))
				{
					continue;
				}
				if ((butOfSensor?.Key ?? -1) == s)
				{
					continue;
				}
				list.Add(tisf.Sensors[s].Port);
			}
			return list;
		}
		/// <summary>
		/// Set the first free port which could be used for a sensor
		/// </summary>
		/// <param name="s">sensor to set the first free port</param>
		private void setFirstFreePort(TISF.SensorSettings s, TISF.TMIBSettings tmib)
		{
			// Port range is start+1 to start+12; a TMIB port of 55555 uses 4000 as start, so ports
			// 4001 to 4012 are tried.
			if (tmib == null || s == null || !tmib.IsMoxa)
			{
				return;
			}
			ushort currentPort = s.Port;
			ushort start = tmib.Port == 55555 && tmib.IsMoxa ? (ushort)4000 : tmib.Port16;
			List<ushort> ushorts = usedPorts(tmib, s);
			// A current port already inside the range and not taken by another sensor is kept
			// unchanged.
			if (currentPort > start && currentPort <= start + 12 && !ushorts.Contains(currentPort))
			{
				return;
			}
			for (currentPort = (ushort)(start + 1); currentPort <= start + 12; currentPort++)
			{
				if (ushorts.Contains(currentPort))
				{
					continue;
				}
				s.Port = currentPort;
				return;
			}
			// When all twelve ports are taken, the sensor falls back to start+1 even though it is
			// shared.
			s.Port = (ushort)(start + 1);
		}
		/// <summary>
		/// Detaches every sensor of the TMIB: each sensor's TMIB field is reset to -1, the TMIB's
		/// list is emptied, and the connected sensors' settings lose their connections.
		/// </summary>
		public void disconnectTMIBFromSensor(int tmibKey)
		{
			if (!tisf.TMIBs.ContainsKey(tmibKey))
			{
				return;
			}
			foreach (int s in tisf.TMIBs[tmibKey].Sensors)
			{
				if (tisf.Sensors.ContainsKey(s))
				{
					tisf.Sensors[s].TMIB = -1;
				}
			}
			tisf.TMIBs[tmibKey].Sensors.Clear();
			if (!settings.TMIBSensorSettings.ContainsKey(tmibKey))
			{
				return;
			}
			foreach (int ss in settings.TMIBSensorSettings[tmibKey].ConnectedSensors)
			{
				if (settings.SensorSettings.ContainsKey(ss))
				{
					settings.SensorSettings[ss].ConnectedSensors.Clear();
				}
			}
			settings.BackupTISF();
		}
		/// <summary>
		/// Detaches one sensor; the settings side is only touched when both the sensor and the TMIB
		/// have settings entries.
		/// </summary>
		public void disconnectTMIBFromSensor(int tmibKey, int sensorKey)
		{
			if (!tisf.TMIBs.ContainsKey(tmibKey)
				|| !tisf.Sensors.ContainsKey(sensorKey))
			{
				return;
			}
			if (tisf.TMIBs[tmibKey].Sensors.Contains(sensorKey))
			{
				tisf.TMIBs[tmibKey].Sensors.Remove(sensorKey);
			}
			tisf.Sensors[sensorKey].TMIB = -1;
			if (!settings.SensorSettings.ContainsKey(sensorKey) || !settings.TMIBSensorSettings.ContainsKey(tmibKey))
			{
				return;
			}
			if (settings.TMIBSensorSettings[tmibKey].ConnectedSensors.Contains(sensorKey))
			{
				settings.TMIBSensorSettings[tmibKey].ConnectedSensors.Remove(sensorKey);
			}
			settings.SensorSettings[sensorKey].ConnectedSensors.Clear();
			settings.BackupTISF();
			UpdateFlagsAndInfoBox();
		}
		/// <summary>
		/// Counts up from TMIBSettings.DefaultDeviceID to the first ID not yet used as a TMIB key.
		/// </summary>
		ushort calcDeviceID()
		{
			ushort key = TISF.TMIBSettings.DefaultDeviceID;
			if (tisf.TMIBs.Count == 0)
			{
				return key;
			}
			while (tisf.TMIBs.ContainsKey(key))
			{ key += 1; }
			return key;
		}

		/// <summary>
		/// Chooses the Moxa connection address with the first last octet not used by that address
		/// or any TMIB, e.g. base .10 with TMIBs at .10 and .11 gives .12.
		/// </summary>
		NetworkAddress calcNextNetworkAddress()
		{
			System.Net.IPAddress start = settings.TISF.Topology.MoxaConnectionSettings.NetworkAddress.AsIPAddress;
			byte[] startBytes = start.GetAddressBytes();
			List<byte> bytes = new List<byte>();
			bytes.Add(getByteOfIPAddress(start, 3));
			foreach (var tmib in tisf.TMIBs.Values)
			{
				start = tmib.NetworkAddress.AsIPAddress;
				// TMIBs without an address (IPAddress.None) do not reserve an octet.
				if (System.Net.IPAddress.None != start)
				{
					bytes.Add(getByteOfIPAddress(start, 3));
				}
			}
			byte c = startBytes[3];
			while (bytes.Contains(c))
			{
				c++;
			}
			startBytes[3] = c;
			return new NetworkAddress(new System.Net.IPAddress(startBytes).ToString());
		}

		/// <summary>
		/// Returns 0 for a null address or an index outside 0 to 3 instead of throwing.
		/// </summary>
		private byte getByteOfIPAddress(System.Net.IPAddress address, int index)
		{
			if(address == null || index < 0 || index > 3)
			{
				return 0;
			}
			byte[] result = address.GetAddressBytes();
			if (result == null || result.Length < index)
			{
				return 0;
			}
			return result[index];
		}
		#endregion
		#region Create Measuring Zones
		/// <summary>
		/// Holds the Zones lock while removing, so it is re-entered when called from removeLane
		/// under the same lock.
		/// </summary>
		public void removeZone(int Key)
		{
			lock (tisf.Zones)
			{
				if (!tisf.validZoneKey(Key))
				{
					return;
				}
				TISF.ZoneSettings d = tisf.Zones[Key];
				// Listeners are told about the removal while the zone is still in the dictionary.
				tisf.NotifyPropertyChanged(d, "IsRemoving");
				tisf.Zones.Remove(Key);
				// Iterates over copies so the loops are unaffected if removeTrigger or
				// removeStatistics change the zone's lists.
				foreach (int tri in d.Trigger.ToList())
				{
					removeTrigger(tri);
				}
				foreach (int sta in d.Statistics.ToList())
				{
					removeStatistics(sta);
				}
				settings.BackupTISF();
			}
		}
		/// <summary>
		/// Add a new Line or Zone Settings to the TISF
		/// </summary>
		/// <param name="zoneData"></param>
		public void addZone(TISF.ZoneSettings zoneData)
		{
			lock (tisf.Zones)
			{
				// A zone whose key already exists is ignored.
				if (tisf.validZoneKey(zoneData.Key))
				{
					return;
				}
				this.tisf.addZone(zoneData);
				// The key is checked again because tisf.addZone may not have added the zone;
				// "IsNew" is raised only for an added zone.
				if (tisf.validZoneKey(zoneData.Key))
				{
					tisf.NotifyPropertyChanged(tisf.Zones[zoneData.Key], "IsNew");
				}

				settings.BackupTISF();
			}
		}
		/// <summary>
		/// Attaches a zone to THE sensor
		/// </summary>
		/// <param name="zs">Measuring zone to attach</param>
		/// <param name="s">Sensor to attach</param>
		/// <param name="tsTemplate">Template for triggers to create</param>
		/// <param name="stsTemplate">Template for statistics to create</param>
		/// <returns></returns>
		public bool AttachZone(TISF.ZoneSettings zs, TISF.SensorSettings s, TISF.TriggerSettings tsTemplate = null, TISF.StatisticsSettings stsTemplate = null)
		{
			// Returns true whenever both arguments are given, even when neither a trigger nor a
			// statistic could be added.
			if (zs == null || s == null)
			{
				return false;
			}
			var sensorData = getSensorData(s.Key);
			if (tsTemplate != null)
			{
				// A new trigger copies the template's trigger point settings, uses the sensor's
				// first free relay and a fresh key, and is bound to the zone with Lane -1.
				int relay = tisf.getFirstFreeRelay(s);
				if (tisf.canAddTrigger(sensorData, zs, relay, settings.TISFConfiguration).Item1)
				{
					TISF.TriggerSettings ts = new TISF.TriggerSettings();
					tsTemplate.TriggerPointSettings.CopyTo(ts.TriggerPointSettings);
					ts.Key = TISF.TISFSettings.findNextKey(tisf.Trigger.Keys);
					ts.TriggerPointSettings.AssignedToRelay = relay;
					ts.Sensor = s.Key;
					ts.Lane = -1;
					ts.MeasLine = zs.Key;
					addTrigger(ts);
				}
			}
			// A statistic is added only from a template and only when canAddStatistics allows it
			// for this sensor and zone.
			if (stsTemplate != null && tisf.canAddStatistics(sensorData, zs, settings.TISFConfiguration).Item1)
			{
				TISF.StatisticsSettings sts = new TISF.StatisticsSettings();
				stsTemplate.CopyTo(sts);
				sts.Key = TISF.TISFSettings.findNextKey(tisf.Statistics.Keys);
				sts.Sensor = s.Key;
				sts.Lane = -1;
				sts.MeasLine = zs.Key;
				addStatistics(sts);
			}
			return true;
		}

		/// <summary>
		/// Removes all measurement zones and settings for THE sensor
		/// </summary>
		/// <param name="zs">Measuring zone to detach</param>
		/// <param name="s">Sensor to detach</param>
		public void DetachZoneSM1(TISF.ZoneSettings zs, TISF.SensorSettings s)
		{
			// Does nothing for a missing sensor, unknown sensor data or an SMv2 sensor, because
			// the null fallback is true.
			if (getSensorData(s?.Key ?? -1)?.IsSMv2 ?? true)
			{
				return;
			}
			TISF.TISFSettings currentTISF = settings.TISF;
			List<int> trigs = new List<int>();
			// Keys are collected first and removed afterwards, so the zone's lists are not changed
			// while being enumerated.
			foreach (int triggerkey in zs.Trigger)
			{
				if (!currentTISF.validTriggerKey(triggerkey))
				{
					continue;
				}
				TISF.TriggerSettings t = currentTISF.Trigger[triggerkey];
				// Only zone-bound entries of this sensor on this zone (negative Lane) are removed.
				if (t.Sensor == s.Key && t.MeasLine == zs.Key && 0 > t.Lane)
				{
					trigs.Add(triggerkey);
				}
			}
			foreach (int tkey in trigs)
			{
				removeTrigger(tkey);
			}
			trigs.Clear();
			// The same list is reused for statistic keys after clearing.
			foreach (int statKey in zs.Statistics)
			{
				if (!currentTISF.validStatisticsKey(statKey))
				{
					continue;
				}
				TISF.StatisticsSettings t = currentTISF.Statistics[statKey];
				if (t.Sensor == s.Key && t.MeasLine == zs.Key && 0 > t.Lane)
				{
					trigs.Add(statKey);
				}
			}
			foreach (int tkey in trigs)
			{
				removeStatistics(tkey);
			}
		}
		#endregion
		#region Create Lanes
		/// <summary>
		/// Remove the lane with a key
		/// </summary>
		/// <param name="Key">Key of the lane</param>
		public void removeLane(int Key)
		{
			// Locks Lanes and then Zones; the zones attached to this lane are removed before the
			// lane itself.
			lock (tisf.Lanes)
			{
				if (!tisf.validLaneKey(Key))
				{
					return;
				}
				TISF.LaneSettings l = tisf.Lanes[Key];
				lock (tisf.Zones)
				{
					// A copied list is enumerated because removeZone deletes from tisf.Zones.
					foreach (var z in tisf.Zones.Values.ToList())
					{
						if (z.Lane == l.Key)
						{
							removeZone(z.Key);
						}
					}
				}
				tisf.NotifyPropertyChanged(l, "IsRemoving");
				tisf.Lanes.Remove(Key);
				settings.BackupTISF();
			}
		}
		/// <summary>
		/// Adds a new lane to the settings
		/// </summary>
		/// <param name="laneData"></param>
		public void addLane(TISF.LaneSettings laneData)
		{
			// Mirrors addZone: duplicates are ignored and "IsNew" is raised only when the lane was
			// really added.
			lock (tisf.Lanes)
			{
				if (tisf.validLaneKey(laneData.Key))
				{
					return;
				}
				this.tisf.addLane(laneData);
				if (tisf.validLaneKey(laneData.Key))
				{
					tisf.NotifyPropertyChanged(tisf.Lanes[laneData.Key], "IsNew");
				}
				settings.BackupTISF();
			}
		}
		/// <summary>
		/// Copies zone zs onto lane ls as a two-point line from its first and last node; returns
		/// false for an unknown lane, a zone already on ls, or any exception.
		/// </summary>
		internal bool TakeoverZone(TISF.LaneSettings ls, TISF.ZoneSettings zs, Tuple<bool, bool, bool> copyTypeMask)
		{//Tuple<Trigger, TriggerPoint, Statistic>
			try
			{
				if (!tisf.validLaneKey(ls?.Key ?? -1) || zs.Lane == ls.Key)
				{
					return false;
				}
				int newKey = TISF.TISFSettings.findNextKey(tisf.Zones.Keys);
				TISF.ZoneSettings newZone = new TISF.ZoneSettings();
				newZone.Key = newKey;
				var nodes = zs.getNodes(tisf, settings.TISFConfiguration);
				newZone.PointList.Add(PointCalc.getPointF(nodes[0]));
				newZone.PointList.Add(PointCalc.getPointF(nodes[nodes.Length - 1]));
				addZone(newZone);
				if (tisf.validZoneKey(newKey))
				{
					newZone = tisf.Zones[newKey];
					TISF.TISFSettings.AttachZone(newZone, ls);
					foreach (var s in settings.TISF.Sensors.Values)
					{
						TISF.TriggerSettings tr = null;
						TISF.StatisticsSettings st = null;
						// A trigger is copied only when both the trigger and trigger-point flags
						// are set; with Item2 false the search stops and tr stays null.
						if (copyTypeMask.Item1) ///Trigger
						{
							foreach (int triggerkey in s.Triggers)
							{
								if (!settings.TISF.validTriggerKey(triggerkey))
								{
									continue;
								}
								TISF.TriggerSettings t = settings.TISF.Trigger[triggerkey];
								// Uses the first zone-bound trigger of this sensor on the source
								// zone; statistics are chosen the same way below.
								if (t.Sensor == s.Key && t.MeasLine == zs.Key && 0 > t.Lane)
								{
									if (!copyTypeMask.Item2)
									{
										break;
									}
									tr = t;
									break;
								}
							}
						}
						if (copyTypeMask.Item3) ///Statistic
						{
							foreach (int stat in s.Statistics)
							{
								if (!settings.TISF.validStatisticsKey(stat))
								{
									continue;
								}
								TISF.StatisticsSettings t = settings.TISF.Statistics[stat];
								if (t.Sensor == s.Key && t.MeasLine == zs.Key && 0 > t.Lane)
								{
									st = t;
									break;
								}
							}
						}
						// Runs for every sensor; with both templates null it adds nothing.
						AttachZone(newZone, s, tr, st);
					}
				}
				return true;
			}
			catch { }
			return false;
		}
		/// <summary>
		/// takes all measuring zones from a lane and apply them to another + filter callbacks
		/// </summary>
		internal void TakeoverZones(TISF.LaneSettings ls, TISF.LaneSettings refls, Tuple<bool, bool, bool> copyTypeMask)
		{//Tuple<Trigger, TriggerPoint, Statistic>
			// Both lanes must exist; exceptions in the loop are swallowed and stop the remaining
			// copies.
			if (!tisf.validLaneKey(ls?.Key ?? -1) || !tisf.validLaneKey(refls?.Key ?? -1))
			{
				return;
			}
			try
			{
				// The zone list is copied first because TakeoverZone adds zones to tisf.Zones
				// during the loop.
				foreach (var z in tisf.Zones.Values.Where(a => a.Lane == refls.Key).ToList<TISF.ZoneSettings>())
				{
					TakeoverZone(ls, z, copyTypeMask);
				}
			}
			catch { }
		}
		/// <summary>
		/// Remove the zone with the defined key
		/// </summary>
		/// <param name="Key">Key of the zone</param>
		public void removeMeasuringZone(int Key, int LaneKey)
		{
			// Works on the lane's own MeasureZones under the Lanes lock; an unknown zone key only
			// redraws the lane.
			lock (tisf.Lanes)
			{
				if (!tisf.validLaneKey(LaneKey))
				{
					return;
				}
				TISF.LaneSettings l = tisf.Lanes[LaneKey];
				form.MDXControl.lanesRenderer.Invalidate(l);
				if (l.MeasureZones.ContainsKey(Key))
				{
					// The zone's triggers and statistics are removed before the zone leaves the
					// lane.
					var d = l.MeasureZones[Key];
					foreach (int tri in d.Trigger.ToList())
					{
						removeTrigger(tri);
					}
					foreach (int sta in d.Statistics.ToList())
					{
						removeStatistics(sta);
					}
					l.MeasureZones.Remove(Key);
				}
			}
		}
		#endregion
		#region Lanes Gui
		public IEnumerable<TISF.LaneSettings> GetLanesOfAssignment(LaneAssignment assignment)
		{
			// Both queries are lazy, so LaneAssignments and tisf.Lanes are read again on each
			// enumeration.
			IEnumerable<int> keys = LaneAssignments.Where(a => a.Value == assignment).Select(b => b.Key);
			return tisf.Lanes.Where(a => keys.Contains(a.Key)).Select(b => b.Value);
		}
		public bool ShowLaneAssignmentTemp
		{
			get => showLaneAssignmentTemp;
			set
			{
				// Lanes are redrawn only when the value actually changes.
				if (showLaneAssignmentTemp == value)
				{
					return;
				}
				showLaneAssignmentTemp = value;
				form.MDXControl.lanesRenderer.Invalidate(null);
			}
		}
		#endregion
	}
}
