/*
 * Lists the output channels, with captions drawn from resources and each member marked for data
 * contract serialization.
 */
using SmartFrame.Basic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace SmartFrame.App.Manager
{
    /// <summary>
    /// EnumMember without a Value serializes each member by its name, so renaming one changes both
    /// its serialized form and its resource key.
    /// </summary>
    [TypeConverter(typeof(SFResourceEnumConverter)),
    ResourceManagerName("SmartFrame.Generic.Properties.Resources"),
    DataContract(Name = "http://schemas.branetor.de/SmartFrameServices/Types")]
    public enum OutputChannel
    {
        /// <summary>
        /// Captions come from enum_OutputChannel_* resources via SFResourceEnumConverter.
        /// </summary>
        [EnumMember]
        PopUpMessage,

        [EnumMember]
        LogFile,

        [EnumMember]
        LogView,

        [EnumMember]
        DebugInfo
    }
}
