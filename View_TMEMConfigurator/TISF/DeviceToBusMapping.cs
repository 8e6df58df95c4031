/*
 * Stores a device type and an integer offset range as named values in the base settings store, so
 * the base deserialization constructor and GetObjectData carry them with no fields of their own.
 * When nothing is stored, the getters fall back to RS485 for the type and 0 for both offsets.
 * Equality compares the type and both range bounds.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

using SmartFrame.Modules.View.TMConfigurator.Settings;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Basic;

namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    [Serializable]
    public class DeviceToBusMapping : SmartFrame.App.Settings.BaseSettingsSerializable, IEquatable<DeviceToBusMapping>
    {
        /// <summary>
        /// The one key shared by the DeviceType getter and setter, so a value written is read back
        /// under the same name.
        /// </summary>
        private const string DevTypePropertyName = "Type";

        [Browsable(false)]
        public Modules.View.TMEMConfigurator.Helper.CommunicationHelper.DeviceType DeviceType
        {
            get { return base.GetValue(Modules.View.TMEMConfigurator.Helper.CommunicationHelper.DeviceType.RS485, DevTypePropertyName); }
            set { base.SetValue(value, DevTypePropertyName); }
        }

        [Browsable(false)]
        public int OffsetRangeStart
        {
            get { return base.GetValue(0, "OffsetRangeStart"); }
            set { base.SetValue(value, "OffsetRangeStart"); }
        }

        [Browsable(false)]
        public int OffsetRangeEnd
        {
            get { return base.GetValue(0, "OffsetRangeEnd"); }
            set { base.SetValue(value, "OffsetRangeEnd"); }
        }

        public DeviceToBusMapping() { }

        public DeviceToBusMapping(Modules.View.TMEMConfigurator.Helper.CommunicationHelper.DeviceType type, int offsetRangeStart, int offsetRangeEnd)
        {
            DeviceType = type;
            OffsetRangeStart = offsetRangeStart;
            OffsetRangeEnd = offsetRangeEnd;
        }

        /// <summary>
        /// Restores the stored values through the base class, which holds everything this type
        /// persists.
        /// </summary>
        public DeviceToBusMapping(SerializationInfo info, StreamingContext context) : base(info, context)
        { }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Equal only when all three values match, e.g. (RS485, 0, 10) equals another (RS485, 0,
        /// 10) but not (RS485, 0, 11).
        /// </summary>
        public bool Equals(DeviceToBusMapping other)
        {
            return (DeviceType == other.DeviceType &&
                    OffsetRangeStart == other.OffsetRangeStart &&
                    OffsetRangeEnd == other.OffsetRangeEnd);
        }
    }
}
