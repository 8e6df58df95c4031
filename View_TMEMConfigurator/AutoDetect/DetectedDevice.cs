/*
 * Keeps two sides of a device in one object: what the configuration expects (DeviceID, Bus, Key,
 * Name) and what detection reported (DetectedDeviceID, DetectedBus, DetectedUnitType,
 * DeviceSerial). Each setter of a paired value recomputes the matching ErrorStates flag through
 * SetErrorState, so WrongID and WrongBus follow whichever side changes last. Liveness comes from a
 * TickCount stamp set by UpdateTick; IsAlive is computed on each read, and ForceAliveCheck is what
 * turns a lapse into the IsDead flag. NoReplyCounter, fed by ReplyReceived, raises NoReplyReceived
 * once it passes the batch threshold. IsDetectionComplete, GetIncompleteDetectionString and
 * ToDeviceInfo read the detected side to report progress or build a DeviceHWInfo.
 */
using System;
using System.Collections.Generic;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;

namespace SmartFrame.Modules.View.TMEMConfigurator.AutoDetect
{
    public class DetectedDevice : INotifyPropertyChangedImpl
    {
        /// <summary>
        /// Master may be null; DetectedTMIB always passes null, and DetectedSensor guards its use
        /// with a null-conditional call.
        /// </summary>
        public DetectedDevice(View_TMEMConfigurator master = null)
        {
            Master = master;
        }

        protected View_TMEMConfigurator Master { get; set; }

        /// <summary>
        /// -1 means no key is assigned; ToDeviceInfo then falls back to the serial as the
        /// identifier.
        /// </summary>
        private int key = -1;
        public int Key
        {
            get { return key; }
            set
            {
                if (key == value)
                    return;
                key = value;
                NotifyPropertyChanged("Key");
            }
        }

        private int deviceID = -1;
        public int DeviceID
        {
            get { return deviceID; }
            set
            {
                if (deviceID == value)
                    return;
                deviceID = value;
                // WrongID is only set once detection has reported an ID; while DetectedDeviceID is
                // -1 the flag is cleared. Example: DeviceID 5 with detected 7 sets it, and
                // changing DeviceID to 7 clears it again.
                SetErrorState(((DetectedDeviceID != -1) && (DetectedDeviceID != DeviceID)), DeviceErrorStates.WrongID);

                NotifyPropertyChanged("DeviceID");
            }
        }

        private int detectedDeviceID = -1;
        public int DetectedDeviceID
        {
            get { return detectedDeviceID; }
            set
            {
                if (detectedDeviceID == value)
                    return;
                detectedDeviceID = value;
                // Any detected value outside -1..255 collapses to -1, the "not detected" marker,
                // so 300 or -5 both read back as -1 and HasValidConnection turns false.
                if (-1 > detectedDeviceID)
                {
                    detectedDeviceID = -1;
                }
                if (255 < detectedDeviceID)
                {
                    detectedDeviceID = -1;
                }
                SetErrorState(((DetectedDeviceID != -1) && (DetectedDeviceID != DeviceID)), DeviceErrorStates.WrongID);

                NotifyPropertyChanged("DetectedDeviceID");
            }
        }

        private UnitType detectedUnitType = UnitType.Unknown;
        public UnitType DetectedUnitType
        {
            get { return detectedUnitType; }
            set
            {
                if (detectedUnitType == value)
                    return;
                detectedUnitType = value;
                NotifyPropertyChanged("DetectedUnitType");
            }
        }

        private int bus = -1;
        public int Bus
        {
            get { return bus; }
            set
            {
                if (bus == value)
                    return;
                bus = value;
                NotifyPropertyChanged("Bus");
                // Unlike WrongID, WrongBus needs both sides known; a configured bus of -1 never
                // flags a mismatch.
                SetErrorState(((DetectedBus != -1) && (Bus != -1) && (DetectedBus != Bus)), DeviceErrorStates.WrongBus);
            }
        }

        private int detectedBus = -1;
        public int DetectedBus
        {
            get { return detectedBus; }
            set
            {
                if (detectedBus == value)
                    return;
                detectedBus = value;
                NotifyPropertyChanged("DetectedBus");
                SetErrorState(((DetectedBus != -1) && (Bus != -1) && (DetectedBus != Bus)), DeviceErrorStates.WrongBus);
            }
        }

        private string name = string.Empty;
        public string Name
        {
            get
            {
                // An empty name falls back to the serial in hex, e.g. serial 4660 gives "0x1234";
                // with serial 0 it gives DefaultDeviceName. Setting Name back to empty restores
                // this fallback.
                if (name == string.Empty)
                {
                    if (DeviceSerial != 0)
                        return "0x" + DeviceSerial.ToString("X");
                    return DefaultDeviceName;
                }
                return name;
            }
            set
            {
                if (name == value)
                    return;
                name = value;
                NotifyPropertyChanged("Name");
            }
        }

        /// <summary>
        /// unique GUID, never persisted
        /// </summary>
        public Guid GUID { get; } = Guid.NewGuid();

        private uint deviceSerial = 0;

        public uint DeviceSerial
        {
            get { return deviceSerial; }
            set
            {
                if (deviceSerial != value)
                {
                    deviceSerial = value;
                    NotifyPropertyChanged("DeviceSerial");
                }
            }
        }

        /// <summary>
        /// Hex without a prefix, e.g. 4660 gives "1234"; this property raises no change
        /// notification of its own.
        /// </summary>
        public string DeviceSerialAsString
        {
            get
            {
                return string.Format("{0:X}", DeviceSerial);
            }
        }

        /// <summary>
        /// Bit flags combined with | and cleared with &amp;~ in SetErrorState; several faults can
        /// be set at once.
        /// </summary>
        private DeviceErrorStates errorStates = DeviceErrorStates.None;
        public DeviceErrorStates ErrorStates
        {
            get { return errorStates; }
            set
            {
                if (errorStates != value)
                {
                    errorStates = value;
                    NotifyPropertyChanged("ErrorStates");
                }
            }
        }

        /// <summary>
        /// Stamps the current Environment.TickCount; IsAlive measures its timeout from this stamp,
        /// so every accepted message from the device should call it.
        /// </summary>
        public void UpdateTick()
        {
            TickCount = Environment.TickCount;
        }

        /// <summary>
        /// int.MinValue marks a device that has never been stamped by UpdateTick.
        /// </summary>
        private int tickCount = int.MinValue;
        public int TickCount
        {
            get { return tickCount; }
            set
            {
                if (value == tickCount)
                    return;
                tickCount = value;
                NotifyPropertyChanged("TickCount");
            }
        }

        public bool IsAlive
        {
            get
            {
                // Recomputed on each read from the stamp with a 4800 timeout; since it raises no
                // event, ForceAliveCheck has to be called to push the result into ErrorStates.
                return !ThreadUtils.TimeoutOccured(TickCount, 4800);
            }
        }

        public virtual void ForceAliveCheck()
        {
            SetErrorState(!IsAlive, DeviceErrorStates.IsDead);
            // IsDetectionComplete depends on IsAlive, which has no notification of its own, so it
            // is announced here after the liveness flag is refreshed.
            NotifyPropertyChanged("IsDetectionComplete");
        }

        private bool isActive = true;
        public bool IsActive
        {
            get { return isActive; }
            set
            {
                if (isActive == value)
                    return;
                isActive = value;
                NotifyPropertyChanged("IsActive");
            }
        }

        private int noReplyCounter = 0;

        public int NoReplyCounter
        {
            get { return noReplyCounter; }
            set
            {
                // Clamped to 0..threshold+1: one step past the threshold is enough to raise the
                // flag, and further misses leave the value unchanged so no more notifications
                // fire. With a threshold of 3 the counter goes 0,1,2,3,4 and stays at 4, setting
                // NoReplyReceived at 4.
                int val = Math.Min(Math.Max(0, value), ParameterBatchHelper.BadConnectionThreashold + 1);
                if(noReplyCounter != val)
                {
                    noReplyCounter = val;
                    NotifyPropertyChanged("NoReplyCounter");
                    SetErrorState(noReplyCounter > ParameterBatchHelper.BadConnectionThreashold, DeviceErrorStates.NoReplyReceived);
                }
            }
        }


        /// <summary>
        /// dont use property, to react on events if is recovered
        /// </summary>
        /// <param name="replyReceived"></param>
        public void ReplyReceived(bool replyReceived)
        {
            // A reply, or a device already flagged IsDead, resets the counter to 0, which clears
            // NoReplyReceived; so a dead device is reported only as dead, not also as silent.
            if(ErrorStates.HasFlag(DeviceErrorStates.IsDead) || replyReceived )
                NoReplyCounter = 0;
            else
                ++ NoReplyCounter;
        }

        private bool useForPlanning = true;
        public bool UseForPlanning
        {
            get { return useForPlanning; }
            set
            {
                if(useForPlanning != value)
                {
                    useForPlanning = value;
                    NotifyPropertyChanged("UseForPlanning");
                }
            }
        }

        private bool isManualSelection = false;
        public bool IsManualSelection
        {
            get { return isManualSelection; }
            set
            {
                if(isManualSelection != value)
                {
                    isManualSelection = value;
                    NotifyPropertyChanged("IsManualSelection");
                }
            }
        }

        /// <summary>
        /// Goes through the ErrorStates setter, so a change notification is raised only when the
        /// combined flag value actually changes.
        /// </summary>
        public void SetErrorState(bool set, DeviceErrorStates state)
        {
            if(set)
                ErrorStates |= state;
            else
                ErrorStates &= ~state;
        }

        protected string GetDetectedDevicePrefix(bool withPrefix, bool withBusAndID)
        {
            // With both options on, Name "S1", bus 1 and ID 7 give "- S1:  CAN1, Dev  7 "; the ID
            // is padded to three characters.
            return (withPrefix ? "- " + Name + ": " : string.Empty) +
                   (withBusAndID ? $" CAN{DetectedBus}, Dev{DetectedDeviceID.ToString().PadLeft(3)} " : string.Empty);
        }

        public virtual string GetIncompleteDetectionString(bool withPrefix, bool withBusAndID)
        {
            List<string> toDetect = new List<string>();
            // Each check tests a field against its "not yet detected" sentinel (-1, Unknown, 0);
            // the prefix is only added when something is missing, so an empty result means the
            // base fields are all known.
            if(DetectedDeviceID == -1) toDetect.Add(TMEMConfigurator.Properties.Resources.str_Device_ID);
            if(DetectedBus == -1) toDetect.Add(TMEMConfigurator.Properties.Resources.str_Bus);
            if(DetectedUnitType == UnitType.Unknown) toDetect.Add(TMEMConfigurator.Properties.Resources.str_Type);
            if(DeviceSerial == 0) toDetect.Add(TMEMConfigurator.Properties.Resources.str_Serial);

            var prefix = GetDetectedDevicePrefix(withPrefix, withBusAndID);
            return toDetect.Count > 0 ? prefix + string.Join(", ", toDetect) : string.Empty;
        }

        public virtual bool IDsMatch
        {
            get
            {
                // Compares configured and detected ID directly, so two unset values (-1 and -1)
                // count as a match.
                return DeviceID == DetectedDeviceID;
            }
        }

        public virtual bool IsDetectionComplete
        {
            get
            {
                return
                    HasValidConnection && // Bus and ID were detected
                    DetectedUnitType != UnitType.Unknown && // HWinfos have content
                    DeviceSerial != 0 && // HWInfos successfully queried
                    IsAlive; // since it was detected
            }
        }

        public bool HasValidConnection
        {
            get { return DetectedDeviceID != -1 && DetectedBus != -1; }
        }

        public virtual IDeviceSWInfo ToDeviceInfo(UnitType? overrideType = null)
        {
            // Key is used as the identifier when assigned, otherwise the serial is cast to int;
            // e.g. Key -1 with serial 0x1234 gives 4660. The coprocessor slot is always -1 here,
            // and overrideType replaces the detected type when given.
            return new DataPro.Interpretation.DeviceHWInfo((int)((Key != -1)?(uint)Key:DeviceSerial), DetectedBus, DetectedDeviceID, -1, overrideType.HasValue ? overrideType.Value : DetectedUnitType);
        }

        private static string DefaultDeviceName = "Device-XX";
    }
}
