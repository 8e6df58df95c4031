/*
 * Adds object-number lookup to a message. GetObjectNumber tries the standard names and then two
 * alias names, and caches the last value found, returning it when neither matches.
 */
namespace SmartFrame.Basic.CANSpec
{
	using SmartFrame.Basic.CANSpecUtils;

	internal class InterpretedTargetABA : InterpretedMessage, IInterpretedTarget
	{
		private uint? bufferedObjectNumber = null;

		public InterpretedTargetABA(MessageMask messageMask) : base(messageMask)
		{ }

		public uint? GetObjectNumber()
		{
			uint nr;

			if (this.GetValue(out nr, CANSpecHelper.ObjectNumberLookup))
				bufferedObjectNumber = nr;
			else if (this.GetValue(out nr, "Object_Object_Number", "Object_Number"))
				bufferedObjectNumber = nr;

			return bufferedObjectNumber;
		}
	}
}
