/*
 * Builds its configured side either empty or from TMIBSettings. Update records the detected bus
 * and ID, defaults the unit type to TMIB and stamps both the V2-info tick and the general alive
 * tick. A Moxa unit counts as fully detected whatever else is known. Sensor bookkeeping sits
 * alongside: assigned sensor GUIDs, current assigned and connected counts, a status tag and
 * OriginalTMIBValues, whose SensorCount is collected per key by GetOrgSensorsAtTMIBs.
 */
using System.Collections.Generic;
using System.Linq;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;

namespace SmartFrame.Modules.View.TMEMConfigurator.AutoDetect
{
    /// <summary>
    /// DetectedTMIB stands for "physically" detected TMIB, in contrary to TMIBSettings object, which
    /// stands for a configured TMIB.
    /// Later on, TMIBsettings and its sensors will be compared with this one in order to assign the
    /// detected TMIB and its sensors to their normal corresponding objects, if any. Any left over
    /// object will remain as detected TMIB, and should result in a relieted warning.
    /// </summary>
    public class DetectedTMIB : DetectedDevice
    {
        /// <summary>
        /// TMIBs never carry a Master; both constructors pass null.
        /// </summary>
        public DetectedTMIB() : base(null) { }

        public DetectedTMIB(TMIBSettings tmib, int bus) : base(null)
        {
            DeviceID = tmib.DeviceID;
            Bus = bus;
            DeviceSerial = tmib.SerialNumberAsUint;
            Key = tmib.Key;
            Name = tmib.HMIName;
            IsActive = tmib.IsActive;
            // A Moxa setting presets the detected type, so IsMoxa and IsDetectionComplete are true
            // at once, and UpdateTMIBv2Infos will not overwrite it with TMIB.
            if (tmib.IsMoxa)
                DetectedUnitType = UnitType.Moxa6450;
        }

        /// <summary>
        /// called for each active, unassigned TMIB answering to InquireSerial, which sends the device id as argument.
        /// </summary>
        /// <param name="bus"></param>
        /// <param name="devID"></param>
        public void Update(int bus, int devID)
        {
            // Both setters recompute their mismatch flags against the configured DeviceID and Bus
            // taken from the settings.
            DetectedDeviceID = devID;
            DetectedBus = bus;
            UpdateTMIBv2Infos();
            UpdateTick();
        }

        private void UpdateTMIBv2Infos()
        {
            // Only an unknown type becomes TMIB, so a Moxa preset or an earlier detection is kept.
            if (DetectedUnitType == UnitType.Unknown)
                DetectedUnitType = UnitType.TMIB;
            UpdateLastReceivedV2InfoTick();
        }

        public static Dictionary<int, int> GetOrgSensorsAtTMIBs(IDictionary<uint, DetectedTMIB> detectedTMIBs)
        {
            // Maps each TMIB's Key to the value of its original sensor count. ToDictionary throws
            // ArgumentException if two TMIBs share a Key, for example two unassigned ones with -1.
            return detectedTMIBs.Values.ToDictionary(tmib => tmib.Key, tmib => ((IDefinedValue<int>)tmib.OriginalValues.SensorCount).Value);
        }

        private OriginalTMIBValues originalValues = new OriginalTMIBValues();
        public OriginalTMIBValues OriginalValues
        {
            get { return originalValues; }
            set { originalValues = value; }
        }

        /// <summary>
        /// -1 means not counted yet; neither count raises change notifications.
        /// </summary>
        private int currentNrAssignedSensors = -1;

        public int CurrentNrAssignedSensors
        {
            get { return currentNrAssignedSensors; }
            set { currentNrAssignedSensors = value; }
        }

        private int currentNrConnectedSensors = -1;

        public int CurrentNrConnectedSensors
        {
            get { return currentNrConnectedSensors; }
            set { currentNrConnectedSensors = value; }
        }

        private ObservableList<System.Guid> assignedSensors = new ObservableList<System.Guid>();
        public ObservableList<System.Guid> AssignedSensors
        {
            get { return assignedSensors; }
            set
            {
                if(assignedSensors != value)
                {
                    assignedSensors = value;
                    NotifyPropertyChanged("AssignedSensors");
                }
            }
        }

        private TMIB_STATUS_TAG tmibStatus = new TMIB_STATUS_TAG();
        public TMIB_STATUS_TAG TMIBStatus
        {
            get { return tmibStatus; }
            set
            {
                if(tmibStatus != value)
                {
                    tmibStatus = value;
                    NotifyPropertyChanged("TMIBStatus");
                }
            }
        }

        public bool IsV2Alive
        {
            get
            {
                // V2 liveness uses a 1200 timeout on its own stamp, separate from the 4800 used by
                // IsAlive; Update refreshes both stamps together.
                return !ThreadUtils.TimeoutOccured(LastReceivedV2InfoTick, 1200);
            }
        }

        public bool IsMoxa
        {
            get { return DetectedUnitType == UnitType.Moxa6450; }
        }

        public override bool IsDetectionComplete
        {
            get
            {
                // A Moxa unit skips the base checks on serial, connection and liveness entirely.
                return IsMoxa || base.IsDetectionComplete;
            }
        }

        private void UpdateLastReceivedV2InfoTick()
        {
            LastReceivedV2InfoTick = System.Environment.TickCount;
        }

        /// <summary>
        /// Int32.MinValue marks a TMIB that never sent V2 information.
        /// </summary>
        private int lastReceivedV2InfoTick = System.Int32.MinValue;
        public int LastReceivedV2InfoTick
        {
            get { return lastReceivedV2InfoTick; }
            set { lastReceivedV2InfoTick = value; }
        }

        /// <summary>
        /// Starts as DefinedValue&lt;bool&gt;(true); the setter notifies only when a different
        /// instance is assigned.
        /// </summary>
        private DefinedValue<bool> detetedIsClient = new DefinedValue<bool>(true);
        public DefinedValue<bool> DetectedIsClient
        {
            get { return detetedIsClient; }
            set
            {
                if(detetedIsClient != value)
                {
                    detetedIsClient = value;
                    NotifyPropertyChanged("DetectedIsClient");
                }
            }
        }
    }

    public class OriginalTMIBValues : OriginalDeviceValues
    {
        public OriginalTMIBValues() { }

        public DefinedValue<int> SensorOutput { get; set; } = new DefinedValue<int>(0, false);

        /// <summary>
        /// Read by GetOrgSensorsAtTMIBs through IDefinedValue&lt;int&gt;.
        /// </summary>
        public DefinedValue<int> SensorCount { get; set; } = new DefinedValue<int>(0, false);
    }
}
