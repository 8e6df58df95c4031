/*
 * Describes one download target, built either from a bus device or from an Ethernet download
 * server, and checks whether an update meta file suits its download type. Equality and hashing use
 * Key, DeviceID, BusNr, UnitType and CommunicationType, and ignore Name, DownloadType and
 * serverAddress. The server address is set by the server constructor or later by
 * checkSetServerAddress.
 */
using System;
using System.Collections.Generic;

namespace SmartFrame.Modules.View.SMSDownload
{
	public class DownloadDevice : IEquatable<DownloadDevice>
	{
		public int Key;

		/// <summary>
		/// Neither constructor sets DeviceID, so it stays 0 unless assigned elsewhere, yet it still
		/// takes part in equality.
		/// </summary>
		public int DeviceID;

		public int BusNr;

		public UnitType UnitType;

		public SmartFrame.Basic.Download.DownloadDeviceType DownloadType;

		public CommunicationType CommunicationType;

		public string Name;

		public SmartFrame.Basic.NetworkAddress serverAddress;

		internal static readonly KeyValuePair<string, DownloadDevice> DummyDownloadDestination = new KeyValuePair<string, DownloadDevice>(SmartFrame.Modules.View.SMSDownload.Properties.Resources.cbDownloadDst, null);

		internal static readonly KeyValuePair<string, DownloadDevice> EmptyDownloadDevice = new KeyValuePair<string, DownloadDevice>(string.Empty, null);

		public DownloadDevice(IDevice dev, SmartFrame.Basic.Download.DownloadDeviceType type)
		{
			// The cast is unchecked, so a device that is not an IBusDevice throws
			// InvalidCastException here.
			IBusDevice busDevice = (IBusDevice)dev;
			Key = busDevice.Key;
			BusNr = busDevice.BusNr;
			UnitType = dev.UnitType;
			CommunicationType = dev.CommunicationType;
			DownloadType = type;
			Name = busDevice.Name;
		}

		public DownloadDevice(SmartFrame.Basic.Download.EthernetDownloadServer eds)
		{
			Key = eds.Id;
			// BusNr, UnitType and CommunicationType are fixed and DeviceID stays 0, so two
			// server-built devices are equal exactly when their Keys (server Ids) match.
			BusNr = 555;
			UnitType = UnitType.TRUGRD;
			CommunicationType = CommunicationType.ETHERNET;
			DownloadType = eds.Type;
			Name = "TRUGRD";
			serverAddress = eds.Address;
		}

		public override bool Equals(object obj)
		{
			if (obj == null || !(obj is DownloadDevice))
			{
				return false;
			}
			return Equals(obj as DownloadDevice);
		}

		public bool Equals(DownloadDevice other)
		{
			if (other == null)
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			return Key == other.Key && DeviceID == other.DeviceID && BusNr == other.BusNr && UnitType == other.UnitType && CommunicationType == other.CommunicationType;
		}

		public override int GetHashCode()
		{
			// Hashes an anonymous object over the same five fields that Equals compares, so equal
			// devices get equal hash codes.
			return new { Key, DeviceID, BusNr, UnitType, CommunicationType }.GetHashCode();
		}

		public bool IsCompatibleMetaFile(SmartFrame.Basic.Download.UpdateMetaFile metaFile)
		{
			return IsTypeCompatible(DownloadType, metaFile);
		}

		public static bool IsTypeCompatible(SmartFrame.Basic.Download.DownloadDeviceType type, SmartFrame.Basic.Download.UpdateMetaFile metaFile)
		{
			if (metaFile == null)
			{
				return false;
			}
			// TDAX and TRUGRD need the matching meta file subtype: a failed cast gives null, and
			// the == true check turns that into false.
			switch (type)
			{
			case SmartFrame.Basic.Download.DownloadDeviceType.Camera:
				return metaFile.IsCameraUpdate;
			case SmartFrame.Basic.Download.DownloadDeviceType.TDAX:
				return (metaFile as SmartFrame.Basic.Download.TDAXMetaFile)?.IsValidType == true;
			case SmartFrame.Basic.Download.DownloadDeviceType.TRUGRD:
				return (metaFile as SmartFrame.Basic.Download.COMHubMetaFile)?.IsCOMHubUpdate == true;
			default:
				return false;
			}
		}

		public void checkSetServerAddress(List<SmartFrame.Basic.Download.EthernetDownloadServer> knownServers)
		{
			// A null list clears the address, but a list with no match keeps the current one. Of
			// several matches, the first one wins.
			if (knownServers == null)
			{
				serverAddress = null;
				return;
			}
			foreach (SmartFrame.Basic.Download.EthernetDownloadServer knownServer in knownServers)
			{
				if (DownloadType == knownServer.Type && Key == knownServer.Id)
				{
					serverAddress = knownServer.Address;
					break;
				}
			}
		}
	}
}
