/*
 * Names nine setup values, XPos through VersionNumber, with implicit integer values 0 to 8 in
 * declaration order.
 */
using System.IO.Ports;
using SmartFrame.Basic;
using SmartFrame.App;
using SmartFrame.Devices;
using SmartFrame.Exceptions;
using SmartFrame.Modules;

namespace SmartFrame.App.Manager.Helper
{
    public enum SensorPositionSetupValues { XPos, YPos, ZPos, ZPosGround, XYOri, XZOri, YZOri, CountryCoding, VersionNumber };
}
