using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.CANSpecUtils.RRStatus;
using SmartFrame.Modules.DataPro;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// Holds one sensor's expected identity (set from settings) next to what the bus reports, and
    /// keeps the identity error flags in step whenever either side changes.
    /// </summary>
    public class SensorTestProtocolWrapper : TestProtocolWrapper
    {
        #region SVS Protocol

        private SensorBeamTypes detectedAntenna = SensorBeamTypes.Unknown;
        /// <summary>
        /// FUM: Gibt die aktuell detektierte Antennen-Version des HSS-Sensors im Testprotokoll wieder.
        /// QS: Zeigt die vom Gerät gemeldete Antennen-Version des HSS-Sensors an.
        /// </summary>
        public SensorBeamTypes DetectedAntenna
        {
            get => detectedAntenna;
            set
            {
                if (detectedAntenna == value)
                    return;

                detectedAntenna = value;
                NotifyPropertyChanged(nameof(DetectedAntenna));
            }
        }
        
        private int coProcessorID = -1;
        /// <summary>
        /// FUM: Gibt die 4-stellige Coprozessor-ID des HSS-Sensors im Testprotokoll wieder.
        /// QS: Zeigt die vom Gerät gemeldete Sachnummer des HSS-Sensors an.
        /// </summary>
        public int CoProcessorID
        {
            get => coProcessorID;
            set
            {
                if (coProcessorID == value)
                    return;

                coProcessorID = value;
                // The mismatch is only flagged once a coprocessor ID has been detected. An unset
                // (-1) detected ID never raises WrongCoProcessorID.
                SetErrorState((DetectedCoProcessorID != -1 && DetectedCoProcessorID != CoProcessorID), DeviceErrorStates.WrongCoProcessorID); //Update identity error
                NotifyPropertyChanged(nameof(CoProcessorID));
            }
        }

        private int detectedCoProcessorID = -1;
        /// <summary>
        /// FUM: Gibt die von der PE aktuell ermittelte 4-stellige Coprozessor-ID im Testprotokoll wieder.
        /// QS: Zeigt die von der PE ermittelte 4-stellige Coprozessor-ID im Testprotokoll wieder.
        /// </summary>
        public int DetectedCoProcessorID
        {
            get => detectedCoProcessorID;
            set
            {
                if (detectedCoProcessorID == value)
                    return;

                detectedCoProcessorID = value;
                SetErrorState((DetectedCoProcessorID != -1 && DetectedCoProcessorID != CoProcessorID), DeviceErrorStates.WrongCoProcessorID); //Update identity error
                NotifyPropertyChanged(nameof(DetectedCoProcessorID));
            }
        }

        /// <summary>
        /// -1 means unset. The getter prefers, in order, a detected ID, the fixed 52 for
        /// TypeIIIPlus, an explicitly set value, the expected ID, and finally 255.
        /// </summary>
        private int mostLikelyCoProcessorID = -1;
        /// <summary>
        /// Replaces the behavior of detectedCoProcessorID in QS wrt. UNITTYPE = 02
        /// </summary>
        public int MostLikelyCoProcessorID
        {
            get
            {
                if (DetectedCoProcessorID != -1)
                    return DetectedCoProcessorID;

                if (DetectedUnitType == UnitType.TypeIIIPlus)
                    return 52;

                if (mostLikelyCoProcessorID != -1)
                    return mostLikelyCoProcessorID;

                // The expected ID is returned here so callers get a usable value before anything
                // is detected.
                if (CoProcessorID != -1)
                    return CoProcessorID; // For pseudo-detection

                return 255;
            }
            set
            {
                mostLikelyCoProcessorID = value;
            }
        }
        #endregion

        
        private CommunicationHelper.DeviceType detectedDeviceType = 0;
        /// <summary>
        /// FUM: Gibt den aktuell detektierten HSS-Sensortyp (CAN1, CAN2 oder Band) im Testprotokoll wieder.
        /// QS: Zeigt den vom Gerät gemeldeten HSS-Sensortyp (CAN1, CAN2 oder Band) an.
        /// </summary>
        public CommunicationHelper.DeviceType DetectedDeviceType
        {
            get => detectedDeviceType;
            set
            {
                if (detectedDeviceType != value)
                {
                    detectedDeviceType = value;
                    NotifyPropertyChanged(nameof(DetectedDeviceType));
                }
            }
        }

        private uint dspSerial = 0;
        public uint DSPSerial
        {
            get => dspSerial;
            set
            {
                if (dspSerial == value)
                    return;

                dspSerial = value;
                NotifyPropertyChanged(nameof(DSPSerial));
            }
        }

        private uint rfSerial = 0;
        public uint RFSerial
        {
            get => rfSerial;
            set
            {
                if (rfSerial == value)
                    return;

                rfSerial = value;
                NotifyPropertyChanged(nameof(RFSerial));
            }
        }

        private Guid assignedTMIB = Guid.Empty;
        public Guid AssignedTMIB
        {
            get => assignedTMIB;
            set
            {
                if (assignedTMIB != value)
                {
                    assignedTMIB = value;
                    NotifyPropertyChanged(nameof(AssignedTMIB));
                }
            }
        }


        /// <summary>
        /// Holds the Environment.TickCount value of the last bus event, or -1 before the first one.
        /// IsDuplicateBus compares against it with a 300 tick timeout.
        /// </summary>
        private int duplicateBusTick = -1;
        public int DuplicateBusTick 
        { 
            get => duplicateBusTick;
            set => duplicateBusTick = value;
        }

        private WPS_PDI_HW_TAG hwInfos = new WPS_PDI_HW_TAG();
        public WPS_PDI_HW_TAG HWInfos
        {
            get { return hwInfos; }
            set
            {
                if (hwInfos != value)
                {
                    hwInfos = value;
                    NotifyPropertyChanged(nameof(HWInfos));
                }
            }
        }

        private FIRMWARE_TAG softwareInfo = new FIRMWARE_TAG();
        public FIRMWARE_TAG SoftwareInfo
        {
            get { return softwareInfo; }
            set
            {
                if (softwareInfo != value)
                {
                    softwareInfo = value;
                    NotifyPropertyChanged(nameof(SoftwareInfo));
                }
            }
        }

        private int dbm = 0;
        /// <summary>
        /// FUM: Gibt die geplante Sendeleistung des HSS-Sensors im Testprotokoll wieder.
        /// QS: Zeigt den vom Gerät gelesenen Wert der zu verwendenden Sendeleistung an.
        /// </summary>
        public int DBM 
        {
            get => dbm;
            set
            {
                if (dbm != value)
                {
                    dbm = value;
                    NotifyPropertyChanged(nameof(DBM));
                    // Zero on either side means unknown, so WrongDBM is only raised when both the
                    // planned and the measured power are known and differ.
                    SetErrorState((DBM != 0 && DetectedDBM != 0 && DBM != DetectedDBM), DeviceErrorStates.WrongDBM); //Update identity error
                }
            }
        }

        private int detectedDBM = 0;
        /// <summary>
        /// FUM: Gibt die aktuell gemessenen Sendeleistung des HSS-Sensors im Testprotokoll wieder.
        /// QS: Zeigt den vom Sensor ermittelte Sendeleistungswert des HSS-Sensors an.
        /// </summary>
        public int DetectedDBM
        {
            get => detectedDBM;
            set
            {
                if (detectedDBM != value)
                {
                    detectedDBM = value;
                    NotifyPropertyChanged(nameof(DetectedDBM));
                    SetErrorState((DBM != 0 && DetectedDBM != 0 && DBM != DetectedDBM), DeviceErrorStates.WrongDBM); //Update identity error
                }
            }
        }

        private Bandwidth bandwidth = 0;
        public Bandwidth Bandwidth
        {
            get => bandwidth;
            set
            {
                if (bandwidth != value)
                {
                    bandwidth = value;
                    NotifyPropertyChanged(nameof(Bandwidth));
                    // UNDEFINED on either side suppresses WrongBandwidth. Both the expected and
                    // the detected setters evaluate the same condition, so the result does not
                    // depend on which one is set first.
                    SetErrorState((Bandwidth != DetectedBandwidth && DetectedBandwidth != Bandwidth.Unknown && Bandwidth != Bandwidth.Unknown), DeviceErrorStates.WrongBandwidth); //Update identity error
                }
            }
        }

        private Bandwidth detectedBandwidth = 0;
        public Bandwidth DetectedBandwidth
        {
            get => detectedBandwidth;
            set
            {
                if (detectedBandwidth != value)
                {
                    detectedBandwidth = value;
                    NotifyPropertyChanged(nameof(DetectedBandwidth));
                    SetErrorState((Bandwidth != DetectedBandwidth && DetectedBandwidth != Bandwidth.Unknown && Bandwidth != Bandwidth.Unknown), DeviceErrorStates.WrongBandwidth); //Update identity error
                }
            }
        }

        private bool isConnectedViaMoxa = false;
        /// <summary>
        /// FUM: Diese Fehlermeldung zeigt an, dass der angesteckte Sensor über eine LH-Unit bzw. Moxa-Konfiguration detektiert wurde. 
        /// QS: Diese Fehlermeldung zeigt an, dass die Verbindung über eine Moxa-Adresse besteht.
        /// </summary>
        public bool IsConnectedViaMoxa
        {
            get => isConnectedViaMoxa;
            set
            {
                if (isConnectedViaMoxa != value)
                {
                    isConnectedViaMoxa = value;
                    NotifyPropertyChanged(nameof(IsConnectedViaMoxa));
                    SetErrorState(value, DeviceErrorStates.ConnectedViaMoxa);
                }
            }
        }

        /// <summary>
        /// Indicates that the DeviceBus has changed while the sensor is not detected.
        /// </summary>
        public bool IsDuplicateBus => !ThreadUtils.TimeoutOccured(DuplicateBusTick, 300);

        private OriginalSensorValues originalValues = new OriginalSensorValues();
        /// <summary>
        /// Values to verify against original TMIB values (uses Bus and ID to determine that this sensor belongs to a given TMIB)
        /// </summary>
        public OriginalSensorValues OriginalValues
        {
            get => originalValues;
            set => originalValues = value;
        }

        /// <summary>
        /// Primär für die FUM gedacht. Prüft zusätzlich, ob ein anderer Sensor detektiert wurde.
        /// </summary>
        public override void ForceAliveCheck()
        {
            base.ForceAliveCheck();
            // The duplicate-bus flag is only refreshed here, after the base alive check, so it
            // clears 300 ticks after the last conflicting message.
            SetErrorState(IsDuplicateBus, DeviceErrorStates.DuplicateBus);
        }


        /// <summary>
        /// Sensors and TMIBs need different handling, so there are overrides for both to handle the differences
        /// </summary>

        public void Update(IInterpretedChannel channel)
        {
            Update(channel, channel.Bus, (int)channel.Source, channel.InterpretationType);
        }

        /// <summary>
        /// A null source is ignored entirely, so bus, ID and tick stay unchanged.
        /// </summary>
        public void Update(IGetValue source, int bus, int deviceID, InterpretationTypes type)
        {
            if (source == null)
                return;


            bool didTick = UpdateBus(bus);
            // For WPS_PDI_MSG the message source ID is the coprocessor ID, not the device ID.
            UpdateDeviceID(deviceID, type == InterpretationTypes.WPS_PDI_MSG);
            // The device type is derived from the bus only when it is still unknown or the sensor
            // has timed out, so a live sensor keeps its type.
            if (DetectedDeviceType == 0 || !IsAlive)
            {
                DetectedDeviceType = CommunicationHelper.GetDeviceTypeOfBus(bus);
            }

            switch (InterpretationTypeUtil.refInterpretationType(type))
            {
                case InterpretationTypes.TRG_EXPSTATIONARY_STATISTICS:  // INSTANT
                case InterpretationTypes.WPS_TX_MON_MSG:                // INST_STATS_3
                    UpdateInstantStatistics(source);
                    break;
                case InterpretationTypes.WPS_PDI_MSG:
                    UpdateCoProcessorStatus(source);
                    break;
                case InterpretationTypes.WPM_STATUS:                // WPM Hardware Informationen 
                    // An unset QS parameter aborts before the tick, so it does not count as a sign
                    // of life.
                    if (!UpdateHWInfo(source))
                        return;

                    break;
                case InterpretationTypes.FW_VERSION:
                case InterpretationTypes.SW_VERSION:
                    UpdateSWInfo(source);
                    // Software version messages and unknown types return without ticking. Only the
                    // types listed above keep the sensor alive.
                    return;
                default:
                    return;
            }

            // This runs after the identity updates so that anything watching the tick already sees
            // the new bus and IDs. No tick occurs when UpdateBus rejected a bus change.
            if (didTick)
                UpdateTick(); //AFTER identity updates

        }

        public void Update(uint serialNumber, int bus)
        {
            bool didTick = UpdateBus(bus);
            UpdateDeviceID(0);
            if (DetectedDeviceType == 0 || !IsAlive) 
            {
                DetectedDeviceType = CommunicationHelper.GetDeviceTypeOfBus(bus);
            }
                
            DeviceSerial = serialNumber;

            if (didTick)
                UpdateTick(); //AFTER identity updates
        }

        /// <summary>
        /// Returns false when a live sensor is seen on a different bus. The message then only
        /// stamps DuplicateBusTick and the identity stays on the old bus. A dead sensor simply
        /// moves to the new bus.
        /// </summary>
        private bool UpdateBus(int bus)
        {
            if (DetectedBus == -1)
            {
                DetectedBus = bus;
            }
            else if (bus != DetectedBus) //Bus has been changed => detach identity
            {
                if (IsAlive)
                {
                    DuplicateBusTick = Environment.TickCount; //"Tick-Event" required here
                    return false;
                }

                DetectedBus = bus;
            }

            // This first stamp makes IsDuplicateBus true for up to 300 ticks after the first
            // message.
            if (-1 == DuplicateBusTick)
                DuplicateBusTick = Environment.TickCount; //Init is anbd should be made by here

            return true;
        }

        private void UpdateDeviceID(int deviceID, bool forCoprocessor = false)
        {
            if (forCoprocessor)
            {
                DetectedCoProcessorID = deviceID;
                return;
            }

            DetectedDeviceID = deviceID;
        }

        private bool UpdateHWInfo(IGetValue source)
        {
            if (source == null)
                return false;

            if (source is StatusResult<IDeviceStatus> && (source as StatusResult<IDeviceStatus>).Parameter is DeviceStatusBase && !((source as StatusResult<IDeviceStatus>).Parameter as DeviceStatusBase).hasValidParameter)
                return false; //Ignore as-yet unset QS parameters

            HWInfos.Update(source);

            // The beam type is adjusted by the detected power, so the result depends on
            // DetectedDBM already being known.
            if (HWInfos.beamType != SensorBeamTypes.Unknown)
                DetectedAntenna = HWInfos.AdjustedBeamType(DetectedDBM);

            // Zero fields in the message leave previously detected serials untouched.
            if (HWInfos.hwRFSer != 0)
                RFSerial = HWInfos.hwRFSer;

            if (HWInfos.dspSer != 0)
                DSPSerial = HWInfos.dspSer;

            if (HWInfos.hwSer != 0)
                DeviceSerial = HWInfos.hwSer;

            if (HWInfos.unitType != UnitType.Unknown)
            {
                DetectedUnitType = HWInfos.unitType;
            }

            return true;
        }

        private bool UpdateSWInfo(IGetValue source)
        {
            if (source == null)
                return false;

            if (source is StatusResult<IDeviceStatus> && (source as StatusResult<IDeviceStatus>).Parameter is DeviceStatusBase && !((source as StatusResult<IDeviceStatus>).Parameter as DeviceStatusBase).hasValidParameter)
                return false; //Ignore as-yet unset QS parameters

            SoftwareInfo.Update(source);
            return true;
        }
            
        private void UpdateInstantStatistics(IGetValue source)
        {
            // Tracking statistics also carry HW info. Reading them lets QS continue before a
            // WPM_STATUS message arrives. The serial is copied over even when it is 0.
            HWInfos.Update(source, 0x02); //HW-Info parameter are needed from tracking data to make QS demands possible while no other data is available
            DeviceSerial = HWInfos.hwSer;
        }

        private void UpdateCoProcessorStatus(IGetValue source)
        {
            // The coprocessor ID is derived only if none is expected yet and the unit type has a
            // coprocessor, for example DeviceID 3 gives 55.
            if (CoProcessorID == -1 && Unit.HasCoProcessor(DetectedUnitType))
                CoProcessorID = DeviceID + 52;
        }

        public SensorTestProtocolWrapper() : base() { }

        public SensorTestProtocolWrapper(IInterpretedChannel channel)
        {
            DeviceID = channel.Source;

            Update(channel);
        }

        public SensorTestProtocolWrapper(SensorSettings sensor, int bus)
        {
            DeviceID = sensor.SensorID;
            Bus = bus;
            Key = sensor.Key;
            CoProcessorID = sensor.CoProcessorID;
            DeviceSerial = sensor.SerialNumberAsUInt32;
            Name = sensor.HMIName;
            IsActive = sensor.IsActive;

            Bandwidth = sensor.Bandwidth;
            DBM = sensor.DBM;
        }

        /// <summary>
        /// An undetected coprocessor ID (-1) does not count as a mismatch.
        /// </summary>
        public override bool IDsMatch { get => base.IDsMatch && (DetectedCoProcessorID == -1 || DetectedCoProcessorID == CoProcessorID); }

        /// <summary>
        /// Every check here has a matching entry in GetIncompleteDetectionString. When adding a
        /// requirement, add it in both places.
        /// </summary>
        public override bool IsDetectionComplete
        {
            get
            {
                if (!base.IsDetectionComplete)
                    return false;

                if (Unit.HasCoProcessor(DetectedUnitType) && DetectedCoProcessorID == -1)
                    return false; //Need Coproc-ID

                if (DetectedAntenna == SensorBeamTypes.Unknown)
                    return false; //Need beamtype

                if (DetectedDBM == 0)
                    return false; //Needs LH-Unit state

                if (Unit.IsFamilyUMRR_0C_11(DetectedUnitType) && DetectedBandwidth == Bandwidth.Unknown)
                    return false; //Needs bandwidth

                if (SoftwareInfo.configuration == -1)
                    return false; //Needs configuration

                if (!OriginalValues.TrackingActive.IsDefined || OriginalValues.TrackingActive.Value != 1)
                    return false; //Needs active tracking

                if (DetectedUnitType == UnitType.TypeIIIPlus && SoftwareInfo.SMVersion <= 1.0)
                    return false; //Needs TypeIIIPlus application detect

                return true;
            }
        }

        public override string GetIncompleteDetectionString(bool withPrefix, bool withBusAndID)
        {
            string baseString = base.GetIncompleteDetectionString(withPrefix, withBusAndID);

            List<string> appendixList = new List<string>(); //Will include remaining missing components for detection after base validation

            //Sensor Viper and higher
            if (Unit.HasCoProcessor(DetectedUnitType) && DetectedCoProcessorID == -1)
                appendixList.Add(Resources.str_CoProcessor_ID);

            //Important for QS
            if (DetectedAntenna == SensorBeamTypes.Unknown)
                appendixList.Add(Resources.str_BeamType);

            if (DetectedDBM == 0)
                appendixList.Add(Resources.str_DBM);

            if (Unit.IsFamilyUMRR_0C_11(DetectedUnitType) && DetectedBandwidth == Bandwidth.Unknown)
                appendixList.Add(Resources.str_Bandwidth);

            //Not for QS
            if (SoftwareInfo.configuration == -1)
                appendixList.Add(Resources.str_Configuration);

            if (!OriginalValues.TrackingActive.IsDefined || OriginalValues.TrackingActive.Value != 1)
                appendixList.Add(Resources.str_Tracking);

            if (DetectedUnitType == UnitType.TypeIIIPlus && SoftwareInfo.SMVersion <= 1.0)
                appendixList.Add(Resources.str_SMVersion);

            if (string.IsNullOrEmpty(baseString) && appendixList.Count == 0)
                return string.Empty; //⇒ Device is complete

            string incompleteList = string.Join(", ", appendixList);
            string name = withPrefix ? $"- {Name}: " : string.Empty;
            string busAndID = withBusAndID ? $" CAN{DetectedBus}, Dev{DetectedDeviceID.ToString().PadLeft(3)}, CoPro{DetectedCoProcessorID.ToString().PadLeft(3)}: " : string.Empty;

            // With a base result, only the missing list is appended, without the name or bus and
            // ID prefix. An empty list still adds a trailing separator.
            if (!string.IsNullOrEmpty(baseString))
                return string.Join(", ", new string[] { baseString, incompleteList });

            return string.Format("{0}{1}{2}", name, busAndID, incompleteList);
        }

        public override IDeviceSWInfo ToDeviceInfo(UnitType? overrideType = null)
        {
            // The stored Key is preferred as identifier. Without a key (-1) the device serial is
            // used instead, cast through uint to int.
            return new DeviceHWInfo(
                (int)(Key != -1 ? (uint)Key : DeviceSerial),
                DetectedBus,
                DetectedDeviceID,
                MostLikelyCoProcessorID, //Use priority list and QS call to default value
                overrideType.HasValue ? overrideType.Value : DetectedUnitType
            );
        }
    }
}
