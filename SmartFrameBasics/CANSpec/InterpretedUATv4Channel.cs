using System;
using System.Linq;

namespace SmartFrame.Basic.CANSpec
{
	internal class InterpretedUATv4Channel : InterpretedChannel
	{
		/// <summary>
		/// Running checksum over the parameter frames; starts at the CRC16 FFFF init value and is
		/// never reset, so one instance covers one transfer.
		/// </summary>
		public ushort CRC { get; private set; } = CRC16.FFFF.InitValue;

		public InterpretedUATv4Channel(
			ChannelMask channelMask,
			ushort source,
			ushort target,
			int bus,
			uint canIdent)
			: base(channelMask, source, target, bus, canIdent)
		{ }

		public override void HandleData(
			SFDataItem data)
		{
			base.HandleData(data);

			// Only full 8-byte frames take part; shorter or null frames are skipped.
			if (data?.Data == null || data.DataLength != 8)
				return;

			ushort parNr = BitConverter.ToUInt16(data.Data, 0);
			// The first two bytes (machine byte order) hold the parameter number; only 0x4278 to
			// 0x427a feed the checksum.
			if (!CalcUtil.IsInRange(parNr, 0x4278, 0x427a))
				return;

			// only do this if the parameter number is correct
			CRC = CRC16.FFFF.ComputeChecksum(CRC, data.Data);
		}

		public override void FinalAnalyze()
		{
			// Base analysis runs first so the device's "CRC" signal is available to GetValue
			// below.
			base.FinalAnalyze();

			// get the CRC sent by the device
			ushort crcDevice = GetValue<ushort>("CRC");

			// if the CRCs are not the same insert a special result
			if (crcDevice != CRC)
			{
				// add a result to each targets because the target just have an UInt16 result and no error information
				foreach (var t in Targets)
				{
					// Result signals that are not InterpretedSignal, or targets without one, are
					// left unchanged.
					var res = t.Signals.FirstOrDefault(a => a.AliasName == "Result");

					var resultSignal = res as InterpretedSignal;
					// The Result value is overwritten with 10 to mark the checksum mismatch.
					if (resultSignal != null)
						resultSignal.Value = 10;
				}
			}
		}
	}
}
