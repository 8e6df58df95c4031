/*
 * Both units are kept in the inherited settings list under their property names and default to
 * kilometers per hour and meters on the first read.
 */
using System;
using System.Runtime.Serialization;

namespace SmartFrame.App.Settings
{
    /// <summary>
    /// Units all views show their values in.
    /// </summary>
    [Serializable]
    public class GlobalUnitSettings : BaseSettingsSerializable
    {
        public GlobalUnitSettings() : base()
        {
        }

        /// <summary>
        /// When the data has no settings list entry, the list stays empty and both units read as
        /// their defaults.
        /// </summary>
        public GlobalUnitSettings(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public Module.App.SpeedUnit GlobalSpeedUnit
        {
            get { return GetValue(Module.App.SpeedUnit.KilometerPerHour); }
            set { SetValue(value); }
        }

        public Module.App.LengthUnit GlobalLengthUnit
        {
            get { return GetValue(Module.App.LengthUnit.Meter); }
            set { SetValue(value); }
        }
    }
}
