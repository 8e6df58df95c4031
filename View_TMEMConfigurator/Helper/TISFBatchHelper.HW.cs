using SmartFrame.Modules.DataPro.Interpretation;

namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
    public partial class TISFBatchHelper
    {
        /// <summary>
        /// Hardware data of a sensor read by the hardware check: its tracking interface status.
        /// </summary>
        public class SensorHWParameter
        {
            public TMINTERFACE_STATUS_TAG TMStatus { get; set; }
        }
    }
}
