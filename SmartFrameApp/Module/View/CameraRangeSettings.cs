/*
 * Holds the drawing settings of a vision range: its polygon coordinates, color, name font, name
 * position and whether the name is shown, all offered in a property grid through localized
 * attributes. It persists through ISerializable, where GetObjectData writes five keyed values and
 * the SerializationInfo constructor reads the same keys back. Field initializers supply the
 * defaults: an empty coordinate list, Chocolate, Verdana 12 and position (-1, -1). A loaded object
 * keeps these defaults for any value the constructor fails to read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel;
using SmartFrame.App.Settings.Editor;
using SmartFrame.Basic;
using SmartFrame.App.Properties;

namespace SmartFrame.App.Module.View
{
 /// <summary>
 /// Präsentiert und verwaltet die Basiseinstellungen für die Sichtweite-Bereich
 /// </summary>
	[Serializable]
    public class CameraRangeSettings:ISerializable
    {
        /// <summary>
        /// Gibt an ob der Name des Kamerabereichs gezeigt wird.
        /// </summary>
        [TypeConverter(typeof(LocalizedBooleanYesNoConverter))]
        [LocalizableCategory("CameraZoneRendering", typeof(CameraRangeSettings))]
        [LocalizableDescription("ShowCameraZoneNames", typeof(CameraRangeSettings))]
        [LocalizableDisplayName("ShowCameraZoneNames", typeof(CameraRangeSettings))]
        [Browsable(true)]
        public bool ShowCameraZoneNames
        {
            get { return showCameraZoneNames; }
            set
            {
                showCameraZoneNames = value;
            }
        }
        private bool showCameraZoneNames;


        [Editor(typeof(CoordinatesCollectionEditor), typeof(UITypeEditor))]
        [LocalizableCategory("Coordinates", typeof(CameraRangeSettings))]
        [LocalizableDescription("CamCoordinates", typeof(CameraRangeSettings))]
        [LocalizableDisplayName("Coordinates", typeof(CameraRangeSettings))]
        [Browsable(true)]
        public List<PointF> Coordinates
        {
            get { return visionRangeCoordinates; }
            // The list is stored by reference, and no change event is raised.
            set { visionRangeCoordinates = value;}
        }
        /// <summary>
        /// Gibt die Position des Namens des Kamerabereichs
        /// </summary>
        [LocalizableCategory("CameraZoneRendering", typeof(AlarmZoneSettings))]
        [LocalizableDescription("CameraZoneNameDrawingPosition", typeof(AlarmZoneSettings))]
        [LocalizableDisplayName("CameraZoneNameDrawingPosition", typeof(AlarmZoneSettings))]
        [Browsable(true)]
        public Point CameraZoneNameDrawingPosition
        {
            get { return cameraZoneNameDrawingPosition; }
            set {cameraZoneNameDrawingPosition = value;}
        }
        /// <summary>
        /// Gibt die Farbe bei der Kameraer-Rende
        /// </summary>
        [LocalizableCategory("CameraZoneRendering", typeof(CameraRangeSettings))]
        [LocalizableDescription("CameraZoneColor", typeof(CameraRangeSettings))]
        [LocalizableDisplayName("CameraZoneColor", typeof(CameraRangeSettings))]
        [Browsable(true)]
        public Color CameraZoneColor
        {
            get { return cameraZoneColor; }
            set
            {
                cameraZoneColor = value;
            }
        }
        /// <summary>
        /// Schrift für Kamerabereich Name
        /// </summary>
        [LocalizableCategory("CameraZoneRendering", typeof(CameraRangeSettings))]
        [LocalizableDescription("CameraZoneNameFont", typeof(CameraRangeSettings))]
        [LocalizableDisplayName("CameraZoneNameFont", typeof(CameraRangeSettings))]
        [Browsable(true)]
        public Font CameraZoneNameFont
        {
            get { return cameraZoneNameFont; }
            set
            {
                cameraZoneNameFont = value;
            }
        }


        #region ISerializable Members

        /// <summary>
        /// These keys must stay identical to the ones read in the SerializationInfo constructor;
        /// the color is stored under "CameraZoneNameColor".
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Coordinates", visionRangeCoordinates, visionRangeCoordinates.GetType());
            info.AddValue("CameraZoneNameFont", cameraZoneNameFont, cameraZoneNameFont.GetType());
            info.AddValue("CameraZoneNameColor", cameraZoneColor, cameraZoneColor.GetType());
            info.AddValue("ShowCameraZoneNames", showCameraZoneNames);
            info.AddValue("CameraZoneNameDrawingPosition", cameraZoneNameDrawingPosition, cameraZoneNameDrawingPosition.GetType());

        }

        #endregion


        /// <summary>
        /// Field initializers run before either constructor body, so the GetType() calls during
        /// deserialization see non-null objects.
        /// </summary>
        private List<PointF> visionRangeCoordinates = new List<PointF>();
        private Point cameraZoneNameDrawingPosition = new Point(-1, -1);
        private Color cameraZoneColor = Color.Chocolate;
        private Font cameraZoneNameFont = new Font("Verdana", 12);

        /// <summary>
        /// Keeps every initializer default.
        /// </summary>
        public CameraRangeSettings()
        { }  
        public CameraRangeSettings(SerializationInfo info, StreamingContext context)
        {
            // Keys are read in order, and the first missing or mistyped one throws into the empty
            // catch, so that value and all later ones keep their defaults and no error reaches the
            // caller.
            try
            {
                visionRangeCoordinates = (List<PointF>)info.GetValue("Coordinates", visionRangeCoordinates.GetType());
                cameraZoneNameFont = (Font)info.GetValue("CameraZoneNameFont", cameraZoneNameFont.GetType());
                cameraZoneColor = (Color)info.GetValue("CameraZoneNameColor", cameraZoneColor.GetType());
                showCameraZoneNames = info.GetBoolean("ShowCameraZoneNames");
                cameraZoneNameDrawingPosition = (Point)info.GetValue("CameraZoneNameDrawingPosition", cameraZoneNameDrawingPosition.GetType());
                
            }
            catch
            { }
        }
    }
}
