/*
 * Handler signature for routed events that carry a device selection typed by wrapper and device.
 */
using System;

namespace SmartFrame.Modules.View.TMEMConfigurator.InstallationWizard.Communication.DiscoveryControls
{
    public delegate void RoutedDeviceSelectionEventHandler<TWrapper, TDevice>(Object source, RoutedDeviceSelectionEventArgs<TWrapper, TDevice> args);
}
