using SmartFrame.App.Manager;
using System.ComponentModel;
using System.Runtime.Serialization;
using SmartFrame.Basic;

namespace SmartFrame.App.Settings.Module.HW
{
    /// <summary>
    /// The enum is serialized by data contract under this Name and Namespace, with members written
    /// by name. Renaming a member or changing these attributes breaks data already exchanged.
    /// </summary>
    [DataContract(Namespace = "http://schemas.branetor.example/SmartFrameServices/Types", Name = "ModesMoxaOncell")]
    [TypeConverter(typeof(ResourceEnumConverter))]    
    public enum Modes
    {
        /// <summary>
        /// Normal program mode
        /// </summary>
        [EnumMember]
        Normal,
        /// <summary>
        /// Message transformation TMIB 252 mode
        /// </summary>
        [EnumMember]
        TMIBMode,
        /// <summary>
        /// Message transformation UMRR mode
        /// </summary>
        [EnumMember]
        UMRRMode,
        /// <summary>
        /// Message transformation TMIB 253 mode
        /// </summary>
        [EnumMember]
        TMIBv2Mode,
        /// <summary>
        /// transformation (UDP/IP->CAN)
        /// </summary>
        [EnumMember]
        UDPMode
    } 
}
