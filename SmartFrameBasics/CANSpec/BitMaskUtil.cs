using System;

namespace SmartFrame.Basic.CANSpec
{
	/// <summary>
	/// Bit shift helpers for little endian byte arrays.
	/// </summary>
	public static class BitMaskUtil
	{
		/// <summary>
		/// Shifts the whole array one bit to the right.
		/// </summary>
		/// <param name="array">The array.</param>
		public static void ShiftRightUsigned(byte[] array)
		{
			if (array == null)
			{
				throw new ArgumentNullException();
			}

			// Byte 0 is the lowest byte; each byte takes bit 0 of the next higher byte as its new
			// top bit.
			for (int index = 0; index < array.Length - 1; index++)
			{
				array[index] >>= 1;
				array[index] &= 127;
				array[index] |= (byte)((array[index + 1] & 1) << 7);
			}

			// The highest byte always gets a zero top bit, so this is a logical, not an
			// arithmetic, shift. An empty array throws here.
			array[array.Length - 1] >>= 1;
			array[array.Length - 1] &= 127;
		}

		/// <summary>
		/// Shifts the whole array one bit to the left.
		/// Throws an OverflowException if the highest bit is set.
		/// </summary>
		/// <param name="array">The array.</param>
		public static void ShiftLeft(byte[] array)
		{
			if (array == null)
			{
				throw new ArgumentNullException();
			}

			// Shifting would drop the top bit, so the array is refused instead.
			if (array[array.Length - 1] >= 128)
			{
				throw new OverflowException();
			}

			// Going from high to low reads the top bit of each lower byte before that byte is
			// shifted itself.
			for (int index = array.Length - 1; index >= 1; index--)
			{
				array[index] <<= 1;

				if (array[index - 1] >= 128)
				{
					array[index]++;
				}
			}

			array[0] <<= 1;
		}

		/// <summary>
		/// Shifts the whole array one bit to the left and grows it by one byte if the highest bit is set.
		/// </summary>
		/// <param name="array">The array.</param>
		public static void ShiftLeftAutoGrow(ref byte[] array)
		{
			if (array == null)
			{
				throw new ArgumentNullException("array");
			}

			// One zero byte is added only when the top bit would be lost, so ShiftLeft can no
			// longer overflow.
			if (array[array.Length - 1] >= 128)
			{
				byte[] previous = array;
				array = new byte[previous.Length + 1];
				Array.Copy(previous, 0, array, 0, previous.Length);
			}

			ShiftLeft(array);
		}
	}
}
