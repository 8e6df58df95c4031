/*
 * Contract for a rendering window: events for app activation and deactivation, monitor change,
 * rendering pause and resume, system suspend and resume, user resizing and screensaver, plus a
 * settable fullscreen flag.
 */
using System.ComponentModel;

namespace SmartFrame.Generic
{
    public interface IRenderForm
    {
        event System.EventHandler<System.EventArgs> AppActivated;

        event System.EventHandler<System.EventArgs> AppDeactivated;

        event System.EventHandler<System.EventArgs> MonitorChanged;

        event System.EventHandler<System.EventArgs> PauseRendering;

        event System.EventHandler<System.EventArgs> ResumeRendering;

        /// <summary>
        /// CancelEventArgs lets a handler set Cancel for the raiser to read.
        /// </summary>
        event System.EventHandler<CancelEventArgs> Screensaver;

        event System.EventHandler<System.EventArgs> SystemResume;

        event System.EventHandler<System.EventArgs> SystemSuspend;

        event System.EventHandler<System.EventArgs> UserResized;

        bool IsFullscreen { get; set; }
    }
}
