/*
 * Serializable per-sensor PTU file settings: lists of azimuth and elevation file paths plus one
 * correction value per axis, stored through the base class's GetValue/SetValue and shown in the
 * HMI property browser. SNRIntermediateResults reads them: a non-empty AzimuthFiles starts the PTU
 * path, AzimuthFiles[0] also serves as the 3D elevation table file, ElevationFiles may be empty,
 * and each correction goes to PTUFileReader.CreatePTUTable for its axis.
 */
namespace SmartFrame.App.Settings.Module.Beams3D.Settings
{
    using System;
    using System.Runtime.Serialization;
    using SmartFrame.Basic;

    [Serializable]
    public class PTUFileSettings : BaseSettingsSerializable
    {
        [HMIPropertyAttribute(BrowsableMode.Always, typeof(PTUFileSettings), "Misc", "AzimuthFiles", "AzimuthFiles")]
        public ObservableList<string> AzimuthFiles
        {
            get
            {
                // The factory supplies an empty list when no value is stored, which the Any()
                // checks in SNRIntermediateResults rely on.
                return GetValue(() => new ObservableList<string>());
            }
            set
            {
                SetValue(value);
            }
        }

        [HMIPropertyAttribute(BrowsableMode.Always, typeof(PTUFileSettings), "Misc", "ElevationFiles", "ElevationFiles")]
        public ObservableList<string> ElevationFiles
        {
            get
            {
                return GetValue(() => new ObservableList<string>());
            }
            set
            {
                SetValue(value);
            }
        }

        [HMIPropertyAttribute(BrowsableMode.Always, typeof(PTUFileSettings), "Misc", "AzimuthCorrection", "AzimuthCorrection")]
        public float AzimuthCorrection
        {
            get
            {
                return GetValue(0f);
            }
            set
            {
                SetValue(value);
            }
        }

        [HMIPropertyAttribute(BrowsableMode.Always, typeof(PTUFileSettings), "Misc", "ElevationCorrection", "ElevationCorrection")]
        public float ElevationCorrection
        {
            get
            {
                return GetValue(0f);
            }
            set
            {
                SetValue(value);
            }
        }

        public PTUFileSettings()
        {
        }

        /// <summary>
        /// Deserialization constructor; the serialized values are handed to the base class.
        /// </summary>
        public PTUFileSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
