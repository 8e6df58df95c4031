/*
 * Keeps the host vehicle's width, length, height, colour, lane number and visibility for display.
 * Only the three dimension setters call NotifyPropertyChanged, all under the shared name
 * HostVehicleDimension; colour, lane and visibility change without notification. Values are saved
 * through ISerializable under short key names that differ from the property names, and the loading
 * constructor accepts data written before ShowHostVehicle existed.
 */
using System;
using SmartFrame.App.Settings.Module.App;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
namespace SmartFrame.App.Settings.Module.View
{
    [Serializable]
    [TypeConverter(typeof(HostVehicleSettingsConverter))]
    [Description("Host vehicle settings. Expand for manipulation.")]
    public class HostVehicleSettings : SmartFrame.Basic.PropertyChangedNotifierSettings, ISerializable
    {
        /// <summary>
        /// Defaults are 2 wide and 5 long; height has no initializer and starts at 0.
        /// </summary>
        float width = 2f;
        [SmartFrame.Basic.LocalizableCategory("HostVehicleDimension", typeof(HostVehicleSettings))]
        [SmartFrame.Basic.LocalizableDescription("HostVehicleWidth", typeof(HostVehicleSettings))]
        [SmartFrame.Basic.LocalizableDisplayName("HostVehicleWidth", typeof(HostVehicleSettings))]
        [Browsable(true)]
        public float HostVehicleWidth
        {
            get { return width; }
            set
            {
                width = value;
                NotifyPropertyChanged("HostVehicleDimension");
            }
        }

        float length = 5f;
        [SmartFrame.Basic.LocalizableCategory("HostVehicleDimension", typeof(HostVehicleSettings))]
        [SmartFrame.Basic.LocalizableDescription("HostVehicleLength", typeof(HostVehicleSettings))]
        [SmartFrame.Basic.LocalizableDisplayName("HostVehicleLength", typeof(HostVehicleSettings))]
        [Browsable(true)]
        public float HostVehicleLength
        {
            get { return length; }
            set
            {
                length = value;
                NotifyPropertyChanged("HostVehicleDimension");
            }
        }

        float heigth;
        [SmartFrame.Basic.LocalizableCategory("HostVehicleDimension", typeof(HostVehicleSettings))]
        [SmartFrame.Basic.LocalizableDescription("HostVehicleHeight", typeof(HostVehicleSettings))]
        [SmartFrame.Basic.LocalizableDisplayName("HostVehicleHeight", typeof(HostVehicleSettings))]
        [Browsable(true)]
        public float HostVehicleHeight
        {
            get { return heigth; }
            set
            {
                heigth = value;
                NotifyPropertyChanged("HostVehicleDimension");
            }
        }

        Color color = Color.Red;
        [SmartFrame.Basic.LocalizableCategory("HostVehicleColor", typeof(HostVehicleSettings))]
        [SmartFrame.Basic.LocalizableDescription("HostVehicleColor", typeof(HostVehicleSettings))]
        [SmartFrame.Basic.LocalizableDisplayName("HostVehicleColor", typeof(HostVehicleSettings))]
        [Browsable(true)]
        public Color HostVehicleColor
        {
            get { return color; }
            set { color = value; }
        }

        /// <summary>
        /// Unsigned, 0 by default, with no range enforced by the setter.
        /// </summary>
        uint onLane;
        [SmartFrame.Basic.LocalizableCategory("HostVehicleLane", typeof(HostVehicleSettings))]
        [SmartFrame.Basic.LocalizableDescription("HostVehicleOnLane", typeof(HostVehicleSettings))]
        [SmartFrame.Basic.LocalizableDisplayName("HostVehicleOnLane", typeof(HostVehicleSettings))]
        [Browsable(true)]
        public uint HostVehicleOnLane
        {
            get { return onLane; }
            set { onLane = value; }
        }

        /// <summary>
        /// Visible by default; although its attributes place it in the dimension category, its
        /// setter raises no notification.
        /// </summary>
        bool showHostVehicle = true;
        [SmartFrame.Basic.LocalizableCategory("HostVehicleDimension", typeof(HostVehicleSettings))]
        [SmartFrame.Basic.LocalizableDescription("ShowHostVehicle", typeof(HostVehicleSettings))]
        [SmartFrame.Basic.LocalizableDisplayName("ShowHostVehicle", typeof(HostVehicleSettings))]
        [Browsable(true)]
        public bool ShowHostVehicle
        {
            get { return showHostVehicle; }
            set { showHostVehicle = value; }
        }


        public HostVehicleSettings()
        {
        }

        public HostVehicleSettings(SerializationInfo info, StreamingContext context)
        {
            // Every read sits in one try block whose failure is ignored: fields read before a
            // missing or mistyped key keep the loaded values and the rest keep their defaults, so
            // a bad stream yields a partly loaded object with no error.
            try
            {
                width = info.GetSingle("Width");
                length = info.GetSingle("Length");
                heigth = info.GetSingle("Height");
                color = (Color)info.GetValue("Color", color.GetType());
                onLane = info.GetUInt32("OnLane");
                // Five values precede ShowHostVehicle, so a count of five marks older data and
                // leaves visibility at its default of true; GetObjectData writes six.
                if(info.MemberCount>5)
                showHostVehicle = info.GetBoolean("ShowHostVehicle");
            }
            catch { }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Width", width);
            info.AddValue("Length", length);
            info.AddValue("Height", heigth);
            // The colour is written with its runtime type, which the constructor uses to read it
            // back.
            info.AddValue("Color", color, color.GetType());
            info.AddValue("OnLane", onLane);
            info.AddValue("ShowHostVehicle", showHostVehicle);
        }
    }
}
