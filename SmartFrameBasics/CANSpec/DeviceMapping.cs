/*
 * Interfaces for a CAN spec's device mappings, which keep sensors and TMIBs in two separate lists,
 * each entry a bus device tagged with a subtype.
 */
using System.Collections.Generic;

namespace SmartFrame.Basic.CANSpec
{
    public interface ICANSpecBaseDeviceMapping : IBusDevice
    {
        CANSpecInterfaceSubType SubType { get; }
    }

    public interface ICANSpecDeviceMapping
    {
        List<ICANSpecSensorMapping> Sensors { get; }
        List<ICANSpecTMIBMapping> TMIBs { get; }

        /// <summary>
        /// A device is identified by bus and device ID together.
        /// </summary>
        bool ContainsDevice(int bus, int deviceID);
    }

    public interface ICANSpecSensorMapping : ICANSpecBaseDeviceMapping, ITMSensor
    {
    }

    /// <summary>
    /// Adds no members of its own, so it only separates TMIB mappings from sensor mappings.
    /// </summary>
    public interface ICANSpecTMIBMapping : ICANSpecBaseDeviceMapping
    {
    }
}
