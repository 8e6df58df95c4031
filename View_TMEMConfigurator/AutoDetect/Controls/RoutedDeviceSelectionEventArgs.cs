/*
 * Carries a detected device and the configured device it was matched with through a routed event.
 * Both are set only in the constructor, and the device can be null when no match was chosen.
 */
using System.Windows;

namespace SmartFrame.Modules.View.TMEMConfigurator.AutoDetect.Controls
{
    public class RoutedDeviceSelectionEventArgs<TDetected, TDevice> : RoutedEventArgs
    {
        public TDetected DetectedDevice { get; private set; }
        public TDevice Device { get; private set; }
        public RoutedDeviceSelectionEventArgs(RoutedEvent routedEvent, object source, TDetected detectedDevice, TDevice device)
            : base(routedEvent, source)
        {
            this.DetectedDevice = detectedDevice;
            Device = device;
        }
    }
}
