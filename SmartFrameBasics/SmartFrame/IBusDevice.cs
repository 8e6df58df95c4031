/*
 * An identity contract for a bus device: name, key, device ID, bus number and coprocessor ID.
 */
using System;
using SmartFrame.Basic.CANSpec;

namespace SmartFrame
{
    public interface IBusDevice
    {
        string Name { get; }
        Int32 Key { get; }
        Int32 DeviceID { get; }
        Int32 BusNr { get; }
        Int32 CoProcessorID { get; }
    }
}
