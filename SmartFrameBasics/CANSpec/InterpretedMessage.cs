/*
 * Holds one decoded message: a name copied from its MessageMask and an ordered list of signals,
 * which Signals exposes for the base container's lookups. Each AddSignal overload either takes a
 * ready signal or builds one from a mask and raw data or a 16-bit value. Every overload skips the
 * add when a signal with that name is already present, so the first one wins.
 */
namespace SmartFrame.Basic.CANSpec
{
	using System.Collections.Generic;
	using System.Diagnostics;

	[DebuggerDisplay("{" + nameof(Name) + "}")]
	internal class InterpretedMessage : InterpretedSignalsContainerImpl, IInterpretedMessage
	{
		public string Name { get; set; }
		public string AliasName { get; set; }

		private List<IInterpretedSignal> InternalSignals { get; set; }
		public override IEnumerable<IInterpretedSignal> Signals => InternalSignals;

		public InterpretedMessage(MessageMask messageMask)
		{
			Name = messageMask.Name;
			InternalSignals = new List<IInterpretedSignal>();
		}

		public void AddSignal(IInterpretedSignal signal)
		{
			foreach (var sig in InternalSignals)
			{
				if (sig.Name == signal.Name)
					return;
			}

			InternalSignals.Add(signal);
		}

		public void AddSignal(ISignalMask mask, SFDataItem data, DataFormat usedEndian)
		{
			foreach (var sig in InternalSignals)
			{
				if (sig.Name == mask.Name)
					return;
			}

			InternalSignals.Add(new InterpretedSignal(mask, data, usedEndian));
		}

		public void AddSignal(ISignalMask mask, ushort value)
		{
			foreach (var sig in InternalSignals)
			{
				if (sig.Name == mask.Name)
					return;
			}

			InternalSignals.Add(new InterpretedSignal(mask, value));
		}
	}
}
