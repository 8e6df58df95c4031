/*
 * Reads Intel-ordered signals, where the lowest bit lies in the lowest byte and higher bits follow
 * in later bytes. The Any class reads upward from StartByte. The byte- and bit-iterating
 * subclasses move the signal's position with ListItemCounter but reuse the same reading steps.
 */
using System;
using System.Linq;

namespace SmartFrame.Basic.CANSpec
{
	public class SignalInterpretationMaskAnyIntel : SignalInterpretationMaskBase
	{
		/// <summary>
		/// Copies at most 8 bytes from StartByte, fewer near the end of the payload with the rest
		/// left zero, and compares the masked mode bits with the expected constant.
		/// </summary>
		public override bool CheckModeSignal(byte[] data)
		{
			long[] mydat = new long[1] { 0l };
			Buffer.BlockCopy(data, this.StartByte, mydat, 0, Math.Min(8, data.Length - this.StartByte));
			return ((mydat[0] & this.GetModsigBitMask()) == this.GetShiftedModsigBitMask());
		}
		override internal long getUnmaskedValue(byte[] data)
		{
			if (Is8ByteBreak)
				return this.getUnmaskedBrokenValue(data);

			long[] mydat = new long[1] { 0l };
			// On a little-endian host the byte at StartByte becomes the low byte of the long;
			// shifting right by StartBit % 8 then puts the signal's first bit at bit 0.
			Buffer.BlockCopy(data, this.StartByte, mydat, 0, Math.Min(8, data.Length - this.StartByte));
			mydat[0] = mydat[0] >> this.StartBit % 8;
			return mydat[0];
		}
		override internal long getUnmaskedBrokenValue(byte[] data)
		{
			// A 9-byte buffer holds a signal crossing eight byte boundaries; the whole array is
			// shifted once per bit of StartBit % 8, then its first 8 bytes are read as the result.
			byte[] mydat = new byte[9];
			Buffer.BlockCopy(data, this.StartByte, mydat, 0, Math.Min(9, data.Length - this.StartByte));
			for (int i = this.StartBit % 8; i > 0; i--)
			{
				BitMaskUtil.ShiftRightUsigned(mydat);
			}
			return BitConverter.ToInt64(mydat, 0);
		}
		public override DataFormat VolatileFormat { get; set; }
	}

	public class SignalInterpretationMaskByteIterIntel : SignalInterpretationMaskAnyIntel
	{
		/// <summary>
		/// Keeps the bit within its byte and takes the byte from the counter: base StartBit 19 with
		/// counter 4 gives 3 + 32 = 35. Setters re-derive the byte indices.
		/// </summary>
		new public int StartBit { get { return base.StartBit % 8 + (this.ListItemCounter * 8); } set { base.StartBit = value; AdjustDependancies(); } }
		new public int EndBit { get { return base.EndBit % 8 + (this.ListItemCounter * 8); } set { base.EndBit = value; AdjustDependancies(); } }
		override internal long getUnmaskedValue(byte[] data)
		{
			if (Is8ByteBreak)
				return this.getUnmaskedBrokenValue(data);

			long[] mydat = new long[1] { 0l };
			Buffer.BlockCopy(data, this.StartByte, mydat, 0, Math.Min(8, data.Length - this.StartByte));
			mydat[0] = mydat[0] >> this.StartBit % 8;
			return mydat[0];
		}
		override internal long getUnmaskedBrokenValue(byte[] data)
		{
			byte[] mydat = new byte[9];
			Buffer.BlockCopy(data, this.StartByte, mydat, 0, Math.Min(9, data.Length - this.StartByte));
			for (int i = this.StartBit % 8; i > 0; i--)
			{
				BitMaskUtil.ShiftRightUsigned(mydat);
			}
			return BitConverter.ToInt64(mydat, 0);
		}
	}

	public class SignalInterpretationMaskBitIterIntel : SignalInterpretationMaskAnyIntel
	{
		/// <summary>
		/// Keeps the byte and takes the bit offset from the counter: base StartBit 19 with counter
		/// 5 gives 16 + 5 = 21.
		/// </summary>
		new public int StartBit { get { return base.StartBit - base.StartBit % 8 + this.ListItemCounter; } set { base.StartBit = value; AdjustDependancies(); } }
		new public int EndBit { get { return base.EndBit - base.EndBit % 8 + this.ListItemCounter; } set { base.EndBit = value; AdjustDependancies(); } }

		override internal long getUnmaskedValue(byte[] data)
		{
			if (Is8ByteBreak)
				return this.getUnmaskedBrokenValue(data);

			long[] mydat = new long[1] { 0 };
			Buffer.BlockCopy(data, this.StartByte, mydat, 0, Math.Min(8, data.Length - this.StartByte));
			mydat[0] = mydat[0] >> this.StartBit % 8;
			return mydat[0];
		}
		override internal long getUnmaskedBrokenValue(byte[] data)
		{
			byte[] mydat = new byte[9];
			Buffer.BlockCopy(data, this.StartByte, mydat, 0, Math.Min(9, data.Length - this.StartByte));
			for (int i = this.StartBit % 8; i > 0; i--)
			{
				BitMaskUtil.ShiftRightUsigned(mydat);
			}
			return BitConverter.ToInt64(mydat, 0);
		}
	}
}
