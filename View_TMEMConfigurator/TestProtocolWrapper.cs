/*
 * Tracks one device seen on a CAN bus, holding its configured identity (DeviceID, Bus, Key, Name)
 * next to the values detection reported. It keeps a DeviceErrorStates flag set in step with
 * mismatches, timeouts and missing replies. Each setter raises property-changed only on a real
 * change, and the setters for compared values recompute their error flag through SetErrorState.
 * TMIBTestProtocolWrapper extends this for TMIB units: it is seeded either from settings or from
 * an interpreted channel. Each of its Update calls then feeds received data into the detected
 * values, the status and the liveness ticks.
 */
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Modules.DataPro.Interpretation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    public class TestProtocolWrapper : SmartFrame.Basic.INotifyPropertyChangedImpl
    {
        /// <summary>
        /// A new Guid is made for each instance, so two wrappers for the same device still differ.
        /// </summary>
        public Guid GUID { get; } = Guid.NewGuid();
        private int key = -1;
        public int Key { get { return key; } set { if (key == value) return; key = value; NotifyPropertyChanged(nameof(Key)); } }

        private int deviceID = -1;
        /// <summary>
        /// WrongID is set only when a detected ID is known and differs from this one. For example,
        /// DeviceID 5 with detected 7 sets it, and a detected value of -1 clears it.
        /// </summary>
        public int DeviceID { get { return deviceID; } set { if (deviceID == value) return; deviceID = value; SetErrorState(detectedDeviceID != -1 && detectedDeviceID != DeviceID, DeviceErrorStates.WrongID); NotifyPropertyChanged(nameof(DeviceID)); } }
        private int detectedDeviceID = -1;
        public int DetectedDeviceID { get { return detectedDeviceID; }
            set {
                if (detectedDeviceID == value)
                    return;
                detectedDeviceID = value;
                // Only 0..255 is kept; anything outside that range, such as 300 or -5, is stored
                // as -1, meaning not detected.
                if (-1 > detectedDeviceID)
                    detectedDeviceID = -1;
                if (detectedDeviceID > 255)
                    detectedDeviceID = -1;
                SetErrorState(detectedDeviceID != -1 && detectedDeviceID != DeviceID, DeviceErrorStates.WrongID);
                NotifyPropertyChanged(nameof(DetectedDeviceID)); } }

        private UnitType detectedUnitType = UnitType.Unknown;
        public UnitType DetectedUnitType { get { return detectedUnitType; } set { if (detectedUnitType != value) { detectedUnitType = value; NotifyPropertyChanged(nameof(DetectedUnitType)); } } }

        private int bus = -1;
        /// <summary>
        /// WrongBus needs both buses known (not -1) and different; the DetectedBus setter applies
        /// the same rule.
        /// </summary>
        public int Bus { get { return bus; } set { if (bus != value) { bus = value; NotifyPropertyChanged(nameof(Bus)); SetErrorState(DetectedBus != -1 && Bus != -1 && (DetectedBus != Bus), DeviceErrorStates.WrongBus); } } }
        private int detectedBus = -1;
        public int DetectedBus { get { return detectedBus; } set { if (detectedBus != value) { detectedBus = value; NotifyPropertyChanged(nameof(DetectedBus)); SetErrorState(DetectedBus != -1 && Bus != -1 && (DetectedBus != Bus), DeviceErrorStates.WrongBus); } } }

        private string name = string.Empty;
        /// <summary>
        /// An empty name falls back to the serial in hex, so serial 4660 gives "0x1234". With
        /// serial 0 it falls back to "Device-XX". Setting Name to an empty string restores the
        /// fallback.
        /// </summary>
        public string Name { get { return name == string.Empty ? (DeviceSerial != 0 ? $"0x{DeviceSerial.ToString("X")}" : DefaultDeviceName) : name; } set { if (name == value) return; name = value; NotifyPropertyChanged(nameof(Name)); } }
        private const string DefaultDeviceName = "Device-XX";
        private uint deviceSerial = 0;
        public uint DeviceSerial { get { return deviceSerial; } set { { if (deviceSerial != value) { deviceSerial = value; NotifyPropertyChanged(nameof(DeviceSerial)); } } } }

        DeviceErrorStates errorStates = DeviceErrorStates.None;
        public DeviceErrorStates ErrorStates { get { return errorStates; } set { if (errorStates != value) { errorStates = value; NotifyPropertyChanged(nameof(ErrorStates)); } } } 

        public void UpdateTick()
        {
            // IsAlive measures against this stamp, so each message that should keep the device
            // alive must call this method.
            TickCount = Environment.TickCount;
        }
        private int tickCount = int.MinValue;
        public int TickCount { get { return tickCount; } set { if (value == tickCount) return; tickCount = value; NotifyPropertyChanged(nameof(TickCount)); } }
        public bool IsAlive { get { return !ThreadUtils.TimeoutOccured(TickCount, 4800); } }
        public virtual void ForceAliveCheck()
        {
           
            // IsDead changes only here in this file, not when the tick changes. Raising
            // IsDetectionComplete makes bound views read it again as well.
            SetErrorState(!IsAlive, DeviceErrorStates.IsDead); NotifyPropertyChanged("IsDetectionComplete");
        }

        private bool isActive = true;
        public bool IsActive { get { return isActive; } set { if (isActive == value) return; isActive = value; NotifyPropertyChanged(nameof(IsActive)); } }

        private int noReplyCounter = 0;
        /// <summary>
        /// Values are clamped to 0..4, and NoReplyReceived is set once the counter reaches 4. Four
        /// missed replies in a row count 1, 2, 3, 4 and set the flag; a fifth stays at 4 with no
        /// notification.
        /// </summary>
        public int NoReplyCounter { get { return noReplyCounter; } set { var val = Math.Min(Math.Max(0, value), 4); if (noReplyCounter != val) { noReplyCounter = val; NotifyPropertyChanged(nameof(NoReplyCounter)); SetErrorState(val > 3, DeviceErrorStates.NoReplyReceived); } } }
        public void ReplyReceived(bool replyReceived)
        {
            // A device already flagged IsDead resets the counter, so it does not also build up
            // NoReplyReceived; a received reply resets it as well.
            if (ErrorStates.HasFlag(DeviceErrorStates.IsDead) | replyReceived)
                NoReplyCounter = 0;
            else
                NoReplyCounter++;
        }
        private bool useForPlanning = true;
        public bool UseForPlanning { get { return useForPlanning; } set { if (useForPlanning != value) { useForPlanning = value; NotifyPropertyChanged(nameof(UseForPlanning)); } } }
        bool isManualSelection = false;
        public bool IsManualSelection { get { return isManualSelection; } set { if (isManualSelection != value) { isManualSelection = value; NotifyPropertyChanged(nameof(IsManualSelection)); } } }

        public void SetErrorState(bool set, DeviceErrorStates state)
        {
            // Both branches go through the ErrorStates setter, so listeners are notified only when
            // a flag actually changes.
            if (set)
                ErrorStates |= state;
            else
                ErrorStates &= ~state;
        }


        /// <summary>
        /// Lists the detected parts still missing, using the same four checks as
        /// IsDetectionComplete, and returns an empty string when none are missing even if a prefix
        /// was asked for. With both options, name "TM1", bus 2, ID 7 and only the serial missing,
        /// the result is "- TM1:  CAN2, Dev  7 " followed by the serial resource text.
        /// </summary>
        public virtual string GetIncompleteDetectionString(bool withPrefix, bool withBusAndID)
        {
            var errors = new List<string>();
            if (DetectedDeviceID == -1)
                errors.Add(Properties.Resources.str_Device_ID);
            if (DetectedBus == -1)
                errors.Add(Properties.Resources.str_Bus);
            if (DetectedUnitType == UnitType.Unknown)
                errors.Add(Properties.Resources.str_Type);
            if (DeviceSerial == 0)
                errors.Add(Properties.Resources.str_Serial);

            string prefix = withPrefix ? $"- {Name}: " : string.Empty;
            prefix += withBusAndID ? $" CAN{DetectedBus}, Dev{ DetectedDeviceID.ToString().PadLeft(3)} " : string.Empty ;

            return errors.Count != 0 ? $"{prefix}{string.Join(", ", errors)}" : string.Empty;
        }

        public virtual bool IDsMatch { get { return DeviceID == DetectedDeviceID; } }

        public virtual bool IsDetectionComplete { get { return HasValidConnection && DetectedUnitType != UnitType.Unknown && DeviceSerial != 0; } }

        public bool HasValidConnection { get { return DetectedDeviceID != -1 && DetectedBus != -1; } }


        public virtual IDeviceSWInfo ToDeviceInfo(UnitType? overrideType = null)
        {
            // Key is used when set and the serial otherwise. Casting a uint serial above
            // int.MaxValue to int wraps it to a negative number in the default unchecked context.
            // overrideType replaces the detected unit type when it is given.
            return new DeviceHWInfo((int)((Key == -1) ? DeviceSerial : (uint)Key), DetectedBus , DetectedDeviceID, -1, overrideType.HasValue ? overrideType.Value : DetectedUnitType);

        }
    }


    public class TMIBTestProtocolWrapper : TestProtocolWrapper
    {
        private OriginalTMIBValues originalValues = new OriginalTMIBValues();
        public OriginalTMIBValues OriginalValues { get { return originalValues; } set { originalValues = value; } }


        int currentNrAssignedSensors = -1;
        public int CurrentNrAssignedSensors { get { return currentNrAssignedSensors; } set { currentNrAssignedSensors = value; } }

        int currentNrConnectedSensors = -1;
        public int CurrentNrConnectedSensors { get { return currentNrConnectedSensors; } set { currentNrConnectedSensors = value; } }

        ObservableList<Guid> assignedSensors = new ObservableList<Guid>();
        public ObservableList<Guid> AssignedSensors { get { return assignedSensors; } set { if (assignedSensors == value) return; assignedSensors = value; NotifyPropertyChanged(nameof(AssignedSensors)); } }

        TMIB_STATUS_TAG tmibStatus = new TMIB_STATUS_TAG();
        public TMIB_STATUS_TAG TMIBStatus { get { return tmibStatus; } set { if (tmibStatus == value) return; tmibStatus = value; NotifyPropertyChanged(nameof(TMIBStatus)); } }

        private int lastReceivedV2InfoTick = int.MinValue;
        /// <summary>
        /// Uses its own tick, refreshed only by V2 info, with a 1200 ms limit rather than the 4800
        /// ms used by IsAlive.
        /// </summary>
        public bool IsV2Alive { get { return !ThreadUtils.TimeoutOccured(LastReceivedV2InfoTick, 1200); } }
        public bool IsMoxa { get { return DetectedUnitType == UnitType.ClientAdapter; } }

        private void UpdateLastReceivedV2InfoTick()
        {
            LastReceivedV2InfoTick = Environment.TickCount;
        }

        public int LastReceivedV2InfoTick { get { return lastReceivedV2InfoTick; } set { lastReceivedV2InfoTick = value; } }
        DefinedValue<bool> detetedIsClient = new DefinedValue<bool>(true, false);
        public DefinedValue<bool> DetectedIsClient { get { return detetedIsClient; } set { if (detetedIsClient == value) return; detetedIsClient = value; NotifyPropertyChanged(nameof(DetectedIsClient)); } }
        /// <summary>
        /// A unit detected as ClientAdapter counts as complete even without a serial, bus or ID.
        /// </summary>
        public override bool IsDetectionComplete { get { return IsMoxa || base.IsDetectionComplete; } }
        public TMIBTestProtocolWrapper() : base() { }
        /// <summary>
        /// Only the configured values are filled in here; the detected ID and bus stay at -1, so
        /// WrongID and WrongBus stay clear until detection. An empty HMIName leaves Name on its
        /// fallback.
        /// </summary>
        public TMIBTestProtocolWrapper(SmartFrame.Modules.View.TMEMConfigurator.TISF.TMIBSettings tmib, int bus) : base()
        {
            DeviceID = tmib.DeviceID;
            Bus = bus;
            DeviceSerial = tmib.SerialNumberAsUint;
            Key = tmib.Key;
            Name = tmib.HMIName;
            IsActive = tmib.IsActive;
            if (tmib.IsMoxa)
            {
                // Presetting the type makes IsDetectionComplete true right away. Later status or
                // V2 messages keep this type, because they fill DetectedUnitType only while it is
                // Unknown.
                DetectedUnitType = UnitType.ClientAdapter;
            }
        }
        /// <summary>
        /// Configured and detected values come from the same channel, so they match from the start.
        /// The preset TrackingModule type is never replaced by later updates.
        /// </summary>
        public TMIBTestProtocolWrapper(IInterpretedChannel channel)
        {
            DeviceID = channel.Source;
            Bus = channel.Bus;
            DetectedUnitType = UnitType.TrackingModule;
            Update(channel);
        }
        /// <summary>
        /// Counts as a V2 info arrival: it records the given bus and ID as detected and refreshes
        /// both the V2 tick and the liveness tick.
        /// </summary>
        public void Update(uint serialNumber, int bus, int devID)
        {
            DetectedDeviceID = (int)devID;
            DetectedBus = bus;
            UpdateTMIBv2Infos();
            UpdateTick();
        }
        public void Update(IInterpretedChannel channel)
        {
            DetectedDeviceID = (int)channel.Source;
            DetectedBus = channel.Bus;

            // The detected ID and bus are updated for any channel, but only TMIB_STATUS and
            // TMIB_V2_INFOS reach UpdateTick. Other channel types therefore do not keep the device
            // alive.
            if (channel.InterpretationType == InterpretationTypes.TMIB_STATUS)
                UpdateTMIBStatus(channel);

            else if (channel.InterpretationType == InterpretationTypes.TMIB_V2_INFOS)
                UpdateTMIBv2Infos(channel);

            else
                return;

            UpdateTick();


        }


        private void UpdateTMIBStatus(IInterpretedChannel channel)
        {
            if (channel.InterpretationType != InterpretationTypes.TMIB_STATUS)
                return;

            TMIBStatus.Update(channel, ulong.MaxValue);
            DeviceSerial = (uint)TMIBStatus.SerialNb;
            // WrongFirmware is recomputed on every status message, so it clears again once the
            // status stops reporting an internal firmware.
            SetErrorState(TMIBStatus.IsInternalFirmwareVersion, DeviceErrorStates.WrongFirmware);
            if (DetectedUnitType == UnitType.Unknown)
                DetectedUnitType = TMIBStatus.UnitType;

        }

        private void UpdateTMIBv2Infos(IInterpretedChannel channel)
        {
            if (channel.InterpretationType != InterpretationTypes.TMIB_V2_INFOS)
                return;

            UpdateTMIBv2Infos();
        }
        private void UpdateTMIBv2Infos()
        {
            // V2 info arriving for a unit with no known type marks it as ADMIndAdapter; a type
            // that is already known is kept.
            if (DetectedUnitType == UnitType.Unknown)
                DetectedUnitType = UnitType.ADMIndAdapter;

            UpdateLastReceivedV2InfoTick();
        }

        public static Dictionary<int, int> GetOrgSensorsAtTMIBs(IDictionary<uint, TMIBTestProtocolWrapper> wrapper)
        {
            // The result is keyed by each wrapper's Key, not by the dictionary's uint key.
            // ToDictionary throws ArgumentException if two wrappers share a Key, for example two
            // with Key -1.
            return wrapper.Values.ToDictionary(a => a.Key, b => b.OriginalValues.SensorCount.Value);
        }
    }
}
