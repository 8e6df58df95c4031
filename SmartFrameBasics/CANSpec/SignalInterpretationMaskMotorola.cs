/*
 * Reads Motorola-ordered signals, where StartByte holds the signal's low byte and its more
 * significant bytes lie at lower payload indices. Each reader gathers the bytes that end at
 * StartByte, reverses them so that StartByte becomes the low byte, and shifts by StartBit % 8. The
 * byte- and bit-iterating subclasses move the position with ListItemCounter, as their Intel
 * counterparts do.
 */
using System;
using System.Linq;

namespace SmartFrame.Basic.CANSpec
{
	public class SignalInterpretationMaskAnyMotorola : SignalInterpretationMaskBase
	{
		public override DataFormat VolatileFormat { get; set; } = DataFormat.MOTOROLA;

		/// <summary>
		/// Setting a start position mirrors the bit within its byte and stores it as the end, and
		/// the other way round: 13 (byte 1, bit 5) is stored as 8 + (7 - 5) = 10.
		/// </summary>
		new public int StartBit { get { return base.StartBit; } set { base.EndBit = 8 *(value / 8) + (7 - value % 8); AdjustDependancies(); } }
		new public int EndBit { get { return base.EndBit; } set { base.StartBit = 8 *(value / 8)+ (7 - value % 8); AdjustDependancies(); } }


		internal override void AdjustDependancies()
		{
			base.AdjustDependancies();
			// Signals run from StartByte back to a lower EndByte, so whole bytes between them are
			// counted: start 20 (byte 2, bit 4) and end 11 (byte 1, bit 3) give 1 + 8 - 4 + 3 = 8,
			// where the base formula gives 0.
			this.NoOfBits = Math.Max(0, 1 + 8 * (this.StartByte - this.EndByte) - this.StartBit % 8 + this.EndBit % 8);
		}

		public override bool CheckModeSignal(byte[] data)
		{
			long[] mydat = new long[1] { 0l };
			// Reads the 8 bytes ending at StartByte; when StartByte is below 7 the missing leading
			// bytes stay zero by copying into a later position of the long. With StartByte 2, src
			// is -5, so data[0..2] land in bytes 5..7 and, after the reversal, data[2] is the low
			// byte.
			int src = this.StartByte - 7;
			int counter = Math.Max(0, src);
			src = src >= 0 ? 0 : -src;
			Buffer.BlockCopy(data, counter, mydat, src, 8 - src);
			mydat[0] = SignalInterpretationMaskBase.InvertByteOrder(mydat[0]);
			return ((mydat[0] & this.GetModsigBitMask()) == this.GetShiftedModsigBitMask());
		}
		override internal long getUnmaskedValue(byte[] data)
		{
			if (Is8ByteBreak)
				return this.getUnmaskedBrokenValue(data);

			long[] mydat = new long[1] { 0l };
			int src = this.StartByte - 7;
			int counter = Math.Max(0, src);
			src = src >= 0 ? 0 : -src;
			Buffer.BlockCopy(data, counter, mydat, src, 8 - src);
			// Same window as CheckModeSignal; after the reversal the shift moves the signal's
			// lowest bit to bit 0.
			mydat[0] = SignalInterpretationMaskBase.InvertByteOrder(mydat[0]);

			mydat[0] = mydat[0] >> this.StartBit % 8;
			return mydat[0];
		}
		override internal long getUnmaskedBrokenValue(byte[] data)
		{
			byte[] mydat = new byte[9];
			// Uses a 9-byte window ending at StartByte; reversing the array makes StartByte its
			// first byte before the per-bit shifts.
			int src = this.StartByte - 8;
			int counter = Math.Max(0, src);
			src = src >= 0 ? 0 : -src;
			Buffer.BlockCopy(data, counter, mydat, src, 9 - src);

			Array.Reverse(mydat);
			for (int i = this.StartBit % 8; i > 0; i--)
			{
				BitMaskUtil.ShiftRightUsigned(mydat);
			}
			return BitConverter.ToInt64(mydat, 0);
		}
	}
	public class SignalInterpretationMaskByteIterMotorola : SignalInterpretationMaskAnyMotorola
	{
		/// <summary>
		/// Getters apply the counter as the Intel byte iterator does, while setters keep the
		/// Motorola mirroring of start and end.
		/// </summary>
		new public int StartBit { get { return base.StartBit % 8 + (this.ListItemCounter * 8); } set { base.EndBit = 8 *(value / 8) + (7 - value % 8); AdjustDependancies(); } }
		new public int EndBit { get { return base.EndBit % 8 + (this.ListItemCounter * 8); } set { base.StartBit = 8 * (value / 8) + (7 - value % 8); AdjustDependancies(); } }
		override internal long getUnmaskedValue(byte[] data)
		{
			if (Is8ByteBreak)
				return this.getUnmaskedBrokenValue(data);

			long[] mydat = new long[1] { 0l };
			int src = this.StartByte - 7;
			int counter = Math.Max(0, src);
			src = src >= 0 ? 0 : -src;
			Buffer.BlockCopy(data, counter, mydat, src, 8 - src);
			mydat[0] = SignalInterpretationMaskBase.InvertByteOrder(mydat[0]);
			mydat[0] = mydat[0] >> this.StartBit % 8;
			return mydat[0];
		}
		override internal long getUnmaskedBrokenValue(byte[] data)
		{
			byte[] mydat = new byte[9];
			int src = this.StartByte - 8;
			int counter = Math.Max(0, src);
			src = src >= 0 ? 0 : -src;
			Buffer.BlockCopy(data, counter, mydat, src, 9 - src);

			Array.Reverse(mydat);
			for (int i = this.StartBit % 8; i > 0 ; i--)
			{
				BitMaskUtil.ShiftRightUsigned(mydat);
			}
			
			return BitConverter.ToInt64(mydat, 0);
		}
	}
	public class SignalInterpretationMaskBitIterMotorola : SignalInterpretationMaskAnyMotorola
	{
		/// <summary>
		/// Takes the bit offset from the counter as the Intel bit iterator does; the setter stores
		/// the mirrored bit as the end.
		/// </summary>
		new public int StartBit
		{
			get { return base.StartBit - base.StartBit % 8 + this.ListItemCounter; }
			set { base.EndBit = 8 *(value / 8) + (7 - value % 8); AdjustDependancies(); }
		}
		new public int EndBit
		{
			get { return base.EndBit - base.EndBit % 8 + this.ListItemCounter; }
			set { base.StartBit = 8 * (value / 8) + (7 - value % 8); AdjustDependancies(); }
		}
		override internal long getUnmaskedValue(byte[] data)
		{
			if (Is8ByteBreak)
				return this.getUnmaskedBrokenValue(data);

			long[] mydat = new long[1] { 0l };
			int src = this.StartByte - 7;
			int counter = Math.Max(0, src);
			src = src >= 0 ? 0 : -src;
			Buffer.BlockCopy(data, counter, mydat, src, 8 - src);
			mydat[0] = SignalInterpretationMaskBase.InvertByteOrder(mydat[0]);

			mydat[0] = mydat[0] >> this.StartBit % 8;
			return mydat[0];
		}
		override internal long getUnmaskedBrokenValue(byte[] data)
		{
			byte[] mydat = new byte[9];
			int src = this.StartByte - 8;
			int counter = Math.Max(0, src);
			src = src >= 0 ? 0 : -src;
			Buffer.BlockCopy(data, counter, mydat, src, 9 - src);

			Array.Reverse(mydat);
			for (int i = this.StartBit % 8; i > 0; i--)
			{
				BitMaskUtil.ShiftRightUsigned(mydat);
			}
			return BitConverter.ToInt64(mydat, 0);
		}
	}
}
