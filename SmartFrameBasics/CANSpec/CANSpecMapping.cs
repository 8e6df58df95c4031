using System;
using System.Collections.Generic;

namespace SmartFrame.Basic.CANSpec
{
    public interface ICANSpecIdentifier
    {
        uint ID0 { get; }
        uint Range { get; }
        uint Offset { get; }
        bool IsSubsetOf(ICANSpecIdentifier other);
        bool Matches(uint canIdent, uint targetID);
    }

    public interface ICANSpecIdentifierMapping
    {
        CANSpecInterfaceSubType SubType { get; }
        List<ICANSpecIdentifier> Identifier { get; }
    }

    public interface ICANSpecInterface
    {
        /// <summary>
        /// Identification number for the (sub)interface.
        /// </summary>
        Int16 ID { get; set; }

        /// <summary>
        /// Type of the interface (UMRR, Sensor)
        /// </summary>
        InterfaceType Type { get; set; }

        /// <summary>
        /// Subtype of Sensor. Sub interfaces are treated as independet interfaces.
        /// </summary>
        CANSpecInterfaceSubType Subtype { get; set; }

        /// <summary>
        /// CANBusID for UDT Broadcast
        /// </summary>
        int BaseID_UDT { get; set; }

        /// <summary>
        /// CANBusID for Object tracking Broadcast
        /// </summary>
        int BaseID_Object { get; set; }

        /// <summary>
        /// CANBusID for Target Communication
        /// </summary>
        int BaseID_Target { get; set; }
    }

    public interface ICANSpecMapping
    {
        Dictionary<CANSpecInterfaceSubType, ICANSpecInterface> Interfaces { get; }
        Dictionary<CANSpecInterfaceSubType, ICANSpecIdentifierMapping> PerSensorMapping { get; }
        Dictionary<CANSpecInterfaceSubType, ICANSpecIdentifierMapping> PerBusMapping { get; }
        Dictionary<CANSpecInterfaceSubType, ICANSpecIdentifierMapping> PerTMIBMapping { get; }
        Dictionary<CANSpecInterfaceSubType, Dictionary<uint, ushort>> IdentToIDLookup { get; }
        /// <summary>
        /// The member name is used as it stands. Serial masks are keyed by uint.
        /// </summary>
        Dictionary<uint, ISignalMask> SerialBitMaks { get; }

        /// <summary>
        /// The serial parameter is ref, not out, so the caller must initialise it before the call.
        /// </summary>
        bool TryParseSerial(SFDataItem data, ref uint serial);
        /// <summary>
        /// This overload reports success through its bool return. The id parameter is ref, so it
        /// must be initialised before the call.
        /// </summary>
        bool IdentToID(uint ident, CANSpecInterfaceSubType subtype, ref ushort id);
        /// <summary>
        /// This overload has no success flag; the caller gets only the returned ushort.
        /// </summary>
        ushort IdentToID(uint ident);
    }
}
