/*
 * Groups a list of identifiers under one interface subtype.
 */
using System.Collections.Generic;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.CANSpecUtils;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    [System.Diagnostics.DebuggerDisplay("SubType: {SubType} Count = {Identifier.Count}")]
    public class NORVOLINFileIdentifierMapping : ICANSpecIdentifierMapping
    {
        public CANSpecInterfaceSubType SubType { get; private set; }
        public List<ICANSpecIdentifier> Identifier { get; private set; }

        /// <summary>
        /// Chains to the list constructor with an empty list, then sets SubType.
        /// </summary>
        public NORVOLINFileIdentifierMapping(CANSpecInterfaceSubType subType) : this(new List<ICANSpecIdentifier>())
        {
            SubType = subType;
        }
        /// <summary>
        /// SubType stays at its default value here, and the list is kept, not copied.
        /// </summary>
        public NORVOLINFileIdentifierMapping(List<ICANSpecIdentifier> identifier)
        {
            Identifier = identifier;
        }
    }
}
