using System;

namespace SmartFrame.Modules.HW.Helper.GPIB
{
    /// <summary>
    /// Same names as the Ethernet enums but separate types. Converting between them needs a cast,
    /// which maps by number.
    /// </summary>
    public enum AutomaticManualModeEnum
    {
        Auto = 1,
        Manual = 0
    }

    /// <summary>
    /// Boards installed on system.
    /// </summary>
    public enum Boards
    {
        /// <summary>
        /// Each value equals the board index, e.g. GPIB2 = 2.
        /// </summary>
        GPIB0 = 0,
        GPIB1 = 1,
        GPIB2 = 2,
        GPIB3 = 3
    }

    /// <summary>
    /// Used to determine the available amplitude suffixes
    /// </summary>
    public enum AmplitudeEnum
    {
        /// <summary>
        /// Differs from the Ethernet AmplitudeEnum: 1 is dBmW here but dBW there, and 4 to 9 exist
        /// only here. A cast between the two changes the meaning of those values.
        /// </summary>
        dBm = 0,
        dBmW = 1,
        W = 2,
        mW = 3,
        V = 4,
        mV = 5,
        uV = 6,
        nV = 7,
        pV = 8,
        fV = 9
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

    public enum FrequencyEnum
    {
        /// <summary>
        /// Values are multipliers to Hz; GHz = 1,000,000,000 is within int range.
        /// </summary>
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
    /// This structure represents common commands of GPIB instruments
    /// </summary>
    public struct GeneralGPIBCommands
    {
        // => preset instrument,
        public string Preset;

        // => instrument identifiy
        public string Identify;

        // => Service request (SRQ) status enable register, read mask condition status
        public string ClearRegister;
        
        // => model
        public string GetModel;

        // => manufacturer
        public string GetManufacturer;

        // => serial number
        public string GetSerialNumber;

        // => get options installed
        public string GetOptions;
    }

    /// <summary>
    /// This structure represents the GPIB commands used for terminating
    /// </summary>
    /// <remarks>Try to use the most appropiate units</remarks>
	public struct InstrumentGPIBCommandTerminators
    {
        // => frequency terminators
        public string maHz;
        /// <summary>
        /// Same field set as TCPGPIBCommandTerminators. As struct fields they stay null until
        /// assigned.
        /// </summary>
        public string Hz;
        public string kHz;
        public string MHz;
        public string GHz;

        // => amplitude terminators
        public string dBm;
        public string Watt;
        public string uVolt;
        public string mVolt;
        public string Volt;

        // => percentage terminator
        public string Percent;
        public string Second;
        public string MilliSecond;

        // used to differentiate between multiple commands
        public string MultipleCommandSeperator;
	}

    /// <summary>
    /// Each value is a single bit, so flags combine, e.g. Attention | EventStatusRegister = 9.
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
        /// Casting gives 1 for On and 0 for Off.
        /// </summary>
        On = 1,
        Off = 0
    }

    /// <summary>
    /// Used to distinguish between different time suffixes
    /// </summary>
    public enum TimeEnum
    {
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
