using System;

namespace SmartFrame.Modules.HW.Helper.Ethernet
{
    /// <summary>
    /// These names also exist in the GPIB namespace, but as distinct types; values cross between
    /// them only by cast.
    /// </summary>
    public enum AutomaticManualModeEnum 
    {
        Auto = 1,
        Manual = 0
    }

    /// <summary>
    /// Used to determine the available amplitude suffixes
    /// </summary>
    public enum AmplitudeEnum
    {
        /// <summary>
        /// Only dBm has a command terminator in TCPGPIBInstrument.
        /// </summary>
        dBm = 0,
        dBW = 1,
        W = 2,
        mW = 3
    }

    public enum CalibrationFactorScaleEnum
    {
        Percent = 0,
        dBm = 1
    }

    /// <summary>
    /// Contains available microwave connector types
    /// </summary>
    public enum ConnectorTypeEnum
    {
        mm24 = 0,
        mm25 = 1,
        mm35 = 2,
        mm7 = 3,
        BNC = 4,
        N = 5
    }

    /// <summary>
    /// Values are multipliers to Hz, e.g. (int)MHz = 1,000,000. GHz still fits in an int.
    /// </summary>
    public enum FrequencyEnum
    {
        Hz = 1,
        KHz = 1000,
        MHz = 1000000,
        GHz = 1000000000
    }

    public enum GenderEnum
    {
        Male = 0,
        Female = 1
    }

    /// <summary>
    /// Each value is a single bit, so flags combine, e.g. MessageAvailable | RequestingService = 6.
    /// </summary>
    [Flags]
    public enum InstrumentStatusFlags
    {
        /// <summary>
        /// IView Operation Event
        /// </summary>
        EventStatusRegister = 1,
        /// <summary>
        /// Furthur information is available
        /// </summary>
        MessageAvailable = 2,
        RequestingService = 4,
        Attention = 8
    }
    public enum ModulationModeEnum
    {
        AM = 1,
        FM = 2,
        PM = 3
    }

    /// <summary>
    /// Used to determine off or on state
    /// </summary>
    public enum OnOffStateEnum
    {
        /// <summary>
        /// Casting gives 1 for On and 0 for Off, the same pattern as AutomaticManualModeEnum.
        /// </summary>
        On = 1,
        Off = 0
    }

    /// <summary>
    /// Used to distinguish between different time suffixes
    /// </summary>
    public enum TimeEnum
    {
        /// <summary>
        /// Only Minutes, Seconds and MilliSeconds map to a terminator in TCPGPIBInstrument.
        /// </summary>
        Minutes = 0,
        Seconds = 1,
        MilliSeconds = 2,
        MicroSeconds = 3,
        NanoSeconds = 4
    }

    /// <summary>
    /// Used to distinguish between different trigger modes
    /// </summary>
    public enum TriggerModeEnum
    {
        FreeRun = 0,
        Hold = 1,
        FastSampleNoDelay = 2,
        SampleThenHold = 3
    }
    /// <summary>
    /// Used to distinguish between different wave forms
    /// </summary>
    public enum WaveformEnum
    {
        Sine = 0,
        Square = 1,
        Triangle = 2,
        PositiveRise = 3,
        NegativeRise = 4
    }
}
