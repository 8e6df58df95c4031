/*
 * A tracking bus device that adds a statistic-module version and the IsSMv2 and IsSMv3 flags, each
 * as an IDefinedValue.
 */
using System;
using SmartFrame.Basic.CANSpec;

namespace SmartFrame
{
    public interface ITMSensor : ITrackingDevice, IBusDevice
    {
        IDefinedValue<Int32> StatisticModuleVersion { get; }

        IDefinedValue<Boolean> IsSMv2 { get; }
        IDefinedValue<Boolean> IsSMv3 { get; }
    }
}
