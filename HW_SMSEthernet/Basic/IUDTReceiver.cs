namespace SmartFrame.Basic
{
	/*	 
	 * -------------- Description -------------------	 	 	 
	 * 
	 * This interface is the generic interface for receiving device high level data interactions
	 * 
	 */
	public interface IUDTReceiver : INotifyAlive
	{
		/// <summary>
		/// Receives one block of high-level data from the registered device.
		/// </summary>
		void UDTDataReceived(byte[] data);
		/// <summary>
		/// Reports whether the link to the device is running.
		/// </summary>
		void NotifyActivation(bool isRunning);
	}
}
