/*
 * Enumerates three output kinds. Each value is marked for data-contract serialization, and the
 * enum carries a type converter and a resource manager name.
 */
using SmartFrame.Basic;
using System.ComponentModel;
using System.Runtime.Serialization;


namespace SmartFrame.App.Manager
{
    [TypeConverter(typeof(SFResourceEnumConverter)),
    ResourceManagerName("SmartFrame.Generic.Properties.Resources"),
    DataContract(Name = "http://schemas.branetor.de/SmartFrameServices/Types")]
    public enum OutputTypes
    {
        [EnumMember]
        Native,

        [EnumMember]
        App,

        [EnumMember]
        Channel
    }
}
