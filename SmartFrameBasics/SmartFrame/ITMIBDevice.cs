/*
 * A bus device reporting a serial number, a Single FWVersion, ATXVer and an Int32 FirmwareVersion,
 * each as an IDefinedValue.
 */
using System;
using SmartFrame.Basic.CANSpec;

namespace SmartFrame
{
    public interface ITMIBDevice : IBusDevice
    {
        IDefinedValue<Int32> SerialNb { get; }
        IDefinedValue<Single> FWVersion { get; }
        IDefinedValue<Int32> ATXVer { get; }
        IDefinedValue<Int32> FirmwareVersion { get; }
    }
}
