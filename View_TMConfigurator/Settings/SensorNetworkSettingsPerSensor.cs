/*
 * Per-sensor placement settings for the sensor network view, kept in the base class's
 * GetValue/SetValue store: position, orientation, bus number, whether sensor data is shown, and
 * the location of the sensor's info box. DoOverwriteWithCANSpecValues marks whether position and
 * orientation should still be replaced from CAN specification data. It is true for a new object
 * and false after a legacy load or after OverwriteWithCANSpecValues has copied the offsets. UMRRID
 * is a cache that is not serialized and starts at -1 in both constructors.
 */
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Drawing;
using System.ComponentModel;
using SmartFrame.App.Settings;
using SmartFrame.Basic.CANSpec;
using System;
using SmartFrame.Modules.View.TMConfigurator.Controls.SensorNetwork;

namespace SmartFrame.Modules.View.TMConfigurator.Settings
{
	[Serializable]
	public class SensorNetworkSettingsPerSensor : BaseSettingsSerializable
	{
        [Browsable(false)]
        [XmlIgnore]
        public bool DoOverwriteWithCANSpecValues { get; set; }
		
		[Browsable(false)]
		[XmlIgnore]
		public bool ShowSensorData {
			get { return GetValue(true); }
            set { SetValue(value); }
        }

        /// <summary>
        /// The sensor info for the sensor. When this settings object is created the default position will be: X=10, Y=30.
        /// </summary>
        [Browsable(false)]
		public Point SensorInfoRectControlLocation
		{
			// The default of X=10, Y=30 is built only when nothing was stored.
			get { return GetValue(() => new Point(10,30)); }
			set { SetValue(value); }
		}
		
		[Browsable(true)]
		public float XPos {
			get { return GetValue(0f); }
            set { SetValue(value); }
        }
		[Browsable(true)]
		public float YPos {
			get { return GetValue(0f); }
            set { SetValue(value); }
        }
		[Browsable(true)]
		public float XOri {
			get { return GetValue(0f); }
            set { SetValue(value); }
        }

		/// <summary>
		/// BusNr from which the sensor data is received.
		/// </summary>
		/// <value>0 indicates that no sensor is connected.</value>
		[Browsable(true)]
		public int BusNr {
			// The default bus is 1 when nothing was stored.
			get { return GetValue(1); }
            set { SetValue(value); }
        }
		
		/// <summary>
		/// temporary redundant valur (which can be choosen per sensor) where the UMRRID of the sensor is cached
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public int UMRRID {
			get;
			set;
		}
		
        public SensorNetworkSettingsPerSensor()
        {
        	UMRRID = -1;
        	// Fresh settings still expect the CAN specification values to be applied.
        	DoOverwriteWithCANSpecValues = true;
            ShowSensorData = false;
        }

        public SensorNetworkSettingsPerSensor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        	UMRRID = -1;
            try
            {
                // Legacy values count as already placed, so the CAN overwrite flag is cleared
                // here.
                if (isOldPersistence)
                {
                	XPos = info.GetSingle("XPos");
                	YPos = info.GetSingle("YPos");
                	XOri = info.GetSingle("XOri");
                 	ShowSensorData = info.GetBoolean("ShowSensorData");
                 	DoOverwriteWithCANSpecValues = false;
                 	
                 	// The legacy stream holds the whole info control, and only its Location is
                 	// kept. If this read fails, the exception is swallowed and BusNr, read after
                 	// it, stays at its default of 1.
                 	var infoRect = (SmartFrame.Modules.View.TMConfigurator.Controls.SensorNetwork.SensorInfoRectControl)info.GetValue("InfoRect", typeof(SensorInfoRectControl));
                 	SensorInfoRectControlLocation = infoRect.Location;
                
                    BusNr = info.GetInt32("BusNr");
                }
            }
            catch
            {
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

	        // Writes position, orientation, ShowSensorData and BusNr under their legacy keys. The
	        // info box location and UMRRID are not added here.
	        info.AddValue("XPos", XPos);
            info.AddValue("YPos", YPos);
            info.AddValue("XOri", XOri);
            info.AddValue("ShowSensorData", ShowSensorData);
            info.AddValue("BusNr", BusNr);
        }
        
        public void OverwriteWithCANSpecValues(SensorPosition sensorPosition)
        {
        	// Copies the CAN offsets into position and orientation, then clears the flag so it
        	// reads false afterwards.
        	XPos = sensorPosition.XPosOffset;
        	YPos = sensorPosition.YPosOffset;
        	XOri = sensorPosition.XOrientOffset;
        	
        	DoOverwriteWithCANSpecValues = false;
        }
	}
}
