using Newtonsoft.Json;
using SmartFrame.App.Module;
using SmartFrame.App.Settings.Module.File;
using SmartFrame.Basic;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using FileSourceSettingsList = System.Collections.Generic.Dictionary<string, object>;

namespace SmartFrame.Modules.File.Video
{
    /// <summary>
    /// Player module settings. ISerializable lets this derived type control its stored form.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(VideoFileSourceSettingsConverter))]
    [LocalizableCategoryAttribute("Playing", typeof(FileSourceSettings))]
    // always use ISerializable to serialize derived ModuleSettings 
    public class VideoFileSourceSettings : FileSourceSettings, ISerializable
    {
        #region Private data

        // do not change these names because when the values are read from a
        // serialized settings file they will not be set correctly
        private bool playNTSCasPAL;
        private bool fixLostFrames;

        #endregion

        protected override void SetDLLInfo()
        {
            base.SetDLLInfo();

            // A name that is already set is kept; only an empty or whitespace name gets the
            // default.
            if (string.IsNullOrWhiteSpace(Name))
            {
                Name = "${VideoFileSourceModule}";
            }
            DataProcessingTrigger = UpdateViewBy.NewDataEvent;
        }


        [Category("Module Manager")]
        [Browsable(false)]
        public Color ModuleRectColor
        {
            get { return Color.Bisque; }
        }

        [Browsable(false)]
        public string AssemblyName
        {
            get { return base.AssemblyName; }
            set { base.AssemblyName = value; }
        }

        [ReadOnly(true)]
        [Category("DLL Info")]
        [Browsable(false)]
        public string ModuleType
        {
            get { return moduleType; }
            set { moduleType = value; }
        }

        [Category("DLL Info")]
        [Browsable(false)]
        public string Description
        {
            get
            {
                return "Videoplayer for .avi Files";
            }
        }

        [Browsable(false)]
        public bool PlayNTSCasPAL
        {
            get { return playNTSCasPAL; }
            set { playNTSCasPAL = value; }
        }

        [Browsable(false)]
        public bool FixLostFrames
        {
            get { return fixLostFrames; }
            set { fixLostFrames = value; }
        }

        [Browsable(false)]
        public bool SyncWithStream { get; set; }

        protected override void SetInterfaceInfoList()
        {
        }

        #region ISerializable Members

        /// <summary>
        /// Stores what FileSourceSettings writes plus the player's own options, as this type (the
        /// base would store it as a plain ModuleSettings), so the constructor below reads it back.
        /// </summary>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.SetType(typeof(VideoFileSourceSettings));
            info.AddValue(nameof(playNTSCasPAL), playNTSCasPAL);
            info.AddValue(nameof(fixLostFrames), fixLostFrames);
            info.AddValue(nameof(SyncWithStream), SyncWithStream);
        }

        /// <summary>
        /// Deserialization constructor. The new list only supplies the type for GetValue and is
        /// then replaced by the stored one under the key "SettingsList1", which must match the key
        /// the base writes. SetDLLInfo is not called here; an option missing from an older file
        /// stays false.
        /// </summary>
        public VideoFileSourceSettings(SerializationInfo info, StreamingContext context)
        {
            settingsList = new FileSourceSettingsList();

            // read the block of serialized settingslist data with the knowledge of its seriarilizable type (only Dictionary<string, object> is possible)
            settingsList = (FileSourceSettingsList)info.GetValue("SettingsList" + 1.ToString(), settingsList.GetType());
            playNTSCasPAL = get(info, nameof(playNTSCasPAL), false);
            fixLostFrames = get(info, nameof(fixLostFrames), false);
            SyncWithStream = get(info, nameof(SyncWithStream), false);
        }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public VideoFileSourceSettings() 
            : base()
        {
            // Sets the default name and processing trigger for a fresh instance.
            SetDLLInfo();
        }
    }
}
