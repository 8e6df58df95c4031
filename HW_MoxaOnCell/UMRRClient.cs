/*
 * Declares the TCPIPClient subclasses that CreateUpdate picks by mode. UMRRClient and
 * UMRRTMIBClient only name themselves, and UMRRClient fixes its Mode. TMIBClient stands for a TMIB
 * hub. It builds four UMRRTMIBClient objects as its sub-sensors, and these get no socket in this
 * code. The hub passes its channel index, status, smartcore flag, received-byte counts, serial
 * numbers, Close and Dispose on to them.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.App.Manager;
using SmartFrame.App.Forms.Controller;
using SmartFrame.Util;
using SmartFrame.App.Settings.Module.HW;

using SmartFrame.App.Forms.Connection;
using ConnState = SmartFrame.App.Forms.Connection.ConnectionState;

namespace SmartFrame.Modules.HW.MoxaOnCell
{
    public class UMRRClient : TCPIPClient, IUMRRClientConnection
    {
        public UMRRClient(MoxaOnCellSettings settings, bool isDummy = false) :
            base(settings, isDummy)
        {
            ConnectionName = nameof(UMRRClient);
        }

        public override Modes Mode => Modes.UMRRMode;
    }

    public class UMRRTMIBClient : TCPIPClient, IUMRRTMIBClientConnection
    {
        public UMRRTMIBClient(MoxaOnCellSettings settings, bool isDummy = false) :
            base(settings, isDummy)
        {
            ConnectionName = nameof(UMRRTMIBClient);
        }
    }

    public class TMIBClient : TCPIPClient, ITMIBClientConnection
    {
        /// <summary>
        /// This count sizes the sub-sensor list and sets the bounds for the sensor IDs accepted in
        /// CheckCANData and UpdateHWStatus.
        /// </summary>
        public static readonly int NOF_SENSORS_PER_TMIB = 4;
        public static readonly int NOF_TMIB = 4;
        private List<MoxaClient> sensorsAtTMIB;

        public int TMIBID => UMRRID;

        public override Modes Mode => Modes.TMIBMode;

        /// <summary>
        /// A changed index is copied to every sub-sensor, and each one is registered with
        /// ConnectionManager again; setting the same value does nothing.
        /// </summary>
        public override int ChannelIndex
        {
            get
            {
                return base.ChannelIndex;
            }
            set
            {
                if (ChannelIndex == value) return;
                base.ChannelIndex = value; 
                foreach(MoxaClient sensor in sensorsAtTMIB)
                {
                    sensor.ChannelIndex = value;
                    ConnectionManager.Instance.updateConnectionChannels(sensor);
                }
            }
        }

        public TMIBClient(MoxaOnCellSettings settings, bool isDummy = false) : 
            base(settings, isDummy)
        {
            // The hub state replaces the default one, because it carries the SubSensorStates that
            // UpdateHWStatus and DetectSerial fill in.
            DeviceState = new MoxaHWTMIBState();
            ConnectionName = nameof(TMIBClient);
            sensorsAtTMIB = new List<MoxaClient>();
            // The sub-sensors are named "ID 0" to "ID 3" and marked OPEN from the start, so their
            // state depends on data rates, not on a socket.
            for (int i = 0; i < NOF_SENSORS_PER_TMIB; i++)
            {
                MoxaClient sensor = new UMRRTMIBClient(settings, isDummy);
                sensor.ConnectionName = "ID " + i;
                sensor.ConnectionStates[0] |= ConnState.OPEN;
                sensorsAtTMIB.Add(sensor);
            }
        }

        /// <summary>
        /// For each sub-sensor with a matching SubSensorState, and only when GetDSPRate succeeds,
        /// the rates are stored. A combined rate above 0 clears ReceiveTimeout. Zero sets it and
        /// resets the serial numbers, so DetectSerial can fill them in again. Suspension mirrors
        /// the hub.
        /// </summary>
        public override void UpdateHWStatus()
        {
            base.UpdateHWStatus();
            for (int i = 0; i < NOF_SENSORS_PER_TMIB; i++)
            {
                MoxaClient client = sensorsAtTMIB[i];
                var state = DeviceState.SubSensorStates.FirstOrDefault(a => a.SensorID == i);
                if (state != null)
                {
                    var resultCP = string.Empty;
                    if (client.GetDSPRate(ref resultCP, out var rate, false))
                    {
                        state.DataRate = rate;
                        var resultCoP = string.Empty;
                        client.GetCoProcessorRate(ref resultCoP, out float rate2, false);
                        state.DataRateCoProcessor = rate2;
                        if(rate + rate2 > 0)
                            client.ConnectionStates[0] &= ~ConnState.ReceiveTimeout;
                        else
                        {
                            client.ConnectionStates[0] |= ConnState.ReceiveTimeout;
                            client.DetectedSerialID = 0;
                            state.SerialNumber = 0;
                        }
                        if (IsConnectionSuspended)
                            client.ConnectionStates[0] |= ConnState.SUSPENDED;
                        else
                            client.ConnectionStates[0] &= ~ConnState.SUSPENDED;

                        state.State = client.ConnectionStates[0];
                    }
                }
            }
            notifyConnectionStateChangeWhenChanged();
        }

        /// <summary>
        /// Sub-sensors whose smartcore message timed out have their flag cleared first. The hub
        /// then reports smartcore when it has it itself or when any sub-sensor still shows
        /// SMARTCORE_DATA_RECEIVED.
        /// </summary>
        internal override void HandleSmartcoreFlag(bool isInSmartCore)
        {
            foreach (MoxaClient client in sensorsAtTMIB)
            {
                if (client.SmartcoreMessageTimedOut)
                    client.HandleSmartcoreFlag(false);
            }
            var smartcoreIsInList = sensorsAtTMIB.Any(a => a.ConnectionStates[0].HasFlag(ConnState.SMARTCORE_DATA_RECEIVED));
            base.HandleSmartcoreFlag(isInSmartCore | smartcoreIsInList);
        }

        public override void Close()
        {
            // The hub closes first, then each sub-sensor is removed from ConnectionManager and
            // closed.
            base.Close();
            foreach (MoxaClient sensor in sensorsAtTMIB)
            {
                ConnectionManager.Instance.deregisterConnection(sensor);
                sensor.Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    foreach(MoxaClient mc in sensorsAtTMIB)
                    {
                        mc.Dispose();
                    }
                }
            }
        }

        public bool IsSensorConnected(int sensor)
        {
            // An index past the list gives false. A sensor counts as connected once CheckCANData
            // has credited it any bytes.
            if (sensorsAtTMIB.Count <= sensor)
                return false;
            return sensorsAtTMIB[sensor].ReceivedBytes > 0;
        }

        /// <summary>
        /// After the base check accepts a message, the ID from CheckUMRRID picks a sub-sensor in
        /// 0..3. That sensor is credited 11 bytes on its co-processor or main counter. Accepted
        /// messages return true even when the ID is out of range.
        /// </summary>
        protected override bool CheckCANData(SFDataItem data)
        {
            if (base.CheckCANData(data))
            {
                int sensorID = CheckUMRRID(data.Ident, true);
                if (sensorID >= 0 && sensorID < NOF_SENSORS_PER_TMIB)
                {
                    sensorsAtTMIB[sensorID].CheckForSmartcore(data.Ident);
                    if(sensorsAtTMIB[sensorID].CheckForCoProcessorChannel(data.Ident))
                        sensorsAtTMIB[sensorID].IncreaseReceivedBytesCoProcessor(11);
                    else
                        sensorsAtTMIB[sensorID].IncreaseReceivedBytes(11);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Without a CANSpecIDMapping the base detection is used. Detection stops once the hub
        /// serial is known and every sub-sensor has one.
        /// </summary>
        internal override void DetectSerial(SFDataItem data)
        {
            if(settings.CANSpecIDMapping == null)
            {
                base.DetectSerial(data);
                return;
            }
            if ((SerialNumberDetected && sensorsAtTMIB.All(a => a.DetectedSerialID != 0)))
                return;
            if (settings.CANSpecIDMapping.SerialBitMaks.ContainsKey(data.Ident))
            {
                var mask = settings.CANSpecIDMapping.SerialBitMaks[data.Ident];
                if (mask.Matches(data.Data))
                {
                    uint value = (uint)mask.GetValue(data.Data);
                    ushort deviceID = GetLookupID(data.Ident);
                    // IDs 48..51 carry the hub's own serial. IDs of 52 and up are shifted down, so
                    // 54 becomes sub-sensor 2. Lower IDs are used as the index directly, and each
                    // sub-sensor's serial is filled only while it is still 0.
                    if (CalcUtil.IsInRange(deviceID, (ushort)48, (ushort)51))//TMIB
                    {
                        DetectedSerialID = value;
                        SerialNumberDetected = true;
                        return;
                    }
                    if (deviceID >= 52) // (ushort)52..(ushort)55 senso
                    {
                        deviceID -= 52;
                    }
                    if (sensorsAtTMIB.Count > deviceID && sensorsAtTMIB[deviceID].DetectedSerialID == 0)
                    {
                        sensorsAtTMIB[deviceID].DetectSerial(data);
                        var state = DeviceState.SubSensorStates.FirstOrDefault(a => a.SensorID == deviceID);
                        if (state != null)
                        {
                            state.SerialNumber = value;
                        }
                    }
                }
            }
        }

        protected override void DetectSubtype(SFDataItem data)
        {
            // The subtype is always TMIB, whatever the data holds.
            DetectedSubtype = CANSpecInterfaceSubType.CANSpecTMIB;
        }
    }
}
