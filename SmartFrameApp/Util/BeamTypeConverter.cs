using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace SmartFrame.Util
{
    /// <summary>
    /// Converts the antenna type a sensor reports (a number) into its beam type: the first beam
    /// type named after that antenna (AntennaType&lt;number&gt;, AntennaType&lt;number&gt;_...),
    /// else UNDEFINED.
    /// </summary>
    public class BeamTypeConverter : TypeConverter
    {
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string name = "AntennaType" + Convert.ToUInt32(value);
            return Enum.GetValues(typeof(SensorBeamTypes)).Cast<SensorBeamTypes>()
                .Where(t => t.ToString() == name || t.ToString().StartsWith(name + "_"))
                .DefaultIfEmpty(SensorBeamTypes.Unknown).First();
        }
    }
}
