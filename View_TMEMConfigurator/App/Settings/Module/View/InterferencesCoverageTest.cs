using System;
using System.Runtime.Serialization;
using SmartFrame.App.Settings;

namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// Interference coverage test with no parameters of its own.
    /// </summary>
    [Serializable]
    public class InterferencesCoverageTest : CoverageTest
    {
        /// <summary>
        /// The string must match the interference check method name exactly.
        /// </summary>
        public override string GetMethodName()
        {
            return "CheckInterferences";
        }

        #region Constructors

        public InterferencesCoverageTest()
        {
        }

        // This Serialization Constructor is needed due to [Serializable] attribute.
        // Private data that needs to be serialized needs to be defined in the ISerializable interface implementation.
        public InterferencesCoverageTest(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
