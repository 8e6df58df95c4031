using System;
using System.Linq;
using SmartFrame.Modules.DataPro.Commander;

namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
    public partial class TISFBatchHelper : IDisposable
    {
        /// <summary>
        /// Switches the object output on for every active sensor that is connected to a TMIB.
        /// </summary>
        public void activateSensorOutputViaTMIB()
        {
            setTrackingDirect(tisf.Sensors.Values.Where(s => s.IsActive && s.isConnectedToTMIB).Select(s => s.Key).ToArray(), true);
        }

        /// <summary>
        /// Asks the TMIBs of the context to save their parameters, as SaveParameterToSensorBGW does
        /// for the sensors; only the last one waits for the EEPROM.
        /// </summary>
        internal string SaveParameterToTMIBBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null) return string.Empty;
            var tmibs = Context.TMIBs;
            for (int i = 0; i < tmibs.Count; i++)
                saveParametersInDeviceV2(Master.GetDeviceProxy(tmibs[i].Key)?.SWInfo(), i == tmibs.Count - 1);
            return string.Empty;
        }
    }
}
