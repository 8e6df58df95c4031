using System.Collections.Generic;

namespace SmartFrame.Basic.CANSpec
{
	/// <summary>
	/// Represents the Identifier Mapping of a specific CANSpec interface
	/// </summary>

	[System.Diagnostics.DebuggerDisplay("SubType: {SubType} Count = {Identifier.Count}")]
	public class NORVOLINFileIdentifierMapping : ICANSpecIdentifierMapping
	{
		/// <summary>
		/// Gets or sets the sub type of the interface the mapping is belonging to.
		/// </summary>
		/// <value>The type of the sub.</value>
		public CANSpecInterfaceSubType SubType { get; private set; }
		/// <summary>
		/// Gets or sets the identifier.
		/// </summary>
		/// <value>The identifier.</value>
		public List<ICANSpecIdentifier> Identifier { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="NORVOLINFileIdentifierMapping"/> class.
		/// </summary>
		/// <param name="subType">Type of the sub.</param>
		public NORVOLINFileIdentifierMapping(CANSpecInterfaceSubType subType)
			: this(new List<ICANSpecIdentifier>())
		{
			// Chaining to the list constructor guarantees Identifier is an empty list rather than
			// null before the sub type is set.
			this.SubType = subType;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NORVOLINFileIdentifierMapping"/> class.
		/// </summary>
		/// <param name="identifier">The identifier.</param>
		public NORVOLINFileIdentifierMapping(List<ICANSpecIdentifier> identifier)
		{
			// The list is stored as given, not copied, so later changes by the caller show through
			// this mapping; SubType keeps its default value here.
			this.Identifier = identifier;
		}
	}

	/// <summary>
	/// Represents the Sensor Identifier Mapping of a Device
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("#Interfaces = {Interfaces.Count}; #Sensor = {PerSensorMapping.Count} #Bus = {PerBusMapping.Count}; #TMIB = {PerTMIBMapping.Count}")]
	public class NORVOLINFileMapping : ICANSpecMapping
	{
		/// <summary>
		/// Gets or sets the per sensor mapping.
		/// </summary>
		/// <value>The per sensor mapping.</value>
		public Dictionary<CANSpecInterfaceSubType, ICANSpecIdentifierMapping> PerSensorMapping { get; private set; }

		/// <summary>
		/// Gets or sets the per bus mapping.
		/// </summary>
		/// <value>The per bus mapping.</value>
		public Dictionary<CANSpecInterfaceSubType, ICANSpecIdentifierMapping> PerBusMapping { get; private set; }

		/// <summary>
		/// Gets or sets the per tmib mapping.
		/// </summary>
		/// <value>The per tmib mapping.</value>
		public Dictionary<CANSpecInterfaceSubType, ICANSpecIdentifierMapping> PerTMIBMapping { get; private set; }



		/// <summary>
		/// Mapping BusSubType to NORVOLINFileInterface
		/// </summary>
		/// <value>The interfaces.</value>
		public Dictionary<CANSpecInterfaceSubType, ICANSpecInterface> Interfaces { get; private set; }

		/// <summary>
		/// Dictionary to easily lookup an Identifier Value or ID for a given Identifier
		/// </summary>
		public Dictionary<CANSpecInterfaceSubType, Dictionary<uint, ushort>> IdentToIDLookup { get; private set; }

		/// <summary>
		/// Serial number signal 
		/// </summary>
		public Dictionary<uint, ISignalMask> SerialBitMaks { get; private set; }


		/// <summary>
		/// Initializes a new instance of the <see cref="NORVOLINFileMapping"/> class.
		/// </summary>
		public NORVOLINFileMapping()
		{
			// Only these two dictionaries are created; PerBusMapping, PerTMIBMapping,
			// IdentToIDLookup and SerialBitMaks stay null, so TryParseSerial and IdentToID throw
			// on an instance built this way.
			PerSensorMapping = new Dictionary<CANSpecInterfaceSubType, ICANSpecIdentifierMapping>();
			Interfaces = new Dictionary<CANSpecInterfaceSubType, ICANSpecInterface>();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NORVOLINFileMapping"/> class.
		/// </summary>
		/// <param name="perSensorMapping">The per sensor mapping.</param>
		/// <param name="perBusMapping">The per bus mapping.</param>
		/// <param name="perTMIBMapping">The per tmib mapping.</param>
		/// <param name="interfaces">The interfaces.</param> 
		public NORVOLINFileMapping(Dictionary<CANSpecInterfaceSubType, ICANSpecIdentifierMapping> perSensorMapping, Dictionary<CANSpecInterfaceSubType, ICANSpecIdentifierMapping> perBusMapping, Dictionary<CANSpecInterfaceSubType, ICANSpecIdentifierMapping> perTMIBMapping, Dictionary<CANSpecInterfaceSubType, ICANSpecInterface> interfaces, Dictionary<CANSpecInterfaceSubType, Dictionary<uint, ushort>> identLookup, Dictionary<uint, ISignalMask> serialBitMaks)
		{
			// All dictionaries are stored by reference and none is checked for null.
			PerSensorMapping = perSensorMapping;
			PerBusMapping = perBusMapping;
			PerTMIBMapping = perTMIBMapping;
			Interfaces = interfaces;
			IdentToIDLookup = identLookup;
			SerialBitMaks = serialBitMaks;
		}

		/// <summary>
		/// Extracts the serial number value from a given SFDataItem. 
		/// Returns false in case it is unable to extract any value.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <param name="serial">The serial.</param> 
		/// <returns></returns>
		public bool TryParseSerial(SFDataItem data, ref uint serial)
		{
			// A missing data item or an identifier with no serial signal is a plain miss, reported
			// as false.
			if (data == null || !SerialBitMaks.ContainsKey(data.Ident))
			{
				return false;
			}

			// Any exception thrown while matching or converting the signal, for example a message
			// too short for the mask, is turned into a false result instead of reaching the
			// caller.
			try
			{
				ISignalMask signalMask = SerialBitMaks[data.Ident];

				// A signal with a modsig only yields a serial when the multiplexer bits in the
				// message carry the expected value.
				if (signalMask.Matches(data.Data))
				{
					// The boxed signal value is unboxed straight to uint, so a signal whose result
					// type is not uint throws here and lands in the catch.
					serial = (uint)signalMask.GetValue(data.Data);
					return true;
				} 
			}
			catch
			{
				return false;
			}

			return false;
		}

		/// <summary>
		/// Gets the ID of the passed identifier and subtype.
		/// </summary>
		/// <param name="ident">The ident.</param>
		/// <param name="subtype">The Subtype.</param>
		/// <param name="id">The ID.</param>
		/// <returns>True if an ID exists, otherwise false.</returns>
		public bool IdentToID(uint ident, CANSpecInterfaceSubType subtype, ref ushort id)
		{
			// Both the sub type and the identifier must be present; on false the ref argument
			// keeps its incoming value.
			if (!IdentToIDLookup.ContainsKey(subtype) || !(IdentToIDLookup[subtype].ContainsKey(ident)))
			{
				return false;
			}

			id = IdentToIDLookup[subtype][ident];

			return true;
		}

		/// <summary>
		/// Returns the Id for a given Identifier object, if in the current device mapping a matching identifier is found.
		/// </summary>
		/// <param name="ident"></param>
		/// <returns>The ID for the Object or ushort.MaxValue in case it could not be found.</returns>
		public ushort IdentToID(uint ident)
		{
			// The sub types are searched in dictionary enumeration order and the first hit wins,
			// so an identifier listed under several sub types returns whichever is met first.
			foreach (Dictionary<uint, ushort> lookup in IdentToIDLookup.Values)
			{
				if (lookup.ContainsKey(ident))
				{
					return lookup[ident];
				}
			}

			// ushort.MaxValue serves as the not-found marker, so a real ID of 65535 cannot be told
			// apart from a miss.
			return ushort.MaxValue;
		}
	}
}
