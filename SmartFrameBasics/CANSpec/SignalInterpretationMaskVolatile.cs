/*
 * Reads signals whose byte order is chosen at run time through VolatileFormat. Each instance is an
 * Intel reader paired with a Motorola reader built from the same definition. Every read, mode
 * check and position change is either handled by the Intel base or forwarded to that pair, so the
 * two must stay in step. The byte- and bit-iterating variants add ListItemCounter positioning on
 * the Intel side.
 */
using System;
using System.Linq;

namespace SmartFrame.Basic.CANSpec
{
	public class SignalInterpretationMaskAnyVolatile : SignalInterpretationMaskAnyIntel
	{
		/// <summary>
		/// Built during Init and kept in step through ListItemCounter and AdjustDependancies.
		/// </summary>
		protected SignalInterpretationMaskAnyMotorola buddyMotorola;
		protected override void Init(ReadSignalDefinition signalDefinition)
		{
			base.Init(signalDefinition);
			// The Motorola pair needs its StartByte at or above EndByte, so a definition with a
			// lower start byte is swapped before it goes to Create, which also runs the pair's
			// Init and AdjustDependancies.
			var swappedDefinition = signalDefinition;
			if (swappedDefinition.StartByte < swappedDefinition.EndByte)
			{
				swappedDefinition.StartByte = signalDefinition.EndByte;
				swappedDefinition.EndByte = signalDefinition.StartByte;
			}
			this.buddyMotorola = SignalInterpretationMaskBase.Create(swappedDefinition, DataFormat.MOTOROLA) as SignalInterpretationMaskAnyMotorola;
		}

		/// <summary>
		/// Reports the Motorola pair's positions unless the format is INTEL; setters write to both
		/// readers.
		/// </summary>
		new public int StartBit { get { return this.VolatileFormat != DataFormat.INTEL ? this.buddyMotorola.StartBit : base.StartBit; } 
			set { base.StartBit = value; this.buddyMotorola.StartBit = value; AdjustDependancies(); } }
		new public int EndBit { get { return this.VolatileFormat != DataFormat.INTEL ? this.buddyMotorola.EndBit : base.EndBit; } 
			set { base.EndBit = value; this.buddyMotorola.EndBit = value; AdjustDependancies(); } }
		/// <summary>
		/// Forwarding the counter keeps counter-based positions and scaling the same on both
		/// readers.
		/// </summary>
		override public int ListItemCounter { 
			get { 
				return base.ListItemCounter; 
			} set { 
				base.ListItemCounter = value; 
				this.buddyMotorola.ListItemCounter = value;
			} 
		}
		override public DataFormat VolatileFormat
		{
			get { return base.VolatileFormat; }
			// Setting VOLATILE selects Intel order; only MOTOROLA or another explicit value
			// switches reads to the pair.
			set { base.VolatileFormat = DataFormat.VOLATILE == value ? DataFormat.INTEL : value; }
		}

		/// <summary>
		/// Relies on buddyMotorola already existing, which Create ensures by running Init before
		/// this.
		/// </summary>
		internal override void AdjustDependancies()
		{
			base.AdjustDependancies();
			this.buddyMotorola.AdjustDependancies();
		}

		public override bool CheckModeSignal(byte[] data)
		{
			if (this.VolatileFormat == DataFormat.INTEL)
				return base.CheckModeSignal(data);
			
			return buddyMotorola.CheckModeSignal(data);
		}
		override internal long getUnmaskedValue(byte[] data)
		{
			// Any format other than INTEL is forwarded to the Motorola pair.
			if (this.VolatileFormat != DataFormat.INTEL)
				return buddyMotorola.getUnmaskedValue(data);

			return base.getUnmaskedValue(data);
		}
		override internal long getUnmaskedBrokenValue(byte[] data)
		{
			if (this.VolatileFormat != DataFormat.INTEL)
				return buddyMotorola.getUnmaskedBrokenValue(data);

			return base.getUnmaskedBrokenValue(data);
		}
	}
	public class SignalInterpretationMaskByteIterVolatile : SignalInterpretationMaskAnyVolatile
	{
		/// <summary>
		/// In Intel mode the counter picks the byte, as in SignalInterpretationMaskByteIterIntel;
		/// otherwise the pair's position is reported.
		/// </summary>
		new public int StartBit { get { 
				return this.VolatileFormat != DataFormat.INTEL ? this.buddyMotorola.StartBit : base.StartBit % 8 + (this.ListItemCounter * 8); 
			} 
			set { base.StartBit = value; } 
		}

		new public int EndBit { get { 
				return this.VolatileFormat != DataFormat.INTEL ? this.buddyMotorola.EndBit : base.EndBit % 8 + (this.ListItemCounter * 8); 
			} 
			set { base.EndBit = value; AdjustDependancies(); } 
		}
		
		override internal long getUnmaskedValue(byte[] data)
		{
			// The break check uses the Intel byte span before the format is looked at; only
			// MOTOROLA is forwarded here, and other values use the Intel read below.
			if (this.Is8ByteBreak)
				return this.getUnmaskedBrokenValue(data);

			if (this.VolatileFormat == DataFormat.MOTOROLA)
				return this.buddyMotorola.getUnmaskedValue(data);

			long[] mydat = new long[1] { 0l };
			Buffer.BlockCopy(data, this.StartByte, mydat, 0, Math.Min(8, data.Length - this.StartByte));
			mydat[0] = mydat[0] >> this.StartBit % 8;
			return mydat[0];
		}
		override internal long getUnmaskedBrokenValue(byte[] data)
		{
			if (this.VolatileFormat == DataFormat.MOTOROLA)
				return buddyMotorola.getUnmaskedBrokenValue(data);

			byte[] mydat = new byte[9];
			Buffer.BlockCopy(data, this.StartByte, mydat, 0, Math.Min(9, data.Length - this.StartByte));
			for (int i = this.StartBit % 8; i > 0; i--)
			{
				BitMaskUtil.ShiftRightUsigned(mydat);
			}
			return BitConverter.ToInt64(mydat, 0);
		}
	}

	public class SignalInterpretationMaskBitIterVolatile : SignalInterpretationMaskAnyVolatile
	{
		new public int StartBit
		{
			// In Intel mode the counter picks the bit within the base byte: base 19 with counter 5
			// gives 21; otherwise the pair's position is reported.
			get { return this.VolatileFormat != DataFormat.INTEL ? this.buddyMotorola.StartBit : base.StartBit - base.StartBit % 8 + this.ListItemCounter; }
			set { base.StartBit = value; AdjustDependancies(); }
		}
		new public int EndBit
		{
			get { return this.VolatileFormat != DataFormat.INTEL ? this.buddyMotorola.EndBit : base.EndBit - base.EndBit % 8 + this.ListItemCounter; }
			set { base.EndBit = value; AdjustDependancies(); }
		}

		override internal long getUnmaskedValue(byte[] data)
		{
			if (this.Is8ByteBreak)
				return this.getUnmaskedBrokenValue(data);

			// Only MOTOROLA is forwarded; every other format reads in Intel order from StartByte.
			if (this.VolatileFormat == DataFormat.MOTOROLA)
				return this.buddyMotorola.getUnmaskedValue(data);

			long[] mydat = new long[1] { 0 };
			Buffer.BlockCopy(data, this.StartByte, mydat, 0, Math.Min(8, data.Length - this.StartByte));
			mydat[0] = mydat[0] >> this.StartBit % 8;
			return mydat[0];
		}
		override internal long getUnmaskedBrokenValue(byte[] data)
		{
			if (this.VolatileFormat == DataFormat.MOTOROLA)
				return buddyMotorola.getUnmaskedBrokenValue(data);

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
