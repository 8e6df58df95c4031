using System.ComponentModel;

namespace SmartFrame.Basic
{
    public static class EventHelper
    {
        /// <summary>
        /// True if the changed property matches any given name; with no names it is always false.
        /// </summary>
        public static bool IsProperty(this PropertyChangedEventArgs e, params string[] propertyNames)
        {
            if (propertyNames == null || propertyNames.Length == 0)
            {
                return false;
            }
            foreach (var property in propertyNames)
            {
                // A null PropertyName, which some notifiers send for every property, matches only a null name.
                if (string.Equals(e.PropertyName, property))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
