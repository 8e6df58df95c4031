using System.Collections.Generic;
using SmartFrame.Basic.CANSpec;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    /// <summary>
    /// masks based on CAN identifier masking
    /// </summary>
    struct CANInterpretationMask
    {
        /// <summary>
        /// Bus number this mask set belongs to.
        /// </summary>
        public int CanNr;

        [System.Obsolete("Use MessageMask dictionary instead.")]
        public List<MessageInterpretationMask> PossibleMessages;
        [System.Obsolete("This list isn't populated anymore and should remain empty. Use MessageMask dictionary instead.")]
        public List<MessageInterpretationMask> UsedMessages;
        
        // assign CAN-ID of MessageMask (key) to list of MessageInterpretationMasks
        public Dictionary<uint, List<MessageInterpretationMask>> MessageMasks;
    }
}
