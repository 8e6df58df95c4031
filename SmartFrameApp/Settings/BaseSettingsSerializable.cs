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

        /// <summary>
        /// Copies every stored value to the target (values held by reference are shared); the
        /// configurators copy presets and undo states this way.
        /// </summary>
        public void CopyTo(BaseSettingsSerializable target)
        {
            foreach (KeyValuePair<string, object> entry in settingsList)
            {
                target.SettingsList[entry.Key] = entry.Value;
            }
        }

        /// <summary>
        /// True when the data was written by an older version that stored the values as plain
        /// entries instead of a settings list; the derived class then reads them itself.
        /// </summary>
        protected bool isOldPersistence;

        public BaseSettingsSerializable(SerializationInfo info, StreamingContext context) : base()
        {
            isOldPersistence = true;
            foreach (SerializationEntry entry in info)
            {
                isOldPersistence &= entry.Name != SettingsListKey;
            }
            if (!isOldPersistence)
            {
                settingsList = (Dictionary<string, object>)info.GetValue(SettingsListKey, typeof(Dictionary<string, object>));
            }
        }

        /// <summary>
        /// A value an older version wrote as a plain entry; defaultValue when there is no entry of
        /// that name.
        /// </summary>
        public static T get<T>(SerializationInfo info, string name, T defaultValue)
        {
            try
            {
                return (T)info.GetValue(name, typeof(T));
            }
            catch (SerializationException)
            {
                return defaultValue;
            }
        }

        public static T get<T>(SerializationInfo info, string name, Func<T> defaultValue)
        {
            try
            {
                return (T)info.GetValue(name, typeof(T));
            }
            catch (SerializationException)
            {
                return defaultValue();
            }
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
