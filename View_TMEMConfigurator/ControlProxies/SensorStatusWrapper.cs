/*
 * Holds one device's sensor state for data binding: compass and tracked-object message ticks,
 * coprocessor calibration bits, planned, actual and fine-tuning orientation, a relay map and
 * status flags. Most setters raise a property-changed notification only when the value actually
 * changes. Setting an actual angle compares it with its plan in two tolerance bands and raises
 * CompassCheckChanged whenever the result differs from the previous one. While monitoring live,
 * updateState turns tick age into a connection state and resets the flags once tracked-object
 * messages stop. Flag hashes already seen are remembered until that reset.
 */
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.WPF.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using Controller = SmartFrame.App.Forms.Controller;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    /// <summary>
    /// Wrapper for sensor status flags related to a TMEMDevice behind a TMIB.
    /// </summary>
    public class SensorStatusWrapper : DeviceStatusWrapper
    {
        /// <summary>
        /// Narrow tolerances in degrees around each planned angle; a check returns zero only inside
        /// these.
        /// </summary>
        private static float ANGLE_RANGE_OFFSET_AZIMUTH = 5;
        private static float ANGLE_RANGE_OFFSET_ELEVATION = 0.5f;
        private static float ANGLE_RANGE_OFFSET_ROLL = 0.3f;
        /// <summary>
        /// Wider tolerances, tested first; a nonzero result outside them is returned doubled, so
        /// callers can tell a gross deviation from a small one.
        /// </summary>
        private static float ANGLE_RANGE_OFFSET_AZIMUTH_ACC = 44f;
        private static float ANGLE_RANGE_OFFSET_ELEVATION_ACC = 1f;
        private static float ANGLE_RANGE_OFFSET_ROLL_ACC = 1f;
        /// <summary>
        /// Tick of the last compass message; stays int.MinValue until one is recorded.
        /// </summary>
        private int lastCompassMessageTick = int.MinValue;
        /// <summary>
        /// Received compasss message last tick
        /// </summary>
        public int LastCompassMesageTick
        {
            get
            {
                return lastCompassMessageTick;
            }

            set
            {
                if (value != lastCompassMessageTick)
                {
                    lastCompassMessageTick = value;
                    NotifyPropertyChanged(nameof(LastCompassMesageTick));
                }
            }
        }
        /// <summary>
        /// True if compass message were received in the last 4.8 seconds.
        /// </summary>
        public bool IsCompassAlive => !ThreadUtils.TimeoutOccured(LastCompassMesageTick, 480 * 10);

        TriState isCompassModulAvailable;
        public TriState IsCompassModulAvailable
        {
            get
            {
                return isCompassModulAvailable;
            }
            set
            {
                if (isCompassModulAvailable == value)
                {
                    return;
                }
                isCompassModulAvailable = value;
                NotifyPropertyChanged(nameof(IsCompassModulAvailable));
            }
        }

        uint coProcessorStatusFlags;
        public uint CoProcessorStatusFlags
        {
            get => coProcessorStatusFlags;
            set
            {
                if (coProcessorStatusFlags == value)
                {
                    return;
                }
                coProcessorStatusFlags = value;
                // The three calibration bools are derived from the flag bits here, and only when
                // the flags change; they raise no notification of their own.
                IsCompassCalibrated = (coProcessorStatusFlags & EMCONSTS.SYSTEM_STATUS_MAG_CALIBRATED) == EMCONSTS.SYSTEM_STATUS_MAG_CALIBRATED;
                IsACCCalibrated = (coProcessorStatusFlags & EMCONSTS.SYSTEM_STATUS_ACC_CALIBRATED) == EMCONSTS.SYSTEM_STATUS_ACC_CALIBRATED;
                IsGyroCalibrated = (coProcessorStatusFlags & EMCONSTS.SYSTEM_STATUS_GYRO_CALIBRATED) == EMCONSTS.SYSTEM_STATUS_GYRO_CALIBRATED;
                NotifyPropertyChanged(nameof(CoProcessorStatusFlags));
            }
        }
        /// <summary>
        /// Zero flags count as no coprocessor; updateState zeroes them on a communication timeout,
        /// which also clears the three calibration bools.
        /// </summary>
        public bool HasStellaris => CoProcessorStatusFlags != 0;

        /// <summary>
        /// Publicly settable, so a direct set can differ from the flag bits until
        /// CoProcessorStatusFlags next changes.
        /// </summary>
        public bool IsCompassCalibrated { get; set; }

        public bool IsACCCalibrated { get; set; }

        /// <summary>
        /// Changes only through the CoProcessorStatusFlags setter.
        /// </summary>
        public bool IsGyroCalibrated { get; private set; }

        int numberOfCalibrationAttempts = 0;
        public int NumberOfCalibrationAttempts
        {
            get
            {
                return numberOfCalibrationAttempts;
            }
            set
            {
                if (numberOfCalibrationAttempts == value)
                {
                    return;
                }
                numberOfCalibrationAttempts = value;
                NotifyPropertyChanged(nameof(NumberOfCalibrationAttempts));
            }
        }
        int bufferCount = 0;
        public int BufferCount
        {
            get => bufferCount;
            set
            {
                if (bufferCount == value)
                {
                    return;
                }
                bufferCount = value;
                NotifyPropertyChanged(nameof(BufferCount));
            }
        }
        /// <summary>
        /// Starts at 1000 until a real fit error is set.
        /// </summary>
        float fitError = 1000f;
        public float FitError
        {
            get => fitError;
            set
            {
                if (fitError == value)
                {
                    return;
                }
                fitError = value;
                NotifyPropertyChanged(nameof(FitError));
            }
        }

        /// <summary>
        /// Planned orientation that checkAzimuth, checkElevation and checkRoll measure the actual
        /// angles against; changing a plan alone raises no CompassCheckChanged.
        /// </summary>
        Angle180180 azimuthPlan = new Angle180180();
        public Angle180180 AzimuthPlan
        {
            get => azimuthPlan as Angle180180;
            set
            {
                if (azimuthPlan == value)
                {
                    return;
                }
                azimuthPlan = value as Angle180180;
                NotifyPropertyChanged(nameof(AzimuthPlan));
            }
        }

        Angle180180 elevationPlan = new Angle180180();
        public Angle180180 ElevationPlan
        {
            get => elevationPlan as Angle180180;
            set
            {
                if (elevationPlan == value)
                {
                    return;
                }
                elevationPlan = value as Angle180180;
                NotifyPropertyChanged(nameof(ElevationPlan));
            }
        }

        Angle180180 rollPlan = new Angle180180();
        public Angle180180 RollPlan
        {
            get => rollPlan as Angle180180;
            set
            {
                if (rollPlan == value)
                {
                    return;
                }
                rollPlan = value as Angle180180;
                NotifyPropertyChanged(nameof(RollPlan));
            }
        }
        double zPositionPlan = 0;
        public double ZPositionPlan
        {
            get => zPositionPlan;
            set
            {
                if (zPositionPlan == value)
                {
                    return;
                }
                zPositionPlan = value;
                NotifyPropertyChanged(nameof(ZPositionPlan));
            }
        }

        Angle180180 azimuthActual = new Angle180180();
        public Angle180180 AzimuthActual
        {
            get => azimuthActual as Angle180180;
            set
            {
                if (azimuthActual == value)
                {
                    return;
                }
                azimuthActual = value as Angle180180;
                NotifyPropertyChanged(nameof(AzimuthActual));
                // The check reruns with the current plan after each change, and the event fires
                // only when its result differs from the last one. Because lastAzimuthCheck starts
                // at 0, the first angle outside the narrow band raises it.
                var newAzimuthCheck = checkAzimuth(AzimuthActual);
                if (newAzimuthCheck != lastAzimuthCheck)
                {
                    raiseCompassCheckChangedEvent(nameof(AzimuthActual), newAzimuthCheck, lastAzimuthCheck);
                    lastAzimuthCheck = newAzimuthCheck;
                }
            }
        }

        Angle180180 elevationActual = new Angle180180();
        public Angle180180 ElevationActual
        {
            get => elevationActual as Angle180180;
            set
            {
                if (elevationActual == value)
                {
                    return;
                }
                elevationActual = value as Angle180180;
                NotifyPropertyChanged(nameof(ElevationActual));
                // Same rule as azimuth, using the elevation bands of 1 and 0.5 degrees.
                var newElevationCheck = checkElevation(ElevationActual);
                if (newElevationCheck != lastElevationCheck)
                {
                    raiseCompassCheckChangedEvent(nameof(ElevationActual), newElevationCheck, lastElevationCheck);
                    lastElevationCheck = newElevationCheck;
                }
            }
        }

        Angle180180 rollActual = new Angle180180();
        public Angle180180 RollActual
        {
            get => rollActual as Angle180180;
            set
            {
                if (rollActual == value)
                {
                    return;
                }
                rollActual = value as Angle180180;
                NotifyPropertyChanged(nameof(RollActual));
                // Same rule as azimuth, using the roll bands of 1 and 0.3 degrees.
                var newRolChecK = checkRoll(RollActual);
                if (newRolChecK != lastRollCehck)
                {
                    raiseCompassCheckChangedEvent(nameof(RollActual), newRolChecK, lastRollCehck);
                    lastRollCehck = newRolChecK;
                }
            }
        }

        public bool isAzimuthFTDefined { get; set; } = false;
        Angle180180 azimuthFinetuning = new Angle180180();
        public Angle180180 AzimuthFinetuning
        {
            get => azimuthFinetuning as Angle180180;
            set
            {
                if (azimuthFinetuning == value)
                {
                    return;
                }
                azimuthFinetuning = value as Angle180180;
                NotifyPropertyChanged(nameof(AzimuthFinetuning));
            }
        }

        //ElevationFT

        public bool isElevationFTDefined { get; set; } = false;
        Angle180180 elevationFinetuning = new Angle180180();
        public Angle180180 ElevationFinetuning
        {
            get => elevationFinetuning as Angle180180;
            set
            {
                if (elevationFinetuning == value)
                {
                    return;
                }
                elevationFinetuning = value as Angle180180;
                NotifyPropertyChanged(nameof(ElevationFinetuning));
            }
        }

        //ZPositionFT

        public bool isZPositionFTDefined { get; set; } = false;
        double zPositionFinetuning = 0;
        public double ZPositionFinetuning
        {
            get => zPositionFinetuning;
            set
            {
                if (zPositionFinetuning == value)
                {
                    return;
                }
                zPositionFinetuning = value;
                NotifyPropertyChanged(nameof(ZPositionFinetuning));
            }
        }

        /// <summary>
        /// Last check result per axis, kept so that CompassCheckChanged fires only on change; 0
        /// matches the in-range result.
        /// </summary>
        private int lastAzimuthCheck = 0;
        private int lastElevationCheck = 0;
        private int lastRollCehck = 0;
        /// <summary>
        /// Map of 64 relays, all off at first; UpdateRelays writes into this instance without
        /// replacing it, so no SensorRelays notification is raised.
        /// </summary>
        MappingMatrix sensorRelays = new MappingMatrix(16, 4, DefaultRelayMatrixMapping.ALL_FALSE);
        /// <summary>
        /// Represents enabled relays by index.
        /// Relays with index 0-63 are stored left to right, top to bottom
        /// </summary>
        public MappingMatrix SensorRelays
        {
            get
            {
                return sensorRelays;
            }

            set
            {
                if (sensorRelays != value)
                {
                    sensorRelays = value;
                    NotifyPropertyChanged(nameof(SensorRelays));
                }
            }
        }
        /// <summary>
        /// Sets Relays to true when the index is contained in the passed list
        /// </summary>
        /// <param name="activeRelays"></param>
        public void UpdateRelays(List<int> activeRelays)
        {
            // Index i goes to [i / 16, i % 16], so relay 37 lands at [2, 5]. Every index missing
            // from the list is cleared, so the list must be the full active set; a null list
            // throws.
            for (int i = 0; i < 64; i++)
                sensorRelays[i / 16, i % 16] = activeRelays.Contains(i);
        }
        public int LastTrackedObjectsTick
        {
            get
            {
                return lastTrackedObjectsTick;
            }
            set
            {
                if (lastTrackedObjectsTick != value)
                {
                    lastTrackedObjectsTick = value;
                    NotifyPropertyChanged(nameof(LastTrackedObjectsTick));
                }
            }
        }
        /// <summary>
        /// Unlike IsCompassAlive, this uses the base communication threshold rather than a fixed
        /// timeout.
        /// </summary>
        public bool TrackedObjectsFlagsAlive => !ThreadUtils.TimeoutOccured(LastTrackedObjectsTick, CommunicationErrorThreashold);
        public void UpdateTrackedObjectsTick()
        {
            // Stamps the same tick into the tracked-objects timer and passes it to the base
            // through updateTick.
            LastTrackedObjectsTick = Environment.TickCount;
            updateTick(LastTrackedObjectsTick);
        }


        /// <summary>
        /// Each flag starts in its not-received state and returns to it on ResetFlagsState.
        /// </summary>
        FlagStateControl.FlagStates interference = FlagStateControl.FlagStates.INTERFERENCE_FLAG_NOT_RECEIVED;
        public FlagStateControl.FlagStates Interference
        {
            get
            {
                return interference;
            }
            set
            {
                if (interference != value)
                {
                    interference = value;
                    NotifyPropertyChanged(nameof(Interference));
                }
            }
        }
        FlagStateControl.FlagStates error = FlagStateControl.FlagStates.ERROR_FLAG_NOT_RECEIVED;
        public FlagStateControl.FlagStates Error
        {
            get
            {
                return error;
            }
            set
            {
                if (error != value)
                {
                    error = value;
                    NotifyPropertyChanged(nameof(Error));
                }
            }
        }
        FlagStateControl.FlagStates blind = FlagStateControl.FlagStates.BLIND_FLAG_NOT_RECEIVED;
        public FlagStateControl.FlagStates Blind
        {
            get
            {
                return blind;
            }
            set
            {
                if (blind != value)
                {
                    blind = value;
                    NotifyPropertyChanged(nameof(Blind));
                }
            }
        }
        FlagStateControl.FlagStates rain = FlagStateControl.FlagStates.RAIN_FLAG_NOT_RECEIVED;
        public FlagStateControl.FlagStates Rain
        {
            get
            {
                return rain;
            }
            set
            {
                if (rain != value)
                {
                    rain = value;
                    NotifyPropertyChanged(nameof(Rain));
                }
            }
        }
        /// <summary>
        /// Tick of the last tracked-objects message; int.MinValue until the first
        /// UpdateTrackedObjectsTick.
        /// </summary>
        private int lastTrackedObjectsTick = int.MinValue;
        FlagStateControl.FlagStates trackedObjects = FlagStateControl.FlagStates.TRACKING_OFF;
        public FlagStateControl.FlagStates TrackedObjects
        {
            get
            {
                return trackedObjects;
            }
            set
            {
                if (trackedObjects != value)
                {
                    trackedObjects = value;
                    NotifyPropertyChanged(nameof(TrackedObjects));
                }
            }
        }

        /// <summary>
        /// Set of flag hashes already seen; the values are always 1 and only the keys matter.
        /// ResetFlagsState clears it.
        /// </summary>
        Dictionary<string, int> messageInterpretationTypeWithFlags = new Dictionary<string, int>();
        /// <summary>
        /// Only the device key is assigned; every other member keeps its field default.
        /// </summary>
        public SensorStatusWrapper(int deviceKey)
        {
            DeviceKey = deviceKey;
        }
        /// <summary>
        /// Determines if azimuth, elevation and roll are within thresholds to trusthworthy tracking results
        /// </summary>
        /// <returns>True if azimuth, elevation and roll are within threshold</returns>
        public bool isOrientationOK()
        {
            // True only when all three checks return 0, that is, each actual angle lies inside
            // both of its bands.
            return checkAzimuth(AzimuthActual) == 0 && checkElevation(ElevationActual) == 0 && checkRoll(RollActual) == 0;
        }
        public int checkAzimuth(Angle180180 azimuth)
        {
            // The wide band is tested first and decides alone when it fails; otherwise the narrow
            // band decides, so zero needs both. With azimuth the bands are 44 and 5 degrees.
            var interval = azimuth.IsInInterval(AzimuthPlan, ANGLE_RANGE_OFFSET_AZIMUTH_ACC);
            if (interval != 0)
            {
                return interval * 2;
            }
            return azimuth.IsInInterval(AzimuthPlan, ANGLE_RANGE_OFFSET_AZIMUTH);
        }
        public int checkElevation(Angle180180 elevation)
        {
            var interval = elevation.IsInInterval(ElevationPlan, ANGLE_RANGE_OFFSET_ELEVATION_ACC);
            if (interval != 0)
            {
                return interval *2;
            }
            return elevation.IsInInterval(ElevationPlan, ANGLE_RANGE_OFFSET_ELEVATION);
        }
        public int checkRoll(Angle180180 roll)
        {
            var interval = roll.IsInInterval(RollPlan, ANGLE_RANGE_OFFSET_ROLL_ACC);
            if (interval != 0)
            {
                return interval * 2;
            }
            return roll.IsInInterval(RollPlan, ANGLE_RANGE_OFFSET_ROLL);
        }

        private void ResetFlagsState()
        {
            Error = FlagStateControl.FlagStates.ERROR_FLAG_NOT_RECEIVED;
            Interference = FlagStateControl.FlagStates.INTERFERENCE_FLAG_NOT_RECEIVED;
            Blind = FlagStateControl.FlagStates.BLIND_FLAG_NOT_RECEIVED;
            Rain = FlagStateControl.FlagStates.RAIN_FLAG_NOT_RECEIVED;
            // A device whose data flow is NOT_AVAILABLE gets TRACKING_SHORTOFF, and any other
            // device gets TRACKING_OFF.
            TrackedObjects = DataFlowState == DataFlowStateControl.DataFlowControlStates.NOT_AVAILABLE ?
                FlagStateControl.FlagStates.TRACKING_SHORTOFF : FlagStateControl.FlagStates.TRACKING_OFF;
            // Forgetting the seen hashes makes HasFlags report false until flags are set again.
            messageInterpretationTypeWithFlags.Clear();
        }
        /// <summary>
        /// Updates state of sensor dependent on time passed.
        /// </summary>
        public void updateState()
        {
            // Outside live monitoring, or while replaying or paused, no ticks are compared and all
            // states stay as they are.
            if (!Controller.Controller.Instance.Monitoring || Controller.Controller.Instance.Replaying || Controller.Controller.Instance.Pausing)
            {
                return;
            }

            if (ThreadUtils.TimeoutOccured(LastTick, CommunicationErrorThreashold))
            {
                // Zeroing the coprocessor flags also drops HasStellaris and the calibration bools
                // through that setter.
                State = CommunicationState.ERROR;
                CoProcessorStatusFlags = 0;
            }
            else
            {
                State = CommunicationState.CONNECTED;
            }
            // Flags reset on their own timer, the tracked-objects tick, apart from the connection
            // state above.
            if (!TrackedObjectsFlagsAlive)
            {
                ResetFlagsState();
            }
        }
        public event CompassCheckChangedEvent CompassCheckChanged;
        /// <summary>
        /// Passes the property name with the new and old check results; with no subscribers nothing
        /// happens.
        /// </summary>
        private void raiseCompassCheckChangedEvent(string propertyName, int newCheck, int oldCheck)
        {
            //Rise compass check changed event
            CompassCheckChanged?.Invoke(this,
                new CompassCheckChangedEventArgs(propertyName, newCheck, oldCheck));
        }
        public bool HasFlags(string hash)
        {
            return messageInterpretationTypeWithFlags.ContainsKey(hash);
        }
        public void SetFlagsFrom(string hash)
        {
            // Checked first because Dictionary.Add throws on a duplicate key, so repeated calls
            // are harmless.
            if (!HasFlags(hash))
            {
                messageInterpretationTypeWithFlags.Add(hash, 1);
            }
        }

        public string GetFlagsHash(int interpretationType, string flag)
        {
            // Builds keys such as "3_RAIN" from interpretation type 3 and flag "RAIN".
            return string.Format("{0}_{1}", interpretationType, flag);
        }
        public override void forceDataFlowAndFlagTimeout()
        {
            // Running first means TrackedObjects is chosen from the data-flow state as it was
            // before the base applies its timeout.
            ResetFlagsState();
            base.forceDataFlowAndFlagTimeout();
        }
    }
}
