using Newtonsoft.Json;
using SmartFrame.App.Module;
using SmartFrame.App.Settings.Module.File;
using SmartFrame.Basic;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using FileSinkSettingsList = System.Collections.Generic.Dictionary<string, object>;
using System.Security.Permissions;
using System.Windows.Forms;

namespace SmartFrame.Modules.File.Video
{
    /// <summary>
    /// Recorder module settings. ISerializable lets this derived type control its stored form.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(VideoFileSinkSettingsConverter))]
    [LocalizableCategoryAttribute("Recording", typeof(FileSinkSettings))]
    // always use ISerializable to serialize derived ModuleSettings 
    public class VideoFileSinkSettings : FileSinkSettings, ISerializable
    {
        protected override void SetDLLInfo()
        {
            base.SetDLLInfo();

            // A name that is already set is kept; only an empty or whitespace name gets the
            // default.
            if (string.IsNullOrWhiteSpace(Name))
            {
                Name = "${VideoFileSinkModule}";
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

        [Category("DLL Info")]
        [Browsable(false)]
        public string Description
        {
            get
            {
                return "Videorecorder for .avi and .vid Files";
            }
        }

        [ReadOnly(true)]
        [Category("DLL Info")]
        [Browsable(false)]
        public string ModuleType
        {
            get { return moduleType; }
            set { moduleType = value; }
        }

        protected override void SetInterfaceInfoList()
        {
        }


        #region ISerializable Members

        /// <summary>
        /// Stores only what FileSinkSettings writes, but as this type (the base would store it as a
        /// plain ModuleSettings), so the constructor below reads it back.
        /// </summary>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.SetType(typeof(VideoFileSinkSettings));
        }

        /// <summary>
        /// Deserialization constructor. The new list only supplies the type for GetValue and is
        /// then replaced by the stored one under the key "SettingsList1". That key must match the
        /// one the base writes. SetDLLInfo is not called on this path.
        /// </summary>
        public VideoFileSinkSettings(SerializationInfo info, StreamingContext context)
        {
            settingsList = new FileSinkSettingsList();

            // read the block of serialized settingslist data with the knowledge of its seriarilizable type (only Dictionary<string, object> is possible)
            settingsList = (FileSinkSettingsList)info.GetValue("SettingsList" + 1.ToString(), settingsList.GetType());
        }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public VideoFileSinkSettings() 
            : base()
        {
            // Sets the default name and processing trigger for a fresh instance.
            SetDLLInfo();
        }
    }
}
