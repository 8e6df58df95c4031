/*
 * Describes one camera entry: a key, names, serial number, video size, validity and activity
 * flags, plus streaming, position and analog input sub-interfaces; the make comes through
 * ICamVendor.
 */
using SmartFrame.Generic.Interfaces;
using System.ComponentModel;
using SmartFrame.Basic;

namespace SmartFrame.Generics.Manager
{
    [TypeConverter(typeof(SFResourceEnumConverter))]
    public enum VideoSizeDefinition 
    {
        /// <summary>
        /// Native and UHD are negative, so HD at zero is the enum's default value.
        /// </summary>
        Native = -10,
        UHD = -1,
        
        HD = 0, FullSize = 1, QuarterSize = 2,
        // names other parts use
        Unspecified = 3, VGA = 4, VGAx2 = 5, CIF = 6, QCIF = 7, Max = 8,
    }
    
    public interface ICamItem : HMINamedObject, ICamVendor
    {

        int Key { get; }

        // @NAME
        string Name { get; }

        //@DEVICENAME;
        string DeviceName { get; }

        uint SN { get; }        // non zero if configure

        // @FORMAT
        VideoSizeDefinition Format { get; }

        // @VALID
        bool IsValid { get; }

        // @ACTIVE
        bool IsActive { get; }
        IStreamingConnection StreamingIfc { get; }
        ICamPosition PositionIfc { get; }
        IAnalogConnection AnalogIfc { get; }

    }
}
