using System;
using System.Linq;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// A device can have multiple unsupported states at the same time.
    /// Some are recoverable and allows the device to continue running.
    /// Some are not, in which case it's removed from the configured devices.
    /// </summary>
    [Flags]
    public enum DeviceErrorStates : uint
    {
        /// <summary>
        /// None means no bits are set; compare against it to find a device with no problems.
        /// </summary>
        None                    = 0,

        //
        // Non-applicable devices
        //
        IsDead                  = 1,        
        /// <summary>
        /// Each value is a distinct power of two; new values must use the next free bit, 0x10000.
        /// </summary>
        WrongID                 = 2,       
        WrongCoProcessorID      = 4,  
        WrongTargetIP           = 8,
        WrongUnitType           = 0x10,
        WrongAntenna            = 0x20,

        //
        // Bad parameters
        //
        WrongDBM                = 0x40,  
        /// <summary>
        /// Bad-parameter bits cover 0x40 to 0x200; the mask 0x3C0 tests all of them.
        /// </summary>
        WrongFB                 = 0x80,  
        WrongBandwidth          = 0x100,  
        WrongFirmware           = 0x200,  

        //
        // Other states that won't affect the device
        //
        ConnectedViaMoxa        = 0x400,    // Moxa is handling these devices on an additional bus, this is for display purposes only
        WrongBus                = 0x800,    // A dev with known HW id on the wrong bus, maybe we should alert user regarding this in the future
        /// <summary>
        /// Bits from 0x400 upward do not take the device out of the configured set.
        /// </summary>
        DuplicateBus            = 0x1000,   // Another device is registered on the same bus
        TrackingInactive        = 0x2000,   // Device is not tracking, not necessary applicable though (always inactive ex data rec units)
        UnsupportedFeatures     = 0x4000,    // Device detected unsupported features and has disabled corresponding features  
        NoReplyReceived         = 0x8000,    // Device is not responding or replying wrongly

    }
}
