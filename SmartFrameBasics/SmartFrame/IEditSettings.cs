/*
 * Callbacks around a settings edit; the finalize call reports whether the settings changed.
 */
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.CANSpecUtils.RRStatus;
using SmartFrame.Basic.CANSpecUtils.RRCommand;

namespace SmartFrame
{
    public interface IEditSettings
    {
        void OnEditEntry();
        void OnEditFinalized(bool settingsChanged);

    }
}
