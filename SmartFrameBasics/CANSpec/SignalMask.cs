using System;

namespace SmartFrame.Basic.CANSpec
{
	/// <summary>
	/// Describes the position of a signal inside the data bytes of a message and how its value is converted.
	/// </summary>
	/// <typeparam name="TParse">Type the raw bytes are parsed into.</typeparam>
	/// <typeparam name="TResult">Type of the returned value.</typeparam>
	[System.Diagnostics.DebuggerDisplay("{Name}")]
	public class SignalMask<TParse, TResult> : ISignalMask
	{
		/// <summary>
		/// Cached once for each closed generic type, so the type checks in GetGenericValue need no
		/// further typeof calls.
		/// </summary>
		private static Type parseType = typeof(TParse);
		private static Type resultType = typeof(TResult);

		private uint modsigValue;

		/// <summary>
		/// Gets the alias name if set, otherwise the name.
		/// </summary>
		public string Key
		{
			get
			{
				if (!string.IsNullOrEmpty(AliasName))
				{
					return AliasName;
				}

				return Name;
			}
		}

		/// <summary>
		/// Gets the signal name.
		/// </summary>
		public string Name { get; protected set; }

		/// <summary>
		/// Gets the signal alias name.
		/// </summary>
		public string AliasName { get; protected set; }

		/// <summary>
		/// Gets the interface sub type of the signal.
		/// </summary>
		public CANSpecInterfaceSubType Subtype { get; protected set; }

		/// <summary>
		/// Gets the byte order of the signal.
		/// </summary>
		public DataFormat Endian { get; protected set; }

		/// <summary>
		/// Gets the unit of the signal value.
		/// </summary>
		public DataUnit DataUnit { get; protected set; }

		/// <summary>
		/// Gets the mask of the value bits.
		/// </summary>
		public byte[] ValueMask { get; protected set; }

		/// <summary>
		/// Gets the bit offset of the value.
		/// </summary>
		public int ValueOffset { get; protected set; }

		/// <summary>
		/// Gets the offset subtracted from the raw value.
		/// </summary>
		public float Offset { get; protected set; }

		/// <summary>
		/// Gets the factor the raw value is multiplied with.
		/// </summary>
		public float Resolution { get; protected set; }

		/// <summary>
		/// Gets the correction added to the scaled value.
		/// </summary>
		public float DataCorrection { get; protected set; }

		/// <summary>
		/// Gets the value the modsig bits must have for the signal to match.
		/// </summary>
		public uint ModsigValue
		{
			get
			{
				return modsigValue;
			}
			protected set
			{
				// The byte form is rebuilt only when the value changes; setting 0 on a new
				// instance leaves the one-byte zero array in place.
				if (modsigValue != value)
				{
					modsigValue = value;
					// GetBytes of a uint always gives four bytes in the machine's byte order,
					// which MatchesMaskedValue compares byte by byte.
					ModsigValueBytes = BitConverter.GetBytes(value);
				}
			}
		}

		/// <summary>
		/// Gets the mask of the modsig bits.
		/// </summary>
		public byte[] ModsigMask { get; protected set; }

		/// <summary>
		/// Gets the bit offset of the modsig.
		/// </summary>
		public int ModsigOffset { get; protected set; }

		/// <summary>
		/// Starts as a single zero byte so a zero modsig value compares without a value ever being
		/// set.
		/// </summary>
		private byte[] ModsigValueBytes { get; set; } = new byte[1];

		/// <summary>
		/// Initializes a new instance of the <see cref="SignalMask{TParse, TResult}"/> class.
		/// </summary>
		public SignalMask()
		{ }

		/// <summary>
		/// Determines whether the data matches the modsig of this signal.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <returns><c>true</c> if there is no modsig or it matches; otherwise, <c>false</c>.</returns>
		public bool Matches(byte[] data)
		{
			// A signal with no modsig matches every message.
			if (ModsigMask == null || ModsigMask.Length == 0)
			{
				return true;
			}

			return MatchesMaskedValue(data, ModsigValueBytes, ModsigMask, ModsigOffset, Endian);
		}

		/// <summary>
		/// Determines whether the masked bytes of the source equal the value.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <param name="value">The value.</param>
		/// <param name="mask">The mask.</param>
		/// <param name="offset">The bit offset.</param>
		/// <param name="sourceEndian">The byte order of the source.</param>
		/// <returns></returns>
		public static bool MatchesMaskedValue(byte[] source, byte[] value, byte[] mask, int offset, DataFormat sourceEndian)
		{
			// The loop runs only up to value.Length, so a source shorter than the value can never
			// be indexed past its end here.
			if (value.Length > source.Length)
			{
				return false;
			}

			// Value and mask are laid out from byte 0, while the source is read from the first
			// byte holding the modsig onwards.
			int byteOffset = offset / 8;
			for (int index = 0; index < value.Length && index + byteOffset < source.Length; index++)
			{
				int sourceIndex = index + byteOffset;

				// Motorola data on a little endian machine is read from the end of the message, so
				// index 0 maps to the last byte.
				if (BitConverter.IsLittleEndian && sourceEndian == DataFormat.MOTOROLA)
				{
					sourceIndex = source.Length - sourceIndex - 1;
				}

				// Only a shift below one byte is applied, so a modsig field must not cross a byte
				// boundary for this comparison to hold.
				if ((byte)((byte)(source[sourceIndex] & mask[index]) >> (offset % 8)) != value[index])
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Cuts the masked value bits out of the message and shifts them down to bit 0, returning
		/// at most sizeOfType bytes.
		/// </summary>
		private static byte[] GetMaskedValue(byte[] source, byte[] mask, int valueOffset, DataFormat sourceEndian, int sizeOfType)
		{
			bool reverse = BitConverter.IsLittleEndian && sourceEndian == DataFormat.MOTOROLA;
			int byteOffset = valueOffset / 8;
			int bitOffset = valueOffset % 8;
			// The result is cut short when the message ends before sizeOfType bytes: with 8 data
			// bytes and a value offset of 48 bits, only 2 bytes come back.
			byte[] result = new byte[Math.Min(sizeOfType, source.Length - byteOffset)];
			byte carry = 0;
			// For a bit offset of 3 this gives 0x07, the bits that leave a byte and move into the
			// byte below it.
			byte lowBitsMask = (byte)((1 << bitOffset) - 1);

			// A value starting inside a byte may reach one byte past the result; its low bits
			// become the first carry.
			if (bitOffset > 0 && result.Length < source.Length - byteOffset && result.Length < mask.Length)
			{
				int extraIndex = result.Length + byteOffset;
				byte extraByte = reverse ? source[source.Length - 1 - extraIndex] : source[extraIndex];
				carry = (byte)(((extraByte & mask[result.Length]) & lowBitsMask) << (8 - bitOffset));
			}

			// Walking from the highest byte down lets each byte hand its low bits to the next
			// lower byte as the carry.
			for (int index = result.Length - 1; index >= 0; index--)
			{
				byte sourceByte = reverse ? source[source.Length - 1 - (index + byteOffset)] : source[index + byteOffset];
				result[index] = (byte)(sourceByte & mask[index]);

				if (bitOffset > 0)
				{
					// Example with a bit offset of 4: a masked byte 0xAB keeps 0x0A and passes
					// 0xB0 down into the byte below it.
					byte nextCarry = (byte)((result[index] & lowBitsMask) << (8 - bitOffset));
					result[index] = (byte)((result[index] >> bitOffset) | carry);
					carry = nextCarry;
				}
			}

			return result;
		}

		/// <summary>
		/// Gets the value of the signal from the data.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <returns></returns>
		public object GetValue(byte[] data)
		{
			// VOLATILE lets the signal's own byte order decide, with Intel when the signal has
			// none either.
			return GetGenericValue(data, DataFormat.VOLATILE);
		}

		/// <summary>
		/// Gets the value of the signal from the data using the given byte order if the signal has none.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <param name="usedFormat">The byte order to use.</param>
		/// <returns></returns>
		public object GetValue(byte[] data, DataFormat usedFormat)
		{
			return GetGenericValue(data, usedFormat);
		}

		/// <summary>
		/// Gets the typed value of the signal from the data using the given byte order if the signal has none.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <param name="usedFormat">The byte order to use.</param>
		/// <returns></returns>
		public TResult GetGenericValue(byte[] data, DataFormat usedFormat)
		{
			// The signal's own byte order wins; the caller's format applies only when the signal
			// has none.
			DataFormat format = DataFormat.VOLATILE == Endian ? usedFormat : Endian;

			if (DataFormat.VOLATILE == format)
			{
				format = DataFormat.INTEL;
			}

			int size = ByteParser.GetSize(parseType);
			byte[] maskedValue = null;

			// A caller-forced Motorola order first copies the value bytes so the reversal covers
			// only those bytes and not the whole message; the copy starts on a byte boundary, so
			// only the bit offset within the byte is passed on.
			if (DataFormat.VOLATILE == Endian && usedFormat == DataFormat.MOTOROLA)
			{
				int length = Math.Min(size, data.Length - ValueOffset / 8);
				byte[] valueBytes = new byte[length];
				Array.Copy(data, ValueOffset / 8, valueBytes, 0, length);
				maskedValue = GetMaskedValue(valueBytes, ValueMask, ValueOffset % 8, DataFormat.MOTOROLA, size);
			}
			else
			{
				maskedValue = GetMaskedValue(data, ValueMask, ValueOffset, format, size);
			}

			TParse parsed = default(TParse);
			// The result of TryParse is ignored; when parsing fails the type's default value is
			// used.
			ParseUtil.TryParse<TParse>(maskedValue, 0, ref parsed);
			object value = parsed;

			// Scaling is (raw - Offset) * Resolution + DataCorrection: a raw value of 250 with
			// offset 50, resolution 0.5 and correction 1 gives 101.
			if (resultType == typeof(float))
			{
				float floatValue = Convert.ToSingle(value);

				// Skipping identity steps leaves unscaled values exactly as parsed.
				if (Offset != 0f)
				{
					floatValue -= Offset;
				}

				if (Resolution != 1f)
				{
					floatValue *= Resolution;
				}

				if (DataCorrection != 0f)
				{
					floatValue += DataCorrection;
				}

				value = floatValue;
			}
			else if (resultType == typeof(double))
			{
				double doubleValue = Convert.ToDouble(value);

				if (Offset != 0f)
				{
					doubleValue -= Offset;
				}

				if (Resolution != 1f)
				{
					doubleValue *= Resolution;
				}

				if (DataCorrection != 0f)
				{
					doubleValue += DataCorrection;
				}

				value = doubleValue;
			}

			// Integer result types are returned without any scaling; ChangeType throws if the
			// parsed value does not fit TResult.
			return (TResult)Convert.ChangeType(value, typeof(TResult));
		}
	}

	/// <summary>
	/// Signal mask built from NORVOLIN signal definitions.
	/// </summary>
	internal class CANSpecSignalMask<TParse, TResult> : SignalMask<TParse, TResult>
	{
		/// <summary>
		/// The value mask is built first; the modsig constant, mask and offset come from the modsig
		/// signal only if one is given.
		/// </summary>
		public CANSpecSignalMask(NORVOLINFileSignal source, NORVOLINFileSignal modsig, CANSpecInterfaceSubType subtype, DataFormat endian)
		{
			SetValueProperties(source, subtype, endian);

			if (modsig != null)
			{
				SetMask(modsig.StartByte, modsig.StartBit, modsig.EndByte, modsig.EndBit, (uint)modsig.ConstLong, false);
			}
		}

		public CANSpecSignalMask(NORVOLINFileSignal source, long modsigMask, int modsigValue, int modsigOffset, CANSpecInterfaceSubType subtype, DataFormat endian)
		{
			SetValueProperties(source, subtype, endian);

			// A zero mask means there is no modsig, so Matches accepts every message. The modsig
			// offset argument is not used here and stays 0.
			if (modsigMask != 0L)
			{
				ModsigValue = (uint)modsigValue;
				ModsigMask = BitConverter.GetBytes(modsigMask);
				ModsigValue = (uint)modsigValue;
			}
		}

		public CANSpecSignalMask(long modsigMask, int modsigValue, int modsigOffset, DataFormat endian)
		{
			// A modsig-only mask: without a value mask it is meant for Matches, not for GetValue.
			Name = "Modsig";
			Endian = endian;
			ModsigValue = (uint)modsigValue;
			ModsigMask = BitConverter.GetBytes(modsigMask);
			ModsigValue = (uint)modsigValue;
		}

		private void SetValueProperties(NORVOLINFileSignal source, CANSpecInterfaceSubType subtype, DataFormat endian)
		{
			SetMask(source.StartByte, source.StartBit, source.EndByte, source.EndBit, 0u, true);
			Name = source.SignalName;
			AliasName = source.SignalAliasName;
			Subtype = subtype;
			Endian = endian;
			this.DataUnit = source.DataUnit;
			Offset = source.Offset;
			Resolution = source.Resolution;
			DataCorrection = source.DataCorrection;
		}

		private void SetMask(int startByte, int startBit, int endByte, int endBit, uint constValue, bool forValue)
		{
			int bitOffset = startByte * 8 + startBit;
			// The mask spans endBit - startBit + 1 bits counted across bytes and is shifted only
			// by the bit within the first byte, since the byte offset is handled when the value is
			// read. Example: bytes 1.4 to 2.3 give a run of 8 bits shifted left by 4.
			long mask = OpUtil.BitMaskInt64(endByte * 8 + endBit - bitOffset + 1) << startBit;

			if (forValue)
			{
				// GetBytes of a long always gives eight bytes, so values longer than eight bytes
				// cannot be masked.
				ValueMask = BitConverter.GetBytes(mask);
				ValueOffset = bitOffset;
				return;
			}

			ModsigValue = constValue;
			ModsigMask = BitConverter.GetBytes(mask);
			ModsigOffset = bitOffset;
		}
	}

	/// <summary>
	/// Creates signal masks matching the data type of a signal.
	/// </summary>
	internal static class BitMaskFactory
	{
		public static ISignalMask CreateBitMask(NORVOLINFileSignal source, NORVOLINFileSignal modsig, CANSpecInterfaceSubType subtype, DataFormat endian)
		{
			// Scaled integers are parsed as int or uint but returned as float so the fractional
			// scaled value is kept; the other types keep their parse type.
			bool isScaled = source.Offset != 0f || source.Resolution != 1f || source.DataCorrection != 0f;

			switch (source.DataType)
			{
				case DataType.SP_IEEE754FLOAT:
					return new CANSpecSignalMask<float, float>(source, modsig, subtype, endian);
				case DataType.SP_FLOAT:
					return new CANSpecSignalMask<SP_FLOAT, float>(source, modsig, subtype, endian);
				case DataType.SP_INTEGER:
					if (isScaled)
					{
						return new CANSpecSignalMask<int, float>(source, modsig, subtype, endian);
					}
					return new CANSpecSignalMask<int, int>(source, modsig, subtype, endian);
				case DataType.SP_UINTEGER:
					if (isScaled)
					{
						return new CANSpecSignalMask<uint, float>(source, modsig, subtype, endian);
					}
					return new CANSpecSignalMask<uint, uint>(source, modsig, subtype, endian);
				case DataType.SP_STRING:
					return new CANSpecSignalMask<SP_STRING, char>(source, modsig, subtype, endian);
				case DataType.SP_IEEE754DOUBLE:
					return new CANSpecSignalMask<double, double>(source, modsig, subtype, endian);
				case DataType.SP_INT8:
					return new CANSpecSignalMask<sbyte, sbyte>(source, modsig, subtype, endian);
				case DataType.SP_INT16:
					return new CANSpecSignalMask<short, short>(source, modsig, subtype, endian);
				case DataType.SP_INT64:
					return new CANSpecSignalMask<long, long>(source, modsig, subtype, endian);
				case DataType.SP_UINT8:
					return new CANSpecSignalMask<byte, byte>(source, modsig, subtype, endian);
				case DataType.SP_UINT16:
					return new CANSpecSignalMask<ushort, ushort>(source, modsig, subtype, endian);
				case DataType.SP_UINT64:
					return new CANSpecSignalMask<ulong, ulong>(source, modsig, subtype, endian);
				// Unknown data types give null, which callers must handle.
				default:
					return null;
			}
		}

		public static ISignalMask CreateBitMask(NORVOLINFileSignal source, long modsigMask, int modsigValue, int modsigOffset, CANSpecInterfaceSubType subtype, DataFormat endian)
		{
			bool isScaled = source.Offset != 0f || source.Resolution != 1f || source.DataCorrection != 0f;

			switch (source.DataType)
			{
				case DataType.SP_IEEE754FLOAT:
					return new CANSpecSignalMask<float, float>(source, modsigMask, modsigValue, modsigOffset, subtype, endian);
				case DataType.SP_FLOAT:
					return new CANSpecSignalMask<SP_FLOAT, float>(source, modsigMask, modsigValue, modsigOffset, subtype, endian);
				case DataType.SP_INTEGER:
					if (isScaled)
					{
						return new CANSpecSignalMask<int, float>(source, modsigMask, modsigValue, modsigOffset, subtype, endian);
					}
					return new CANSpecSignalMask<int, int>(source, modsigMask, modsigValue, modsigOffset, subtype, endian);
				case DataType.SP_UINTEGER:
					if (isScaled)
					{
						return new CANSpecSignalMask<uint, float>(source, modsigMask, modsigValue, modsigOffset, subtype, endian);
					}
					return new CANSpecSignalMask<uint, uint>(source, modsigMask, modsigValue, modsigOffset, subtype, endian);
				case DataType.SP_STRING:
					return new CANSpecSignalMask<SP_STRING, char>(source, modsigMask, modsigValue, modsigOffset, subtype, endian);
				case DataType.SP_IEEE754DOUBLE:
					return new CANSpecSignalMask<double, double>(source, modsigMask, modsigValue, modsigOffset, subtype, endian);
				case DataType.SP_INT8:
					return new CANSpecSignalMask<sbyte, sbyte>(source, modsigMask, modsigValue, modsigOffset, subtype, endian);
				case DataType.SP_INT16:
					return new CANSpecSignalMask<short, short>(source, modsigMask, modsigValue, modsigOffset, subtype, endian);
				case DataType.SP_INT64:
					return new CANSpecSignalMask<long, long>(source, modsigMask, modsigValue, modsigOffset, subtype, endian);
				case DataType.SP_UINT8:
					return new CANSpecSignalMask<byte, byte>(source, modsigMask, modsigValue, modsigOffset, subtype, endian);
				case DataType.SP_UINT16:
					return new CANSpecSignalMask<ushort, ushort>(source, modsigMask, modsigValue, modsigOffset, subtype, endian);
				case DataType.SP_UINT64:
					return new CANSpecSignalMask<ulong, ulong>(source, modsigMask, modsigValue, modsigOffset, subtype, endian);
				default:
					return null;
			}
		}

		/// <summary>
		/// A zero mask means no modsig and gives null rather than a mask that always matches.
		/// </summary>
		public static ISignalMask CreateModsig(long modsigMask, int modsigValue, int modsigOffset, DataFormat endian)
		{
			if (modsigMask == 0L)
			{
				return null;
			}

			return new CANSpecSignalMask<uint, uint>(modsigMask, modsigValue, modsigOffset, endian);
		}
	}
}
