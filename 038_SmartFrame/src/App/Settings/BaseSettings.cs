using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SmartFrame.App.Settings
{
    /// <summary>
    /// Keeps every value in settingsList under the name of its property; a property reads its
    /// default on first access and keeps it in the list from then on.
    /// </summary>
    public class BaseSettings : INotifyPropertyChanged
    {
        protected Dictionary<string, object> settingsList = new Dictionary<string, object>();

        [Browsable(false)]
        public Dictionary<string, object> SettingsList
        {
            get { return settingsList; }
            set { settingsList = value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public BaseSettings()
        {
        }

        public void set(string key, object value)
        {
            settingsList[key] = value;
            NotifyPropertyChanged(key);
        }

        protected void CheckSettings(string key, object defaultValue)
        {
            if (!settingsList.ContainsKey(key))
            {
                settingsList[key] = defaultValue;
            }
        }

        protected T GetValue<T>(T defaultValue, [CallerMemberName] string key = null)
        {
            CheckSettings(key, defaultValue);
            return (T)settingsList[key];
        }

        protected T GetValue<T>(Func<T> defaultValue, [CallerMemberName] string key = null)
        {
            if (!settingsList.ContainsKey(key))
            {
                settingsList[key] = defaultValue();
            }
            return (T)settingsList[key];
        }

        protected void SetValue<T>(T value, [CallerMemberName] string key = null)
        {
            object oldValue;
            if (settingsList.TryGetValue(key, out oldValue) && Equals(oldValue, value))
            {
                return;
            }
            settingsList[key] = value;
            NotifyPropertyChanged(key);
        }

        /// <summary>
        /// Derived settings unsubscribe their static events here; Dispose calls it.
        /// </summary>
        public virtual void disposeSettings()
        {
        }

        public void Dispose()
        {
            disposeSettings();
        }

        protected virtual void NotifyPropertyChanged([CallerMemberName] string info = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
    }
}
