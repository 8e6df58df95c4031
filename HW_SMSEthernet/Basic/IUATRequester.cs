using System.Net;
using System.Net.Sockets;

namespace SmartFrame.Basic
{	
	/*
	 * -------------- Description -------------------
	 * 
	 *  This interface must be implemented by classes that can be used for having UAT interactions with
	 *  the framework and the datatcapture software 
	 * 
	 */
	public interface IUATRequester : INotifyAlive
	{
		/// <summary>
		/// Called by the framework to send a request
		/// </summary>
		/// <returns>-1 if a problem occured, the return code of the send function of a socket if not</returns>
		/// <param name="data">the data bytes to send</param>
		/// <param name="nbBytes">Nb bytes to send</param>
		/// <param name="to">to the client (remote device) sending the data</param>
		int SendDataRequest(byte[] data, int nbBytes, IPEndPoint to);		
	}
}
