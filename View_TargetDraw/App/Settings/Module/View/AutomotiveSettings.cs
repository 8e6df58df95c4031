/*
 * Holds the view's automotive settings (application kind, host vehicle settings, lane settings and
 * a drawing-angle flag), plus run-time motion values kept in MotionParameter objects.
 * AutomotiveSettings passes each property change of its host vehicle settings on through its own
 * base notification. It saves and restores its four values by name through ISerializable.
 * SensorMotion exists only at run time: it is never written out, and Restart swaps it for a new
 * empty dictionary.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel;
using SmartFrame.Basic;
using Microsoft.DirectX;
using SmartFrame.Modules.DataPro.UMRR;


namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// Stores speed and yaw rate without a direction sign and applies the Reverse sign on every
    /// read; both start as NaN, which marks a value as not set.
    /// </summary>
    public class MotionParameter
    {
        public bool Reverse { get; set; }
        /// <summary>
        /// The setter keeps the raw value, so with Reverse true, setting 5 and then reading returns
        /// -5; a NaN value is returned unchanged whatever Reverse is.
        /// </summary>
        public float Speed
        {
            get
            {
                if (float.IsNaN(speed))
                    return speed;
                else
                    if (Reverse)
                        return -speed;
                    else
                        return speed;
            }
            set { speed = value; }
        }
        private float speed = float.NaN;
        /// <summary>
        /// Works like Speed: the stored yaw rate is negated on read while Reverse is true, and NaN
        /// passes through.
        /// </summary>
        public float YawRate
        {
            get
            {
                if (float.IsNaN(yawRate))
                    return yawRate;
                else
                    if (Reverse)
                        return -yawRate;
                    else
                        return yawRate;
            }
            set { yawRate = value; }
        }
        private float yawRate = float.NaN;
    }

	[Serializable()]
    [TypeConverter(typeof(AutomotiveSettingsConverter))]
    [LocalizableDescription("AutomotiveSettings", typeof(AutomotiveSettings))]
	public class AutomotiveSettings : PropertyChangedNotifierSettings, ISerializable
	{
        /// <summary>
        /// Subscribes to the host vehicle settings created by the field initializer, so their
        /// changes reach listeners of this object.
        /// </summary>
        public AutomotiveSettings()
        {
            hostVehicleSettings.PropertyValueChanged += new PropertyChangedEventHandler(HostVehicleSettings_PropertyValueChanged);
        }
        /// <summary>
        /// The field initializers run before this body, so their instances supply the types passed
        /// to GetValue. Any exception is swallowed, which leaves every value not yet read at its
        /// default.
        /// </summary>
        public AutomotiveSettings(SerializationInfo info, StreamingContext context)
        {
            try
            {
                hostVehicleSettings = (HostVehicleSettings)info.GetValue("HostVehicleSettings", hostVehicleSettings.GetType());
                // The deserialized instance replaces the one from the initializer, so the handler
                // has to be attached here as well.
                hostVehicleSettings.PropertyValueChanged += new PropertyChangedEventHandler(HostVehicleSettings_PropertyValueChanged);
                laneSettings = (LaneSettings)info.GetValue("LaneSettings", laneSettings.GetType());
                useObjectSpeedForDrawingAngle = info.GetBoolean("UseObjectSpeedForDrawingAngle");
                // Data holding only three members has no application value, so the default ACC is
                // kept.
                if(info.MemberCount > 3) 
                    automotiveApplication = (AutomotiveSettings.AutomotiveApplications)info.GetInt32("AutomotiveApplication");
            }
            catch { };
        }

        public enum AutomotiveApplications { SWA, ACC, BSD, Safety };

        AutomotiveApplications automotiveApplication = AutomotiveApplications.ACC;
        [System.ComponentModel.Browsable(true)]
        [LocalizableDescription("AutomotiveApplication", typeof(AutomotiveSettings))]
        [LocalizableDisplayName("AutomotiveApplication", typeof(AutomotiveSettings))]
        public AutomotiveApplications AutomotiveApplication { 
            get { return automotiveApplication; } 
            set 
            { 
                automotiveApplication = value; 
            } 
        }
       
        HostVehicleSettings hostVehicleSettings = new HostVehicleSettings();
        [System.ComponentModel.Browsable(true)]
        [LocalizableDescription("HostVehicleSettings", typeof(AutomotiveSettings))]
        [LocalizableDisplayName("HostVehicleSettings", typeof(AutomotiveSettings))]
        public SmartFrame.App.Settings.Module.View.HostVehicleSettings HostVehicleSettings{get{return hostVehicleSettings;} set{hostVehicleSettings = value;}}
        
        LaneSettings laneSettings = new LaneSettings();
        [System.ComponentModel.Browsable(true)]
        [LocalizableDescription("LaneSettings", typeof(AutomotiveSettings))]
        [LocalizableDisplayName("LaneSettings", typeof(AutomotiveSettings))]
        public SmartFrame.App.Settings.Module.View.LaneSettings LaneSettings { get { return laneSettings; } set { laneSettings = value; } }

        private bool useObjectSpeedForDrawingAngle = true;
        public bool UseObjectSpeedForDrawingAngle { get{ return useObjectSpeedForDrawingAngle; } set{ useObjectSpeedForDrawingAngle = value; } }
        /// <summary>
        /// GetObjectData does not write this dictionary, so it starts empty after every
        /// deserialization.
        /// </summary>
        internal Dictionary<int, MotionParameter> SensorMotion = new Dictionary<int, MotionParameter>();
        /// <summary>
        /// Assigns a new empty dictionary instead of clearing the old one, so code still holding
        /// the old reference keeps its entries.
        /// </summary>
        public void Restart()
        {
            SensorMotion = new Dictionary<int, MotionParameter>();
        }

        /// <summary>
        /// Raises the host vehicle change again under the same property name, so anyone watching
        /// this settings object sees it.
        /// </summary>
        private void HostVehicleSettings_PropertyValueChanged(object sender, PropertyChangedEventArgs e)
        {
            base.NotifyPropertyChanged(e.PropertyName);   
        }

        /// <summary>
        /// Writes four members. The deserialization constructor reads the application value only
        /// when the member count is above three.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("HostVehicleSettings", hostVehicleSettings, hostVehicleSettings.GetType());
            info.AddValue("LaneSettings", laneSettings, laneSettings.GetType());
            info.AddValue("UseObjectSpeedForDrawingAngle", useObjectSpeedForDrawingAngle);
            info.AddValue("AutomotiveApplication", automotiveApplication);
        }
        #region ISerializable Members
        #endregion
    }
}
