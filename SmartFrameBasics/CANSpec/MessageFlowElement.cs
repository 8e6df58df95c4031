namespace SmartFrame.Basic.CANSpec
{
	/// <summary>
	/// Element of a message flow.
	/// </summary>
	public struct MessageFlowElement
	{
		public string MessageName;

		public int MessageNr;

		public override string ToString()
		{
			// Output has the form "Name 3"; a null name gives just " 3".
			return MessageName + " " + MessageNr.ToString();
		}
	}
}
