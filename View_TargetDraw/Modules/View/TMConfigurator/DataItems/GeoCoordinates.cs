/*
 * Keeps an obsolete latitude and longitude pair readable from serialized settings and converts it
 * into the HW GeoCoordinates type. Through ISerializable the class writes and reads both floats
 * under fixed keys. The attached converter turns an instance into the HW type whenever that target
 * type is requested.
 */
using SmartFrame.Basic;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace SmartFrame.Modules.View.TMConfigurator.DataItems
{
    [Serializable]
    [TypeConverter(typeof(GeoCoordinatesMigrationConverter))]
    [Obsolete]
    public class GeoCoordinates : ISerializable
    {
        public GeoCoordinates()
        {
        }

        public GeoCoordinates(float latitude, float longlitude)
        {
            Latitude = latitude;
            Longlitude = longlitude;
        }

        [LocalizableDisplayName(typeof(GeoCoordinates), "Latitude")]
        public float Latitude
        {
            get; set;
        }

        [LocalizableDisplayName(typeof(GeoCoordinates), "Longlitude")]
        public float Longlitude
        {
            get; set;
        }

        /// <summary>
        /// The formatter calls this when deserializing; the key strings must match those in
        /// GetObjectData, including the spelling Longlitude, or GetSingle cannot find the stored
        /// values.
        /// </summary>
        public GeoCoordinates(SerializationInfo info, StreamingContext context)
        {
            Latitude = info.GetSingle("Latitude");
            Longlitude = info.GetSingle("Longlitude");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Latitude", Latitude);
            info.AddValue("Longlitude", Longlitude);
        }
    }


    /// <summary>
    /// Adds a single conversion from this class to the HW GeoCoordinates, copying both floats
    /// unchanged; every other source or target type falls through to the HW converter.
    /// </summary>
    public class GeoCoordinatesMigrationConverter : SmartFrame.App.Settings.Module.HW.GeoCoordinatesConverter
    {
        public override bool CanConvertTo(System.ComponentModel.ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(SmartFrame.App.Settings.Module.HW.GeoCoordinates))
                return true;

            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (value is GeoCoordinates && destinationType == typeof(SmartFrame.App.Settings.Module.HW.GeoCoordinates))
            {
                var tmp = value as GeoCoordinates;

                return new SmartFrame.App.Settings.Module.HW.GeoCoordinates(tmp.Latitude, tmp.Longlitude);
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
