using System;

namespace SmartFrame.Basic.CANSpec
{
	/// <summary>
	/// Helpers for signal data types.
	/// </summary>
	public static class SignalTypeUtil
	{
		/// <summary>
		/// Determines whether the data type is an integer type.
		/// </summary>
		/// <param name="t">The data type.</param>
		/// <returns></returns>
		public static bool IsIntegerType(DataType t)
		{
			switch (t)
			{
				case DataType.SP_INTEGER:
				case DataType.SP_UINTEGER:
				case DataType.SP_INT8:
				case DataType.SP_INT16:
				case DataType.SP_INT64:
				case DataType.SP_UINT8:
				case DataType.SP_UINT16:
				case DataType.SP_UINT64:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Determines whether the data type is a signed type.
		/// </summary>
		/// <param name="t">The data type.</param>
		/// <returns></returns>
		public static bool IsSignedType(DataType t)
		{
			switch (t)
			{
				case DataType.SP_INTEGER:
				// SP_FLOAT counts as signed, while SP_IEEE754FLOAT and SP_IEEE754DOUBLE do not.
				case DataType.SP_FLOAT:
				case DataType.SP_INT8:
				case DataType.SP_INT16:
				case DataType.SP_INT64:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Determines whether the data type is a floating point type.
		/// </summary>
		/// <param name="t">The data type.</param>
		/// <returns></returns>
		public static bool IsFPType(DataType t)
		{
			switch (t)
			{
				case DataType.SP_FLOAT:
				case DataType.SP_IEEE754FLOAT:
				case DataType.SP_IEEE754DOUBLE:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Converts the value into the type matching the data type.
		/// </summary>
		/// <param name="t">The data type.</param>
		/// <param name="lv">The value.</param>
		/// <returns>The typed value or null for unsupported data types.</returns>
		public static object getTypedValue(DataType t, long lv)
		{
			switch (t)
			{
				case DataType.SP_FLOAT:
				case DataType.SP_IEEE754FLOAT:
					return Convert.ToSingle(lv);
				case DataType.SP_IEEE754DOUBLE:
					return Convert.ToDouble(lv);
				case DataType.SP_UINT16:
					// Masking first keeps the value in range, so a negative input such as -1 gives
					// 65535 and never throws.
					return Convert.ToUInt16(lv & 65535L);
				case DataType.SP_UINTEGER:
					return Convert.ToUInt32(lv & 4294967295L);
				case DataType.SP_UINT64:
					// Reinterprets the bits, so -1 becomes ulong.MaxValue.
					return BitConverter.ToUInt64(BitConverter.GetBytes(lv), 0);
				case DataType.SP_UINT8:
					return Convert.ToByte(lv & 255L);
				case DataType.SP_INT16:
					// Keeps the low 16 bits of the little endian byte layout: 0x18000 gives
					// 0x8000, which is -32768.
					return BitConverter.ToInt16(BitConverter.GetBytes(lv), 0);
				case DataType.SP_INTEGER:
				case DataType.SP_MODE:
					return BitConverter.ToInt32(BitConverter.GetBytes(lv), 0);
				case DataType.SP_INT8:
					// Masking and then the unchecked cast give two's complement: 0xFF becomes -1.
					return (sbyte)Convert.ToByte(lv & 255L);
				case DataType.SP_INT64:
					return lv;
				default:
					return null;
			}
		}
	}
}
