/*
 * Stores one stream target as serializable settings: a name, a SendToComHub flag, and an AuxTarget
 * number with its IP address and port. Each value is read through GetValue with a default and
 * written through SetValue. CompareSettings reports equality on a subset of these values.
 */
using System;

using System.Runtime.Serialization;
using System.Net;
using System.ComponentModel;

using SmartFrame.Basic;
using SmartFrame.App.Settings;
using SmartFrame.Generic;
using SmartFrame.Generic.TypeConverters;

namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    [Serializable()]
    public class StreamTargetsSettings : BaseSettingsSerializable, ICompareSettings<StreamTargetsSettings, bool>
    {
        [Browsable(false)]
        public string Name
        {
            // An unset Name reads as an empty string, so two never-named targets compare equal on
            // this field.
            get { return GetValue<string>(string.Empty); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool SendToComHub
        {
            get { return GetValue(default(bool)); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public UInt32 AuxTarget
        {
            // AuxTarget and AuxTargetPort both fall back to zero when never set.
            get { return GetValue(default(UInt32)); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public IPAddress AuxTargetIPAddress
        {
            // Defaults to IPAddress.Any when no address is set.
            get { return GetValue<IPAddress>(() => { return IPAddress.Any; } ); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public UInt16 AuxTargetPort
        {
            get { return GetValue(default(UInt16)); }
            set { SetValue(value); }
        }

        #region Constructors

        public StreamTargetsSettings() : base() { }
        public StreamTargetsSettings(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion Constructors

        #region Compare Interface

        /// <summary>
        /// Only Name, SendToComHub and AuxTarget are compared. Changing only the aux IP address or
        /// the port counts as equal.
        /// </summary>
        public bool CompareSettings(StreamTargetsSettings other)
        {
            // Name is compared with string equality by value. other must not be null, since its
            // members are read directly.
            return (Name == other.Name) && (SendToComHub == other.SendToComHub) && (AuxTarget == other.AuxTarget);
        }

        #endregion Compare Interface
    }
}
