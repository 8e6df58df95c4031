namespace SmartFrame.Basic
{
	/*
	 * -------------- Description -------------------
	 * 
	 * This interface is the generic interface for receiving device alive or connected notifications in the field.	 
	 * 
	 */ 
	public interface INotifyAlive
	{
		/// <summary>
       /// Notifies the alive status of a device in the field
       /// </summary>
		bool Notify(AliveDataItem aliveItem);
	}
}
