/*
 * Receives a camera's status text and level, passed with its master subscriber.
 */
using SmartFrame.App.Manager;

namespace SmartFrame.Generics.Manager
{
    public interface ICamStatusInfoSubscriber
    {
        void UpdateCameraStatus(ICamSubscriber master, ICamItem camData, string text, SwitchLevel level);
    }
}
