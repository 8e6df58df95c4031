/*
 * Holds the observable status of one TMIB device: serial number, firmware version, last serial
 * tick, the status wrappers of its sensors, a combined sensor flag, two display settings for the
 * sensor flags, and four relay matrices. Every settable property follows the same pattern. It
 * compares the new value with the stored one and calls NotifyPropertyChanged only on a real
 * change, so assigning the current value again stays silent. The dictionary and list properties
 * are compared by reference, so changing their contents never raises a notification through these
 * setters.
 */
using SmartFrame.Basic;
using SmartFrame.WPF.Controls;
using System.Collections.Generic;
using System.Windows;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    public class TMIBStatusWrapper : DeviceStatusWrapper
    {
        /// <summary>
        /// Starts at 0 until a serial number is assigned. Assigning 0 afterwards raises no
        /// notification, because it matches the stored value.
        /// </summary>
        uint serialNumber;
        public uint SerialNumber
        {
            get => serialNumber;
            set
            {
                if (value != serialNumber)
                {
                    serialNumber = value;
                    NotifyPropertyChanged(nameof(SerialNumber));
                }
            }
        }

        /// <summary>
        /// The default of 0 is not negative, so IsInternalFirmware reads false until a negative
        /// version is stored.
        /// </summary>
        int firmwareVersion;
        public int FirmwareVersion
        {
            get => firmwareVersion;
            set
            {
                if (value != firmwareVersion)
                {
                    firmwareVersion = value;
                    NotifyPropertyChanged(nameof(FirmwareVersion));
                }
            }
        }

        /// <summary>
        /// Indication if sensor has internal firmware
        /// </summary>
        public bool IsInternalFirmware
        {
            get
            {
                // A negative firmware version marks internal firmware, so the value carries both
                // the version and this flag.
                return (FirmwareVersion < 0);
            }
        }

        /// <summary>
        /// Starts at 0 rather than int.MinValue, which the tick fields of SensorStatusWrapper use.
        /// Code that checks this tick against a timeout sees a different starting value here.
        /// </summary>
        int lastSerialTick;
        public int LastSerialTick
        {
            get
            {
                return lastSerialTick;
            }
            set
            {
                if (value != lastSerialTick)
                {
                    lastSerialTick = value;
                    NotifyPropertyChanged(nameof(LastSerialTick));
                }
            }
        }

        /// <summary>
        /// Holds sensor wrappers keyed by an int. Replacing the whole dictionary notifies once,
        /// while changes to entries are left to the collection itself.
        /// </summary>
        ObservableDictionary<int, SensorStatusWrapper> sensorStates = new ObservableDictionary<int, SensorStatusWrapper>();
        public ObservableDictionary<int, SensorStatusWrapper> SensorStates
        {
            get
            {
                return sensorStates;
            }

            set
            {
                if (value != sensorStates)
                {
                    sensorStates = value;
                    NotifyPropertyChanged(nameof(SensorStates));
                }
            }
        }

        /// <summary>
        /// Starts as OK, so the combined status shows no problem until a sensor state is assigned.
        /// </summary>
        FlagStateControl.FlagStates combinedSensorStatus = FlagStateControl.FlagStates.OK;
        public FlagStateControl.FlagStates CombinedSensorStatus
        {
            get
            {
                return combinedSensorStatus;
            }
            set
            {
                if (combinedSensorStatus != value)
                {
                    combinedSensorStatus = value;
                    NotifyPropertyChanged(nameof(CombinedSensorStatus));
                }
            }
        }
        /// <summary>
        /// Starts Collapsed. It is stored separately from ShowSensorFlagsExpanded, and setting one
        /// never changes the other.
        /// </summary>
        Visibility sensorExpVisibility = Visibility.Collapsed;
        public Visibility SensorExpVisibility
        {
            get => sensorExpVisibility;
            set
            {
                if (sensorExpVisibility != value)
                {
                    sensorExpVisibility = value;
                    NotifyPropertyChanged(nameof(SensorExpVisibility));
                }
            }
        }
        bool showSensorFlagsExpanded = false;
        public bool ShowSensorFlagsExpanded
        {
            get => showSensorFlagsExpanded;
            set
            {
                if (showSensorFlagsExpanded != value)
                {
                    showSensorFlagsExpanded = value;
                    NotifyPropertyChanged(nameof(ShowSensorFlagsExpanded));
                }
            }
        }

        /// <summary>
        /// Four separate 4x4 matrices, one per list slot. Replacing the list notifies, but changing
        /// a cell does not.
        /// </summary>
        List<MappingMatrix> ts2_SDLC = new List<MappingMatrix> { new MappingMatrix(4, 4, DefaultRelayMatrixMapping.ALL_FALSE), new MappingMatrix(4, 4, DefaultRelayMatrixMapping.ALL_FALSE), new MappingMatrix(4, 4, DefaultRelayMatrixMapping.ALL_FALSE), new MappingMatrix(4, 4, DefaultRelayMatrixMapping.ALL_FALSE) };
        public List<MappingMatrix> TS2_SDLC
        {
            get => ts2_SDLC;
            set
            {
                // A new list holding the same matrices is still a different reference, so it
                // notifies. Editing a matrix already in the list does not notify.
                if (ts2_SDLC != value)
                {
                    ts2_SDLC = value;
                    NotifyPropertyChanged(nameof(TS2_SDLC));
                }
            }
        }

        /// <summary>
        /// Adds nothing over the base; TMIB-level flags have no extra state to reset here.
        /// </summary>
        public override void forceDataFlowAndFlagTimeout()
        {
            // Calling the base directly has the same effect. The override only gives a place to
            // add TMIB-specific resets later.
            base.forceDataFlowAndFlagTimeout();
        }
    }

}
