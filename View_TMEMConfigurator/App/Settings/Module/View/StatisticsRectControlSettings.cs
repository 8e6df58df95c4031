/*
 * Stores the background colour, foreground colour and grid visibility of the statistics control as
 * serializable settings, with defaults of dark gray, white and grid shown. Each property reads and
 * writes through the base value store under one of the key constants. Every change notice raised
 * by the base is also passed on to TMEMConfiguratorSettings, so listeners on the general settings
 * see edits made here.
 */
namespace SmartFrame.App.Settings.Module.View
{
    using System;
    using System.Runtime.Serialization;
    using SmartFrame.Basic;
    using SmartFrame.App.Settings.Module;

    /// <summary>
    /// StatisticsRectControlSettings represents the settings of the statistics control
    /// </summary>
    [Serializable()]
    public class StatisticsRectControlSettings : BaseSettingsSerializable
    {

        #region Keys for smartframe settings

        /// <summary>
        /// Each key is passed both to GetValue/SetValue and to the HMIProperty attribute, so
        /// renaming a key changes the stored key and the grid entry together.
        /// </summary>
        public const string PropertySRCBackgroundColor =    "SRCBackgroundColor";
        public const string PropertySRCForegroundColor =    "SRCForegroundColor";
        public const string PropertySRCGrid =               "SRCGrid";
        #endregion

        #region Properties
        /// <summary>
        /// Colour of the background in statistics control
        /// </summary>
        [HMIProperty(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), PropertySRCBackgroundColor, "BackgroundColor", "BackgroundColor")]
        public System.Drawing.Color BackgroundColor
        {
            // DarkGray is passed as the default for this key.
            get { return GetValue(System.Drawing.Color.DarkGray, PropertySRCBackgroundColor); }
            set { SetValue(value, PropertySRCBackgroundColor); }
        }
        /// <summary>
        /// Colour of the foreground in statistics control
        /// </summary>
        [HMIProperty(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), PropertySRCForegroundColor, "ForegroundColor", "ForegroundColor")]
        public System.Drawing.Color ForegroundColor
        {
            // White is passed as the default for this key.
            get { return GetValue(System.Drawing.Color.White, PropertySRCForegroundColor); }
            set { SetValue(value, PropertySRCForegroundColor); }
        }

        /// <summary>
        /// Grid visibility in statistic control
        /// </summary>
        [HMIProperty(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), PropertySRCGrid, "ShowGrid", "ShowGrid")]
        public bool ShowGrid
        {
            // The grid is shown by default.
            get { return GetValue(true, PropertySRCGrid); }
            set { SetValue(value, PropertySRCGrid); }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Default constructor of StatisticsRectControlSettings
        /// </summary>
        public StatisticsRectControlSettings()
            : base()
        {
        }

        /// <summary>
        /// Serializable constructor of StatisticsRectControlSettings
        /// </summary>
        public StatisticsRectControlSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Setting state of the object during serialization
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
       
        {
            // Adds no data of its own; all three values travel through the base store.
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Raises the normal notice first, then forwards the same property name to
        /// TMEMConfiguratorSettings with this object as sender.
        /// </summary>
        protected override void NotifyPropertyChanged(string info)
        {
            base.NotifyPropertyChanged(info);
            TMEMConfiguratorSettings.NotifyGeneralPropertyChanged(this, info);
        }
        #endregion

    }
}
