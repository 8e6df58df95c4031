using System.Runtime.Serialization;

namespace SmartFrame.Basic.CANSpec
{
    /// <summary>
    /// HideChannel is the only negative value. NoCopy (0) is the default of an uninitialised field.
    /// </summary>
    public enum CANSpecCopyModes : short
    {
        HideChannel = -1,
        NoCopy = 0,
        PerBus = 1,
        PerSensor = 2,
        PerTMIB = 3,

        // A copy mode of its own other versions of this enum add.
        CopyPerCANChannel = 4
    }

    /// <summary>
    /// The contract namespace becomes part of the serialized form, so both ends must use the same
    /// namespace string.
    /// </summary>
    [DataContract(Namespace = "http://schemas.example/SmartFrameServices/Types")]
    public enum CANSpecInterfaceSubType : short
    {

        /// <summary>
        /// ANY is 0, and so it is what an unset field holds.
        /// </summary>
        [EnumMember]
        ANY = 0,

        [EnumMember]
        SENSOR_0A_F = 1,

        [EnumMember]
        SENSOR_0C = 2,

        [EnumMember]
        SENSOR_11 = 3,

        [EnumMember]
        SENSOR_07 = 4,

        [EnumMember]
        SENSOR_09 = 5,

        // Subtypes of their own other versions of this enum add.
        ESR21_MSR24_CR2 = 6,
        ESR22_MSR25_CR3 = 7,
        CANSpecTMIB = 8,
        OSW = 9,
        // Sub types the traffic configurator maps unit types to.
        OnlyCorner = 10,
        OnlyFront = 11,
        UMRR_RR = 12,
        // TMIB mappings of the TMEM configurator.
        ObjectLists = 13,
        IIDI = 14,
    }

    /// <summary>
    /// NONE is 0, and so it is what an unset field holds.
    /// </summary>
    public enum BaseID : short
    {
        NONE = 0,
        UDT = 1,
        OBJECT = 2,
        TARGET = 3,
        PORT = 4
    }
}
