/*
 * Base class that raises PropertyChanged for derived types and fills in the calling member's name
 * when none is passed; the overloads that take a sender raise the event on behalf of another
 * object.
 */
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace SmartFrame.Basic
{
    [Serializable]
    public class INotifyPropertyChangedImpl : INotifyPropertyChanged
    {

        /// <summary>
        /// Subscribers are left out of serialization, so a deserialized object starts with no
        /// handlers.
        /// </summary>
        [field: NonSerializedAttribute()]
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyPropertyChanged([CallerMemberName] string propName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        protected virtual void NotifyPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }

        protected virtual void NotifyPropertyChanged(object sender, [CallerMemberName] string propName = null)
        {
            PropertyChanged?.Invoke(sender, new PropertyChangedEventArgs(propName));
        }

        protected virtual void NotifyPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(sender, args);
        }
    }
}
