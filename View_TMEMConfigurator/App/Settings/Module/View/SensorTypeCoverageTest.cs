using System;
using System.Runtime.Serialization;
using SmartFrame.App.Settings;

namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// Coverage test for sensor types; it has no configurable parameters.
    /// </summary>
    [Serializable]
    public class SensorTypeCoverageTest : CoverageTest
    {
        /// <summary>
        /// The string must match the sensor type coverage check's method name exactly.
        /// </summary>
        public override string GetMethodName()
        {
            return "CheckSensorTypeCoverage";
        }

        #region Constructors

        public SensorTypeCoverageTest()
        {
        }

        // This Serialization Constructor is needed due to [Serializable] attribute.
        // Private data that needs to be serialized needs to be defined in the ISerializable interface implementation.
        public SensorTypeCoverageTest(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
