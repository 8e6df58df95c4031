/*
 * Exposes a read-only integer ID that identifies the implementing object.
 */
namespace SmartFrame.App.Module.IO
{
    public interface IIdentifier
    {
        int ID { get; }
    }
}
