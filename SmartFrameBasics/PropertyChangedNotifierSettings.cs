using System;
using System.ComponentModel;

namespace SmartFrame.Basic
{
    /// <summary>
    /// Base of settings groups that tell their owner of changed values through PropertyValueChanged.
    /// The handlers are not serialized with the settings.
    /// </summary>
    [Serializable]
    public class PropertyChangedNotifierSettings
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyValueChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyValueChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
