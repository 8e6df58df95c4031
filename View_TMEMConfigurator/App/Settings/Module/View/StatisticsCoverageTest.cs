using System;
using System.Runtime.Serialization;
using SmartFrame.App.Settings;
using SmartFrame.Util;

namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// Coverage test without limits of its own; the base class does the serialization.
    /// </summary>
    [Serializable]
    public class StatisticsCoverageTest : CoverageTest
    {
        /// <summary>
        /// Must match the name of the statistics coverage check exactly, since the check is
        /// selected by this string.
        /// </summary>
        public override string GetMethodName()
        {
            return "CheckStatisticsCoverage";
        }

        #region Constructors

        public StatisticsCoverageTest()
        {
        }

        // This Serialization Constructor is needed due to [Serializable] attribute.
        // Private data that needs to be serialized needs to be defined in the ISerializable interface implementation.
        public StatisticsCoverageTest(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
