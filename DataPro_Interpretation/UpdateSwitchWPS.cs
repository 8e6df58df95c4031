namespace SmartFrame.Modules.DataPro.Interpretation
{
    /// <summary>
    ///   UpdateSwitch Workparset for CanReceptionManager.
    /// </summary>
    public enum UpdateSwitchWPS : uint
    {
        /// <summary>
        /// The enum is uint, so 0xFFFFFFFF fits without a cast; as the maximum value it lies above
        /// every defined id here.
        /// </summary>
        Undefined = 0xFFFFFFFF,

        /// <summary>Object Values</summary>
        PTUObjects = 0x005, // per Obj/Channel

        /// <summary>
        ///   Level Offset Channel 1, and Level Offset Channel 2.
        /// </summary>
        LevelOffset = 0x01E,

        /// <summary>
        ///   Spec Measurement Values for all Channels? Scaling factor.
        /// </summary>
        SpecMeas = 0x01F,

        /// <summary>
        ///   Bias for all channels?
        /// </summary>
        Bias = 0x020,

        /// <summary>
        ///   Spec CW Measurement. Scaling factor.
        /// </summary>
        SpecMeasCW = 0x022,

        /// <summary>
        ///   Pll Target Values for every Channel.
        /// </summary>
        PllMeas = 0x024,

        /// <summary>
        ///   Noise Measurement repetitions? Scaling factor.
        /// </summary>
        NoiseMeas = 0x32,

        /// <summary>Diagnostic Values</summary>
        DiagnosticValues = 0x3EA,

        /// <summary>
        ///   Data Channels Amplitudes and Phases.
        /// </summary>
        DataChannel = 0x3EC,

        /// <summary>
        ///   Config or Cal exe Versions and Signature.
        /// </summary>
        SensorConfig = 0x3EE,

        /// <summary>
        ///   Software - Tag.
        /// </summary>
        FlashSoftwareTag = 0x3EF,

        /// <summary>
        ///   Old Calibration Software - Version combined as String.
        /// </summary>
        CaliSoftwareVersion = 0x3F0,

        /// <summary>
        ///   Calibration Ok, Software mode etc on the flash presence.
        /// </summary>
        CalExtendedInfo = 0x3F1,

        /// <summary>
        ///   Calibration failure codes.
        /// </summary>
        CalErrorReport = 0x3F2,

        /// <summary>
        ///   Calibration Raw Data. Planed on addition.
        /// </summary>
        Cal32BitMeasData = 0x41A,
        /// <summary>
        /// These four step by 2 from 0x436 (1078), so no member takes the odd values between them.
        /// </summary>
        FreqRangeSet2_HF_Tx_Ant0 = 0x436,
        FreqRangeSet2_HF_Tx_Ant1 = 0x438,
        FreqRangeSet2_BASE_Tx_Ant0 = 0x43A,
        FreqRangeSet2_BASE_Tx_Ant1 = 0x43C,
        /// <summary>
        /// Declared after higher values, but Enum.GetValues still returns members sorted by value,
        /// so these three come before the FreqRangeSet2 entries.
        /// </summary>
        ACCC = 0x401,
        FreqRangeSet = 0x410,
        AdditionalWps = 0x424,

        /// <summary>
        ///   [0x4E20, 20000] should not occur with Stellaris Versions.
        /// </summary>
        GeneralPLLWorkparset = 0x4E20,

        /// <summary>
        ///   [0x4E22, 20002] contains diagnostic error values.
        /// </summary>
        GeneralDiagErrorV1Workparset = 0x4E22,

        /// <summary>
        ///   [0x4E23, 20003] contains Software version information.
        /// </summary>
        GeneralSWVersionTagWorkparset = 0x4E23, // SensorInformation (HW, SW Version, ...)

        /// <summary>
        ///   [0x4E24, 20004] contains General Software configuration.
        /// </summary>
        GeneralSWConfigWorkparset = 0x4E24,

        /// <summary>
        ///   [0x4E25, 20005] contains SmartCore software version tag.
        /// </summary>
        SmartCoreVersionTagWorkparset = 0x4E25,

        /// <summary>
        /// 0x4E26 is 20006, filling the slot between 0x4E25 and 0x4E27 in the general block that
        /// runs up to 0x4E2B (20011).
        /// </summary>
        GeneralPDITableWorkparset = 0x4E26,

        /// <summary>
        ///   [0x4E27, 20007] contains SmartCore stellaris task status.
        /// </summary>
        GeneralStellarisTaskStatus = 0x4E27,

        /// <summary>
        ///   [0x4E28, 20008] contains SmartCore TMIB status.
        /// </summary>
        GeneralTMIBStatusWorkparset = 0x4E28,

        /// <summary>
        /// Same value as GeneralTMIBStatusWorkparset, so the two compare equal and ToString may
        /// return either name.
        /// </summary>
        SensorNTargets = 0x4E28,

        /// <summary>
        ///   [0x4E29, 20009] contains SmartCore software version tag.
        /// </summary>
        GeneralStellarisTag = 0x4E29,

        /// <summary>
        ///   [0x4E2A, 20010] contains SmartCore stellaris error frequency.
        /// </summary>
        StellarisErrorFrequency = 0x4E2A,

        /// <summary>
        ///   [0x4E2B, 20011] contains TSDG status.
        /// </summary>
        TSDGStatusWorkparset = 0x4E2B,

        /// <summary>
        /// Consecutive ids 0x4E8E to 0x4E90 (20110 to 20112) for this and the next two sensor data
        /// members.
        /// </summary>
        GyroSensorData = 0x4E8E,

        AccSensorData = 0x4E8F,

        CompassData = 0x4E90,

        /// <summary>
        ///   [0x7531, 30001] contains WBFG doppler lock status.
        /// </summary>
        DopplerLockDetect = 0x7531
    }
}
