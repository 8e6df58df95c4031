/*
 * Holds the bus and device that a sequence item is sent to, and fills in the dynamic ones from a
 * calling target. A value counts as dynamic when it is blank or starts with "$". AdjustForCaller
 * rewrites this object and AdjustCommandForCaller rewrites an SMSCommand, both under the same
 * rule. LogString resolves the same rule into text without changing anything.
 */
using System;
using System.Collections.Generic;
using SmartFrame.Generic;
using SmartFrame.Modules.View.SMSCommand;

namespace SmartFrame.App.Settings.Module.DataPro
{
    /// <summary>
    /// Bus and device a sequence item is sent to; "$CAN" and "$SENSORID" (any value starting with $) take the caller's value.
    /// </summary>
    [Serializable]
    public class SMSCommandTarget : Basic.INotifyPropertyChangedImpl
    {
        /// <summary>
        /// Starts as the bus macro, so a new target follows its caller's bus until a fixed number
        /// is set.
        /// </summary>
        string canNumber = CommandUtil.BusMacro;
        public string CANNumber
        {
            get { return canNumber; }
            set
            {
                if (!object.Equals(canNumber, value))
                {
                    canNumber = value;
                    NotifyPropertyChanged(nameof(CANNumber));
                }
            }
        }

        /// <summary>
        /// Starts as the sensor ID macro, so the device follows the caller in the same way.
        /// </summary>
        string deviceNumber = CommandUtil.SensorIDMacro;
        public string DeviceNumber
        {
            get { return deviceNumber; }
            set
            {
                if (!object.Equals(deviceNumber, value))
                {
                    deviceNumber = value;
                    NotifyPropertyChanged(nameof(DeviceNumber));
                }
            }
        }

        public SMSCommandTarget() { }

        /// <summary>
        /// Sets the fields directly, so no change notification is raised while the object is being
        /// built.
        /// </summary>
        public SMSCommandTarget(string can, string device)
        {
            canNumber = can;
            deviceNumber = device;
        }

        /// <summary>
        /// A null command gives null fields, and IsDynamic treats null as dynamic.
        /// </summary>
        public SMSCommandTarget(SMSCommand cmd) : this(cmd?.CANNumber, cmd?.DeviceNumber) { }

        public SMSCommandTarget(SMSCommandTarget other) : this(other?.CANNumber, other?.DeviceNumber) { }

        /// <summary>
        /// Leading blanks are ignored, so " $CAN" is dynamic and "2" is not.
        /// </summary>
        private static bool IsDynamic(string value)
        {
            return string.IsNullOrWhiteSpace(value) || value.TrimStart().StartsWith("$");
        }

        /// <summary>
        /// Dynamic values take the caller's values.
        /// </summary>
        public void AdjustForCaller(SMSCommandTarget caller)
        {
            if (caller == null)
                return;
            // A blank caller value never overwrites a dynamic one, so the macro stays in place for
            // a later caller.
            if (IsDynamic(CANNumber) && !string.IsNullOrWhiteSpace(caller.CANNumber))
                CANNumber = caller.CANNumber;
            if (IsDynamic(DeviceNumber) && !string.IsNullOrWhiteSpace(caller.DeviceNumber))
                DeviceNumber = caller.DeviceNumber;
        }

        /// <summary>
        /// Applies the same rule to a command's own fields instead of a target.
        /// </summary>
        public static void AdjustCommandForCaller(SMSCommand cmd, SMSCommandTarget caller)
        {
            if (cmd == null || caller == null)
                return;
            if (IsDynamic(cmd.CANNumber) && !string.IsNullOrWhiteSpace(caller.CANNumber))
                cmd.CANNumber = caller.CANNumber;
            if (IsDynamic(cmd.DeviceNumber) && !string.IsNullOrWhiteSpace(caller.DeviceNumber))
                cmd.DeviceNumber = caller.DeviceNumber;
        }

        public string LogString(string can, string dev)
        {
            // With CANNumber "$CAN", DeviceNumber "5", can "CAN 1" and dev "3", the result is "CAN
            // 1, Dev 5".
            return (IsDynamic(CANNumber) ? can : CANNumber) + ", Dev " + (IsDynamic(DeviceNumber) ? dev : DeviceNumber);
        }
    }
}
