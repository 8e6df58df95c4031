/*
 * Byte-backed log severities ordered from Verbose (0) to Off (5), so levels can be compared
 * numerically. All members are data-contract serializable and use the same converter and resource
 * attributes.
 */
using SmartFrame.Basic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace SmartFrame.App.Manager
{
    [TypeConverter(typeof(SFResourceEnumConverter)),
    ResourceManagerName("SmartFrame.Generic.Properties.Resources"),
    DataContract(Name = "http://schemas.branetor.de/SmartFrameServices/Types")]
    public enum SwitchLevel : byte
    {
        [EnumMember]
        Verbose = 0,

        [EnumMember]
        Info = 1,

        [EnumMember]
        Warning = 2,

        [EnumMember]
        Error = 3,

        [EnumMember]
        StopError = 4,

        [EnumMember]
        Off = 5
    }
}
