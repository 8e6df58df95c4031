using System;
using System.Runtime.Serialization;
using SmartFrame.App.Settings;

namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// One coverage check of the TMEM configurator: names the check method and the arguments it is called with.
    /// </summary>
    [Serializable]
    public abstract class CoverageTest : BaseSettingsSerializable
    {
        public abstract string GetMethodName();

        public virtual object[] GetMethodParameters()
        {
            return null;
        }

        public override string ToString()
        {
            return GetType().Name;
        }

        protected CoverageTest()
        {
        }

        protected CoverageTest(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Distances in the coverage limits, shown with one decimal.
    /// </summary>
    public class ShortDistanceTypeConverterCoarse : SmartFrame.Generic.TypeConverters.FloatTypeConverter1
    {
    }
}
