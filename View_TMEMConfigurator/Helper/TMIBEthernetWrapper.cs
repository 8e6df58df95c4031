/*
 * Ethernet wrapper that adds a TMIB status and raises a change notification for Status only when a
 * value that differs by != is assigned.
 */
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;

namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
    public class TMIBEthernetWrapper : EthernetWrapper
    {
        private TMIBStatusWrapper status;
        public TMIBStatusWrapper Status
        {
            get
            {
                return status;
            }
            set
            {
                // Assigning the same value again raises no notification.
                if (value != status)
                {
                    status = value;
                    NotifyPropertyChanged(nameof(Status));
                }
            }
        }
    }
}
