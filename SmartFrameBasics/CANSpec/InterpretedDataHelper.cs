/*
 * Adds GetSerial extensions to any IGetValue. Each reads the value stored under one of the
 * CANSpecHelper serial-number names, defaulting to 0 or a caller-given value.
 */
namespace SmartFrame.Basic.CANSpec
{
	using SmartFrame.Basic.CANSpecUtils;

	/// <summary>
	/// Helper class, adding base-getters on serial
	/// </summary>
	public static class InterpretedDataHelper
	{
		public static IDefinedValue<uint> GetSerial(this IGetValue source)
		{
			return source.GetValue(0U, CANSpecHelper.SerialNumberLookup);
		}

		public static IDefinedValue<uint> GetSerial(this IGetValue source, uint defValue)
		{
			return source.GetValue(defValue, CANSpecHelper.SerialNumberLookup);
		}
	}
}
