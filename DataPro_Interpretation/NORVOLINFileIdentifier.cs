/*
 * Describes a block of CAN identifiers: Range consecutive identifiers starting at ID0, with the
 * whole block shifted by Offset for each target ID. Equality and hashing use these three values,
 * not Name.
 */
using System;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.CANSpecUtils;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    [System.Diagnostics.DebuggerDisplay("[0x{ID0.ToString(\"X3\")}, 0x{Range.ToString(\"X3\")}, 0x{Offset.ToString(\"X3\")} - {Name}]")]
    public class NORVOLINFileIdentifier : ICANSpecIdentifier
    {
        public UInt32 ID0 { get; private set; }
        public UInt32 Range { get; private set; }
        public UInt32 Offset { get; private set; }
        public string Name { get; set; }

        public NORVOLINFileIdentifier(UInt32 id0, UInt32 range, UInt32 offset)
            : base()
        {
            ID0 = id0;
            Offset = offset;
            Range = range;
        }

        public override bool Equals(Object obj)
        {
            if (obj == null || !(obj is ICANSpecIdentifier))
                return false;

            // Other ICANSpecIdentifier implementations become null here and compare unequal.
            return Equals(obj as NORVOLINFileIdentifier);
        }

        public bool Equals(NORVOLINFileIdentifier other)
        {
            if (other == null)
                return false;

            return ID0 == other.ID0 && Range == other.Range && Offset == other.Offset;
        }

        public override int GetHashCode()
        {
            return (int)(ID0 ^ Offset ^ Range);
        }

        /// <summary>
        /// True when this block lies within the other block's span and both use the same Offset.
        /// </summary>
        public bool IsSubsetOf(ICANSpecIdentifier other)
        {
            return ID0 >= other.ID0 &&
                   ID0 + Range - 1u <= other.ID0 + other.Range - 1u &&
                   Offset == other.Offset;
        }

        public bool Matches(UInt32 canIdent, UInt32 targetID)
        {
            // Example: ID0 0x200, Range 0x10, Offset 0x20 and targetID 2 give the bounds 0x240 and
            // 0x24F.
            UInt32 offset = Offset * targetID;
            return canIdent.IsInRange(ID0 + offset, ID0 + offset + (Range - 1u));
        }
    }
}
