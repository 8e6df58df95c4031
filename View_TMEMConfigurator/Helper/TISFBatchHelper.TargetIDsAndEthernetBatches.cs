/*
 * Builds batches of UAT parameter messages that read and write sensor target IDs, auxiliary
 * Ethernet stream targets and Ethernet network settings. Write paths queue MessageType.Set entries
 * on BatchHelper. Load paths are split in two: a _Fill step queues MessageType.Status requests,
 * and a _GetValues step later copies the received answers into the tisf sensor settings, so the
 * requests must have been answered before _GetValues finds anything. Most public entry points
 * check the sensor key against tisf, get IDeviceSWInfo from Master's device proxy, and then choose
 * a command layout by interface ID and firmware version. The newer Ethernet write layouts chain:
 * each calls the previous one and then appends its own indices.
 */
using SmartFrame.Basic;
using SmartFrame.App;
using SmartFrame.App.Manager;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.HW.SMSEthernet;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Modules.View.TargetDraw;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
	public partial class TISFBatchHelper : IDisposable
	{
		#region Construction
		internal bool DoUpdateSensorPosition { get; set; }
		#region utils
		/// <summary>
		/// Turns a value held in tenths into a float, e.g. 125 becomes 12.5f.
		/// </summary>
		private float fromBackInt( int i ) { return i / 10.0f; }
		/// <summary>
		/// Copies the trigger settings from src into an existing target, field by field. Object
		/// class and trigger app go through their packed bit form. PredefinedTriggerApp is assigned
		/// after that conversion, so src's value is the one that remains whatever the conversion
		/// set.
		/// </summary>
		private void takeoverLoadedTPS( TriggerPointSettings target, TriggerPointSettings src )
		{
			target.AssignedToRelay = src.AssignedToRelay;
			target.SpeedDir = src.SpeedDir;

			target.SpeedMax = src.SpeedMax;
			target.SpeedMin = src.SpeedMin;

			target.TimeOffsetMax = src.TimeOffsetMax;
			target.TimeOffsetMin = src.TimeOffsetMin;

			target.ToneFrequency = src.ToneFrequency;

			target.BitsToVehicleClassListAndTriggerApp( src.GetObjectClassAndTriggerAppBits() );
			target.PredefinedTriggerApp = src.PredefinedTriggerApp;
		}
		#endregion
		#endregion

		#region Device handling
		/// <summary>
		/// Sensors are looked up before TMIBs, so a key present in both yields sensor info. A TMIB
		/// gets -1 in place of a co-processor ID, and its DeviceID is cast to int. A key found in
		/// neither returns null.
		/// </summary>
		public IDeviceSWInfo CreateDeviceInfo( int key )
		{
			if ( tisf.Sensors.ContainsKey( key ) )
			{
				var s = tisf.Sensors[key];
				return new DeviceHWInfo( key, tisf.Bus( s ), s.SensorID, s.CoProcessorID, s.UnitType );
			}
			else if ( tisf.TMIBs.ContainsKey( key ) )
			{
				var t = tisf.TMIBs[key];
				return new DeviceHWInfo( key, tisf.Bus( t ), (int)t.DeviceID, -1, t.UnitType );
			}
			return null;
		}

		#region needsTargetDeviceID
		/// <summary>
		/// Only V8 and Generic interfaces can need a target device ID, checked through
		/// needsVersionedFeatures with 301 and 500. Every other interface returns false.
		/// </summary>
		private bool needsTargetDeviceID( IDeviceSWInfo SWInfo )
		{
			switch ( SWInfo.UserIfcID )
			{
				case (int)SMSInterfaceUtils.InterfaceID.V8:
					return needsVersionedFeatures( SWInfo, 301 );

				case (int)SMSInterfaceUtils.InterfaceID.Generic:
					return needsVersionedFeatures( SWInfo, 500 ); // gleich wie bei C1x-Serie

				default:
					return false;
			}
		}
		#endregion
		#region sendSensorTargetDeviceID
		/// <summary>
		/// A clientID of 0 means "use the sensor's stored TargetDeviceID". Nothing is queued unless
		/// the sensor exists, its proxy reports SWInfo and needsTargetDeviceID agrees.
		/// </summary>
		public void sendSensorTargetDeviceID( int sKey, uint clientID = 0 )
		{
			// A null tisf makes the null-conditional yield null, and ?? true turns that into an
			// early return. A missing key returns as well.
			if ( !tisf?.Sensors.ContainsKey( sKey ) ?? true )
				return;

			var SWInfo = this.Master.GetDeviceProxy( sKey )?.SWInfo();
			if ( SWInfo == null )
				return;

			if ( !this.needsTargetDeviceID( SWInfo ) )
				return;

			if ( clientID == 0 )
				clientID = this.tisf.Sensors[sKey].TargetDeviceID;

			// The interface is derived from the unit type here, not taken from SWInfo.UserIfcID.
			var ifcID = SMSDeviceManager.UnitType2InterfaceId( SWInfo.UnitType );
			// Parameter 2000/220 carries the client ID only for non-Generic interfaces. The target
			// IP and port below are queued on every interface.
			if ( ifcID != SMSInterfaceUtils.InterfaceID.Generic )
				this.BatchHelper.AddUATToBatch( SWInfo.BusNr, SWInfo.DeviceID, 2000, 220, clientID, MessageType.Set, SWInfo, 0, ifcID );

			var s = this.tisf.Sensors[sKey];
			int command = 2026;
			// The 2026 command version is adjusted per unit type, and the same version is used for
			// both the IP and the port entry.
			int version = CommandVersionUtils.AdjustVersionFeatureLevel( SWInfo.UnitType, command );
			this.BatchHelper.AddUATToBatch( SWInfo.BusNr, SWInfo.DeviceID, command, 1, NetworkUtil.IPToUInt( s.TargetIPAddress ), MessageType.Set, SWInfo, version, ifcID );
			this.BatchHelper.AddUATToBatch( SWInfo.BusNr, SWInfo.DeviceID, command, 2, (int)s.TargetPort, MessageType.Set, SWInfo, version, ifcID );
		}
		#endregion
		#region sendSensorAuxTargetDeviceID
		/// <summary>
		/// Accepts IDs from 0x1000001 up to, but not including, 0xE0000000. So 0 and 0x1000000 are
		/// rejected, 0x1000001 passes, and 0xE0000000 is rejected.
		/// </summary>
		private bool validTargetID( uint id ) { return id < 0xE0000000 && id >= 0x1000001; }
		/// <summary>
		/// Writes, for each of the nine auxiliary streams, which client ID receives the stream and
		/// which auxiliary target it goes to. The default 0xFFFFFFFF is a sentinel rather than a
		/// usable ID.
		/// </summary>
		public void sendSensorAuxTargetDeviceID( int sKey, uint clientID = 0xFFFFFFFF )
		{
			if ( !tisf?.validSensorKey( sKey ) ?? true )
				return;

			var s = tisf.Sensors[sKey];
			// With the sentinel, the client ID comes from the sensor's TMIB, or 0 when the TMIB
			// key is not valid. Any other explicit value, including 0, is used as given.
			if ( 0xFFFFFFFF == clientID )
				clientID = (uint)(tisf.validTMIBKey( s.TMIB ) ? tisf.TMIBs[s.TMIB].ClientID : 0);

			var SWInfo = this.Master.GetDeviceProxy( sKey )?.SWInfo();
			// Only Unix-family units on Ethernet get these messages, and C2A, V3C and C201U are
			// excluded.
			if ( SWInfo == null ||
				!Unit.IsFamilyUnix(SWInfo.UnitType) ||
				UnitType.C2A == SWInfo.UnitType ||
				UnitType.V3C == SWInfo.UnitType ||
				UnitType.C201U == SWInfo.UnitType ||
				CommunicationType.ETHERNET != SWInfo.CommunicationType )
				return;

			if ( s.IsStaticIPMappingActive() ) // CollectoScope TISF14 or higher => use new static IP mapping
				return;

			// Sub-index 1 holds the stream's client ID and sub-index 2 its target. The load paths
			// read back the same 1 and 2.
			ushort PORT = 1; ushort TARGET = 2;
			// The loop runs 0 to 8 inclusive, i.e. nine streams, so StreamsTargets must hold at
			// least nine entries.
			for ( int i = 0; i <= 8/*bis 8-Plus Version lt. Code-Walkthrough*/; i++ )
			{
				// A stream not flagged SendToComHub gets client ID 0. For example, clientID 5 is
				// written only where SendToComHub is true.
				this.BatchHelper.AddUATToBatch( SWInfo.BusNr, SWInfo.DeviceID, 2025, i, s.StreamsTargets[i].SendToComHub ? clientID : 0, MessageType.Set, PORT, 0, SWInfo, 704/*bereits in 7.04 so konzipiert lt. "Auxiliary Ethernet Commands"*/, (SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value );
				uint trgt = s.StreamsTargets[i].AuxTarget;
				// An out-of-range target is sent as 0 rather than as its stored value.
				if ( !this.validTargetID( trgt ) )
					trgt = 0;
				this.BatchHelper.AddUATToBatch( SWInfo.BusNr, SWInfo.DeviceID, 2025, i, trgt, MessageType.Set, TARGET, 0, SWInfo, 704/*bereits in 7.04 so konzipiert lt. "Auxiliary Ethernet Commands"*/, (SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value );
			}
		}
		#endregion
		#region loadSensorAuxTargetsSettings_Fill
		/// <summary>
		/// Queues the Status requests that loadSensorAuxTargetsSettings_GetValues later reads, for
		/// the same nine streams.
		/// </summary>
		public void loadSensorAuxTargetsSettings_Fill( int sKey )
		{
			if ( !tisf?.validSensorKey( sKey ) ?? true )
				return;

			var SWInfo = this.Master.GetDeviceProxy( sKey )?.SWInfo();
			if ( SWInfo == null ||
				!Unit.IsFamilyUnix(SWInfo.UnitType) )
				return;

			var s = tisf.Sensors[sKey];
			var ifcID = SMSDeviceManager.UnitType2InterfaceId( SWInfo.UnitType );
			int cmd = 2025;
			int ver = CommandVersionUtils.AdjustVersionFeatureLevel( SWInfo.UnitType, cmd );
			// With no valid TMIB the client ID is 0, and then only the target sub-index is
			// requested.
			uint cliendID = (uint)(this.tisf.validTMIBKey( s.TMIB ) ? this.tisf.TMIBs[s.TMIB].ClientID : 0);
			ushort PORT = 1; ushort TARGET = 2;
			for ( int i = 0; i <= 8/*bis 8-Plus Version lt. Code-Walkthrough*/; i++ )
			{
				if ( cliendID != 0 )
					this.BatchHelper.AddUATToBatch( SWInfo.BusNr, SWInfo.DeviceID, cmd, i, 0, MessageType.Status, PORT, 0, SWInfo, ver, ifcID );
				this.BatchHelper.AddUATToBatch( SWInfo.BusNr, SWInfo.DeviceID, cmd, i, 0, MessageType.Status, TARGET, 0, SWInfo, ver, ifcID );
			}
		}
		#endregion
		#region loadSensorAuxTargetsSettings_GetValues
		/// <summary>
		/// Copies the received aux stream answers into the sensor's StreamsTargets, using the
		/// sub-indices requested by the _Fill step.
		/// </summary>
		public void loadSensorAuxTargetsSettings_GetValues( int sKey )
		{
			if ( !tisf?.validSensorKey( sKey ) ?? true )
				return;

			var s = tisf.Sensors[sKey];
			var SWInfo = this.Master.GetDeviceProxy( sKey )?.SWInfo();
			if ( SWInfo == null ||
				!Unit.IsFamilyUnix(SWInfo.UnitType) )
				return;

			uint cliendID = (uint)(this.tisf.validTMIBKey( s.TMIB ) ? this.tisf.TMIBs[s.TMIB].ClientID : 0);
			object value = null;

			for ( int i = 0; i <= 8/*bis 8-Plus Version lt. Code-Walkthrough*/; i++ )
			{
				// Cleared first, so a stream with no received answer, or with client ID 0, ends up
				// not sending to the ComHub.
				s.StreamsTargets[i].SendToComHub = false;
				// True only when the received ID equals the TMIB's client ID. For example, client
				// 5 receiving 5 gives true, while receiving 7 gives false.
				if ( cliendID != 0 && this.BatchHelper.GetReceivedUATParameterValue( SWInfo.BusNr, SWInfo.DeviceID, 2025, i, ref value/*uint64*/, 1, 0, SWInfo, 704, SMSInterfaceUtils.InterfaceID.V11 ) )
					s.StreamsTargets[i].SendToComHub = Convert.ToUInt32( value ) == cliendID;

				// If no target value was received, AuxTarget keeps its previous value. A received
				// but out-of-range value becomes 0.
				if ( this.BatchHelper.GetReceivedUATParameterValue( SWInfo.BusNr, SWInfo.DeviceID, 2025, i, ref value/*int32*/, 2, 0, SWInfo, 704, SMSInterfaceUtils.InterfaceID.V11 ) )
				{
					s.StreamsTargets[i].AuxTarget = Convert.ToUInt32( value );
					if ( !this.validTargetID( s.StreamsTargets[i].AuxTarget ) )
						s.StreamsTargets[i].AuxTarget = 0;
				}
			}
		}
		#endregion
		#endregion

		#region Ethernet handling
		/// <summary>
		/// Dispatches on the wrapper's runtime type. A wrapper that is neither a sensor nor a
		/// ComHub wrapper queues nothing.
		/// </summary>
		private void createEthernetBatch( EthernetWrapper wrapper, GlobalEthernetSettings ges )
		{
			if ( wrapper is SensorEthernetWrapper )
				createSensorEthernetBatch( wrapper as SensorEthernetWrapper, ges );
			else if ( wrapper is ComHubEthernetWrapper )
				createTMIBEthernetBatch( wrapper as ComHubEthernetWrapper, ges );
		}

		#region createSensorEthernetBatch
		/// <summary>
		/// Ethernet settings are written only when needsSMSEthernet accepts the device. The device
		/// ID passed on is always 0, with the bus taken from the proxy.
		/// </summary>
		private void createSensorEthernetBatch( SensorEthernetWrapper wrapper, GlobalEthernetSettings ges )
		{
			if ( !tisf?.validSensorKey( wrapper.Key ) ?? true )
				return; // should never happen

			var sProxy =  this.Master.GetDeviceProxy( wrapper.Key );
			var SWInfo = SmartFrame.Modules.DataPro.Commander.DeviceProxyUtil.SWInfo( sProxy );
			if ( SWInfo == null )
				return; // should also never happen

			if ( needsSMSEthernet( SWInfo ) )
				createEthernetBatchRR( SWInfo, sProxy.BusNr, 0/*always static address*/, wrapper, ges );
		}
		/// <summary>
		/// V8 is checked with 400 and Generic with 300. Every other interface falls to 600.
		/// </summary>
		private bool needsSMSEthernet( IDeviceSWInfo SWInfo )
		{
			switch ( SWInfo.UserIfcID )
			{
				case (int)SMSInterfaceUtils.InterfaceID.V8:
					return needsVersionedFeatures( SWInfo, 400 );

				case (int)SMSInterfaceUtils.InterfaceID.Generic:
					return needsVersionedFeatures( SWInfo, 300 ); // gleich wie bei C1x-Serie

				default: // UFCV lt. Code-Walkthrough
					return needsVersionedFeatures( SWInfo, 600 );
			}
		}
		#endregion

		#region createEthernetBatchRR
		/// <summary>
		/// Logs the requested changes and verifies the source address. It stops with a warning log
		/// if the new multicast group address is invalid. Only then does it queue the layout
		/// matching the interface and firmware.
		/// </summary>
		private void createEthernetBatchRR( IDeviceSWInfo SWInfo, int bus, int deviceID, EthernetWrapper wrapper, GlobalEthernetSettings ges )
		{
			writeLogSendParamters_RR( wrapper.DeviceName, deviceID, bus,
				wrapper.NetworkAddressCurrent, wrapper.NetworkAddressNew,
				wrapper.PortCurrent, wrapper.PortNew, wrapper.TargetCurrent, wrapper.TargetNew,
				ges.SubnetCurrent, ges.SubnetNew,
				ges.GatewayCurrent, ges.GatewayNew );

			// A null result from verifyEthernetAddress aborts before anything is queued, and the
			// closing network-settings log is skipped too.
			var ipAddressSource = verifyEthernetAddress( wrapper, ges );
			if ( ipAddressSource == null )
				return;
			// different default multi cast address possible from C2U: 224.0.0.183 -> 239.144.0.0 ab TISF 6.0
			if ( !NetworkUtil.IsValidMulticastAddress( ges.MCGAddressNew.AsIPAddress ) ) // takes the internal ipAddress - not just octet4
			{
				// The warning names both the rejected address and a default group address.
				string tx = string.Format(Properties.Resources.str_InvalidMulticastAddress, ges.MCGAddressNew.AsIPAddress, "239.144.0.0" );
				LogFileManager.Instance.WriteToLogFile( tx, SwitchLevel.Warning );
				return;
			}

			// The sub-builders receive SWInfo.BusNr rather than the bus argument. An interface
			// other than V11, Generic or V8 queues nothing but is still logged below.
			switch ( SWInfo.UserIfcID )
			{
				case (int)SMSInterfaceUtils.InterfaceID.V11:
					// Version ranges are tested newest first. A V11 device below 600 matches none
					// of them, so nothing is queued for it.
					if ( VersionUtil.IsVersion( SWInfo, 602, int.MaxValue ) )
						createEthernetBatchRR_12v602_A4( SWInfo, SWInfo.BusNr, 0/*always static address*/, wrapper, ges, ipAddressSource );
					else if ( VersionUtil.IsVersion( SWInfo, 601, 602 ) )
						createEthernetBatchRR_12v601_A4( SWInfo, SWInfo.BusNr, 0/*always static address*/, wrapper, ges, ipAddressSource );
					else if ( VersionUtil.IsVersion( SWInfo, 600, 601 ) )
						createEthernetBatchRR_12v600_A4( SWInfo, SWInfo.BusNr, 0/*always static address*/, wrapper, ges, ipAddressSource );
					break;

				// Generic devices always take the full 602 layout; that layout switches itself to
				// version 200 and the Generic interface.
				case (int)SMSInterfaceUtils.InterfaceID.Generic:
					createEthernetBatchRR_12v602_A4( SWInfo, SWInfo.BusNr, 0/*always static address*/, wrapper, ges, ipAddressSource );
					break;

				// V8 devices use the older 2000/2026 parameter set instead of the 2021 index
				// layout.
				case (int)SMSInterfaceUtils.InterfaceID.V8:
					createEthernetBatchRR_11( SWInfo, SWInfo.BusNr, 0/*always static address*/, wrapper, ges, ipAddressSource );
					break;
			}
			// Runs after any branch, including one that queued nothing.
			LogNetworkSettings_RR( wrapper.DeviceName, deviceID, ges, wrapper.NetworkAddressNew.AsIPAddress, wrapper.PortNew, wrapper.TargetNew );
		}
		#endregion

		#region SensorEthernetBatch
		/// <summary>
		/// Queues only values that differ from the current ones, but always appends 2000/230 last
		/// so the device applies what came before. Subnet and gateway are compared as object
		/// references, so an equal value held in a different instance is still sent. The address
		/// entry uses the verified ipAddressSource, not the wrapper's raw new address.
		/// </summary>
		private void createEthernetBatchRR_11( IDeviceSWInfo SWInfo, int bus, int deviceID, EthernetWrapper wrapper, GlobalEthernetSettings ges, IPAddress ipAddressSource )
		{
			/* Set target unit ID - must be set BEFORE UAL is changed to new address !!
			 * ohne Validatorprüfung gefunden, daher beim Einsammeln noch nachziehen
			 * 		=> (siehe View_TMEMConfigurator._getCallback_SensorEthernetSettings)
			 */
			if ( wrapper.TargetCurrent != wrapper.TargetNew )
				BatchHelper.AddUATToBatch( bus, deviceID, 2000, 220, wrapper.TargetNew, MessageType.Set, SWInfo, 0, SMSInterfaceUtils.InterfaceID.V8 );

			// if target IP address and/or port has changed
			if ( !wrapper.TargetIPNew.Equals( wrapper.TargetIPCurrent ) )
				BatchHelper.AddUATToBatch( bus, deviceID, 2026, 1, NetworkUtil.IPToUInt( wrapper.TargetIPNew ), MessageType.Set, SWInfo, 801, SMSInterfaceUtils.InterfaceID.V8 );
			// The target IP and port are compared and sent separately, so changing only the port
			// sends only 2026/2.
			if ( wrapper.TargetPortCurrent != wrapper.TargetPortNew )
				BatchHelper.AddUATToBatch( bus, deviceID, 2026, 2, wrapper.TargetPortNew, MessageType.Set, SWInfo, 801, SMSInterfaceUtils.InterfaceID.V8 );

			// if address has changed
			if ( !NetworkUtil.IsSameNetworkAddress( wrapper.NetworkAddressNew.Addr, wrapper.NetworkAddressCurrent.Addr ) )
				BatchHelper.AddUATToBatch( bus, deviceID, 2000, 231, NetworkUtil.IPToUInt( ipAddressSource ), MessageType.Set, SWInfo, 0, SMSInterfaceUtils.InterfaceID.V8 );

			// if port has changed
			if ( wrapper.PortCurrent != wrapper.PortNew )
				BatchHelper.AddUATToBatch( bus, deviceID, 2000, 232, wrapper.PortNew, MessageType.Set, SWInfo, 0, SMSInterfaceUtils.InterfaceID.V8 );

			// if subnet mask has changed
			if ( (object)ges.SubnetNew != (object)ges.SubnetCurrent )
				BatchHelper.AddUATToBatch( bus, deviceID, 2000, 233, NetworkUtil.IPToUInt( ges.SubnetNew ), MessageType.Set, SWInfo, 0, SMSInterfaceUtils.InterfaceID.V8 );

			// if gateway address has changed
			if ( (object)ges.GatewayNew != (object)ges.GatewayCurrent )
				BatchHelper.AddUATToBatch( bus, deviceID, 2000, 234, NetworkUtil.IPToUInt( ges.GatewayNew ), MessageType.Set, SWInfo, 0, SMSInterfaceUtils.InterfaceID.V8 );

			// finally make it active
			BatchHelper.AddUATToBatch( bus, deviceID, 2000, 230, 0, MessageType.Set, SWInfo, 0, SMSInterfaceUtils.InterfaceID.V8 );
		}
		/// <summary>
		/// Writes the address (indices 0–3), subnet mask (4–7) and broadcast address (8–11) one
		/// byte per index. BitConverter.GetBytes follows host byte order; on a little-endian host
		/// arr[3] is the most significant byte, so index 0 gets the first octet.
		/// </summary>
		private void createEthernetBatchRR_12v600_A4( IDeviceSWInfo SWInfo, int bus, int deviceID, EthernetWrapper wrapper, GlobalEthernetSettings ges, IPAddress ipAddressSource )
		{
			int version = 600;
			SMSInterfaceUtils.InterfaceID interfaceID = SMSInterfaceUtils.InterfaceID.V11;
			// Generic devices use version 200 and the Generic interface instead of 600 on V11.
			if ( (int)SMSInterfaceUtils.InterfaceID.Generic == SWInfo.UserIfcID ) // => 12v500 oder 12v600
			{
				version = 200;
				interfaceID = SMSInterfaceUtils.InterfaceID.Generic;
			}

			var arr = BitConverter.GetBytes( NetworkUtil.IPToInt( ipAddressSource ) );
			BatchHelper.AddUATToBatch( bus, deviceID, 2021, 0, arr[3], MessageType.Set, SWInfo, version, interfaceID );
			BatchHelper.AddUATToBatch( bus, deviceID, 2021, 1, arr[2], MessageType.Set, SWInfo, version, interfaceID );
			BatchHelper.AddUATToBatch( bus, deviceID, 2021, 2, arr[1], MessageType.Set, SWInfo, version, interfaceID );
			BatchHelper.AddUATToBatch( bus, deviceID, 2021, 3, arr[0], MessageType.Set, SWInfo, version, interfaceID );

			var mask = BitConverter.GetBytes( NetworkUtil.IPToInt( ges.SubnetNew ) );
			BatchHelper.AddUATToBatch( bus, deviceID, 2021, 4, mask[3], MessageType.Set, SWInfo, version, interfaceID );
			BatchHelper.AddUATToBatch( bus, deviceID, 2021, 5, mask[2], MessageType.Set, SWInfo, version, interfaceID );
			BatchHelper.AddUATToBatch( bus, deviceID, 2021, 6, mask[1], MessageType.Set, SWInfo, version, interfaceID );
			BatchHelper.AddUATToBatch( bus, deviceID, 2021, 7, mask[0], MessageType.Set, SWInfo, version, interfaceID );

			// ToArray makes a copy, so arr keeps the plain address bytes while net is modified.
			var net = arr.ToArray();
			// Masking keeps the network part: with a last mask byte of 0x00, any last address byte
			// becomes 0.
			for ( int i = 0; i < 4; i++ )
				net[i] = (byte)(net[i] & mask[i]);
			// Setting every host bit turns the network address into the broadcast address, e.g.
			// last byte 0x00 with mask byte 0x00 becomes 0xFF. ~ widens the byte to a negative
			// int, so & 0xFF keeps only the low eight bits. & binds tighter than |, so only the
			// inverted mask is trimmed.
			for ( int i = 0; i < 4; i++ )
				net[i] = (byte)(net[i] | (~mask[i]) & 0xFF);
			BatchHelper.AddUATToBatch( bus, deviceID, 2021, 8, net[3], MessageType.Set, SWInfo, version, interfaceID );
			BatchHelper.AddUATToBatch( bus, deviceID, 2021, 9, net[2], MessageType.Set, SWInfo, version, interfaceID );
			BatchHelper.AddUATToBatch( bus, deviceID, 2021, 10, net[1], MessageType.Set, SWInfo, version, interfaceID );
			BatchHelper.AddUATToBatch( bus, deviceID, 2021, 11, net[0], MessageType.Set, SWInfo, version, interfaceID );
		}
		/// <summary>
		/// Adds the gateway (indices 12–15) after the full 600 layout. The 0–11 entries keep the
		/// 600 (or Generic 200) version, while these carry 601 or 200.
		/// </summary>
		private void createEthernetBatchRR_12v601_A4( IDeviceSWInfo SWInfo, int bus, int deviceID, EthernetWrapper wrapper, GlobalEthernetSettings ges, IPAddress ipAddressSource )
		{
			int version = 601;
			SMSInterfaceUtils.InterfaceID interfaceID = SMSInterfaceUtils.InterfaceID.V11;
			if ( (int)SMSInterfaceUtils.InterfaceID.Generic == SWInfo.UserIfcID ) // => 12v500 oder 12v600
			{
				version = 200;
				interfaceID = SMSInterfaceUtils.InterfaceID.Generic;
			}
			createEthernetBatchRR_12v600_A4( SWInfo, bus, deviceID, wrapper, ges, ipAddressSource );

			// The gateway bytes use the same host-order reversal as the address bytes.
			var arr = BitConverter.GetBytes( NetworkUtil.IPToInt( ges.GatewayNew ) );
			BatchHelper.AddUATToBatch( bus, deviceID, 2021, 12, arr[3], MessageType.Set, SWInfo, version, interfaceID );
			BatchHelper.AddUATToBatch( bus, deviceID, 2021, 13, arr[2], MessageType.Set, SWInfo, version, interfaceID );
			BatchHelper.AddUATToBatch( bus, deviceID, 2021, 14, arr[1], MessageType.Set, SWInfo, version, interfaceID );
			BatchHelper.AddUATToBatch( bus, deviceID, 2021, 15, arr[0], MessageType.Set, SWInfo, version, interfaceID );
		}
		/// <summary>
		/// Adds the target unit ID at index 16 after the 601 layout, so one call queues indices 0
		/// to 16 in order.
		/// </summary>
		private void createEthernetBatchRR_12v602_A4( IDeviceSWInfo SWInfo, int bus, int deviceID, EthernetWrapper wrapper, GlobalEthernetSettings ges, IPAddress ipAddressSource )
		{
			int version = 602;
			SMSInterfaceUtils.InterfaceID interfaceID = SMSInterfaceUtils.InterfaceID.V11;
			if ( (int)SMSInterfaceUtils.InterfaceID.Generic == SWInfo.UserIfcID ) // => 12v500 oder 12v600
			{
				version = 200;
				interfaceID = SMSInterfaceUtils.InterfaceID.Generic;
			}
			createEthernetBatchRR_12v601_A4( SWInfo, bus, deviceID, wrapper, ges, ipAddressSource );

			// Index 16 is sent on every call, whether or not the target changed.
			BatchHelper.AddUATToBatch( bus, deviceID, 2021, 16, wrapper.TargetNew, MessageType.Set, SWInfo, version, interfaceID );
		}
		#endregion
		#endregion

		#region loadSensorEthernetSettings_Fill
		/// <summary>
		/// Entry point for requesting the sensor's current Ethernet settings, using device ID 0
		/// like the write path.
		/// </summary>
		public void loadSensorEthernetSettings_Fill( int sKey )
		{
			if ( !tisf?.validSensorKey( sKey ) ?? true )
				return;

			var SWInfo = this.Master.GetDeviceProxy( sKey )?.SWInfo();
			if ( SWInfo == null )
				return;

			if ( this.needsSMSEthernet( SWInfo ) )
				createLoadEthernetBatchRR_Fill( SWInfo, SWInfo.BusNr, 0 );
		}
		/// <summary>
		/// Uses the same interface and version selection as createEthernetBatchRR, so each device
		/// is read in the layout it was written with.
		/// </summary>
		private void createLoadEthernetBatchRR_Fill( IDeviceSWInfo SWInfo, int bus, int deviceID )
		{
			switch ( SWInfo.UserIfcID )
			{
				case (int)SMSInterfaceUtils.InterfaceID.V11:
					// V11 firmware below 600 matches no range, so no requests are queued for it.
					if ( VersionUtil.IsVersion( SWInfo, 602, int.MaxValue ) )
						createLoadEthernetBatchRR_12v602_A4_Fill( SWInfo, SWInfo.BusNr, 0 );
					else if ( VersionUtil.IsVersion( SWInfo, 601, 602 ) )
						createLoadEthernetBatchRR_12v601_A4_Fill( SWInfo, SWInfo.BusNr, 0 );
					else if ( VersionUtil.IsVersion( SWInfo, 600, 601 ) )
						createLoadEthernetBatchRR_12v600_A4_Fill( SWInfo, SWInfo.BusNr, 0 );
					break;

				case (int)SMSInterfaceUtils.InterfaceID.Generic:
					createLoadEthernetBatchRR_12v602_A4_Fill( SWInfo, SWInfo.BusNr, 0 );
					break;

				case (int)SMSInterfaceUtils.InterfaceID.V8:
					createLoadEthernetBatchRR_11_Fill( SWInfo, SWInfo.BusNr, 0 );
					break;
			}
		}
		/// <summary>
		/// Requests address (231) and port (232). Target unit ID and target IP/port are added only
		/// when needsTargetDeviceID holds. Subnet and gateway are not requested here.
		/// </summary>
		private void createLoadEthernetBatchRR_11_Fill( IDeviceSWInfo SWInfo, int bus, int deviceID )
		{
			if ( needsSMSEthernet( SWInfo ) )
			{
				BatchHelper.AddUATToBatch( bus, deviceID, 2000, 231, 0, MessageType.Status, SWInfo, 0, SMSInterfaceUtils.InterfaceID.V8 );
				BatchHelper.AddUATToBatch( bus, deviceID, 2000, 232, 0, MessageType.Status, SWInfo, 0, SMSInterfaceUtils.InterfaceID.V8 );
				if ( needsTargetDeviceID( SWInfo ) )
				{
					BatchHelper.AddUATToBatch( bus, deviceID, 2000, 220, 0, MessageType.Status, SWInfo, 0, SMSInterfaceUtils.InterfaceID.V8 );
					BatchHelper.AddUATToBatch( bus, deviceID, 2026, 1, 0, MessageType.Status, SWInfo, 801, SMSInterfaceUtils.InterfaceID.V8 );
					BatchHelper.AddUATToBatch( bus, deviceID, 2026, 2, 0, MessageType.Status, SWInfo, 801, SMSInterfaceUtils.InterfaceID.V8 );
				}
			}
		}

		/// <summary>
		/// Requests only address indices 0–3; the mask and broadcast indices are not read back.
		/// </summary>
		private void createLoadEthernetBatchRR_12v600_A4_Fill( IDeviceSWInfo SWInfo, int bus, int deviceID )
		{
			int version = 600;
			SMSInterfaceUtils.InterfaceID interfaceID = SMSInterfaceUtils.InterfaceID.V11;
			if ( (int)SMSInterfaceUtils.InterfaceID.Generic == SWInfo.UserIfcID ) // => 12v500 oder 12v600
			{
				version = 200;
				interfaceID = SMSInterfaceUtils.InterfaceID.Generic;
			}
			BatchHelper.AddUATToBatch( bus, deviceID, 2021, 0, 0, MessageType.Status, SWInfo, version, interfaceID );
			BatchHelper.AddUATToBatch( bus, deviceID, 2021, 1, 0, MessageType.Status, SWInfo, version, interfaceID );
			BatchHelper.AddUATToBatch( bus, deviceID, 2021, 2, 0, MessageType.Status, SWInfo, version, interfaceID );
			BatchHelper.AddUATToBatch( bus, deviceID, 2021, 3, 0, MessageType.Status, SWInfo, version, interfaceID );
		}
		/// <summary>
		/// Requests the same entries as the 600 layout; the gateway indices 12–15 are not read
		/// back.
		/// </summary>
		private void createLoadEthernetBatchRR_12v601_A4_Fill( IDeviceSWInfo SWInfo, int bus, int deviceID )
		{
			createLoadEthernetBatchRR_12v600_A4_Fill( SWInfo, bus, deviceID );
		}
		/// <summary>
		/// Adds the target unit ID at index 16 to the address requests, with version 602 or the
		/// Generic 200.
		/// </summary>
		private void createLoadEthernetBatchRR_12v602_A4_Fill( IDeviceSWInfo SWInfo, int bus, int deviceID )
		{
			int version = 602;
			SMSInterfaceUtils.InterfaceID interfaceID = SMSInterfaceUtils.InterfaceID.V11;
			if ( (int)SMSInterfaceUtils.InterfaceID.Generic == SWInfo.UserIfcID ) // => 12v500 oder 12v600
			{
				version = 200;
				interfaceID = SMSInterfaceUtils.InterfaceID.Generic;
			}
			createLoadEthernetBatchRR_12v601_A4_Fill( SWInfo, bus, deviceID );

			BatchHelper.AddUATToBatch( bus, deviceID, 2021, 16, 0, MessageType.Status, SWInfo, version, interfaceID );
		}
		#endregion

		#region loadSensorEthernetSettings_GetValues
		/// <summary>
		/// Reads the received Ethernet answers into the sensor's settings. It is guarded by the
		/// same key, SWInfo and needsSMSEthernet checks as the _Fill step.
		/// </summary>
		public void loadSensorEthernetSettings_GetValues( int sKey )
		{
			if ( !tisf?.validSensorKey( sKey ) ?? true )
				return;

			var SWInfo = this.Master.GetDeviceProxy( sKey )?.SWInfo();
			if ( SWInfo == null )
				return;

			if ( needsSMSEthernet( SWInfo ) )
				loadEthernetBatchRR_GetValues( SWInfo, tisf.Sensors[sKey] );
		}
		/// <summary>
		/// Dispatches to the reader matching the layout that the _Fill step requested, using the
		/// same version ranges.
		/// </summary>
		private void loadEthernetBatchRR_GetValues( IDeviceSWInfo SWInfo, SensorSettings s )
		{
			switch ( SWInfo.UserIfcID )
			{
				case (int)SMSInterfaceUtils.InterfaceID.V11:
					if ( VersionUtil.IsVersion( SWInfo, 602, int.MaxValue ) )
						loadEthernetBatchRR_12v602_A4_GetValues( SWInfo, s );
					else if ( VersionUtil.IsVersion( SWInfo, 601, 602 ) )
						loadEthernetBatchRR_12v601_A4_GetValues( SWInfo, s );
					else if ( VersionUtil.IsVersion( SWInfo, 600, 601 ) )
						loadEthernetBatchRR_12v600_A4_GetValues( SWInfo, s );
					break;

				case (int)SMSInterfaceUtils.InterfaceID.Generic:
					loadEthernetBatchRR_12v602_A4_GetValues( SWInfo, s );
					break;

				case (int)SMSInterfaceUtils.InterfaceID.V8:
					// V8 is gated by needsSMSEthernet again before its values are read.
					if ( needsSMSEthernet( SWInfo ) )
						loadEthernetBatchRR_11_GetValues( SWInfo, s );
					break;
			}
		}
		#endregion
	}
}
