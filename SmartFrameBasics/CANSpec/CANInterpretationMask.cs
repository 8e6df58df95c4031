/*
 * Pairs a CAN number with lists of message masks stored per uint key.
 */
using System.Collections.Generic;

namespace SmartFrame.Basic.CANSpec
{
    public struct CANInterpretationMask
    {
        public int CanNr;
        public Dictionary<uint, List<MessageInterpretationMask>> MessageMasks;
    }
}
