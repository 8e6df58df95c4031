/*
 * Callback contracts for alive notifications and for opening and closing an HMI.
 */
namespace SmartFrame.Basic
{
    public interface INotifyAlive
    {
        bool Notify(AliveDataItem aliveItem);
    }

    public interface INotifyHMI
    {
        bool OnOpenHMI(object context);
        void OnCloseHMI();
    }
}
