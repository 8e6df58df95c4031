/*
 * Registration contracts. A REST manager links a uint client ID to a device IP address and
 * unregisters by either key. A UDT manager registers receivers by client ID for byte data and
 * activation notices.
 */
using System.Net;

namespace SmartFrame.Basic
{
    public interface IRESTConnectionManager
    {
        bool Register(uint clientID, IPAddress device);
        void Unregister(uint clientID);
        void Unregister(IPAddress device);
    }

    public interface IUDTManager
    {
        bool Register(IUDTReceiver receiver, uint clientID);
        void Unregister(IUDTReceiver receiver);
    }

    public interface IUDTReceiver : INotifyAlive
    {
        void UDTDataReceived(byte[] data);
        void NotifyActivation(bool isRunning);
    }
}
