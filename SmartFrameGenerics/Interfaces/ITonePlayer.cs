/*
 * Plays or stops a tone; duration defaults to 500 when omitted.
 */
using System.Windows.Forms;

namespace SmartFrame.Generic.Interfaces
{
    public interface ITonePlayer
    {
        bool createSoundDeviceFailed { get; }
        void PlaySound(Control owner, int Frequency, int duration = 500);
        void StopSound();
    }
}
