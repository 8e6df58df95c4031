/*
 * Stores an identifier offset and copy mode, passed in as signed integers and cast to UInt32 and
 * to CANSpecCopyModes.
 */
using System;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    public class NORVOLINFileChannelIDOffset
    {
        public UInt32 Offset { get; private set; }
        public CANSpecCopyModes CopyMode { get; private set; }

        public NORVOLINFileChannelIDOffset(Int32 offset, Int16 copyMode)
        {
            Offset = (UInt32)offset;
            // The enum cast does not range-check.
            CopyMode = (CANSpecCopyModes)copyMode;
        }
    }
}
