/*
 * Declares two handler delegates, one for interpreted CAN messages and one for compass check
 * changes, and an interface for drag-and-drop participants that holds their adorner and dragged
 * element.
 */
using System.Windows;
using SmartFrame.Modules.DataPro.Interpretation;

namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
    public delegate void CANMessageReceivedEvent(object sender, IntrpretedMessageEventArgs args);

    public delegate void CompassCheckChangedEvent(object sender, CompassCheckChangedEventArgs args);

    public interface IDragDropAnchor
    {
        DragDropAdorner Adorner { get; set; }

        UIElement DraggedElement { get; set; }
    }
}
