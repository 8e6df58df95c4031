/*
 * Holds the settings for a background image drawn behind the view: whether it is shown, the image
 * file and how its path is stored, scale per axis, anchoring, offset, rotation, opacity, and
 * centre and zoom for an online map. Most setters call NotifyPropertyChanged with one of a few
 * group names rather than their own property name, so listeners learn whether visibility, the
 * image, the scale or the position changed. GetObjectData saves the values, and the serialization
 * constructor reads them back through the virtual SetObjectData, which accepts streams that lack
 * the later keys.
 */
using System;
using SmartFrame.App.Settings.Module.App;
using System.Drawing.Design;
using System.Runtime.Serialization;
using System.ComponentModel;
using Microsoft.DirectX;
namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// notifies the user if the path to the image was changed
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(BackGroundImageSettingsConverter))]
    [SmartFrame.Basic.LocalizableDescription("BackGroundImageSettings", typeof(BackGroundImageSettings))]
    public class BackGroundImageSettings : SmartFrame.Basic.PropertyChangedNotifierSettings, System.Runtime.Serialization.ISerializable, ICloneable
    {
        bool showImage;
        [Description("")]
        [SmartFrame.Basic.LocalizableCategory("BGI_Common", typeof(BackGroundImageSettings))]
        [SmartFrame.Basic.LocalizableDescription("ShowImage", typeof(BackGroundImageSettings))]
        [SmartFrame.Basic.LocalizableDisplayName("ShowImage", typeof(BackGroundImageSettings))]
        [TypeConverter(typeof(SmartFrame.Basic.LocalizedBooleanYesNoConverter))]
        public bool ShowImage
        {
            get { return showImage; }
            // The notification is raised only when the value really changes, and under the name
            // ShowBackGroundImage rather than ShowImage.
            set { if (showImage != value) { showImage = value; NotifyPropertyChanged("ShowBackGroundImage"); } }
        }

        /// <summary>
        /// Empty by default; after a successful ImageFile set it holds either a path relative to
        /// the entry assembly or an absolute one, chosen by relativeImagePath.
        /// </summary>
        string imageFile = "";
        bool relativeImagePath;

        [Browsable(false)]
        public String ImagePath
        {
            get
            {
                // Passes the stored path and the relative flag to FileUtil.GetAbsolutePath; hidden
                // from the property grid because it only derives from ImageFile.
                return SmartFrame.Basic.FileUtil.GetAbsolutePath(imageFile, relativeImagePath);
            }
        }

        [Description("")]
        [Editor(typeof(SmartFrame.App.Module.View.FilteredImageFileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [SmartFrame.Basic.LocalizableCategory("BGI_Common", typeof(BackGroundImageSettings))]
        [SmartFrame.Basic.LocalizableDescription("ImageFile", typeof(BackGroundImageSettings))]
        [SmartFrame.Basic.LocalizableDisplayName("ImageFile", typeof(BackGroundImageSettings))]

        public string ImageFile
        {
            get
            {
                return imageFile;
            }
            set
            {
                // The raw value is stored first, so if the conversion below throws, the property
                // keeps what was entered instead of the previous path.
                imageFile = value;
                try
                {
                    string newPath;
                    // The stored form depends on relativeImagePath at the moment of this set, so
                    // the flag has to be set before the file for the two to match.
                    if (relativeImagePath)
                        newPath = SmartFrame.Basic.FileUtil.RelativePath(System.Reflection.Assembly.GetEntryAssembly().Location, value);
                    else
                        newPath = SmartFrame.Basic.FileUtil.GetAbsolutePath(value);
                    imageFile = newPath;
                }
                catch(Exception ex)
                {
                    // A failed conversion is reported at Error level and does not stop the setter.
                    SmartFrame.App.Manager.ErrorManager.Instance.HandleException(ex, SmartFrame.App.Manager.SwitchLevel.Error);
                }
                // Raised whether or not the conversion succeeded, and even when the value is
                // unchanged.
                NotifyPropertyChanged("BackGroundImage");
            }
        }


        [TypeConverter(typeof(SmartFrame.Basic.LocalizedBooleanYesNoConverter))]
        [SmartFrame.Basic.LocalizableCategory("BGI_Common", typeof(BackGroundImageSettings))]
        [SmartFrame.Basic.LocalizableDescription("RelativeImagePath", typeof(BackGroundImageSettings))]
        [SmartFrame.Basic.LocalizableDisplayName("RelativeImagePath", typeof(BackGroundImageSettings))]
        public bool RelativeImagePath
        {
            get { return relativeImagePath; }
            // Changing the flag neither rewrites the already stored imageFile nor calls
            // NotifyPropertyChanged; it only affects the next ImageFile set and how ImagePath
            // resolves the path.
            set { relativeImagePath = value; }
        }

        /// <summary>
        /// Horizontal scale, 5 by default; changes to either scale or to PositionType are all
        /// reported as BackGroundImageStretch.
        /// </summary>
        float pixelPerMeter = 5;
        [SmartFrame.Basic.LocalizableCategory("BGI_Layout", typeof(BackGroundImageSettings))]
        [SmartFrame.Basic.LocalizableDescription("PixelPerMeterX", typeof(BackGroundImageSettings))]
        [SmartFrame.Basic.LocalizableDisplayName("PixelPerMeterX", typeof(BackGroundImageSettings))]
        public float PixelPerMeter
        {
            get { return pixelPerMeter; }
            set { pixelPerMeter = value; NotifyPropertyChanged("BackGroundImageStretch"); }
        }

        /// <summary>
        /// XmlIgnore keeps this value out of XML serialization, but GetObjectData still writes it,
        /// and binary data without it falls back to PixelPerMeter.
        /// </summary>
        float pixelPerMeterY = 5;
        [SmartFrame.Basic.LocalizableCategory("BGI_Layout", typeof(BackGroundImageSettings))]
        [SmartFrame.Basic.LocalizableDescription("PixelPerMeterY", typeof(BackGroundImageSettings))]
        [SmartFrame.Basic.LocalizableDisplayName("PixelPerMeterY", typeof(BackGroundImageSettings))]
        [System.Xml.Serialization.XmlIgnore]
        public float PixelPerMeterY
        {
            get { return pixelPerMeterY; }
            set { pixelPerMeterY = value; NotifyPropertyChanged("BackGroundImageStretch"); }
        }



        public enum BGIPositionsTypes : int
        {
            Mid = 0,
            BottomRight = 1,
        };

        BGIPositionsTypes positionType = BGIPositionsTypes.BottomRight;
        [SmartFrame.Basic.LocalizableCategory("BGI_Layout", typeof(BackGroundImageSettings))]
        [SFPropertyAccessControl(NotAllowedUserLevels = new SFUserLevel[] { SFUserLevel.MDITab_BackgroundImage })]
        [Browsable(true)]
        public BGIPositionsTypes PositionType
        {
            get { return positionType; }
            set { positionType = value; NotifyPropertyChanged("BackGroundImageStretch"); }
        }

        /// <summary>
        /// PositionX, PositionY and RotationAngle are reported together as BackGroundImagePosition;
        /// the two offsets are virtual so a derived class can change how they are read or set.
        /// </summary>
        float positionX;
        [SmartFrame.Basic.LocalizableCategory("BGI_Layout", typeof(BackGroundImageSettings))]
        [SmartFrame.Basic.LocalizableDescription("PositionX", typeof(BackGroundImageSettings))]
        [SmartFrame.Basic.LocalizableDisplayName("PositionX", typeof(BackGroundImageSettings))]
        public virtual float PositionX
        {
            get { return positionX; }
            set { positionX = value; NotifyPropertyChanged("BackGroundImagePosition"); }
        }


        float positionY;
        [SmartFrame.Basic.LocalizableCategory("BGI_Layout", typeof(BackGroundImageSettings))]
        [SmartFrame.Basic.LocalizableDescription("PositionY", typeof(BackGroundImageSettings))]
        [SmartFrame.Basic.LocalizableDisplayName("PositionY", typeof(BackGroundImageSettings))]
        public virtual float PositionY
        {
            get { return positionY; }
            set { positionY = value; NotifyPropertyChanged("BackGroundImagePosition"); }
        }

        float rotationAngle;
        [SmartFrame.Basic.LocalizableCategory("BGI_Layout", typeof(BackGroundImageSettings))]
        [SmartFrame.Basic.LocalizableDescription("RotationAngle", typeof(BackGroundImageSettings))]
        [SmartFrame.Basic.LocalizableDisplayName("RotationAngle", typeof(BackGroundImageSettings))]

        public float RotationAngle
        {
            get { return rotationAngle; }
            set { rotationAngle = value; NotifyPropertyChanged("BackGroundImagePosition"); }
        }

        /// <summary>
        /// Latitude, Longitude, ZoomLevel, OnlineMode and Opacity set their fields without calling
        /// NotifyPropertyChanged.
        /// </summary>
        decimal latitude = (decimal)52.0;
        /// <summary>
        /// Latitude of the centre of the online map image
        /// </summary>
        public decimal Latitude
        {
            get { return latitude; }
            set { latitude = value; }
        }

        decimal longitude = (decimal)10.0;
        /// <summary>
        /// Longitude of the centre of the online map image
        /// </summary>
        public decimal Longitude
        {
            get { return longitude; }
            set { longitude = value; }
        }

        int zoomLevel = 18;
        /// <summary>
        /// ZoomLevel of the online map image
        /// </summary>
        public int ZoomLevel
        {
            get { return zoomLevel; }
            set { zoomLevel = value; }
        }

        bool onlineMode;
        public bool OnlineMode
        {
            get { return onlineMode; }
            set { onlineMode = value; }
        }


        /// <summary>
        /// Opacity is neither written by GetObjectData nor read by SetObjectData, so a deserialized
        /// instance starts at 1.
        /// </summary>
        float opacity = 1;
        public float Opacity
        {
            get { return opacity; }
            set { opacity = value; }
        }

        public BackGroundImageSettings()
        {
        }

        /// <summary>
        /// Delegates to the virtual SetObjectData, so a derived override runs here, before that
        /// class's own constructor body.
        /// </summary>
        public BackGroundImageSettings(SerializationInfo info, StreamingContext context)
        {
            SetObjectData(info, context);
        }

        protected virtual void SetObjectData(SerializationInfo info, StreamingContext context)
        {
            // These six keys are read without a guard; if one is missing, the exception leaves
            // this method and loading fails.
            showImage = info.GetBoolean("ShowImage");
            imageFile = info.GetString("ImageFile");
            pixelPerMeter = info.GetSingle("PixelPerMeter");
            positionX = info.GetSingle("PositionX");
            positionY = info.GetSingle("PositionY");
            rotationAngle = info.GetSingle("RotationAngle");
            // Keys added later are read in a block whose failure is tolerated, so fields read
            // before a missing key keep the loaded values and the rest keep their defaults.
            try
            {
                relativeImagePath = info.GetBoolean("RelativeImagePath");
                pixelPerMeterY = info.GetSingle("PixelPerMeterY");
                positionType = (BGIPositionsTypes)info.GetValue("PositionType", positionType.GetType());
                // Nine values precede the map keys, so a count above nine means latitude,
                // longitude, zoom and online mode are present; GetObjectData writes thirteen. With
                // exactly nine, the defaults 52, 10, 18 and false stay.
                if (info.MemberCount > 9)
                {
                    latitude = info.GetDecimal("Latitude");
                    longitude = info.GetDecimal("Longitude");
                    zoomLevel = info.GetInt32("ZoomLevel");
                    onlineMode = info.GetBoolean("OnlineMode");
                }
            }
            catch
            {
                // Any failure above, even one after PixelPerMeterY was read, sets the vertical
                // scale to the horizontal one; a stream with only the first six keys and
                // PixelPerMeter 5 gives 5 on both axes.
                pixelPerMeterY = pixelPerMeter;
            }
        }
        /// <summary>
        /// Key names must match those SetObjectData reads; virtual so a derived class can add its
        /// own values.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ShowImage", showImage);
            info.AddValue("ImageFile", imageFile);
            info.AddValue("PixelPerMeter", pixelPerMeter);
            info.AddValue("PositionX", positionX);
            info.AddValue("PositionY", positionY);
            info.AddValue("RotationAngle", rotationAngle);
            info.AddValue("RelativeImagePath", relativeImagePath);
            info.AddValue("PixelPerMeterY", pixelPerMeterY);
            info.AddValue("PositionType", positionType);
            info.AddValue("Latitude", latitude);
            info.AddValue("Longitude", longitude);
            info.AddValue("ZoomLevel", zoomLevel);
            info.AddValue("OnlineMode", onlineMode);
        }

        public object Clone()
        {
            // MemberwiseClone makes a shallow copy of every field, including those inherited from
            // the base class.
            return this.MemberwiseClone();
        }
    }
}
