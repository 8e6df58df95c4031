/*
 * Exposes the adorner and the UI element involved in dragging a communication selection.
 */
using System.Windows;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    public interface ICommunicationSelectionDraggingAnchor
    {
        CommunicationSelectionAdorner adorner { get; set; }
        UIElement draggedSelection { get; set; }
    }
}
