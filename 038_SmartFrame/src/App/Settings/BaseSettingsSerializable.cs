using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SmartFrame.App.Settings
{
    /// <summary>
    /// Settings that are written as a whole: settingsList goes into the stream as one entry and
    /// comes back through the deserialization constructor.
    /// </summary>
    [Serializable]
    public class BaseSettingsSerializable : BaseSettings, ISerializable, IDeserializationCallback
    {
        /// <summary>
        /// "SettingsList" with the version of the format.
        /// </summary>
        private const string SettingsListKey = "SettingsList1";

        public BaseSettingsSerializable() : base()
        {
        }

        public BaseSettingsSerializable(SerializationInfo info, StreamingContext context) : base()
        {
            settingsList = (Dictionary<string, object>)info.GetValue(SettingsListKey, typeof(Dictionary<string, object>));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(SettingsListKey, settingsList, typeof(Dictionary<string, object>));
        }

        /// <summary>
        /// The dictionary fills itself only in its own callback, which may come after this one;
        /// it is run here first so the values can be read.
        /// </summary>
        public virtual void OnDeserialization(object sender)
        {
            settingsList.OnDeserialization(sender);
        }
    }
}
