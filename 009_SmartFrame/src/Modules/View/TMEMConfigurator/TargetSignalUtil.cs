using System.Collections.Generic;
using SmartFrame.Basic.CANSpec;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    internal static class TargetSignalUtil
    {
        /// <summary>
        /// The value of a target's signal by name (or alias), as Sensor.GetValue reads the control
        /// signals; null when there is none.
        /// </summary>
        internal static object GetValue(this List<Signal> targetSignals, params string[] names)
        {
            return InterpretedCANData.GetSignalValue(targetSignals, names);
        }
    }
}
