using System;
using System.Runtime.Serialization;
using SmartFrame.App.Settings;

namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// Parameterless coverage test for trigger coverage; everything else comes from the base class.
    /// </summary>
    [Serializable]
    public class TriggerCoverageTest : CoverageTest
    {
        /// <summary>
        /// The check is found by this exact string, so it must match the target method name
        /// character for character.
        /// </summary>
        public override string GetMethodName()
        {
            return "CheckTriggerCoverage";
        }

        #region Constructors

        public TriggerCoverageTest()
        {
        }

        // This Serialization Constructor is needed due to [Serializable] attribute.
        // Private data that needs to be serialized needs to be defined in the ISerializable interface implementation.
        public TriggerCoverageTest(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
