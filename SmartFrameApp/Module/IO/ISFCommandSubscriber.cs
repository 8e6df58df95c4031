/*
 * An identified subscriber that receives publisher command messages and returns a SyncAwnserType.
 */
using SmartFrame.App.Module.IO;
using SmartFrame.App.Module;

namespace SmartFrame.App.Module.IO
{
    public interface ISFCommandSubscriber : IIdentifier
    {
        SyncAwnserType Notify(ISFCommandPublisher sender, SFCommandMessage message);
    }
}
