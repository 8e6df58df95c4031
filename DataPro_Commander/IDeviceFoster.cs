/*
 * Declares the operations an implementer must supply to produce DeviceProxy instances, adjust
 * collections of integer device keys and resolve a request data type.
 */
using SmartFrame.Basic.CANSpec;
using System;
using System.Collections.Generic;

namespace SmartFrame.Modules.DataPro.Commander
{
    public interface IDeviceFoster
    {
        DeviceProxy Prepare(DeviceProxySetter device);
        DeviceProxy Replanish(DeviceProxySetter device);

        ICollection<int> AdjustDeviceList(IEnumerable<int> devices);
        ICollection<int> UpdateHWData(Dictionary<int, DeviceProxy> proxies);

        /// <summary>
        /// bit is passed by reference, so an implementation can read and change the caller's value.
        /// </summary>
        Type GetRequestData(IDeviceSWInfo swInfo, InterpretationTypes type, ref int bit);
    }
}
