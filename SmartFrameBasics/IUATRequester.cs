/*
 * A requester that can be notified as alive and sends a byte buffer with a byte count and a
 * context, returning an int.
 */
namespace SmartFrame.Basic
{
    public interface IUATRequester : INotifyAlive
    {
        int SendDataRequest(byte[] data, int nbBytes, object context);
    }
}
