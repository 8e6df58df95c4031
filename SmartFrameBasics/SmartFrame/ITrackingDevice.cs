/*
 * A bus device reporting its tracking, spline and polygon versions, each wrapped in an
 * IDefinedValue<Int32>.
 */
using System;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.CANSpecUtils.RRStatus;

namespace SmartFrame
{
    public interface ITrackingDevice : IBusDevice
    {
        IDefinedValue<Int32> TrackingVersion { get; }
        IDefinedValue<Int32> SplineVersion { get; }
        IDefinedValue<Int32> PolygonVersion { get; }
    }
}
