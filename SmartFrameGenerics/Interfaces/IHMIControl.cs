/*
 * Defines two contracts for interactive controls: one accepts forwarded Windows Forms mouse and
 * keyboard events, one handler per event kind, each returning a bool result, and one publishes an
 * Execute event.
 */
using System;
using System.Windows.Forms;

namespace SmartFrame.Generic.Interfaces
{

    public interface IHMIControl
    {
        bool HandleMouseEnter(System.EventArgs e);
        bool HandleMouseLeave(System.EventArgs e);
        bool HandleMouseDown(System.Windows.Forms.MouseEventArgs e);
        bool HandleMouseUp(System.Windows.Forms.MouseEventArgs e);
        bool HandleMouseMove(System.Windows.Forms.MouseEventArgs e);
        bool HandleMouseWheel(System.Windows.Forms.MouseEventArgs e);
        bool HandleMouseCaptureChanged(System.EventArgs e);
        bool HandleMouseClick(System.Windows.Forms.MouseEventArgs e);
        bool HandleMouseDoubleClick(System.Windows.Forms.MouseEventArgs e);
        bool HandleMouseHover(System.EventArgs e);
        bool HandleKeyDown(System.Windows.Forms.KeyEventArgs e);
        bool HandleKeyUp(System.Windows.Forms.KeyEventArgs e);
        bool HandleKeyPress(System.Windows.Forms.KeyPressEventArgs e);
    }

    /// <summary>
    /// Kept apart from IHMIControl, so a type can raise Execute without taking input events.
    /// </summary>
    public interface IHMIExecutor
    {
        event HMIExecutionHandler Execute;
    }
}
