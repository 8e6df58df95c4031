
/*
 * IHWModule covers a device's status and its open, monitoring, close and reinit steps.
 * IUSBHWModule handles USB device change events and exposes VID and PID.
 */
namespace SmartFrame.App.Module.HW
{
    public interface IHWModule
    {
        HWStatus HWStatus { get; set; }
        void UpdateHWStatus();
        void InitHWStatus();
        void OpenHW();
        void StartMonitoring();
        void StopMonitoring();
        void CloseHW();
        void ReInitHW();
    }

    public interface IUSBHWModule
    {
        void OnUSBDeviceChange(object sender, USBDeviceChangeDetectionEventArgs e);

        string VID { get; }
        string PID { get;}
    }
}
