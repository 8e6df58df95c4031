/*
 * A bus device that also reports a calibration type as an IDefinedValue<Int32>.
 */
using System;
using SmartFrame.Basic.CANSpec;

namespace SmartFrame
{
    public interface ICalibrationDevice : IBusDevice
    {
        IDefinedValue<Int32> CalType { get; }
    }
}
