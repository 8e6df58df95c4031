using System;
using System.ComponentModel;

namespace SmartFrame.App.Settings.Module.HW
{
    /// <summary>
    /// A position on the earth in degrees; the type older TMConfigurator coordinates migrate to.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(GeoCoordinatesConverter))]
    public class GeoCoordinates
    {
        public GeoCoordinates(float latitude, float longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public float Latitude { get; set; }

        public float Longitude { get; set; }
    }

    /// <summary>
    /// Shows coordinates as expandable entry in the property grid.
    /// </summary>
    public class GeoCoordinatesConverter : ExpandableObjectConverter
    {
    }
}
