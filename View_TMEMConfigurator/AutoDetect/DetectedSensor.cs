/*
 * Extends the detected-device model with sensor data: coprocessor ID, antenna beam type, power
 * class (DBM), frequency band, DSP and RF serials, and hardware and firmware tag records. One
 * constructor seeds it from a received channel, another from configured SensorSettings on a bus.
 * The Update overloads route incoming data: UpdateBus decides whether a report comes from the same
 * sensor or from a duplicate on another bus, UpdateDeviceID records the ID, and depending on the
 * interpretation type the tag is merged into HWInfos or SoftwareInfo, with ApplyHWInfos copying
 * known fields into the detected properties. The alive tick is refreshed only when the bus was
 * accepted. Paired setters keep WrongCoProcessorID, WrongDBM and ConnectedViaMoxa in step, and
 * ForceAliveCheck adds DuplicateBus on top of the base liveness check.
 */
using System;
using System.Collections.Generic;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;

namespace SmartFrame.Modules.View.TMEMConfigurator.AutoDetect
{
    public class DetectedSensor : DetectedDevice
    {
        public DetectedSensor(View_TMEMConfigurator master) : base(master) { }

        /// <summary>
        /// DeviceID is seeded from the channel source before Update sets DetectedDeviceID to the
        /// same value, so WrongID does not fire on a freshly detected sensor.
        /// </summary>
        public DetectedSensor(IInterpretedChannel channel, View_TMEMConfigurator master) : base(master)
        {
            DeviceID = channel.Source;
            Update(channel);
        }

        /// <summary>
        /// Fills only the configured side; detected fields keep their sentinel values until data
        /// arrives, so mismatch flags stay clear until then.
        /// </summary>
        public DetectedSensor(SensorSettings sensor, int bus, View_TMEMConfigurator master) : base(master)
        {
            DeviceID = sensor.SensorID;
            Bus = bus;
            Key = sensor.Key;
            CoProcessorID = sensor.CoProcessorID;
            DeviceSerial = sensor.SerialNumberAsUInt32;
            Name = sensor.HMIName;
            IsActive = sensor.IsActive;
            DBM = sensor.DBM;
            FreqBand = sensor.FrequencyBand;
        }

        private int assignedSensorKey = -1;
        public int AssignedSensorKey
        {
            get { return assignedSensorKey; }
            set
            {
                if (assignedSensorKey == value)
                    return;
                assignedSensorKey = value;
                NotifyPropertyChanged("AssignedSensorKey");
            }
        }

        private SensorBeamTypes detectedAntenna = 0;

        public SensorBeamTypes DetectedAntenna
        {
            get { return detectedAntenna; }
            set
            {
                if (detectedAntenna == value)
                    return;
                detectedAntenna = value;
                NotifyPropertyChanged("DetectedAntenna");
            }
        }

        /// <summary>
        /// -1 until UpdateBus first stamps it; it is also stamped each time a report arrives from a
        /// second, still-alive bus.
        /// </summary>
        public int DuplicateBusTick { get; set; } = -1;

        private int coProcessorID = -1;
        public int CoProcessorID
        {
            get { return coProcessorID; }
            set
            {
                if (coProcessorID == value)
                    return;
                coProcessorID = value;
                // WrongCoProcessorID follows the same rule as WrongID: it is raised only after a
                // coprocessor ID has been detected and it differs from the configured one.
                SetErrorState(((DetectedCoProcessorID != -1) && (DetectedCoProcessorID != CoProcessorID)), DeviceErrorStates.WrongCoProcessorID);

                NotifyPropertyChanged("CoProcessorID");
            }
        }

        private int detectedCoProcessorID = -1;

        public int DetectedCoProcessorID
        {
            get { return detectedCoProcessorID; }
            set
            {
                if (detectedCoProcessorID == value)
                    return;
                detectedCoProcessorID = value;
                SetErrorState(((DetectedCoProcessorID != -1) && (DetectedCoProcessorID != CoProcessorID)), DeviceErrorStates.WrongCoProcessorID);
                NotifyPropertyChanged("DetectedCoProcessorID");
            }
        }

        private int mostLikelyCoProcessorID = -1;

        public int MostLikelyCoProcessorID
        {
            get
            {
                // Priority order: detected value, then a value set through this property, then the
                // configured one, else 255. Example: detected -1, set 3, configured 2 gives 3. The
                // setter stores the value without notification and leaves the other fields
                // untouched.
                return
                    (DetectedCoProcessorID != -1) ? DetectedCoProcessorID :
                    (mostLikelyCoProcessorID != -1) ? mostLikelyCoProcessorID :
                    (CoProcessorID != -1) ? CoProcessorID : 255;
            }
            set { mostLikelyCoProcessorID = value; }
        }

        public int validProxyKey
        {
            // The configured Key when assigned, otherwise the detected bus; ToDeviceInfo uses it
            // to look up a device proxy.
            get { return -1 != Key ? Key : DetectedBus; }
        }


        private Helper.CommunicationHelper.DeviceType detectedDeviceType = Helper.CommunicationHelper.DeviceType.UNDEFINED;
        public Helper.CommunicationHelper.DeviceType DetectedDeviceType
        {
            get { return detectedDeviceType; }
            set
            {
                if (detectedDeviceType != value)
                {
                    detectedDeviceType = value;
                    NotifyPropertyChanged("DetectedDeviceType");
                }
            }
        }

        private uint dspSerial = 0;
        public uint DSPSerial
        {
            get { return dspSerial; }
            set
            {
                if (dspSerial == value)
                    return;
                dspSerial = value;
                NotifyPropertyChanged("DSPSerial");
            }
        }

        private uint rfSerial = 0;
        public uint RFSerial
        {
            get { return rfSerial; }
            set
            {
                if (rfSerial == value)
                    return;
                rfSerial = value;
                NotifyPropertyChanged("RFSerial");
            }
        }

        private Guid assignedTMIB = Guid.Empty;

        public Guid AssignedTMIB
        {
            get { return assignedTMIB; }
            set
            {
                if (assignedTMIB != value)
                {
                    assignedTMIB = value;
                    NotifyPropertyChanged("AssignedTMIB");
                }
            }
        }

        /// <summary>
        /// Changed in place by the Update methods, so the HWInfos notification fires only when the
        /// whole object is replaced, not when its fields change.
        /// </summary>
        private WPS_PDI_HW_TAG hwInfos = new WPS_PDI_HW_TAG();

        public WPS_PDI_HW_TAG HWInfos
        {
            get { return hwInfos; }
            set
            {
                if (hwInfos != value)
                {
                    hwInfos = value;
                    NotifyPropertyChanged("HWInfos");
                }
            }
        }

        private FIRMWARE_TAG softwareInfo = new FIRMWARE_TAG();

        /// <summary>
        /// Software Infos
        /// </summary>
        public FIRMWARE_TAG SoftwareInfo
        {
            get { return softwareInfo; }
            set
            {
                if (softwareInfo != value)
                {
                    softwareInfo = value;
                    NotifyPropertyChanged("SoftwareInfo");
                }
            }
        }

        private int dbm = 0;
        public int DBM
        {
            get { return dbm; }
            set
            {
                if(dbm != value)
                {
                    dbm = value;
                    NotifyPropertyChanged("DBM");
                    // 0 means "unknown" on either side, so WrongDBM is raised only when both are
                    // known and differ.
                    SetErrorState(DBM != 0 && DetectedDBM != 0 && DBM != DetectedDBM, DeviceErrorStates.WrongDBM);
                }
            }
        }

        private int detectedDBM = 0;
        public int DetectedDBM
        {
            get { return detectedDBM; }
            set
            {
                if (detectedDBM != value)
                {
                    detectedDBM = value;
                    NotifyPropertyChanged("DetectedDBM");
                    SetErrorState(DBM != 0 && DetectedDBM != 0 && DBM != DetectedDBM, DeviceErrorStates.WrongDBM);
                }
            }
        }

        private int freqBand = -1;
        public int FreqBand
        {
            get { return freqBand; }
            set
            {
                if(freqBand != value)
                {
                    freqBand = value;
                    NotifyPropertyChanged("FreqBand");
                }
            }
        }

        private int detectedFreqBand = -1;
        public int DetectedFreqBand
        {
            get { return detectedFreqBand; }
            set
            {
                if(detectedFreqBand != value)
                {
                    detectedFreqBand = value;
                    NotifyPropertyChanged("DetectedFreqBand");
                }
            }
        }

        private bool isConnectedViaMoxa = false;
        public bool IsConnectedViaMoxa
        {
            get { return isConnectedViaMoxa; }
            set
            {
                if(isConnectedViaMoxa != value)
                {
                    isConnectedViaMoxa = value;
                    NotifyPropertyChanged("IsConnectedViaMoxa");
                    // The ConnectedViaMoxa error flag mirrors this value directly.
                    SetErrorState(value, DeviceErrorStates.ConnectedViaMoxa);
                }
            }
        }

        public bool IsDuplicateBus
        {
            get
            {
                // True while less than 300 has passed since DuplicateBusTick, per
                // ThreadUtils.TimeoutOccured.
                return !ThreadUtils.TimeoutOccured(DuplicateBusTick, 300);
            }
        }


        private OriginalSensorValues originalValues = new OriginalSensorValues();
        public OriginalSensorValues OriginalValues
        {
            get { return originalValues; }
            set { originalValues = value; }
        }

        public override void ForceAliveCheck()
        {
            base.ForceAliveCheck();
            // The base check runs first (IsDead), then the duplicate-bus flag is refreshed from
            // the same time source.
            SetErrorState(IsDuplicateBus, DeviceErrorStates.DuplicateBus);
        }

        public override bool IDsMatch
        {
            get
            {
                // The coprocessor only counts against the match once it has been detected; an
                // undetected one (-1) never breaks it.
                return base.IDsMatch && (DetectedCoProcessorID == -1 || DetectedCoProcessorID == CoProcessorID);
            }
        }

        public override bool IsDetectionComplete
        {
            get
            {
                return
                        base.IsDetectionComplete && // overall device info was detected
                        DetectedAntenna != SensorBeamTypes.NONE && // Antenna type was detected
                        (!SensorBeamUtil.VolatileAntennaType(DetectedAntenna) || DetectedFreqBand >= 0) && //FreqBand depending on Sensor type
                        DetectedDBM != 0 && // power class was detected
                        SoftwareInfo.configuration != -1 // Firmware info was successfully queried
                        ;
            }
        }

        public override string GetIncompleteDetectionString(bool withPrefix, bool withBusAndID)
        {
            List<string> toDetect = new List<string>();
            // Same beam rule as IsDetectionComplete: a beam type counts as missing if it is NONE,
            // or if it is a volatile type and no frequency band is known yet.
            if (DetectedAntenna == SensorBeamTypes.NONE || (SensorBeamUtil.VolatileAntennaType(DetectedAntenna) && DetectedFreqBand < 0))
                toDetect.Add(TMEMConfigurator.Properties.Resources.str_BeamType);
            if (DetectedDBM == 0) toDetect.Add(TMEMConfigurator.Properties.Resources.str_DBM);
            if (SoftwareInfo.configuration == -1) toDetect.Add(TMEMConfigurator.Properties.Resources.str_Configuration);

            String devDetectionMsg = base.GetIncompleteDetectionString(withPrefix, withBusAndID);
            // An empty result is returned only when both the base list and the sensor list are
            // empty.
            if (string.IsNullOrEmpty(devDetectionMsg) && toDetect.Count == 0)
                return string.Empty;

            var sensorDetectionMsg = string.Join(", ", toDetect);
            var prefix = withPrefix ? "- " + Name + ": " : string.Empty;
            var busID = withBusAndID ? $" CAN{DetectedBus}, Dev{DetectedDeviceID.ToString().PadLeft(3)}, CoPro{DetectedCoProcessorID.ToString().PadLeft(3)}: " : string.Empty;
            // When the base message exists it already carries the prefix and bus/ID part, so the
            // sensor items are simply appended; e.g. "- S1: Serial" and "DBM" give "- S1: Serial,
            // DBM". Only the sensor-only path shows the CoPro part.
            return (string.IsNullOrEmpty(devDetectionMsg)) ? (prefix + busID + sensorDetectionMsg) : string.Join(", ", devDetectionMsg, sensorDetectionMsg);

        }

        public override IDeviceSWInfo ToDeviceInfo(UnitType? overrideType = null)
        {
            // Live proxy information wins over the stored fields. Master or the proxy may be null,
            // which leads to the fallback below. A known proxy unit type is also written into
            // DetectedUnitType if that is still Unknown.
            var proxy = Master?.GetValidDeviceProxy(validProxyKey);
            IDeviceSWInfo proxyInfo = (proxy != null) ? SmartFrame.Modules.DataPro.Commander.DeviceProxyUtil.SWInfo(proxy) : null;
            if (proxyInfo != null)
            {
                if(proxyInfo.UnitType != UnitType.Unknown && DetectedUnitType == UnitType.Unknown)
                    DetectedUnitType = proxyInfo.UnitType;
                return proxyInfo;
            }
            // Same shape as the base version, but with MostLikelyCoProcessorID, so 255 is used
            // when no coprocessor ID is known from any source.
            return new DataPro.Interpretation.DeviceHWInfo((int)((Key != -1)?(uint)Key:DeviceSerial), DetectedBus, DetectedDeviceID, MostLikelyCoProcessorID, overrideType.HasValue ? overrideType.Value : DetectedUnitType);
        }

        public void Update(IInterpretedChannel channel)
        {
            Update(channel, channel.Bus, (int)channel.Source, channel.InterpretationType);
        }

        public void Update(IGetValue source, int bus, int deviceID, InterpretationTypes type)
        {
            // A null source returns before any state changes, so neither bus, ID nor tick are
            // touched.
            if (source == null) return;

            // Bus and ID are recorded before the type switch, so even tags that end in the default
            // branch still update them; only the tick refresh is skipped.
            var busUpdateOk = UpdateBus(bus);
            UpdateDeviceID(deviceID);
            // The device type is re-derived from the bus when it is still unknown or the sensor
            // has gone quiet, so a sensor that reappears on another bus gets the type of the new
            // bus.
            if (DetectedDeviceType == Helper.CommunicationHelper.DeviceType.UNDEFINED || !IsAlive)
            {
                DetectedDeviceType = Helper.CommunicationHelper.GetDeviceTypeOfBus(bus);
            }

            // Statistics refresh the serial, then the tick. Firmware and software-reference tags
            // update SoftwareInfo and leave without a tick. TAG_MC_SW updates software and then
            // hardware. TAG_MC_HW updates hardware. Any other type leaves without a tick.
            switch (InterpretationTypeUtil.refInterpretationType(type))
            {
                case InterpretationTypes.TAG_STATISTIC_REF:
                case InterpretationTypes.TAG_STATISTIC:
                    UpdateInstantStatistics(source);
                    break;

                case InterpretationTypes.TAG_MC_SW_REF:
                case InterpretationTypes.TAG_MC_FW:
                    UpdateSWInfo(source);
                    return;

                // *** DEFAULT TAGS ****
                case InterpretationTypes.TAG_MC_SW:
                    UpdateSWInfo(source);
                    goto case InterpretationTypes.TAG_MC_HW;
                    // Note that falling through is as intended. UpdateHWInfo may contain overwritten port antenna types

                case InterpretationTypes.TAG_MC_HW:
                    // UpdateHWInfo fails only for a status result flagged with an invalid
                    // parameter; jumping to default then skips the tick for that message.
                    if (!UpdateHWInfo(source)) goto default;
                    break;
         
                // *** DEFAULT CASE ***
                default:
                    return;
            }
            // Only messages from the accepted bus keep the sensor alive; reports counted as
            // duplicates never refresh TickCount.
            if (busUpdateOk) UpdateTick();
        }

        /// <summary>
        /// A clientID report carries no device ID, so 0 is recorded. The serial is taken from the
        /// client ID only when SensorSettings.IsValidSN accepts it.
        /// </summary>
        public void Update(uint clientID, int bus)
        {
            var busUpdateOk = UpdateBus(bus);
            UpdateDeviceID(0);
            if (DetectedDeviceType == Helper.CommunicationHelper.DeviceType.UNDEFINED || !IsAlive)
            {
                DetectedDeviceType = Helper.CommunicationHelper.GetDeviceTypeOfBus(bus);
            }
            if (SensorSettings.IsValidSN(clientID))
                DeviceSerial = Unit.ID2SN(clientID);
            if (busUpdateOk) UpdateTick();
        }

        private bool UpdateBus(int bus)
        {
            // The first report adopts its bus, and a report on the same bus is accepted. A report
            // on a different bus while the sensor is still alive counts as a duplicate: it is
            // stamped and rejected. Once the sensor is no longer alive, the new bus is adopted as
            // a move. Example: detected on bus 1, alive, then a report from bus 2 returns false.
            if(DetectedBus == -1)
                DetectedBus = bus;
            else if (DetectedBus != bus)
            {
                var isAliveOfDupl = IsAlive;    // get it BEFORE we set DetectedBus!
                if (isAliveOfDupl)
                {
                    DuplicateBusTick = Environment.TickCount;
                    return false;
                }
                else
                    DetectedBus = bus;
            }
            if(DuplicateBusTick == -1)
                DuplicateBusTick = Environment.TickCount;
            return true;
        }

        private void UpdateDeviceID(int deviceID)
        {
            DetectedDeviceID = deviceID;
        }

        private bool UpdateHWInfo(IGetValue source)
        {
            if (source == null)
                return false;
            // Rejects only a status result whose parameter is a DeviceStatusBase with
            // hasValidParameter false; any other source type passes through to the merge.
            if (source is StatusResult<SmartFrame.Basic.CANSpecUtils.RRStatus.IDeviceStatus> &&
                 (source as StatusResult<SmartFrame.Basic.CANSpecUtils.RRStatus.IDeviceStatus>).Parameter is
                SmartFrame.Basic.CANSpecUtils.RRStatus.DeviceStatusBase &&
                 ((source as StatusResult<SmartFrame.Basic.CANSpecUtils.RRStatus.IDeviceStatus>).Parameter as SmartFrame.Basic.CANSpecUtils.RRStatus.DeviceStatusBase).hasValidParameter == false)
                return false;

            // updates all available infos
            HWInfos.Update(source, UInt64.MaxValue);
            // Always returns true once the merge ran, so in Update only the invalid-parameter
            // check can divert to the default branch.
            return ApplyHWInfos();
        }

        private bool ApplyHWInfos()
        {

            // Each field is copied only when the tag holds a non-sentinel value, so a partial tag
            // does not erase values learned earlier.
            if (HWInfos.unitType != UnitType.Unknown)
            {
                DetectedUnitType = HWInfos.unitType;
            }
            if (HWInfos.hwSer != 0)
            {
                DeviceSerial = HWInfos.hwSer;
            }
            if (HWInfos.beamType != SensorBeamTypes.NONE)
            {
                // Runs after the unit type is copied, so the beam adjustment sees the freshly
                // detected type together with the current DBM, band and firmware configuration.
                DetectedAntenna = SensorFrequencyUtil.AdjustBeamType(DetectedUnitType, DetectedDBM, DetectedFreqBand, HWInfos.beamType, SoftwareInfo.configuration);
            }
            if (HWInfos.hwRFSer != 0)
            {
                RFSerial = HWInfos.hwRFSer;
            }
            if (HWInfos.dspSer != 0)
            {
                DSPSerial = HWInfos.dspSer;
            }
            return true;
        }

        private bool UpdateSWInfo(IGetValue source)
        {
            if (source == null)
                return false;
            if (source is StatusResult<SmartFrame.Basic.CANSpecUtils.RRStatus.IDeviceStatus> &&
                 (source as StatusResult<SmartFrame.Basic.CANSpecUtils.RRStatus.IDeviceStatus>).Parameter is
                SmartFrame.Basic.CANSpecUtils.RRStatus.DeviceStatusBase &&
                 ((source as StatusResult<SmartFrame.Basic.CANSpecUtils.RRStatus.IDeviceStatus>).Parameter as SmartFrame.Basic.CANSpecUtils.RRStatus.DeviceStatusBase).hasValidParameter == false)
                return false;

            // updates all available infos
            SoftwareInfo.Update(source, UInt64.MaxValue);
            return true;
        }

        private void UpdateInstantStatistics(IGetValue source)
        {
            // Merges with 2 as the second argument instead of the UInt64.MaxValue used for full
            // tags. Unlike ApplyHWInfos, it then copies hwSer even when it is 0.
            HWInfos.Update(source, 2);
            DeviceSerial = HWInfos.hwSer;
        }

        public void Update(DataPro.Commander.DeviceProxy proxy)
        {
            // Proxy path: a missing proxy or TM status changes nothing. Otherwise the hardware
            // info is merged and applied before the software info. Bus, ID and tick are not
            // touched here.
            var tmIfStatus = proxy != null ? DeviceProxyUtil.TMStatus(proxy) : null;
            if (tmIfStatus == null)
                return;
            HWInfos.Update(tmIfStatus);
            ApplyHWInfos();
            SoftwareInfo.Update(tmIfStatus);
        }
    }

    /// <summary>
    /// Base for values captured from a device, with an attempt counter and a shared threshold of 3.
    /// </summary>
    public abstract class OriginalDeviceValues
    {
        public int Attempts { get; set; }

        /// <summary>
        /// No code here compares Attempts with this threshold.
        /// </summary>
        public static readonly int AttemptsThreashold = 3;

        protected OriginalDeviceValues() { }
    }

    public class OriginalSensorValues : OriginalDeviceValues
    {
        public DefinedValue<int> WPS { get; set; } = new DefinedValue<int>(0, false);

        public DefinedValue<int> CoProStatus { get; set; } = new DefinedValue<int>(0, false);

        public OriginalSensorValues() { }
    }
}
