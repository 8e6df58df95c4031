using System;

namespace SmartFrame.Basic.CANSpec
{
	/// <summary>
	/// Die Klasse enthält alle Eigenschaften/Bitmaskeneigenschaften eines Signals.
	/// In C# wird für das Schreiben der Dateien eine Übergangsklasse verwendet,
	/// in der auch einige Eigenschaften anders benannt sind.
	/// </summary>
	public class NORVOLINFileSignal
	{
		/// <summary>
		/// Short signal name, generated if not set by other client.
		/// </summary>
		public string SignalName { get; set; }

		/// <summary>
		/// Long signal name, generated if not set by other client.
		/// </summary>
		public string SignalAliasName { get; set; }

		/// <summary>
		/// The data type of the signal, this is the possible data type on the can hardware.
		/// No conversion is done by the can hardware.
		/// </summary>
		public DataType DataType { get; set; }

		/// <summary>
		/// Signal unit (e.g. m/s for default units or kg for non-default units)
		/// </summary>
		public DataUnit DataUnit { get; set; }

		/// <summary>
		/// The last bit of the signal. ATTENTION: indexes are bit-indexes, not bit-numbers.
		/// They start at '0' not at the number '1'.
		/// </summary>
		public short EndBit { get; set; }

		/// <summary>
		/// The last Byte of the signal. ATTENTION: indexes are byte-indexes, not byte-numbers.
		/// They start at '0' not at the number '1'.
		/// </summary>
		public short EndByte { get; set; }

		/// <summary>
		/// 64-Bit floating-Point constant value (if present)
		/// </summary>
		public double ConstDouble { get; set; }

		/// <summary>
		/// Cast to 64-Bit integer or 64-Bit floating Point to get constant value
		/// </summary>
		public long ConstLong { get; set; }

		/// <summary>
		/// Offset value added to original signal value (physical + offset = raw)
		/// </summary>
		public float Offset { get; set; }

		/// <summary>
		/// Factor applied after offset correction (physical = raw * resolution + offset)
		/// </summary>
		public float Resolution { get; set; }

		/// <summary>
		/// Signal type (e.g. constant, variable, quality, ...)
		/// </summary>
		public SignalType SignalType { get; set; }

		/// <summary>
		/// The first bit of the signal. ATTENTION: indexes are bit-indexes, not bit-numbers.
		/// They start at '0' not at the number '1'.
		/// </summary>
		public short StartBit { get; set; }     

		/// <summary>
		/// The first Byte of the signal. ATTENTION: indexes are byte-indexes, not byte-numbers.
		/// They start at '0' not at the number '1'.
		/// </summary>
		public short StartByte { get; set; }    

		/// <summary>
		/// Indicates whether the signal is in the trigger messages or not
		/// </summary>
		public bool UsedIDBits { get; set; }

		/// <summary>
		/// Indicates whether the signal has data in the message header, e.g Counters, Timestamp...
		/// </summary>
		public bool UsedHeaderBits { get; set; }

		/// <summary>
		/// Indicates the relativ object no inside a Measlist
		/// </summary>
		public int IDOffset { get; set; }

		/// <summary>
		/// Individually specified data correction value. Correction is done
		/// after signal value calculation. This only influences interpretation.
		/// </summary>
		public float DataCorrection { get; set; }

		/// <summary>
		/// Indicates whether the list data counter used for target and measurement lists.
		/// Unlike channel specific data, these values are valid for all target / measurement
		/// Signals of the whole message.
		/// </summary>
		public ListCounterUsageType ListCounterUsage { get; set; }

		/// <summary>
		/// IDOffset is not part of the definition record, so it is lost on this conversion and is 0
		/// after Create.
		/// </summary>
		internal ReadSignalDefinition toReadSignalDefinition()
		{
			return new ReadSignalDefinition
			{
				SignalName = SignalName,
				SignalAliasName = SignalAliasName,
				DataType = DataType,
				DataUnit = DataUnit,
				EndBit = EndBit,
				EndByte = EndByte,
				DoubleConstant = ConstDouble,
				LongConstant = ConstLong,
				Offset = Offset,
				Resolution = Resolution,
				SignalType = SignalType,
				StartBit = StartBit,
				StartByte = StartByte,
				UseIDBits = UsedIDBits,
				UseHeaderBits = UsedHeaderBits,
				DataCorrection = DataCorrection,
				ListCounterUsage = ListCounterUsage
			};
		}

		public static NORVOLINFileSignal Create(ReadSignalDefinition signalDefinition)
		{

			// Mirror of toReadSignalDefinition; both must be changed together when a field is
			// added.
			return new NORVOLINFileSignal
			{
				SignalName = signalDefinition.SignalName,
				SignalAliasName = signalDefinition.SignalAliasName,
				DataType = signalDefinition.DataType,
				DataUnit = signalDefinition.DataUnit,
				EndBit = signalDefinition.EndBit,
				EndByte = signalDefinition.EndByte,
				ConstDouble = signalDefinition.DoubleConstant,
				ConstLong = signalDefinition.LongConstant,
				Offset = signalDefinition.Offset,
				Resolution = signalDefinition.Resolution,
				SignalType = signalDefinition.SignalType,
				StartBit = signalDefinition.StartBit,
				StartByte = signalDefinition.StartByte,
				UsedIDBits = signalDefinition.UseIDBits,
				UsedHeaderBits = signalDefinition.UseHeaderBits,
				DataCorrection = signalDefinition.DataCorrection,
				ListCounterUsage = signalDefinition.ListCounterUsage
			};
		}

		public override string ToString()
		{
			return this.SignalName;
		}
	}
}
