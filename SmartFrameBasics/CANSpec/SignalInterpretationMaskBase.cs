/*
 * Turns a CAN signal definition into an object that extracts and scales that signal's value from a
 * message payload. Create picks a concrete subclass from the byte order (Intel, Motorola or a
 * run-time switchable volatile form) and from how the list item counter is used. It then runs Init
 * to copy the definition, followed by AdjustDependancies to derive byte indices and the bit count.
 * GetSignalValue either returns the constant or calls GetValue, which gets bits already shifted to
 * bit 0 from the subclass's getUnmaskedValue, then masks and sign-extends them before offset,
 * resolution and correction are applied. The ListItemCounter can stand in for the constant,
 * offset, resolution or correction, or move the bit position in subclasses.
 */
using System;
using System.Linq;
using System.Text;
using SmartFrame.Basic.CANSpecUtils;

namespace SmartFrame.Basic.CANSpec
{
	/// <summary>
	/// StartBit and EndBit are absolute bit indices across the payload (byte * 8 + bit); StartByte,
	/// EndByte, LastByte, Is8ByteBreak, IsTooLong and NoOfBits are derived from them and are only
	/// current after AdjustDependancies has run.
	/// </summary>
	public abstract class SignalInterpretationMaskBase : SmartFrame.Basic.CANSpec.ISignalInterpretationExt
	{
		public string Name { get; set; }
		public string AliasName { get; set; }

		public DataType DataType { get; private set; }
		public DataUnit DataUnit { get; private set; }

		public bool UseIDBits { get; private set; }
		public bool UseHeaderBits { get; private set; }

		/// <summary>
		/// Defaults to DoNotUse, so the getters below return their stored values until Init copies
		/// another mode from the definition.
		/// </summary>
		public ListCounterUsageType ListCounterUsage { get; private set; } = ListCounterUsageType.DoNotUse;
		public int ForListItemCounterOnly { get; set; }
		public virtual int ListItemCounter { get; set; }

		public bool IsConstant { get; private set; }
		protected int StartByte, EndByte, LastByte;
		protected bool Is8ByteBreak, IsTooLong;
		public int StartBit { get; protected set; }
		public int EndBit { get; protected set; }
		public int NoOfBits { get; set; }
		protected object constantValue;
		public abstract DataFormat VolatileFormat { get; set; }
		public object ConstantValue { 
			get
			{
				// In UseForConstValue mode the stored constant is ignored and the counter is
				// converted to the signal's type; small integer types are masked first, so for
				// SP_UINT8 a counter of 300 gives 300 & 255 = 44, and for SP_INT8 a counter of 200
				// gives 200 & 127 = 72.
				if (this.ListCounterUsage != ListCounterUsageType.UseForConstValue)
					return this.constantValue;

				switch (this.DataType)
				{
					case DataType.SP_FLOAT:
					case DataType.SP_IEEE754FLOAT:
						return Convert.ToSingle(this.ListItemCounter);
					case DataType.SP_INTEGER:
					case DataType.SP_MODE:
						return this.ListItemCounter;
					case DataType.SP_UINTEGER:
						return Convert.ToUInt32(this.ListItemCounter);
					case DataType.SP_STRING:
						return this.ListItemCounter.ToString();
					case DataType.SP_INT8:
						return (sbyte)Convert.ToByte(this.ListItemCounter & 127);
					case DataType.SP_UINT8:
						return Convert.ToByte(this.ListItemCounter & 255);
					case DataType.SP_INT16:
						return Convert.ToInt16(this.ListItemCounter & 32767);
					case DataType.SP_INT64:
						return Convert.ToInt64(this.ListItemCounter);
					case DataType.SP_UINT16:
						return Convert.ToUInt16(this.ListItemCounter & 65535);
					case DataType.SP_UINT64:
						return Convert.ToUInt64(this.ListItemCounter);
					case DataType.SP_IEEE754DOUBLE:
						return Convert.ToDouble(this.ListItemCounter);
					default: 
						return this.constantValue;
				}
			}
			set
			{
				this.constantValue = value;
			}
		}
		private float offset = 0f;
		public float Offset {
			get {
				// In UseForIDOffset mode the list item counter is returned in place
				// of the configured offset, which defaults to zero.
				if (this.ListCounterUsage == ListCounterUsageType.UseForIDOffset)
					return this.ListItemCounter;

				return this.offset;
			}
			private set {
				this.offset = value;
			}
		}
		
		/// <summary>
		/// Defaults to 1, which GetSignalValue treats as no scaling; in UseForResolution mode the
		/// counter becomes the factor, so a counter of 0 zeroes the scaled result before the
		/// correction is added.
		/// </summary>
		private float resolution = 1.0f;
		public float Resolution {
			get {
				if (this.ListCounterUsage == ListCounterUsageType.UseForResolution)
					return this.ListItemCounter;

				return this.resolution;
			}
			private set {
				this.resolution = value;
			}
		}
		
		private float dataCorrection = 0f;
		public float DataCorrection {
			get {
				if (this.ListCounterUsage == ListCounterUsageType.UseForDataCorrection)
					return this.ListItemCounter;

				return this.dataCorrection;
			}
			private set {
				this.dataCorrection = value;
			}
		}

		/// <summary>
		/// Only INTEL, MOTOROLA and VOLATILE produce an instance; any other format returns null.
		/// Init must run before AdjustDependancies, because the derived byte indices and bit count
		/// come from the StartBit and EndBit that Init sets.
		/// </summary>
		public static ISignalInterpretation Create(ReadSignalDefinition signalDefinition, DataFormat messageFormat)
		{
			SignalInterpretationMaskBase signalInterpretation = null;
			switch (messageFormat){
				case DataFormat.INTEL:
					switch (signalDefinition.ListCounterUsage) {
						case ListCounterUsageType.UseForBitPosition:
						case ListCounterUsageType.UseForBitPositionName:
							signalInterpretation = new SignalInterpretationMaskBitIterIntel();
							break;
						case ListCounterUsageType.UseForBytePosition:
						case ListCounterUsageType.UseForBytePositionName:
							signalInterpretation = new SignalInterpretationMaskByteIterIntel();
							break;
						default:
							signalInterpretation = new SignalInterpretationMaskAnyIntel();
							break;
					}
					break;
				case DataFormat.MOTOROLA:
					switch (signalDefinition.ListCounterUsage) {
						case ListCounterUsageType.UseForBitPosition:
						case ListCounterUsageType.UseForBitPositionName:
							signalInterpretation = new SignalInterpretationMaskBitIterMotorola();
							break;
						case ListCounterUsageType.UseForBytePosition:
						case ListCounterUsageType.UseForBytePositionName:
							signalInterpretation = new SignalInterpretationMaskByteIterMotorola();
							break;
						default:
							signalInterpretation = new SignalInterpretationMaskAnyMotorola();
							break;
					}
					break;
				case DataFormat.VOLATILE:
					switch (signalDefinition.ListCounterUsage) {
						case ListCounterUsageType.UseForBitPosition:
						case ListCounterUsageType.UseForBitPositionName:
							signalInterpretation = new SignalInterpretationMaskBitIterVolatile();
							break;
						case ListCounterUsageType.UseForBytePosition:
						case ListCounterUsageType.UseForBytePositionName:
							signalInterpretation = new SignalInterpretationMaskByteIterVolatile();
							break;
						default:
							signalInterpretation = new SignalInterpretationMaskAnyVolatile();
							break;
					}
					break;
			}
			if(signalInterpretation != null) signalInterpretation.Init(signalDefinition);
			if(signalInterpretation != null)  signalInterpretation.AdjustDependancies();
			return signalInterpretation;
		}

		protected virtual void Init(ReadSignalDefinition signalDefinition)
		{
			this.Name = signalDefinition.SignalName;
			this.AliasName = signalDefinition.SignalAliasName;

			// Flattens positions to absolute bit indices: start byte 2, bit 3 gives 2 * 8 + 3 =
			// 19; end byte 3, bit 2 gives 26.
			this.StartBit = signalDefinition.StartByte * 8  + signalDefinition.StartBit;
			this.EndBit = signalDefinition.EndByte * 8 + signalDefinition.EndBit;

			this.DataType = signalDefinition.DataType;
			// CONST_SIG and MODE_VAL signals carry a fixed value that GetSignalValue returns
			// without reading the payload and that CheckModeSignal compares the payload against;
			// strings leave ConstantValue unset here.
			if (signalDefinition.SignalType == SignalType.CONST_SIG || signalDefinition.SignalType == SignalType.MODE_VAL) {
				this.IsConstant = true;
				switch (signalDefinition.DataType)
				{
					case DataType.SP_STRING:
						//not handled here
						break;
					case DataType.SP_FLOAT:
					case DataType.SP_IEEE754FLOAT:
						this.ConstantValue = Convert.ToSingle(signalDefinition.DoubleConstant);
						break;
					case DataType.SP_IEEE754DOUBLE:
						this.ConstantValue = signalDefinition.DoubleConstant;
						break;
					default:
						this.ConstantValue = SignalTypeUtil.getTypedValue(signalDefinition.DataType, signalDefinition.LongConstant);
						break;
				}
			}

			this.Offset = signalDefinition.Offset;
			this.Resolution = signalDefinition.Resolution; 
			
			this.UseIDBits = signalDefinition.UseIDBits;
			this.UseHeaderBits = signalDefinition.UseHeaderBits;

			this.DataUnit = signalDefinition.DataUnit;

			this.DataCorrection = signalDefinition.DataCorrection;

			// From here on the Offset, Resolution, DataCorrection and ConstantValue getters may
			// return the ListItemCounter instead of the values stored above.
			this.ListCounterUsage = signalDefinition.ListCounterUsage;
		}
		internal virtual void AdjustDependancies() {
			// With StartBit 19 and EndBit 26: StartByte 2, EndByte 3, LastByte 3, a span of 1,
			// neither flag set, and NoOfBits 1 + 26 - 19 = 8. Is8ByteBreak marks a signal touching
			// 9 bytes, which one 8-byte long cannot hold; IsTooLong marks 10 or more, which
			// GetValue rejects.
			this.StartByte = this.StartBit / 8;
			this.EndByte = this.EndBit / 8;
			this.LastByte = Math.Max(this.StartByte, this.EndByte);
			var diff = this.LastByte - Math.Min(this.StartByte, this.EndByte);
			this.Is8ByteBreak = 7 < diff;
			this.IsTooLong = 8 < diff;
			this.NoOfBits = Math.Max(0, 1+this.EndBit - this.StartBit);
		}

		#region Calculation Helper
		/// <summary>
		/// Returns the constant value shifted to the StartBit inside the first byte.
		/// </summary>
		protected long GetShiftedModsigBitMask()
		{
			// Shifting by StartBit % 8 lines the constant up with the mode bits in the word read
			// from StartByte, so CheckModeSignal can compare it directly with the masked payload;
			// UINT64 is reinterpreted bit for bit so values above long.MaxValue do not overflow
			// the conversion.
			switch (this.DataType)
			{
				case DataType.SP_STRING: 
					return 0l; //no matching
				case DataType.SP_UINT64: 
					return (this.ConstantValue is ulong ? unchecked((long)(ulong)this.ConstantValue) : Convert.ToInt64(this.ConstantValue)) << (this.StartBit % 8);
				case DataType.SP_FLOAT: 
				case DataType.SP_IEEE754FLOAT:
				case DataType.SP_IEEE754DOUBLE:
					return BitConverter.DoubleToInt64Bits(Convert.ToDouble(this.ConstantValue)) << (this.StartBit % 8);
				default:
					return Convert.ToInt64(this.ConstantValue) << (this.StartBit % 8);
			}
		}

		public object GetSignalValue(byte[] data)
		{
			if (this.IsConstant)
				return this.ConstantValue;

			long rawResult = 0;
			// A payload shorter than LastByte or a signal flagged IsTooLong yields null instead of
			// a value.
			if (!GetValue(data, out rawResult))
				return null;
			double result = (double)rawResult;
			// SP_FLOAT goes through its own conversion; IEEE types are reinterpreted from their
			// raw bits only when the bit count is exactly 32 or 64, otherwise the raw integer is
			// kept.
			if (this.DataType == DataType.SP_FLOAT)
				result = CalcUtil.FloatSMS2Double(rawResult);
			else if (this.DataType == DataType.SP_IEEE754FLOAT)
			{
				if (NoOfBits == 32)
					result = BitConverter.ToSingle(BitConverter.GetBytes(Convert.ToUInt32(rawResult)), 0);
			}
			else if (this.DataType == DataType.SP_IEEE754DOUBLE)
			{
				if (NoOfBits == 64)
					result = BitConverter.Int64BitsToDouble((long)rawResult);
			}


			// Scaling subtracts the offset, multiplies by the resolution, then adds the
			// correction: raw 100 with offset 40, resolution 0.5 and correction 2 gives (100 - 40)
			// * 0.5 + 2 = 32. Passing the float resolution through decimal keeps 0.1f from
			// entering the product as 0.100000001490116.
			if (this.Offset != 0)
				result = result - this.Offset;
			if (this.Resolution != 1)
				result = result * (double)(decimal)this.Resolution;
			if (this.DataCorrection != 0)
				result = result + this.DataCorrection;

			// Object-number signals, recognised by name or alias, are rounded down to a whole
			// number.
			if (CANSpecHelper.IsObjectNumber(Name) || CANSpecHelper.IsObjectNumberAlias(AliasName)) result = Math.Floor(result);

			// Any floating type or any active scaling returns the double; only unscaled integer
			// signals reach the typed conversions below.
			if (SignalTypeUtil.IsFPType(DataType) || this.Resolution != 1 || this.Offset != 0 || this.DataCorrection != 0)
				return result;

			switch (this.DataType)
			{
				// Picks the narrowest of int, uint and long that holds the value: -5 comes back as
				// int, 3000000000 as uint.
				case DataType.SP_INTEGER:
					if (rawResult <= System.Int32.MaxValue && rawResult >= System.Int32.MinValue)
						return Convert.ToInt32(rawResult);
					else if (rawResult <= System.UInt32.MaxValue && rawResult >= 0)
						return Convert.ToUInt32(rawResult);
					else
						return rawResult;
				case DataType.SP_STRING: 
					return rawResult;
			}
			return SignalTypeUtil.getTypedValue(this.DataType, rawResult);
		}

		/// <summary>
		/// Masks the bit-0-aligned word from the subclass down to NoOfBits; for signed types a set
		/// top bit is extended by subtracting 2^NoOfBits, so 4 bits holding 1010 (10) become 10 -
		/// 16 = -6.
		/// </summary>
		private bool GetValue(byte[] data, out long result)
		{
			result = 0;
			if (this.LastByte > data.Length || this.IsTooLong) return false;

			long myData = this.getUnmaskedValue(data);
			long myMask = OpUtil.BitMaskInt64(this.NoOfBits); // BitMask for bits sent
			result = myData & myMask; // the desired bits only
			if (SignalTypeUtil.IsSignedType(this.DataType))
			{
				if (((myData >> this.NoOfBits - 1) & 0x1) == 1) result = result - (myMask + 1);
			}
			return true;
		}
		/// <summary>
		/// Subclasses return the payload bits with the signal's lowest bit at bit 0 but unmasked;
		/// the broken variant serves signals spread over 9 bytes.
		/// </summary>
		abstract internal long getUnmaskedValue(byte[] data);
		abstract internal long getUnmaskedBrokenValue(byte[] data);
	
		/// <summary>
		/// NoOfBits 3 and StartBit 13 give 0b111 &lt;&lt; 5 = 0xE0.
		/// </summary>
		protected long GetModsigBitMask()
		{
			return OpUtil.BitMaskInt64(this.NoOfBits) << StartBit % 8;
		}

		/// <summary>
		/// Reverses the eight bytes of the long; the Motorola readers use this to make the last
		/// copied payload byte the least significant.
		/// </summary>
		protected static long InvertByteOrder(long canData64) {
			byte[] mybytes = BitConverter.GetBytes(canData64);
			Array.Reverse(mybytes);
			return BitConverter.ToInt64(mybytes, 0);
		}

		#endregion
		public override string ToString()
		{
			// Falls back to the name when there is no alias.
			return string.Format("{0} [{1}]", this.Name, this.AliasName ?? this.Name);
		}

		public abstract bool CheckModeSignal(byte[] data);
	}
}
