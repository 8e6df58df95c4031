/*
 * Answers a read-devices command from the configurator settings and ignores null commands or any
 * other command. The result list is cleared, then gets a success flag at index 0 and, at index 1,
 * either the device list or a fixed error message.
 */
using System.Collections.Generic;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module.View;

namespace SmartFrame.Modules.View.TMConfigurator
{
    public static class CommandHandler
    {
        public static void HandleRequestDevices(SFCommand command, TMConfiguratorSettings settings)
        {
            if (null == command || SFCommandSwitch.ReadDevices != command.Command)
            {
                return;
            }

            List<IDevice> devices = settings.GetDevices();
            command.Results.Clear();
            if (devices.Count > 0)
            {
                command.Results.Add(true);
                command.Results.Add(devices);
            }
            else
            {
                command.Results.Add(false);
                command.Results.Add("No devices found.");
            }
        }
    }
}
