using System.Net.Sockets;

namespace SmartFrame.Basic
{	
	/*
	 * -------------- Description -------------------
	 * 
	 *  This interface must be implemented by classes that can be used for having High level Data interactions with
	 *  the framework and the datatcapture software 
	 * 
	 */
	public interface IUDTManager
	{
		/// <summary>
		/// Register a receiver from a remote device (identified by its clientID)
		/// </summary>
		/// <param name="receiver">UDT Receiver class</param>
		/// <param name="clientID">The remote device ID</param>
		/// <returns>true if register succeeded</returns>
		bool Register(IUDTReceiver receiver, uint clientID);
		/// <summary>
		/// Unregister a receiver
		/// </summary>
		/// <param name="receiver">UDT Receiver class implementation</param>
		void Unregister(IUDTReceiver receiver);		
	}
}
