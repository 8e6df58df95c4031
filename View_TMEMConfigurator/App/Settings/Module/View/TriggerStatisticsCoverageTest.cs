using System;
using System.Runtime.Serialization;
using SmartFrame.App.Settings;

namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// Coverage test with no parameters of its own; the override below only supplies the check
    /// name.
    /// </summary>
    [Serializable]
    public class TriggerStatisticsCoverageTest : CoverageTest
    {
        /// <summary>
        /// The returned name is the check this test selects and is kept as a string, so renaming
        /// the target method without updating this string breaks the link silently.
        /// </summary>
        public override string GetMethodName()
        {
            return "CheckTriggerStatisticsCoverage";
        }

        #region Constructors

        public TriggerStatisticsCoverageTest()
        {
        }

        // This Serialization Constructor is needed due to [Serializable] attribute.
        // Private data that needs to be serialized needs to be defined in the ISerializable interface implementation.
        public TriggerStatisticsCoverageTest(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
