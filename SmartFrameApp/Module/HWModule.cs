using SmartFrame.App.Module.HW;

namespace SmartFrame.App.Module
{
    /// <summary>
    /// Hardware module. The module manager calls InitHWStatus when it creates the module (before
    /// the settings are set), puts its HWStatus into the HW monitor and calls OpenHW after
    /// InitModule; the controller core starts and stops monitoring;
    /// CloseHW runs when the program exits.
    /// </summary>
    public abstract class HWModule : DataIOModule, IHWModule
    {
        protected HWStatus hwStatus = new HWStatus();

        public HWStatus HWStatus
        {
            get { return hwStatus; }
            set { hwStatus = value; }
        }

        public abstract void InitHWStatus();
        public abstract void UpdateHWStatus();
        public abstract void OpenHW();
        public abstract void StartMonitoring();
        public abstract void StopMonitoring();
        public abstract void CloseHW();
        public abstract void ReInitHW();
    }

    /// <summary>
    /// Hardware module that provides CAN buses.
    /// </summary>
    public abstract class HWCANModule : HWModule
    {
        /// <summary>
        /// Writes / reads the CAN chip parameters of a channel; true on success.
        /// </summary>
        protected abstract bool SetChipParameter(int channel);
        protected abstract bool GetChipParameter(int channel);
    }
}
