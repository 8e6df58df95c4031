/*
 * Extension helpers that fetch tracking-module interfaces from a DeviceProxy and read values
 * through them, giving null or a default instead of throwing when the proxy is null or lacks the
 * interface. TMStatus and TMIBStatus return a status only when the interface object is the
 * concrete support class.
 */
using SmartFrame.Basic.CANSpec;
using SmartFrame.Generics;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.DataPro.Interpretation;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
  internal static class DeviceProxyUtil
  {
    /// <summary>
    /// Asks the proxy through GetInterface; a null proxy and a refused request both give null, so
    /// callers can chain with ?..
    /// </summary>
    internal static ITMSensor TMSensor(this DeviceProxy sensor)
    {
      ITMSensor ifc = (ITMSensor) null;
      return sensor != null && sensor.GetInterface<ITMSensor>(out ifc) ? ifc : (ITMSensor) null;
    }

    internal static TMINTERFACE_STATUS_TAG TMStatus(this DeviceProxy sensor)
    {
      return (sensor != null ? sensor.TMSensor() : (ITMSensor) null) is ITMSensorSupport itmSensorSupport ? itmSensorSupport.TMStatus : (TMINTERFACE_STATUS_TAG) null;
    }

    /// <summary>
    /// True unless the version is known and below the v2 threshold: a null proxy, a missing
    /// interface and an undefined version all count as v2.
    /// </summary>
    internal static bool IsSMv2(this DeviceProxy sensor)
    {
      IDefinedValue<bool> definedValue = (sensor != null ? sensor.TMSensor()?.IsSMv2 : (IDefinedValue<bool>) null);
      return definedValue == null || !definedValue.IsDefined || (bool) definedValue;
    }

    /// <summary>
    /// Same rule against the v3 threshold, so an unknown version also counts as v3.
    /// </summary>
    internal static bool IsSMv3(this DeviceProxy sensor)
    {
      IDefinedValue<bool> definedValue = (sensor != null ? sensor.TMSensor()?.IsSMv3 : (IDefinedValue<bool>) null);
      return definedValue == null || !definedValue.IsDefined || (bool) definedValue;
    }

    internal static ITMIBDevice TMIBDevice(this DeviceProxy tmib)
    {
      ITMIBDevice ifc = (ITMIBDevice) null;
      return tmib != null && tmib.GetInterface<ITMIBDevice>(out ifc) ? ifc : (ITMIBDevice) null;
    }

    internal static TMIB_STATUS_TAG TMIBStatus(this DeviceProxy tmib)
    {
      return (tmib != null ? tmib.TMIBDevice() : (ITMIBDevice) null) is ITMIBDeviceSupport itmibDeviceSupport ? itmibDeviceSupport.TMIBStatus : (TMIB_STATUS_TAG) null;
    }

    internal static bool UseGlobalCoordinates(this SmartFrame.Modules.View.TMEMConfigurator.TISF.SensorSettings s)
    {
      return !ITMSensorSupport.forceLocalCoordinates;
    }
  }
}
