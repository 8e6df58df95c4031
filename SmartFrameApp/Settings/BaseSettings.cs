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

        /// <summary>
        /// True when the list holds a value under the key.
        /// </summary>
        protected bool CheckSettings(string key)
        {
            return settingsList.ContainsKey(key);
        }

        protected T GetValue<T>(T defaultValue, [CallerMemberName] string key = null)
        {
            CheckSettings(key, defaultValue);
            Forward(settingsList[key]);
            return (T)settingsList[key];
        }

        /// <summary>
        /// The key is the name of the property the expression names, e.g. () => TimeOut.
        /// </summary>
        protected T GetValue<T>(T defaultValue, System.Linq.Expressions.Expression<Func<T>> property)
        {
            return GetValue(defaultValue, ((System.Linq.Expressions.MemberExpression)property.Body).Member.Name);
        }

        protected void SetValue<T>(T value, System.Linq.Expressions.Expression<Func<T>> property)
        {
            SetValue(value, ((System.Linq.Expressions.MemberExpression)property.Body).Member.Name);
        }

        protected T GetValue<T>(Func<T> defaultValue, [CallerMemberName] string key = null)
        {
            if (!settingsList.ContainsKey(key))
            {
                settingsList[key] = defaultValue();
            }
            Forward(settingsList[key]);
            return (T)settingsList[key];
        }

        /// <summary>
        /// The value under key, else the one an older version stored under oldKey, passed through
        /// repair (which turns values of older formats into T); the default when neither is
        /// stored. The result is kept under key.
        /// </summary>
        protected T GetRepairedValue<T>(Func<T> defaultValue, Func<object, T> repair, string oldKey, string key)
        {
            object stored;
            T value = settingsList.TryGetValue(key, out stored) || settingsList.TryGetValue(oldKey, out stored) ? repair(stored) : defaultValue();
            settingsList[key] = value;
            return value;
        }

        /// <summary>
        /// Completes a value in place; true when it changed it.
        /// </summary>
        protected delegate bool ValueUpdater<T>(ref T value);

        /// <summary>
        /// The stored value (else the default's), after the updater has completed it; an
        /// updated value is stored.
        /// </summary>
        protected T GetUpdatedValue<T>(Func<T> defaultValue, ValueUpdater<T> update, [CallerMemberName] string key = null)
        {
            T value = GetValue(defaultValue, key);
            if (update(ref value))
            {
                settingsList[key] = value;
            }
            return value;
        }

        /// <summary>
        /// A value that reports its own changes (a list, a nested settings object) has them
        /// reported by these settings too, with the value as sender.
        /// </summary>
        private void Forward(object value)
        {
            INotifyPropertyChanged notifier = value as INotifyPropertyChanged;
            if (notifier != null)
            {
                notifier.PropertyChanged -= ForwardPropertyChanged;
                notifier.PropertyChanged += ForwardPropertyChanged;
            }
        }

        /// <summary>
        /// Changes the object reports are reported by these settings too (as Forward does for stored
        /// values); Unregister ends it.
        /// </summary>
        protected void RegisterForwardingPropertyNotification(INotifyPropertyChanged origin)
        {
            Forward(origin);
        }

        protected void UnregisterForwardingPropertyNotification(INotifyPropertyChanged origin)
        {
            origin.PropertyChanged -= ForwardPropertyChanged;
        }

        private void ForwardPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(sender, e);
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
        /// Stores the value under key and announces the change as propertyName.
        /// </summary>
        protected void SetValue<T>(T value, string key, string propertyName)
        {
            object oldValue;
            if (settingsList.TryGetValue(key, out oldValue) && Equals(oldValue, value))
            {
                return;
            }
            settingsList[key] = value;
            NotifyPropertyChanged(propertyName);
        }

        /// <summary>
        /// Like SetValue; on a change the names in alsoChanged are reported as changed too.
        /// </summary>
        protected void SetValue<T>(T value, string key, params string[] alsoChanged)
        {
            object oldValue;
            if (settingsList.TryGetValue(key, out oldValue) && Equals(oldValue, value))
            {
                return;
            }
            settingsList[key] = value;
            NotifyPropertyChanged(key);
            foreach (string name in alsoChanged)
            {
                NotifyPropertyChanged(name);
            }
        }

        protected object @get(string key, object defaultValue)
        {
            CheckSettings(key, defaultValue);
            return settingsList[key];
        }

        protected T @get<T>(string key, Func<T> defaultValue)
        {
            return GetValue(defaultValue, key);
        }

        protected void @set<T>(string key, T value)
        {
            SetValue(value, key);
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
            Dispose(true);
        }

        /// <summary>
        /// Derived settings release the controls they hold here; Dispose calls it after disposeSettings.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        protected virtual void NotifyPropertyChanged([CallerMemberName] string info = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// Raises a change of a property of an item these settings hold, with the item as sender
        /// (the TMEM configurator marks items "IsNew" or "IsRemoving" this way).
        /// </summary>
        public void NotifyPropertyChanged(object sender, string info)
        {
            PropertyChanged?.Invoke(sender, new PropertyChangedEventArgs(info));
        }
    }
}
